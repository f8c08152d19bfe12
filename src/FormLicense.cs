using System;
using System.Drawing;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// Licence dialog: the state, this machine's code, and activation by a code issued for it.
    /// Built by hand in the constructor like FormAbout.
    /// </summary>
    public class FormLicense : Form
    {
        private Label lblState;
        private TextBox txtCode;

        public FormLicense()
        {
            Text = "授权信息";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            BackColor = Color.White;
            Size = new Size(420, 340);

            lblState = new Label
            {
                Font = new Font("微软雅黑", 12, FontStyle.Bold),
                AutoSize = false,
                Size = new Size(360, 30),
                Location = new Point(20, 20)
            };

            var lblMachine = new Label
            {
                Text = "本机机器码：",
                Font = new Font("微软雅黑", 10),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = false,
                Size = new Size(360, 25),
                Location = new Point(20, 65)
            };

            // Read-only so the code can be selected and copied to request an activation code.
            var txtMachine = new TextBox
            {
                Text = LicenseHelper.GetMachineCode(),
                Font = new Font("Consolas", 11),
                ReadOnly = true,
                BackColor = Color.FromArgb(245, 250, 245),
                Size = new Size(360, 25),
                Location = new Point(20, 92)
            };

            var lblCode = new Label
            {
                Text = "激活码（本机永久授权）：",
                Font = new Font("微软雅黑", 10),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = false,
                Size = new Size(360, 25),
                Location = new Point(20, 130)
            };

            txtCode = new TextBox
            {
                Font = new Font("Consolas", 9),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Size = new Size(360, 70),
                Location = new Point(20, 157)
            };

            var btnActivate = new Button
            {
                Text = "激活",
                Font = new Font("微软雅黑", 10, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(100, 32),
                Location = new Point(280, 240)
            };
            btnActivate.FlatAppearance.BorderSize = 0;
            btnActivate.Click += BtnActivate_Click;

            Controls.Add(lblState);
            Controls.Add(lblMachine);
            Controls.Add(txtMachine);
            Controls.Add(lblCode);
            Controls.Add(txtCode);
            Controls.Add(btnActivate);
            ShowState();
        }

        private void ShowState()
        {
            int rem = LicenseHelper.GetRemainingCount();
            if (rem < 0)
            {
                lblState.Text = "● 已授权 · 本机永久授权";
                lblState.ForeColor = Color.FromArgb(16, 124, 65);
            }
            else
            {
                lblState.Text = $"○ 试用版 · 剩余 {rem} / {LicenseHelper.TrialCount} 次";
                lblState.ForeColor = rem <= 5 ? Color.Red : Color.Gray;
            }
        }

        private void BtnActivate_Click(object sender, EventArgs e)
        {
            string code = txtCode.Text.Trim();
            if (code.Length == 0)
            {
                MessageBox.Show("请输入激活码", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (LicenseHelper.Activate(code))
            {
                ShowState();
                MessageBox.Show("激活成功，本机已永久授权", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("激活码无效，激活失败", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
