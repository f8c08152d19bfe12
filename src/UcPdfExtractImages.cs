/*
 * Lets the user pick a PDF and an output folder, then saves the images embedded in its pages as
 * PNG or JPEG files and previews one of them. BuildUI lays out the panels and wires the buttons,
 * and PickInput also proposes an output folder next to the PDF. Start checks the inputs, copies
 * the control values and runs Extract on a worker task, which opens the document with PdfPig and
 * writes one file per accepted image. Results, errors and the final re-enabling of the Start
 * button are marshalled back to the UI thread with Invoke, and only after success does it enable
 * the folder button and call LoadPreview.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using UglyToad.PdfPig;

namespace SeldaRen
{
    /// <summary>
    /// Docks to fill its parent; apart from its child controls it keeps no state, so each run reads
    /// its settings afresh from them.
    /// </summary>
    public class UcPdfExtractImages : UserControl
    {
        private TextBox txtInput;
        private TextBox txtOutput;
        private Button btnBrowseInput;
        private Button btnBrowseOutput;
        private Button btnStart;
        private Button btnOpenFolder;
        /// <summary>
        /// Read only in Start: PNG and JPEG choose which encodings Extract may write, skip drops
        /// results under 4096 bytes, and overwrite lets existing output files be replaced.
        /// </summary>
        private CheckBox chkPng, chkJpg, chkSkip, chkOverwrite;
        /// <summary>
        /// Marquee style, so it shows activity but no percentage; Start gives it speed and the
        /// finally block in Start hides it again.
        /// </summary>
        private ProgressBar progressBar;
        /// <summary>
        /// Sits in the green header under the title and doubles as the result line: Start replaces
        /// its hint text with the image count or the error message.
        /// </summary>
        private Label lblStatus;
        private PictureBox picPreview;
        private Label lblPreviewInfo;

        public UcPdfExtractImages()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            BuildUI();
        }

        private void BuildUI()
        {
            // 标题
            Panel pnlHeader = new Panel { Dock = DockStyle.Top, Height = 90, BackColor = Color.FromArgb(16, 124, 65) };
            pnlHeader.Controls.Add(new Label
            {
                Text = "🖼️ PDF 提取图片（一键抠图）",
                Dock = DockStyle.Top, Height = 32,
                Font = new Font("Microsoft YaHei", 14, FontStyle.Bold),
                ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(16, 0, 0, 0)
            });
            lblStatus = new Label
            {
                Text = "仅支持文本型 PDF 内嵌图片；扫描件无法提取。",
                Dock = DockStyle.Bottom, Height = 24,
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(16, 0, 0, 0)
            };
            pnlHeader.Controls.Add(lblStatus);

            // 主体
            Panel pnlMain = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(248, 248, 248) };

            // lx is the label column, tbw the label width, tbx the text box width and rh the row
            // step; e.g. a text box starts at 20 + 80 = 100 and its browse button at 20 + 80 + 240
            // + 6 = 346, just right of the 240 px box.
            int lx = 20, tbw = 80, tbx = 240, y = 20, rh = 32;

            pnlMain.Controls.Add(new Label { Text = "PDF 文件：", Left = lx, Top = y + 4, Width = tbw });
            txtInput = new TextBox { Left = lx + tbw, Top = y, Width = tbx };
            btnBrowseInput = new Button { Text = "浏览...", Left = lx + tbw + tbx + 6, Top = y - 1, Width = 68, Height = 26 };
            pnlMain.Controls.Add(txtInput); pnlMain.Controls.Add(btnBrowseInput);
            y += rh;

            pnlMain.Controls.Add(new Label { Text = "输出文件夹：", Left = lx, Top = y + 4, Width = tbw });
            txtOutput = new TextBox { Left = lx + tbw, Top = y, Width = tbx };
            btnBrowseOutput = new Button { Text = "浏览...", Left = lx + tbw + tbx + 6, Top = y - 1, Width = 68, Height = 26 };
            pnlMain.Controls.Add(txtOutput); pnlMain.Controls.Add(btnBrowseOutput);
            y += rh;

            // 格式
            pnlMain.Controls.Add(new Label { Text = "提取格式：", Left = lx, Top = y + 4, Width = tbw });
            chkPng = new CheckBox { Text = "PNG", Left = lx + tbw, Top = y + 2, Width = 60, Checked = true };
            chkJpg = new CheckBox { Text = "JPEG", Left = lx + tbw + 70, Top = y + 2, Width = 70, Checked = true };
            pnlMain.Controls.Add(chkPng); pnlMain.Controls.Add(chkJpg);
            y += rh;

            // The 4 KB limit is applied in Extract to the encoded byte count of each image, not to
            // its pixel size.
            chkSkip = new CheckBox { Text = "跳过小图标（<4KB）", Left = lx + tbw, Top = y, Width = 200, Checked = true };
            pnlMain.Controls.Add(chkSkip);
            y += 26;
            chkOverwrite = new CheckBox { Text = "覆盖已存在文件", Left = lx + tbw, Top = y, Width = 200, Checked = false };
            pnlMain.Controls.Add(chkOverwrite);
            y += 34;

            btnStart = new Button
            {
                Text = "▶ 开始提取",
                Left = lx + tbw, Top = y, Width = 140, Height = 34,
                Font = new Font("Microsoft YaHei", 10, FontStyle.Bold),
                BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, FlatStyle = FlatStyle.Flat
            };
            btnStart.FlatAppearance.BorderSize = 0;
            pnlMain.Controls.Add(btnStart);
            y += 42;

            // Starts disabled and is enabled only after a successful run; a later failed run does
            // not disable it again.
            btnOpenFolder = new Button
            {
                Text = "📂 打开输出文件夹",
                Left = lx + tbw, Top = y, Width = 160, Height = 30, Enabled = false
            };
            pnlMain.Controls.Add(btnOpenFolder);

            // 右侧预览
            Panel pnlRight = new Panel { Dock = DockStyle.Right, Width = 280, BackColor = Color.White, Padding = new Padding(10) };
            picPreview = new PictureBox
            {
                Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom,
                BorderStyle = BorderStyle.FixedSingle, BackColor = Color.FromArgb(240, 240, 240)
            };
            lblPreviewInfo = new Label
            {
                Dock = DockStyle.Bottom, Height = 26,
                Text = "预览：提取成功后显示第一张",
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Microsoft YaHei", 9), ForeColor = Color.Gray
            };
            pnlRight.Controls.Add(picPreview);
            pnlRight.Controls.Add(lblPreviewInfo);

            // 进度条
            Panel pnlBottom = new Panel { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.FromArgb(240, 240, 240) };
            // Speed 0 keeps the marquee still while hidden; Start sets it to 30 when a run begins.
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            pnlBottom.Controls.Add(progressBar);

            // The fill panel is added first so that, with WinForms docking laid out from the
            // last-added control backwards, the header, bottom bar and right preview take their
            // edges before it fills what is left.
            this.Controls.Add(pnlMain);
            this.Controls.Add(pnlRight);
            this.Controls.Add(pnlBottom);
            this.Controls.Add(pnlHeader);

            // 事件
            btnBrowseInput.Click += (s, e) => PickInput();
            btnBrowseOutput.Click += (s, e) => PickOutput();
            btnStart.Click += (s, e) => Start();
            btnOpenFolder.Click += (s, e) => OpenFolder();
        }

        private void PickInput()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "PDF 文件|*.pdf";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    txtInput.Text = dlg.FileName;
                    // Proposes a sibling folder named after the file, e.g. C:\docs\report.pdf
                    // gives C:\docs\report_images; this replaces any folder chosen earlier.
                    txtOutput.Text = Path.Combine(Path.GetDirectoryName(dlg.FileName), Path.GetFileNameWithoutExtension(dlg.FileName) + "_images");
                }
            }
        }

        private void PickOutput()
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // Opens the dialog at the current output path, usually the one PickInput proposed.
                dlg.SelectedPath = txtOutput.Text;
                if (dlg.ShowDialog() == DialogResult.OK) txtOutput.Text = dlg.SelectedPath;
            }
        }

        private void OpenFolder()
        {
            string folder = txtOutput.Text;
            // A folder that does not exist yet is ignored without a message; UseShellExecute lets
            // the shell open the directory in its file browser instead of trying to run it.
            if (!Directory.Exists(folder)) return;
            try { Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true }); }
            catch (Exception ex) { MessageBox.Show("无法打开文件夹：\n" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        private void Start()
        {
            // Checks stop at the first failure; the output path is only checked for emptiness, and
            // a bad path surfaces later when CreateDirectory throws on the worker.
            if (!File.Exists(txtInput.Text)) { MessageBox.Show("请选择 PDF 文件"); return; }
            if (string.IsNullOrEmpty(txtOutput.Text)) { MessageBox.Show("请选择输出文件夹"); return; }
            if (!chkPng.Checked && !chkJpg.Checked) { MessageBox.Show("至少勾选一种格式"); return; }

            // Disabling Start keeps a second run from beginning while this one is still on the
            // worker.
            btnStart.Enabled = false; progressBar.Visible = true; progressBar.MarqueeAnimationSpeed = 30;
            // The text boxes and check boxes are read here on the UI thread, so edits made while
            // extracting do not reach this run.
            string pdf = txtInput.Text, outDir = txtOutput.Text;
            bool png = chkPng.Checked, jpg = chkJpg.Checked, skip = chkSkip.Checked, overwrite = chkOverwrite.Checked;

            // The PDF parsing and file writes run on a thread-pool thread so the window stays
            // responsive; controls are touched from here only through Invoke.
            Task.Run(() =>
            {
                try
                {
                    // CreateDirectory does nothing if the folder already exists, so running again
                    // into the same folder works; a bad path fails here and is reported below.
                    Directory.CreateDirectory(outDir);
                    int n = Extract(pdf, outDir, png, jpg, skip, overwrite);
                    // Invoke blocks the worker until this UI delegate, including the modal message
                    // box, has returned.
                    this.Invoke(new Action(() =>
                    {
                        lblStatus.Text = "✅ 完成，共提取 " + n + " 张图片";
                        MessageBox.Show("提取完成！共 " + n + " 张", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        btnOpenFolder.Enabled = true;
                        // Runs on the UI thread because it reads txtOutput and sets picPreview
                        // directly.
                        LoadPreview();
                    }));
                }
                catch (Exception ex)
                {
                    this.Invoke(new Action(() =>
                    {
                        lblStatus.Text = "❌ " + ex.Message;
                        MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }));
                }
                finally
                {
                    // Runs after either branch, so the Start button comes back whether extraction
                    // succeeded or threw.
                    this.Invoke(new Action(() => { btnStart.Enabled = true; progressBar.Visible = false; }));
                }
            });
        }

        /// <summary>
        /// Returns the number of files actually written; images that are too small, unconvertible
        /// or already on disk are not counted.
        /// </summary>
        private int Extract(string pdf, string outDir, bool png, bool jpg, bool skip, bool overwrite)
        {
            int count = 0;

            using (var doc = PdfDocument.Open(pdf))
            {
                // PdfPig page numbers are 1-based, so p runs from 1 to NumberOfPages inclusive.
                for (int p = 1; p <= doc.NumberOfPages; p++)
                {
                    var page = doc.GetPage(p);
                    // imgIdx counts every image on the page, kept or not, so names keep each
                    // image's position: if the first of three is skipped the others are still
                    // saved as img002 and img003.
                    int imgIdx = 0;
                    foreach (var img in page.GetImages())
                    {
                        imgIdx++;
                        byte[] data = null;
                        string ext = null;

                        // 优先尝试 PNG（无损）
                        if (png && img.TryGetPng(out byte[] pngData) && pngData != null && pngData.Length > 0)
                        {
                            data = pngData;
                            ext = "png";
                        }
                        // 回退 JPEG：DCTDecode 过滤器的图片，RawBytes 就是原始 .jpg
                        else if (jpg)
                        {
                            // Used when PNG is off or its conversion failed; the raw stream bytes
                            // are kept only if they start with the JPEG start-of-image marker FF
                            // D8, so other stream types are dropped here.
                            var raw = img.RawBytes;
                            if (raw.Length >= 2 && raw[0] == 0xFF && raw[1] == 0xD8)
                            {
                                data = raw.ToArray();
                                ext = "jpg";
                            }
                        }

                        // No data means neither branch produced bytes, e.g. only PNG ticked and
                        // TryGetPng failed.
                        if (data == null || data.Length == 0) continue;
                        // Strictly under 4096 bytes is dropped; an image of exactly 4096 bytes is
                        // kept.
                        if (skip && data.Length < 4096) continue;

                        // D3 pads to at least three digits: page 5, image 12 as PNG gives
                        // page005_img012.png, while page 1000 becomes page1000 without truncation.
                        string outPath = Path.Combine(outDir,
                            string.Format("page{0:D3}_img{1:D3}.{2}", p, imgIdx, ext));
                        // Without overwrite an existing file is left untouched and not counted, so
                        // a repeated run into the same folder reports 0 for files already there.
                        if (File.Exists(outPath) && !overwrite) continue;

                        File.WriteAllBytes(outPath, data);
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Shows the first file found in the output folder, trying PNG, then JPEG, then BMP; it
        /// lists the folder rather than this run's files, so a file left by an earlier run can be
        /// the one shown.
        /// </summary>
        private void LoadPreview()
        {
            // Any failure, such as an unreadable image, is swallowed so a preview problem does not
            // turn a finished extraction into an error.
            try
            {
                string outDir = txtOutput.Text;
                string first = Directory.GetFiles(outDir, "*.png").Concat(Directory.GetFiles(outDir, "*.jpg"))
                    .Concat(Directory.GetFiles(outDir, "*.bmp")).FirstOrDefault();
                if (first != null)
                {
                    // The old bitmap is disposed before being replaced so repeated runs release
                    // its GDI+ resources.
                    picPreview.Image?.Dispose();
                    // Read through memory so the preview holds no lock on the file, which a later
                    // run with overwrite ticked writes again.
                    picPreview.Image = Image.FromStream(new MemoryStream(File.ReadAllBytes(first)));
                    // A second, file-based load only reads width and height for the caption; the
                    // using block releases the file again at once.
                    using (Image img = Image.FromFile(first))
                        lblPreviewInfo.Text = string.Format("{0}  ({1}×{2})", Path.GetFileName(first), img.Width, img.Height);
                }
            }
            catch { }
        }
    }
}
