/*
 * Builds a fixed-size, non-resizable about dialog from hand-positioned labels. The constructor
 * runs InitializeComponent first, then overrides its caption, start position and size, so the
 * later values win. Two link labels pass a web address and a mailto address to the shell when
 * clicked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SeldaRen
{
    public class FormAbout : Form
    {
        private Label lblContent;
        private System.ComponentModel.IContainer components = null;

        public FormAbout()
        {
            // This must run first, because the assignments below replace the caption, CenterScreen
            // position and 384x261 client size that it sets.
            InitializeComponent();
            Text = "关于 河狸工具箱";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.White;
            // Size is the outer size, including border and title bar, so the client area is
            // smaller than 420x380.
            Size = new Size(420, 380);

            // Every label has AutoSize off and a fixed size and location. The tops run 20, 70,
            // 210, 240, 275 and 310, so resizing one label means shifting the ones below it.
            var lblTitle = new Label
            {
                Text = "河狸工具箱",
                Font = new Font("微软雅黑", 16, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 120, 215),
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Size = new Size(380, 40),
                Location = new Point(20, 20)
            };

            var lblDesc = new Label
            {
                Text = "一款面向办公效率的本地工具集合\r\n\r\n涵盖文本处理、批量重命名、二维码生成\r\n\r\n数据比对、格式转换等实用功能\r\n\r\n所有处理均在本地完成，不上传任何数据",
                Font = new Font("微软雅黑", 10),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = false,
                Size = new Size(360, 120),
                Location = new Point(20, 70)
            };

            var lblWebsite = new LinkLabel
            {
                Text = "官网：www.toolbox-site.example",
                Font = new Font("微软雅黑", 10),
                LinkColor = Color.FromArgb(0, 120, 215),
                AutoSize = false,
                Size = new Size(360, 25),
                Location = new Point(20, 210)
            };
            // Click fires anywhere on the label, not only on the link text. UseShellExecute must
            // be true so the shell opens the address with its default handler.
            lblWebsite.Click += (s, e) => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "http://www.toolbox-site.example", UseShellExecute = true });

            var lblEmail = new LinkLabel
            {
                Text = "邮箱：support@toolbox-site.example",
                Font = new Font("微软雅黑", 10),
                LinkColor = Color.FromArgb(0, 120, 215),
                AutoSize = false,
                Size = new Size(360, 25),
                Location = new Point(20, 240)
            };
            lblEmail.Click += (s, e) => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "mailto:support@toolbox-site.example", UseShellExecute = true });

            var lblActivate = new Label
            {
                Text = "专业版功能需激活，详情请访问官网",
                Font = new Font("微软雅黑", 9),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(360, 25),
                Location = new Point(20, 275)
            };

            var lblCopyright = new Label
            {
                Text = "© 2026 河狸工具箱",
                Font = new Font("微软雅黑", 9),
                ForeColor = Color.Gray,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Size = new Size(380, 25),
                Location = new Point(20, 310)
            };

            Controls.Add(lblTitle);
            Controls.Add(lblDesc);
            Controls.Add(lblWebsite);
            Controls.Add(lblEmail);
            Controls.Add(lblActivate);
            Controls.Add(lblCopyright);
        }

        protected override void Dispose(bool disposing)
        {
            // components is only ever null here, so only base.Dispose runs, which still disposes
            // the child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AutoScaleMode.Font with 6x12 base dimensions rescales the form when the system font
        /// differs.
        /// </summary>
        private void InitializeComponent()
        {
            lblContent = new Label();
            SuspendLayout();

            lblContent.AutoSize = true;
            lblContent.Location = new Point(22, 18);
            lblContent.Name = "lblContent";
            lblContent.Size = new Size(0, 12);
            lblContent.TabIndex = 1;

            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 261);
            Controls.Add(lblContent);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormAbout";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "关于";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
