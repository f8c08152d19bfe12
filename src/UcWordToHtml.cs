/*
 * Builds a Windows Forms panel that turns a .docx file into an HTML file using the Mammoth
 * DocumentConverter. The user picks a source file and an output path through file dialogs. Picking
 * the source also fills in a default output path beside it. The run button validates both paths,
 * then converts and writes the file on a background task while the buttons are disabled.
 * Afterwards it reports success or the exception message. A UI-thread timer then hides the
 * progress bar and resets the status line two seconds later.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mammoth;

namespace SeldaRen
{
    public class UcWordToHtml : UserControl
    {
        /// <summary>
        /// Every child control is created and positioned in code by BuildLayout, not by
        /// designer-generated code.
        /// </summary>
        public UcWordToHtml()
        {
            BuildLayout();
        }

        private void BuildLayout()
        {
            // 窗体样式
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            const int PADDING = 24;
            // PADDING is the left margin and CONTENT_WIDTH the width of each full-width row. The
            // run button is centred in PADDING * 2 + CONTENT_WIDTH, e.g. (700 + 48 - 220) / 2 =
            // 264.
            const int CONTENT_WIDTH = 700;

            // ── 说明 ──
            lblDesc = new Label
            {
                Left = PADDING, Top = 18, Width = CONTENT_WIDTH, Height = 60,
                Font = new Font("Microsoft YaHei", 9.5f),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "🌐 原生 Word 导出的 HTML 充满 mso-* 垃圾代码，CMS/博客直接用会错乱。\r\n" +
                       "本工具基于 Mammoth 引擎，输出语义化干净 HTML（h1-h6/p/ul/ol/table），图片内嵌为 base64。仅支持 .docx 文件。"
            };
            // Each later row's Top is taken from the Bottom of the control above it, so changing a
            // height or gap here shifts every row below.
            this.Controls.Add(lblDesc);

            // ── 原始文档选择面板 ──
            pnlSource = new Panel
            {
                Left = PADDING, Top = lblDesc.Bottom + 12, Width = CONTENT_WIDTH, Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            // Coordinates of the caption, text box and button are relative to their panel, not to
            // this control.
            lblSourceCaption = new Label
            {
                Left = 12, Top = 16, Width = 72, Height = 24,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "Word 文件：",
                TextAlign = ContentAlignment.MiddleLeft
            };

            // The path box is read-only, so its text changes only through the browse dialogs.
            txtSource = new TextBox
            {
                Left = 86, Top = 14, Width = 460, Height = 26,
                Font = new Font("Microsoft YaHei", 9f),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ReadOnly = true
            };

            btnBrowseSource = new Button
            {
                Left = 558, Top = 13, Width = 120, Height = 28,
                Text = "📂 选择文件...",
                Font = new Font("Microsoft YaHei", 9f),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            // With a flat style and zero border, only the back colour shows as the button's frame.
            btnBrowseSource.FlatAppearance.BorderSize = 0;
            btnBrowseSource.Click += BtnBrowseSource_Click;

            pnlSource.Controls.AddRange(new Control[] { lblSourceCaption, txtSource, btnBrowseSource });
            this.Controls.Add(pnlSource);

            // ── 输出路径选择面板 ──
            pnlOutput = new Panel
            {
                Left = PADDING, Top = pnlSource.Bottom + 10, Width = CONTENT_WIDTH, Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblOutputCaption = new Label
            {
                Left = 12, Top = 16, Width = 72, Height = 24,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "保存位置：",
                TextAlign = ContentAlignment.MiddleLeft
            };

            txtOutput = new TextBox
            {
                Left = 86, Top = 14, Width = 460, Height = 26,
                Font = new Font("Microsoft YaHei", 9f),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ReadOnly = true
            };

            btnBrowseOutput = new Button
            {
                Left = 558, Top = 13, Width = 120, Height = 28,
                Text = "📁 选择位置...",
                Font = new Font("Microsoft YaHei", 9f),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowseOutput.FlatAppearance.BorderSize = 0;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;

            pnlOutput.Controls.AddRange(new Control[] { lblOutputCaption, txtOutput, btnBrowseOutput });
            this.Controls.Add(pnlOutput);

            // ── 操作按钮 ──
            btnExecute = new Button
            {
                Left = (CONTENT_WIDTH + (PADDING * 2) - 220) / 2, Top = pnlOutput.Bottom + 18, Width = 220, Height = 44,
                Text = "🚀 开始转换",
                Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnExecute.FlatAppearance.BorderSize = 0;
            btnExecute.Click += BtnExecute_Click;
            this.Controls.Add(btnExecute);

            // ── 状态信息 ──
            lblInfo = new Label
            {
                Left = PADDING, Top = btnExecute.Bottom + 10, Width = CONTENT_WIDTH, Height = 24,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(102, 102, 102),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "选择 .docx 文件后点击按钮开始转换"
            };
            this.Controls.Add(lblInfo);

            // ── 进度条 ──
            progressBar = new ProgressBar
            {
                Left = PADDING, Top = lblInfo.Bottom + 4, Width = CONTENT_WIDTH, Height = 22,
                Minimum = 0, Maximum = 100, Value = 0,
                Style = ProgressBarStyle.Continuous,
                Visible = false
            };
            this.Controls.Add(progressBar);

            // ── 状态文字 ──
            lblStatus = new Label
            {
                Left = PADDING, Top = progressBar.Bottom + 4, Width = CONTENT_WIDTH, Height = 20,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "就绪"
            };
            this.Controls.Add(lblStatus);

            // ── 进度条隐藏定时器 ──
            hideTimer = new Timer { Interval = 2000 };
            // Runs on the UI thread because this is a Windows Forms timer. It restores the idle
            // look after a success or a failure.
            hideTimer.Tick += (s, e) =>
            {
                // Stopping inside the handler makes each Start a single two-second delay rather
                // than a repeating tick.
                hideTimer.Stop();
                progressBar.Visible = false;
                progressBar.Value = 0;
                lblStatus.Text = "就绪";
                lblStatus.ForeColor = Color.FromArgb(150, 150, 150);
            };
        }

        private void BtnBrowseSource_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog
            {
                Filter = "Word 文档 (*.docx)|*.docx",
                Title = "选择要转换的 Word 文件"
            })
            {
                // The dialog opens on the previous choice only while that file still exists.
                if (!string.IsNullOrEmpty(txtSource.Text) && File.Exists(txtSource.Text))
                    dialog.FileName = txtSource.Text;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    txtSource.Text = dialog.FileName;
                    // The default output sits beside the source with an .html extension, e.g.
                    // C:\docs\report.docx gives C:\docs\report.html. This overwrites any output
                    // path chosen earlier.
                    txtOutput.Text = Path.Combine(Path.GetDirectoryName(dialog.FileName),
                                               Path.GetFileNameWithoutExtension(dialog.FileName) + ".html");
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始转换";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            // Only the file name of the current output path is suggested.
            using (var dialog = new SaveFileDialog
            {
                Filter = "HTML 文件 (*.html)|*.html",
                Title = "选择 HTML 保存位置",
                FileName = Path.GetFileName(txtOutput.Text)
            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    txtOutput.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// async void is used because this is an event handler. The awaited work runs off the UI
        /// thread, and the code after the await resumes on the UI thread.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // The source must be non-blank and exist at click time. The output only needs to be
            // non-blank, since its folder is created later if missing.
            if (string.IsNullOrWhiteSpace(txtSource.Text) || !File.Exists(txtSource.Text))
            {
                MessageBox.Show("请先选择有效的 .docx 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                MessageBox.Show("请选择 HTML 保存位置！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The paths are copied into locals so the background task never reads the TextBox
            // controls from another thread.
            string srcPath = txtSource.Text;
            string outPath = txtOutput.Text;

            // 初始化进度条
            progressBar.Value = 0;
            progressBar.Visible = true;
            // This cancels a pending hide from an earlier run, which would otherwise hide the bar
            // and reset the status in the middle of this conversion.
            hideTimer.Stop();

            // 禁用界面交互
            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在转换...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
            lblStatus.Text = "正在转换：" + Path.GetFileName(srcPath);

            try
            {
                // Conversion, folder creation and the write all run on a thread-pool thread. Any
                // exception from them is rethrown at this await and handled by the catch below.
                await Task.Run(() =>
                {
                    var converter = new DocumentConverter();
                    // result.Value holds the generated HTML string.
                    var result = converter.ConvertToHtml(srcPath);

                    // 确保输出目录存在
                    string outDir = Path.GetDirectoryName(outPath);
                    // GetDirectoryName returns an empty string for a bare file name, so no folder
                    // is created in that case. CreateDirectory also creates any missing parent
                    // folders.
                    if (!string.IsNullOrEmpty(outDir) && !Directory.Exists(outDir))
                        Directory.CreateDirectory(outDir);

                    // Encoding.UTF8 writes a byte order mark at the start of the file. An existing
                    // file at outPath is replaced.
                    File.WriteAllText(outPath, result.Value, Encoding.UTF8);
                });

                // 成功
                progressBar.Value = 100;
                // The bar is never advanced between 0 and 100. It jumps to full only after the
                // write has finished.
                lblInfo.Text = "✅ 转换完成！";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = "已保存 → " + outPath;
                lblStatus.ForeColor = Color.FromArgb(16, 124, 65);

                // 2秒后隐藏进度条
                hideTimer.Start();
            }
            catch (Exception ex)
            {
                // A failure leaves the bar at 0 and shows the exception message in the status line
                // until the timer resets it.
                lblInfo.Text = "❌ 转换失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                hideTimer.Start();
            }
            finally
            {
                // This runs on success and failure alike, so the buttons are always re-enabled
                // after a run.
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// While loading is true, all three buttons are disabled, so no second conversion can start
        /// and neither path can change. The read-only text boxes need no change.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            btnBrowseSource.Enabled = !loading;
            btnBrowseOutput.Enabled = !loading;
            btnExecute.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Releases the components container when it exists, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件初始化
        /// <summary>
        /// Stays null unless InitializeComponent has run; Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion

        #region 控件声明
        private Label lblDesc;
        private Panel pnlSource;
        private Label lblSourceCaption;
        private TextBox txtSource;
        private Button btnBrowseSource;
        private Panel pnlOutput;
        private Label lblOutputCaption;
        private TextBox txtOutput;
        private Button btnBrowseOutput;
        private Button btnExecute;
        private Label lblInfo;
        private ProgressBar progressBar;
        private Label lblStatus;
        private Timer hideTimer;
        #endregion
    }
}
