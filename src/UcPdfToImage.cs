/*
 * Lets a user pick a PDF, choose PNG or JPG and a DPI, and pick an output folder, then renders
 * every page to its own image file and lists each saved page in a grid. The browse handlers fill
 * _inputFile and _outputFolder, and BtnStart_Click reads them. BtnStart_Click runs
 * RenderPdfToImages on a thread-pool task and gets a callback per page, which it marshals back to
 * the UI thread to add a grid row and update the status text. JPG pages go through SaveAsJpeg,
 * which uses GetEncoder to find the GDI+ JPEG encoder so it can set a quality. After a successful
 * run, the open-folder button opens Explorer on the output folder.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    public class UcPdfToImage : UserControl
    {
        private Panel panelHeader;
        private Panel panelConfig;
        private Panel panelFooter;
        private Label lblTitle;
        private Label lblDesc;
        private Label lblStatus;
        private TextBox txtInputFile;
        private TextBox txtOutputPath;
        private Button btnBrowseInput;
        private Button btnBrowseOutput;
        private Button btnStart;
        private Button btnOpenFolder;
        private RadioButton rbPng;
        private RadioButton rbJpg;
        private ComboBox cboDpi;
        private ProgressBar progressBar;
        private DataGridView dgv;

        /// <summary>
        /// Both are set by the browse handlers and read when conversion starts; an empty string
        /// means nothing has been chosen yet.
        /// </summary>
        private string _inputFile = "";
        private string _outputFolder = "";

        /// <summary>
        /// Created only in InitializeComponent; Dispose disposes it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public UcPdfToImage()
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            this.Name = "UcPdfToImage";

            // ====== 顶部标题 ======
            panelHeader = new Panel { Dock = DockStyle.Top, Height = 130, BackColor = Color.FromArgb(16, 124, 65) };
            lblTitle = new Label { Text = "🖼 PDF 转图片", Dock = DockStyle.Top, Height = 38, Font = new Font("Microsoft YaHei", 15, FontStyle.Bold), ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(18, 0, 0, 0) };
            lblDesc = new Label { Text = "把 PDF 的每一页渲染成 PNG / JPG 图片，保留原始排版清晰度。\r\n步骤：① 选择 PDF → ② 设置格式与清晰度 → ③ 选择输出文件夹 → ④ 开始转换", Dock = DockStyle.Top, Height = 48, Font = new Font("Microsoft YaHei", 9), ForeColor = Color.FromArgb(225, 255, 225), TextAlign = ContentAlignment.TopLeft, Padding = new Padding(18, 4, 18, 2) };
            lblStatus = new Label { Text = "等待操作...", Dock = DockStyle.Bottom, Height = 24, Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(18, 0, 0, 0) };
            // WinForms docks controls in reverse order of addition, so lblTitle, added last, takes
            // the very top, lblDesc sits below it and lblStatus docks to the header's bottom.
            panelHeader.Controls.Add(lblStatus);
            panelHeader.Controls.Add(lblDesc);
            panelHeader.Controls.Add(lblTitle);

            // ====== 配置区 ======
            panelConfig = new Panel { Dock = DockStyle.Top, Height = 260, BackColor = Color.FromArgb(248, 248, 248) };

            // 选择 PDF 行
            var fp1 = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 8, 16, 0) };
            fp1.Controls.Add(new Label { Text = "① PDF 文件：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 8, 6, 0) });
            txtInputFile = new TextBox { Width = 360, Height = 26, Font = new Font("Microsoft YaHei", 9), ReadOnly = true, BackColor = Color.White, Margin = new Padding(0, 4, 8, 0) };
            btnBrowseInput = new Button { Text = "选择文件...", Width = 100, Height = 26, Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            fp1.Controls.Add(txtInputFile);
            fp1.Controls.Add(btnBrowseInput);

            // 格式与 DPI 行
            var fp2 = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 6, 16, 0) };
            fp2.Controls.Add(new Label { Text = "② 图片格式：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 8, 6, 0) });
            rbPng = new RadioButton { Text = "🖼 PNG（清晰/无损）", Checked = true, Font = new Font("Microsoft YaHei", 9.5f), AutoSize = true, Margin = new Padding(0, 8, 16, 0) };
            rbJpg = new RadioButton { Text = "📷 JPG（体积小）", Font = new Font("Microsoft YaHei", 9.5f), AutoSize = true, Margin = new Padding(0, 8, 20, 0) };
            fp2.Controls.Add(rbPng);
            fp2.Controls.Add(rbJpg);
            fp2.Controls.Add(new Label { Text = "清晰度(DPI)：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 8, 6, 0) });
            cboDpi = new ComboBox { Width = 90, Height = 26, Font = new Font("Microsoft YaHei", 9), DropDownStyle = ComboBoxStyle.DropDownList, Margin = new Padding(0, 4, 0, 0) };
            cboDpi.Items.AddRange(new object[] { "72", "96", "150", "200", "300" });
            // Every item parses as an integer, and DropDownList stops typed values, so start reads
            // one of these five; 150 is also the fallback used there.
            cboDpi.SelectedItem = "150";
            fp2.Controls.Add(cboDpi);

            // 输出文件夹行
            var fp3 = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 6, 16, 0) };
            fp3.Controls.Add(new Label { Text = "③ 输出文件夹：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 6, 6, 0) });
            txtOutputPath = new TextBox { Width = 360, Height = 26, Font = new Font("Microsoft YaHei", 9), ReadOnly = true, BackColor = Color.White, Margin = new Padding(0, 4, 8, 0) };
            btnBrowseOutput = new Button { Text = "选择文件夹...", Width = 110, Height = 26, Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            fp3.Controls.Add(txtOutputPath);
            fp3.Controls.Add(btnBrowseOutput);

            // 转换按钮行
            var fp4 = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 48, Padding = new Padding(16, 8, 16, 0) };
            btnStart = new Button { Text = "▶ 开始转换", Width = 130, Height = 32, Font = new Font("Microsoft YaHei", 10, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 }, Margin = new Padding(0, 4, 10, 0) };
            btnOpenFolder = new Button { Text = "📂 打开文件夹", Width = 120, Height = 32, Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(100, 100, 100), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 }, Enabled = false, Margin = new Padding(0, 4, 10, 0) };
            fp4.Controls.Add(btnStart);
            fp4.Controls.Add(btnOpenFolder);

            // Added in reverse so fp1 docks topmost and the rows read ① to ④ from top to bottom.
            panelConfig.Controls.Add(fp4);
            panelConfig.Controls.Add(fp3);
            panelConfig.Controls.Add(fp2);
            panelConfig.Controls.Add(fp1);

            // ====== 底部进度 ======
            panelFooter = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Color.FromArgb(240, 240, 240) };
            // Starts hidden with a stopped marquee; BtnStart_Click shows it and sets a speed so it
            // animates during a run, since page progress is shown as text in lblStatus rather than
            // as a bar value.
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            panelFooter.Controls.Add(progressBar);

            // ====== 中间表格 ======
            dgv = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true,
                Font = new Font("Microsoft YaHei", 9),
                ColumnHeadersHeight = 32
            };
            // Each row gets the output file name, the "w×h" size text and a status, in that order,
            // from the per-page callback.
            dgv.Columns.Add("FileName", "输出图片");
            dgv.Columns.Add("Size", "尺寸");
            dgv.Columns.Add("Status", "状态");
            dgv.Columns["Status"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            // dgv is added first and docked Fill, so it takes only the space left after the
            // header, footer and config panels have docked.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelFooter);
            this.Controls.Add(panelHeader);

            // 事件绑定
            btnBrowseInput.Click += BtnBrowseInput_Click;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;
            btnStart.Click += BtnStart_Click;
            // Checks that the folder still exists, so nothing is launched if it was removed after
            // the run.
            btnOpenFolder.Click += (s, e) => { if (!string.IsNullOrEmpty(_outputFolder) && Directory.Exists(_outputFolder)) Process.Start("explorer.exe", _outputFolder); };
        }

        private void BtnBrowseInput_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "PDF 文件|*.pdf" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _inputFile = dlg.FileName;
                    txtInputFile.Text = _inputFile;
                    // Suggests a folder beside the PDF named after it, e.g. input docs\report.pdf
                    // gives docs\report_图片; the folder is only created when conversion starts.
                    _outputFolder = Path.Combine(Path.GetDirectoryName(_inputFile), Path.GetFileNameWithoutExtension(_inputFile) + "_图片");
                    txtOutputPath.Text = _outputFolder;
                }
            }
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            var dlg = new FolderBrowserDialog { Description = "选择图片保存文件夹" };
            // Preselects the current output folder so the dialog opens there.
            if (!string.IsNullOrEmpty(_outputFolder)) dlg.SelectedPath = _outputFolder;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _outputFolder = dlg.SelectedPath;
                txtOutputPath.Text = _outputFolder;
            }
        }

        /// <summary>
        /// 使用 PDFium 渲染整页 PDF，保证清晰度
        /// </summary>
        private void RenderPdfToImages(string inputFile, string outputFolder, string extension, int dpi, Action<int, int, string, string> onPageDone)
        {
            // The document is disposed when the loop ends or when any page throws; an exception
            // stops the remaining pages and surfaces through the awaited task in BtnStart_Click.
            using (var doc = PdfiumViewer.PdfDocument.Load(inputFile))
            {
                int totalPages = doc.PageCount;
                for (int i = 0; i < totalPages; i++)
                {
                    var pageSize = doc.PageSizes[i];
                    // Page sizes are treated as 1/72-inch units, e.g. at 150 DPI a 595×842 page
                    // gives scale 2.083…, so w = 1239 and h = 1754 after truncation.
                    double scale = dpi / 72.0;
                    int w = (int)(pageSize.Width * scale);
                    int h = (int)(pageSize.Height * scale);

                    // Rendering at the chosen DPI gives a bitmap of w by h, the size reported for
                    // the page.
                    using (var img = doc.Render(i, dpi, dpi, true))
                    {
                        // The number is 1-based, so page index 2 of report.pdf saved as PNG
                        // becomes report_第3页.png.
                        string outName = Path.GetFileNameWithoutExtension(inputFile) + "_第" + (i + 1).ToString() + "页" + extension;
                        string outPath = Path.Combine(outputFolder, outName);

                        // An exact, case-sensitive match against ".jpg", the only non-PNG
                        // extension BtnStart_Click passes.
                        if (extension == ".jpg")
                        {
                            // JPG 高质量编码
                            SaveAsJpeg(img, outPath, 90);
                        }
                        else
                        {
                            img.Save(outPath, ImageFormat.Png);
                        }

                        // Called after the file is written, with a 1-based page number, so the UI
                        // can show progress such as (3/10).
                        onPageDone?.Invoke(i + 1, totalPages, outName, w + "×" + h);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a JPEG at the given quality, or with the default encoder settings if no JPEG
        /// encoder is registered.
        /// </summary>
        private static void SaveAsJpeg(Image image, string path, long quality)
        {
            var encoder = GetEncoder(ImageFormat.Jpeg);
            if (encoder == null)
            {
                image.Save(path, ImageFormat.Jpeg);
                return;
            }
            var ep = new EncoderParameters(1);
            // JPEG quality runs from 0 to 100; the only caller passes 90.
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            image.Save(path, encoder, ep);
        }

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Scans the installed GDI+ encoders for one whose FormatID matches the format's Guid;
            // returns null when none matches.
            var codecs = ImageCodecInfo.GetImageEncoders();
            foreach (var codec in codecs)
                if (codec.FormatID == format.Guid) return codec;
            return null;
        }

        /// <summary>
        /// async void is the form an event handler must take here; any exception inside the try,
        /// including one from the background render, is caught below.
        /// </summary>
        private async void BtnStart_Click(object sender, EventArgs e)
        {
            // Guards against a file deleted or moved after it was chosen.
            if (string.IsNullOrEmpty(_inputFile) || !File.Exists(_inputFile))
            {
                MessageBox.Show("请先选择 PDF 文件！");
                return;
            }

            // Used when no folder is set; it names a folder "图片" in the PDF's directory.
            if (string.IsNullOrEmpty(_outputFolder))
                _outputFolder = Path.Combine(Path.GetDirectoryName(_inputFile), "图片");

            string imgExt = rbPng.Checked ? ".png" : ".jpg";
            int dpi;
            // SelectedItem is set in InitializeUI; if it ever fails to parse, 150 DPI is used.
            if (!int.TryParse(cboDpi.SelectedItem.ToString(), out dpi)) dpi = 150;

            // Copies taken now let the background task use the values chosen at start, even if the
            // browse buttons change the fields during a run.
            string input = _inputFile;
            string output = _outputFolder;

            progressBar.Visible = true;
            progressBar.MarqueeAnimationSpeed = 30;
            btnStart.Enabled = false;
            // Clears rows from the previous run before new pages are added.
            dgv.Rows.Clear();

            try
            {
                // CreateDirectory also creates any missing parent folders, so a chosen path that
                // does not exist yet still works; a path that cannot be a folder lands in the catch.
                if (!Directory.Exists(output))
                    Directory.CreateDirectory(output);

                // The await resumes on the UI thread, so the lines after it can touch controls
                // directly.
                await Task.Run(() =>
                {
                    RenderPdfToImages(input, output, imgExt, dpi, (page, total, name, size) =>
                    {
                        // Controls may only be touched from the thread that created them; Invoke
                        // is synchronous, so the worker waits for each row to be added before
                        // rendering the next page.
                        dgv.Invoke((Action)(() =>
                        {
                            dgv.Rows.Add(name, size, "✅ 成功");
                            lblStatus.Text = "转换中... (" + page + "/" + total + ")";
                        }));
                    });
                });
                lblStatus.Text = "转换完成！";
                // Enabled only after a run that completed without an exception; it stays enabled
                // for later runs.
                btnOpenFolder.Enabled = true;
                MessageBox.Show("转换完成！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Pages saved before the failure stay on disk and in the grid.
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "转换失败：" + ex.Message;
            }
            finally
            {
                // Runs on success and failure alike so the button is usable again; the marquee
                // speed stays set but the bar is hidden.
                progressBar.Visible = false;
                btnStart.Enabled = true;
            }
        }

        /// <summary>
        /// Disposes the components container when disposing, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container and sets font-based auto scaling.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
