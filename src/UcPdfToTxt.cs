/*
 * Extracts the text layer of a PDF with PdfPig and saves it as a UTF-8 .txt file, with a preview
 * on screen. Choosing or typing an input path runs a preview of at most 20 pages on the UI thread.
 * Start copies the paths and checkbox states, then runs the full extraction on a background task
 * and returns results to the UI through Invoke. Both the preview and the full run use ExtractText,
 * which marks pages with no visible text as scanned. The OCR button starts disabled.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace SeldaRen
{
    /// <summary>
    /// PDF → TXT（使用 PdfPig 提取文本型 PDF 的纯文字）。
    /// 注：扫描件 / 图片型 PDF 无文字层，无法提取（需 OCR，标记为「即将支持」）。
    /// </summary>
    public class UcPdfToTxt : UserControl
    {
        private Panel panelHeader;
        private Label lblTitle, lblDesc, lblStatus;
        private TextBox txtInput, txtOutput;
        private Button btnBrowseInput, btnBrowseOutput, btnStart, btnOcr;
        private CheckBox chkPageMark, chkScanWarn;   // 是否添加分页标题、扫描件告警
        private TextBox txtPreview;
        private Panel panelFooter;
        private ProgressBar progressBar;

        private string _inputFile = "";
        private string _outputFile = "";

        public UcPdfToTxt()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            this.Font = new Font("Microsoft YaHei", 9f);

            panelHeader = new Panel { Dock = DockStyle.Top, Height = 96, BackColor = Color.FromArgb(16, 124, 65) };
            lblTitle = new Label { Text = "📄 PDF 转 TXT", Dock = DockStyle.Top, Height = 34, Font = new Font("Microsoft YaHei", 15f, FontStyle.Bold), ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(18, 0, 0, 0) };
            lblDesc = new Label { Text = "提取 PDF 中的纯文字内容保存为 .txt。仅支持【文本型 PDF】（文字可选中）；扫描件 / 图片型 PDF 无法提取，请使用 OCR 功能。", Dock = DockStyle.Top, Height = 40, Font = new Font("Microsoft YaHei", 9f), ForeColor = Color.FromArgb(225, 255, 225), TextAlign = ContentAlignment.TopLeft, Padding = new Padding(18, 2, 18, 2) };
            lblStatus = new Label { Text = "请选择 PDF 文件...", Dock = DockStyle.Bottom, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(18, 0, 0, 0) };
            panelHeader.Controls.Add(lblStatus);
            panelHeader.Controls.Add(lblDesc);
            panelHeader.Controls.Add(lblTitle);

            Panel panelLeft = new Panel { Dock = DockStyle.Left, Width = 380, Padding = new Padding(14, 12, 14, 12), BackColor = Color.FromArgb(248, 248, 248) };

            int y = 12, gap = 44;
            panelLeft.Controls.Add(new Label { Text = "PDF 文件：", Left = 4, Top = y + 4, AutoSize = true, Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold) });
            txtInput = new TextBox { Left = 4, Top = y + 24, Width = 260, Height = 24 };
            btnBrowseInput = MakeBtn("浏览...", 270, y + 23, 78);
            panelLeft.Controls.Add(txtInput);
            panelLeft.Controls.Add(btnBrowseInput);
            y += gap;

            panelLeft.Controls.Add(new Label { Text = "输出 TXT：", Left = 4, Top = y + 4, AutoSize = true, Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold) });
            txtOutput = new TextBox { Left = 4, Top = y + 24, Width = 260, Height = 24 };
            btnBrowseOutput = MakeBtn("浏览...", 270, y + 23, 78);
            panelLeft.Controls.Add(txtOutput);
            panelLeft.Controls.Add(btnBrowseOutput);
            y += gap;

            chkPageMark = new CheckBox { Text = "每页添加分页标题（--- 第 N 页 ---）", Left = 4, Top = y, Width = 340, Checked = true, AutoSize = true };
            panelLeft.Controls.Add(chkPageMark);
            y += 28;
            chkScanWarn = new CheckBox { Text = "扫描件在结果中标注提示（否则跳过）", Left = 4, Top = y, Width = 340, Checked = true, AutoSize = true };
            panelLeft.Controls.Add(chkScanWarn);
            y += 40;

            btnStart = new Button { Text = "▶ 开始提取", Left = 4, Top = y, Width = 340, Height = 34, Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.FromArgb(220, 80, 60), FlatStyle = FlatStyle.Flat };
            btnStart.FlatAppearance.BorderSize = 0;
            panelLeft.Controls.Add(btnStart);
            y += 44;

            btnOcr = new Button { Text = "🔍 OCR 识别 PDF（即将支持）", Left = 4, Top = y, Width = 340, Height = 34, Font = new Font("Microsoft YaHei", 10f, FontStyle.Bold), ForeColor = Color.FromArgb(120, 120, 120), BackColor = Color.FromArgb(225, 225, 225), FlatStyle = FlatStyle.Flat, Enabled = false, Cursor = Cursors.No };
            btnOcr.FlatAppearance.BorderSize = 0;
            panelLeft.Controls.Add(btnOcr);
            y += 44;

            Label lblOcrTip = new Label
            {
                Text = "OCR 用于扫描件 / 图片型 PDF 的文字识别，\n后续版本将集成免费开源引擎（Tesseract / PaddleOCR）。",
                Left = 4,
                Top = y,
                Width = 340,
                Height = 34,
                ForeColor = Color.FromArgb(130, 130, 130),
                Font = new Font("Microsoft YaHei", 8.5f)
            };
            panelLeft.Controls.Add(lblOcrTip);

            Panel panelRight = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12, 12, 14, 12), BackColor = Color.White };
            Label lblPreviewTitle = new Label { Text = "提取预览", Dock = DockStyle.Top, Height = 26, Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60) };
            txtPreview = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Consolas", 9.5f), BackColor = Color.FromArgb(250, 250, 250), ForeColor = Color.FromArgb(50, 50, 50), Text = "提取结果将显示在这里..." };
            panelRight.Controls.Add(txtPreview);
            panelRight.Controls.Add(lblPreviewTitle);

            panelFooter = new Panel { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.FromArgb(240, 240, 240) };
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            panelFooter.Controls.Add(progressBar);

            this.Controls.Add(panelRight);
            this.Controls.Add(panelLeft);
            this.Controls.Add(panelFooter);
            this.Controls.Add(panelHeader);

            btnBrowseInput.Click += (s, e) => PickInput();
            btnBrowseOutput.Click += (s, e) => PickOutput();
            btnStart.Click += (s, e) => Start();
            btnOcr.Click += (s, e) => ShowOcrTip();
            // The boxes can be typed into as well as filled by the browse buttons, so each edit
            // becomes the path that the preview and Start use.
            txtInput.TextChanged += (s, e) => { _inputFile = txtInput.Text; UpdatePreview(); };
            txtOutput.TextChanged += (s, e) => _outputFile = txtOutput.Text;
        }

        private Button MakeBtn(string text, int left, int top, int width)
        {
            Button btn = new Button { Text = text, Left = left, Top = top, Width = width, Height = 26, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f) };
            btn.FlatAppearance.BorderSize = 0;
            return btn;
        }

        private void ShowOcrTip()
        {
            MessageBox.Show("OCR 识别 PDF 功能即将支持。\n\n用途：处理扫描件 / 图片型 PDF（无可选中文字）。\n计划集成免费开源引擎：Tesseract / PaddleOCR。", "即将支持", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void PickInput()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "PDF 文件|*.pdf";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _inputFile = ofd.FileName;
                    txtInput.Text = _inputFile;
                    // The output defaults to the input's folder with a suffix, so C:\docs\a.pdf
                    // becomes C:\docs\a_提取.txt.
                    _outputFile = Path.Combine(Path.GetDirectoryName(_inputFile), Path.GetFileNameWithoutExtension(_inputFile) + "_提取.txt");
                    txtOutput.Text = _outputFile;
                    UpdatePreview();
                }
            }
        }

        private void PickOutput()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "TXT 文件|*.txt";
                // Only the file name of the current output is pre-filled; the dialog picks the
                // folder itself.
                sfd.FileName = Path.GetFileName(_outputFile);
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    _outputFile = sfd.FileName;
                    txtOutput.Text = _outputFile;
                }
            }
        }

        private void UpdatePreview()
        {
            // A missing or half-typed path restores the placeholder instead of raising an error,
            // since this runs on every keystroke in the input box.
            if (string.IsNullOrEmpty(_inputFile) || !File.Exists(_inputFile))
            {
                txtPreview.Text = "提取结果将显示在这里...";
                return;
            }
            try
            {
                // The preview relies on the default arguments, so page titles and scan notes
                // always appear here whatever the checkboxes say.
                var text = ExtractText(_inputFile, 20, true);
                txtPreview.Text = text + "\n\n...（预览仅显示前 20 页，完整内容以输出文件为准）";
            }
            catch (Exception ex)
            {
                txtPreview.Text = "无法预览：" + ex.Message;
            }
        }

        private void Start()
        {
            if (string.IsNullOrEmpty(_inputFile) || !File.Exists(_inputFile)) { MessageBox.Show("请先选择 PDF 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            if (string.IsNullOrEmpty(_outputFile)) { MessageBox.Show("请指定输出 TXT 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }

            // The marquee only moves once its speed is non-zero. Disabling Start keeps a second
            // run from overlapping this one.
            progressBar.Visible = true; progressBar.MarqueeAnimationSpeed = 30; btnStart.Enabled = false; lblStatus.Text = "正在提取...";

            // These values are read here on the UI thread because the worker below must not touch
            // the controls.
            var input = _inputFile;
            var output = _outputFile;
            var pageMark = chkPageMark.Checked;
            var scanWarn = chkScanWarn.Checked;

            Task.Run(() =>
            {
                try
                {
                    string text = ExtractText(input, int.MaxValue, false, pageMark, scanWarn);
                    File.WriteAllText(output, text, Encoding.UTF8);

                    this.Invoke((MethodInvoker)delegate
                    {
                        // The preview box is capped at 50000 characters. The written file and the
                        // character count in the status line still cover the full text.
                        txtPreview.Text = text.Length > 50000 ? text.Substring(0, 50000) + "\n\n...（文件较大，仅显示前 50000 字符）" : text;
                        lblStatus.Text = "提取完成！共 " + text.Length + " 字符";
                        MessageBox.Show("提取完成！\n\n输出文件：\n" + output, "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    });
                }
                catch (Exception ex)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        lblStatus.Text = "提取失败：" + ex.Message;
                        MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                }
                finally
                {
                    // This runs after both success and failure, so Start is always enabled again.
                    this.Invoke((MethodInvoker)delegate
                    {
                        progressBar.Visible = false; btnStart.Enabled = true;
                    });
                }
            });
        }

        /// <summary>从 PDF 每页提取文本（按阅读顺序）。pageMark = 是否添加「--- 第 N 页 ---」分页标题。</summary>
        private string ExtractText(string path, int maxPages, bool preview, bool pageMark = true, bool scanWarn = true)
        {
            StringBuilder sb = new StringBuilder();
            using (PdfDocument doc = PdfDocument.Open(path, null))
            {
                int pages = doc.NumberOfPages;
                // The full run passes int.MaxValue, so it reads every page. The preview passes 20,
                // so a 5-page file shows 5 pages and a 50-page file shows 20.
                int limit = Math.Min(pages, maxPages);
                bool anyScan = false;
                // PdfPig numbers pages from 1, so the loop runs from 1 to limit inclusive.
                for (int i = 1; i <= limit; i++)
                {
                    var page = doc.GetPage(i);
                    // 优先按阅读顺序（段落/行/词顺序），退化到原始文本
                    string txt = ContentOrderTextExtractor.GetText(page);
                    // If content-order extraction yields only whitespace, the page's raw text is
                    // tried next.
                    if (string.IsNullOrWhiteSpace(txt))
                        txt = page.Text;

                    // A page whose two extractions are both blank or whitespace is treated as
                    // having no text layer.
                    if (string.IsNullOrWhiteSpace(txt))
                    {
                        if (scanWarn)
                        {
                            // The warning header is written only once. If pages 3 and 7 are blank,
                            // the output gets one header followed by lines for page 3 and page 7.
                            if (!anyScan)
                            {
                                sb.AppendLine("⚠ 检测到扫描件 / 图片型 PDF，以下页面无文字层，无法提取：");
                                anyScan = true;
                            }
                            sb.AppendLine(string.Format("  第 {0} 页", i));
                        }
                        // With scanWarn off, blank pages leave nothing in the output.
                        continue;
                    }

                    // The title shows the document's total page count even in the preview, so page
                    // 2 of a 50-page file reads "--- 第 2 / 50 页 ---".
                    if (pageMark) sb.AppendLine(string.Format("--- 第 {0} / {1} 页 ---", i, pages));
                    sb.AppendLine(txt.TrimEnd());
                    sb.AppendLine();
                }
                // The OCR tip is added once, after all pages, and only if a blank page was
                // reported.
                if (anyScan && scanWarn)
                {
                    sb.AppendLine();
                    sb.AppendLine("💡 建议：扫描件请使用 OCR 工具（Tesseract / PaddleOCR）识别后再提取。");
                }
            }
            return sb.ToString();
        }
    }
}
