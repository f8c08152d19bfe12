/*
 * A WinForms control that either writes a password-protected copy of a PDF with chosen permissions
 * or writes an unprotected copy of an encrypted one. The radio buttons pick the mode and
 * SwitchMode enables only the inputs that mode uses. PickInput and PickOutput store the file paths
 * in two fields, which Start reads to validate before calling DoEncrypt or DoDecrypt. The work
 * runs synchronously on the UI thread inside Start, with errors shown in the status label and a
 * message box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;

namespace SeldaRen
{
    /// <summary>
    /// Unlike the crop control, the file paths live in fields set by the dialogs, not in the text
    /// boxes.
    /// </summary>
    public class UcPdfEncrypt : UserControl
    {
        // ---- 加密 ----
        private TextBox txtInput, txtOutput;
        private TextBox txtOpenPwd, txtOwnerPwd;
        private CheckBox chkNoPrint, chkNoCopy, chkNoEdit;

        // ---- 解密 ----
        private TextBox txtOldPwd;

        // ---- 共用 ----
        private Button btnBrowseInput, btnBrowseOutput, btnStart;
        private RadioButton rbEncrypt, rbDecrypt;
        private ProgressBar progressBar;
        private Label lblStatus;

        /// <summary>
        /// Only PickInput and PickOutput set these, so a path typed into the text boxes is not used
        /// by Start.
        /// </summary>
        private string _inputFile = "";
        private string _outputFile = "";

        public UcPdfEncrypt()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;

            // ---- 标题栏 ----
            Panel pnlHeader = new Panel { Dock = DockStyle.Top, Height = 90, BackColor = Color.FromArgb(16, 124, 65) };
            Label lblTitle = new Label
            {
                Text = "🔐 PDF 加密 / 解密",
                Dock = DockStyle.Top, Height = 32,
                Font = new Font("Microsoft YaHei", 14, FontStyle.Bold),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(16, 0, 0, 0)
            };
            lblStatus = new Label
            {
                Text = "请选择 PDF 文件并设置密码",
                Dock = DockStyle.Bottom, Height = 24,
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(255, 255, 200),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(16, 0, 0, 0)
            };
            pnlHeader.Controls.Add(lblStatus);
            pnlHeader.Controls.Add(lblTitle);

            // ---- 主体 ----
            Panel pnlBody = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(248, 248, 248) };

            // Fixed left edge, label width, input width and a running row top stepped by rowH.
            int x = 20, labW = 80, inW = 260, y = 20;
            int rowH = 36;

            // 输入文件
            Label lblIn = new Label { Text = "PDF 文件：", Left = x, Top = y + 4, Width = labW };
            txtInput = new TextBox { Left = x + labW, Top = y, Width = inW };
            btnBrowseInput = new Button { Text = "浏览...", Left = x + labW + inW + 6, Top = y - 1, Width = 70, Height = 26 };
            pnlBody.Controls.Add(lblIn); pnlBody.Controls.Add(txtInput); pnlBody.Controls.Add(btnBrowseInput);
            y += rowH;

            // 模式
            rbEncrypt = new RadioButton { Text = "加密", Checked = true, Left = x, Top = y + 2, AutoSize = true };
            rbDecrypt  = new RadioButton { Text = "解密", Left = x + 80, Top = y + 2, AutoSize = true };
            pnlBody.Controls.Add(rbEncrypt); pnlBody.Controls.Add(rbDecrypt);
            y += rowH;

            // 加密参数
            Label lblOpen = new Label { Text = "打开密码：", Left = x, Top = y + 4, Width = labW };
            txtOpenPwd = new TextBox { Left = x + labW, Top = y, Width = inW, PasswordChar = '●' };
            pnlBody.Controls.Add(lblOpen); pnlBody.Controls.Add(txtOpenPwd);
            y += rowH;

            Label lblOwn = new Label { Text = "权限密码：", Left = x, Top = y + 4, Width = labW };
            txtOwnerPwd = new TextBox { Left = x + labW, Top = y, Width = inW, PasswordChar = '●' };
            pnlBody.Controls.Add(lblOwn); pnlBody.Controls.Add(txtOwnerPwd);
            y += rowH;

            chkNoPrint = new CheckBox { Text = "禁止打印", Left = x + labW, Top = y, AutoSize = true };
            chkNoCopy  = new CheckBox { Text = "禁止复制", Checked = true, Left = x + labW + 90, Top = y, AutoSize = true };
            chkNoEdit  = new CheckBox { Text = "禁止编辑", Left = x + labW + 180, Top = y, AutoSize = true };
            pnlBody.Controls.Add(chkNoPrint); pnlBody.Controls.Add(chkNoCopy); pnlBody.Controls.Add(chkNoEdit);
            y += rowH;

            // 解密参数
            Label lblOld = new Label { Text = "原密码：", Left = x, Top = y + 4, Width = labW };
            txtOldPwd = new TextBox { Left = x + labW, Top = y, Width = inW };
            pnlBody.Controls.Add(lblOld); pnlBody.Controls.Add(txtOldPwd);
            y += rowH;

            // 输出
            Label lblOut = new Label { Text = "输出文件：", Left = x, Top = y + 4, Width = labW };
            txtOutput = new TextBox { Left = x + labW, Top = y, Width = inW };
            btnBrowseOutput = new Button { Text = "浏览...", Left = x + labW + inW + 6, Top = y - 1, Width = 70, Height = 26 };
            pnlBody.Controls.Add(lblOut); pnlBody.Controls.Add(txtOutput); pnlBody.Controls.Add(btnBrowseOutput);
            y += rowH;

            // 开始按钮
            y += 6;
            btnStart = new Button { Text = "▶ 开始处理", Left = x + labW, Top = y, Width = 130, Height = 32,
                Font = new Font("Microsoft YaHei", 10, FontStyle.Bold),
                BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat };
            btnStart.FlatAppearance.BorderSize = 0;
            pnlBody.Controls.Add(btnStart);

            // ---- 底部进度 ----
            Panel pnlBot = new Panel { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.FromArgb(240, 240, 240) };
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            pnlBot.Controls.Add(progressBar);

            // The body is added first so the docked header and bottom panel take their edges
            // before it fills the rest.
            this.Controls.Add(pnlBody);
            this.Controls.Add(pnlBot);
            this.Controls.Add(pnlHeader);

            btnBrowseInput.Click  += (s, e) => PickInput();
            btnBrowseOutput.Click += (s, e) => PickOutput();
            btnStart.Click        += (s, e) => Start();
            // Switching mode fires CheckedChanged on both radio buttons, so SwitchMode runs twice;
            // it only sets enabled states and the label, so that is harmless.
            rbEncrypt.CheckedChanged  += (s, e) => SwitchMode();
            rbDecrypt.CheckedChanged  += (s, e) => SwitchMode();

            // Sets the initial enabled states to match the default encrypt mode.
            SwitchMode();
        }

        /// <summary>
        /// Enables the password and permission inputs in encrypt mode and only the old password box
        /// in decrypt mode, and shows the mode in the status label.
        /// </summary>
        private void SwitchMode()
        {
            bool isEnc = rbEncrypt.Checked;
            txtOpenPwd.Enabled  = isEnc;
            txtOwnerPwd.Enabled = isEnc;
            chkNoPrint.Enabled  = isEnc;
            chkNoCopy.Enabled  = isEnc;
            chkNoEdit.Enabled  = isEnc;
            txtOldPwd.Enabled = !isEnc;
            lblStatus.Text = isEnc ? "模式：加密" : "模式：解密";
        }

        private void PickInput()
        {
            using var dlg = new OpenFileDialog { Filter = "PDF 文件|*.pdf" };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _inputFile = dlg.FileName;
                txtInput.Text = _inputFile;
                // The suffix follows the mode at the time the file is picked; changing the mode
                // afterwards does not rename the suggested output.
                string suffix = rbEncrypt.Checked ? "_加密" : "_解密";
                // For C:\docs\a.pdf in encrypt mode this suggests C:\docs\a_加密.pdf next to the
                // input.
                _outputFile = Path.Combine(Path.GetDirectoryName(_inputFile), Path.GetFileNameWithoutExtension(_inputFile) + suffix + ".pdf");
                txtOutput.Text = _outputFile;
            }
        }

        private void PickOutput()
        {
            // Pre-fills only the file name from the current output path; picking a file replaces
            // both the field and the text box.
            using var dlg = new SaveFileDialog { Filter = "PDF 文件|*.pdf", FileName = Path.GetFileName(_outputFile) };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _outputFile = dlg.FileName;
                txtOutput.Text = _outputFile;
            }
        }

        private void Start()
        {
            // Checks the field rather than the text box, so the file must have been picked through
            // the dialog.
            if (string.IsNullOrEmpty(_inputFile) || !File.Exists(_inputFile))
            {
                MessageBox.Show("请先选择 PDF 文件！");
                return;
            }
            if (string.IsNullOrEmpty(_outputFile))
            {
                MessageBox.Show("请指定输出文件！");
                return;
            }

            // 加密必须至少有一个密码
            if (rbEncrypt.Checked)
            {
                string open = txtOpenPwd.Text;
                string owner = txtOwnerPwd.Text;
                // Encryption is refused when both passwords are empty; one of them is enough.
                if (string.IsNullOrEmpty(open) && string.IsNullOrEmpty(owner))
                {
                    MessageBox.Show("加密时【打开密码】或【权限密码】至少填一个！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // The progress bar and disabled button are restored in the finally block whatever the
            // outcome.
            progressBar.Visible = true;
            progressBar.MarqueeAnimationSpeed = 30;
            btnStart.Enabled = false;

            try
            {
                // Runs on the UI thread, so the form does not respond until the chosen method
                // returns.
                if (rbEncrypt.Checked) DoEncrypt();
                else                   DoDecrypt();
                lblStatus.Text = "处理完成！";
                MessageBox.Show("处理完成！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                lblStatus.Text = "处理失败：" + ex.Message;
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                progressBar.Visible = false;
                btnStart.Enabled = true;
            }
        }

        /// <summary>
        /// Copies every page into a new document, applies the passwords and permissions, and saves
        /// it to the output path.
        /// </summary>
        private void DoEncrypt()
        {
            // Import mode is what lets pages be added into another PdfDocument; the source file is
            // left unchanged.
            var doc = PdfReader.Open(_inputFile, PdfDocumentOpenMode.Import);
            var outputDoc = new PdfDocument();

            for (int i = 0; i < doc.PageCount; i++)
                outputDoc.AddPage(doc.Pages[i]);

            // Selects PDFsharp's 128-bit V2 standard encryption for the new document.
            outputDoc.SecurityHandler.SetEncryption(PdfDefaultEncryption.V2With128Bits);

            string openPwd  = txtOpenPwd.Text;
            string ownerPwd = txtOwnerPwd.Text;

            outputDoc.SecuritySettings.UserPassword  = openPwd;
            // An empty owner password falls back to the open password; with an empty open password
            // and an owner password set, the copy opens without a password while the permission
            // flags still apply.
            outputDoc.SecuritySettings.OwnerPassword = string.IsNullOrEmpty(ownerPwd) ? openPwd : ownerPwd;

            // Each checked box turns the matching permission off, e.g. the default checked "no
            // copy" box sets PermitExtractContent to false.
            outputDoc.SecuritySettings.PermitPrint           = !chkNoPrint.Checked;
            outputDoc.SecuritySettings.PermitExtractContent  = !chkNoCopy.Checked;
            outputDoc.SecuritySettings.PermitModifyDocument  = !chkNoEdit.Checked;

            outputDoc.Save(_outputFile);
        }

        /// <summary>
        /// Opens the source with the given password, or without one when the box is empty, and
        /// writes it back without encryption to the output path.
        /// </summary>
        private void DoDecrypt()
        {
            string pwd = txtOldPwd.Text;

            // A wrong or missing password makes PdfReader.Open throw, which Start catches and
            // shows as a failure.
            using var doc = string.IsNullOrEmpty(pwd)
                ? PdfReader.Open(_inputFile, PdfDocumentOpenMode.Modify)
                : PdfReader.Open(_inputFile, pwd, PdfDocumentOpenMode.Modify);

            // Turning encryption off makes the saved copy unencrypted.
            doc.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
            doc.Save(_outputFile);
        }
    }
}
