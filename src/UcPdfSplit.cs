/*
 * Provides a WinForms panel that splits one PDF into several smaller PDFs in one of three ways:
 * one file per page, one file per listed page range, or one file per fixed number of pages.
 * Choosing an input file also fills in a default output folder beside it, and the radio buttons
 * decide which parameter box is shown. BtnStart_Click copies the chosen file, folder, mode and
 * parameter text, then runs the split on a worker task. That task adds one row per written file to
 * the results grid through Invoke, and the UI thread reports success or the exception message once
 * the task ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace SeldaRen
{
    /// <summary>
    /// Holds the user's choices in the two path fields and in the controls; only BtnStart_Click
    /// reads them to do any PDF work.
    /// </summary>
    public class UcPdfSplit : UserControl
    {
        /// <summary>
        /// Empty until a file is picked; BtnStart_Click refuses to run while it is empty or the
        /// file no longer exists.
        /// </summary>
        private string _inputFile = "";
        /// <summary>
        /// Set by picking an input file (default beside it), by the folder dialog, or by
        /// BtnStart_Click as a fallback when still empty.
        /// </summary>
        private string _outputFolder = "";
        private Panel panelHeader, panelConfig, panelFooter;
        private Label lblTitle, lblDesc, lblStatus;
        private TextBox txtInputFile, txtOutputPath, txtRange, txtPagesPerFile;
        private Button btnBrowseInput, btnBrowseOutput, btnStart, btnOpenFolder;
        private RadioButton rbPerPage, rbByRange, rbByCount;
        private ProgressBar progressBar;
        private DataGridView dgv;
        private System.ComponentModel.IContainer components = null;

        public UcPdfSplit()
        {
            InitializeUI();
        }

        /// <summary>
        /// Builds every control in code. With WinForms docking, the control added last to a
        /// container is docked first, which is why each container adds its children in reverse
        /// visual order: the header is added last so it sits at the very top, and the grid is added
        /// first so its Fill takes only the space left over.
        /// </summary>
        private void InitializeUI()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            this.Name = "UcPdfSplit";

            // ── Header ──
            panelHeader = new Panel { Dock = DockStyle.Top, Height = 130, BackColor = Color.FromArgb(16, 124, 65) };
            lblTitle = new Label { Text = "✂️ 拆分 PDF", Dock = DockStyle.Top, Height = 38, Font = new Font("Microsoft YaHei", 15F, FontStyle.Bold), ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(18, 0, 0, 0) };
            lblDesc = new Label { Text = "将一个 PDF 按页拆分。支持：① 每页一个文件 ② 按页码范围 ③ 按每份页数\r\n步骤：选择 PDF → 选择拆分方式 → 开始拆分", Dock = DockStyle.Top, Height = 48, Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(225, 255, 225), TextAlign = ContentAlignment.TopLeft, Padding = new Padding(18, 4, 18, 2) };
            lblStatus = new Label { Text = "等待操作...", Dock = DockStyle.Bottom, Height = 24, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(18, 0, 0, 0) };
            // lblTitle is added last, so it docks at the top of the header above lblDesc, while
            // lblStatus stays at the bottom edge.
            panelHeader.Controls.Add(lblStatus); panelHeader.Controls.Add(lblDesc); panelHeader.Controls.Add(lblTitle);

            // ── Config ──
            panelConfig = new Panel { Dock = DockStyle.Top, Height = 260, BackColor = Color.FromArgb(248, 248, 248) };

            var pnlInput = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 8, 16, 0) };
            pnlInput.Controls.Add(new Label { Text = "① PDF 文件：", Font = new Font("Microsoft YaHei", 9.5F, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 8, 6, 0) });
            txtInputFile = new TextBox { Width = 360, Height = 26, Font = new Font("Microsoft YaHei", 9F), ReadOnly = true, BackColor = Color.White, Margin = new Padding(0, 4, 8, 0) };
            btnBrowseInput = new Button { Text = "选择文件...", Width = 100, Height = 26, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            pnlInput.Controls.Add(txtInputFile); pnlInput.Controls.Add(btnBrowseInput);

            var pnlMode = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 6, 16, 0) };
            pnlMode.Controls.Add(new Label { Text = "② 拆分方式：", Font = new Font("Microsoft YaHei", 9.5F, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 8, 6, 0) });
            rbPerPage = new RadioButton { Text = "📄 每页一个文件", Checked = true, Font = new Font("Microsoft YaHei", 9.5F), AutoSize = true, Margin = new Padding(0, 8, 16, 0) };
            rbByRange = new RadioButton { Text = "📑 按页码范围", Font = new Font("Microsoft YaHei", 9.5F), AutoSize = true, Margin = new Padding(0, 8, 16, 0) };
            rbByCount = new RadioButton { Text = "📦 按每份页数", Font = new Font("Microsoft YaHei", 9.5F), AutoSize = true, Margin = new Padding(0, 8, 0, 0) };
            pnlMode.Controls.Add(rbPerPage); pnlMode.Controls.Add(rbByRange); pnlMode.Controls.Add(rbByCount);
            // CheckedChanged fires on both the radio that loses the check and the one that gains
            // it, so UpdateParamUI can run twice per switch; it only reads the current state, so
            // this does no harm.
            rbPerPage.CheckedChanged += (s, e) => UpdateParamUI();
            rbByRange.CheckedChanged += (s, e) => UpdateParamUI();
            rbByCount.CheckedChanged += (s, e) => UpdateParamUI();

            var pnlParam = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 6, 16, 0) };
            // Hidden until the range mode is chosen; the text is split on commas and dashes by
            // ParseRanges.
            txtRange = new TextBox { Width = 200, Height = 26, Font = new Font("Microsoft YaHei", 9F), Visible = false, Margin = new Padding(0, 4, 8, 0) };
            // Hidden until the count mode is chosen; parsed as a positive integer in
            // BtnStart_Click.
            txtPagesPerFile = new TextBox { Width = 80, Height = 26, Font = new Font("Microsoft YaHei", 9F), Visible = false, Margin = new Padding(0, 4, 8, 0) };
            pnlParam.Controls.Add(txtRange); pnlParam.Controls.Add(txtPagesPerFile);

            var pnlOutput = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 6, 16, 0) };
            pnlOutput.Controls.Add(new Label { Text = "③ 输出文件夹：", Font = new Font("Microsoft YaHei", 9.5F, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 6, 6, 0) });
            txtOutputPath = new TextBox { Width = 360, Height = 26, Font = new Font("Microsoft YaHei", 9F), ReadOnly = true, BackColor = Color.White, Margin = new Padding(0, 4, 8, 0) };
            btnBrowseOutput = new Button { Text = "选择文件夹...", Width = 110, Height = 26, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            pnlOutput.Controls.Add(txtOutputPath); pnlOutput.Controls.Add(btnBrowseOutput);

            var pnlActions = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 48, Padding = new Padding(16, 8, 16, 0) };
            btnStart = new Button { Text = "▶ 开始拆分", Width = 130, Height = 32, Font = new Font("Microsoft YaHei", 10F, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 }, Margin = new Padding(0, 4, 10, 0) };
            // Disabled until a split has succeeded at least once, since only then has the output
            // folder been created.
            btnOpenFolder = new Button { Text = "📂 打开文件夹", Width = 120, Height = 32, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(100, 100, 100), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 }, Enabled = false, Margin = new Padding(0, 4, 10, 0) };
            pnlActions.Controls.Add(btnStart); pnlActions.Controls.Add(btnOpenFolder);

            // pnlInput is added last, so it docks at the top and the numbered steps read top to
            // bottom.
            panelConfig.Controls.Add(pnlActions); panelConfig.Controls.Add(pnlOutput); panelConfig.Controls.Add(pnlParam); panelConfig.Controls.Add(pnlMode); panelConfig.Controls.Add(pnlInput);

            // ── Footer ──
            panelFooter = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Color.FromArgb(240, 240, 240) };
            // A speed of 0 keeps the marquee still; BtnStart_Click sets a nonzero speed and shows
            // the bar only while a split runs.
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            panelFooter.Controls.Add(progressBar);

            // ── DataGridView ──
            dgv = new DataGridView { Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.None, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, ReadOnly = true, Font = new Font("Microsoft YaHei", 9F), ColumnHeadersHeight = 32 };
            dgv.Columns.Add("FileName", "输出文件");
            dgv.Columns.Add("Pages", "页数");
            dgv.Columns.Add("Status", "状态");
            dgv.Columns["Status"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelFooter);
            this.Controls.Add(panelHeader);

            // Events
            btnBrowseInput.Click += BtnBrowseInput_Click;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;
            btnStart.Click += BtnStart_Click;
            // Opens the current output folder in Explorer, not necessarily the folder of the last
            // run if the user has browsed since.
            btnOpenFolder.Click += (s, e) => { if (!string.IsNullOrEmpty(_outputFolder)) System.Diagnostics.Process.Start("explorer.exe", _outputFolder); };
        }

        /// <summary>
        /// Shows at most one parameter box, matching the checked mode; the per-page mode needs no
        /// parameter, so both boxes are hidden then.
        /// </summary>
        private void UpdateParamUI()
        {
            txtRange.Visible = rbByRange.Checked;
            txtPagesPerFile.Visible = rbByCount.Checked;
        }

        private void BtnBrowseInput_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "PDF 文件|*.pdf" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _inputFile = dlg.FileName;
                    txtInputFile.Text = _inputFile;
                    // Proposes a sibling folder named after the input file plus a suffix,
                    // replacing any folder chosen earlier. For example, D:\a\report.pdf gives a
                    // folder named report plus the suffix, inside D:\a.
                    _outputFolder = Path.Combine(Path.GetDirectoryName(_inputFile), Path.GetFileNameWithoutExtension(_inputFile) + "_拆分");
                    txtOutputPath.Text = _outputFolder;
                }
            }
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            var dlg = new FolderBrowserDialog { Description = "选择拆分结果保存文件夹" };
            // Starts the dialog at the current output folder when there is one.
            if (!string.IsNullOrEmpty(_outputFolder)) dlg.SelectedPath = _outputFolder;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _outputFolder = dlg.SelectedPath;
                txtOutputPath.Text = _outputFolder;
            }
        }

        /// <summary>
        /// async void, so the UI stays responsive during the split. Exceptions from validation,
        /// folder creation, ParseRanges or PdfSharp all end in the catch, and the finally restores
        /// the controls in either case.
        /// </summary>
        private async void BtnStart_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_inputFile) || !File.Exists(_inputFile))
            { MessageBox.Show("请先选择 PDF 文件！"); return; }
            // Reached only when no folder was set at all; it falls back to a fixed folder name
            // beside the input file.
            if (string.IsNullOrEmpty(_outputFolder))
                _outputFolder = Path.Combine(Path.GetDirectoryName(_inputFile), "拆分结果");

            // Copies of the fields and settings taken on the UI thread before the background work
            // starts, so browsing for another file or folder mid-run does not change where this run
            // reads or writes, and the worker touches no control.
            string inputFile = _inputFile;
            string outputFolder = _outputFolder;
            bool perPage = rbPerPage.Checked, byRange = rbByRange.Checked, byCount = rbByCount.Checked;
            string rangeText = txtRange.Text.Trim(), countText = txtPagesPerFile.Text.Trim();

            progressBar.Visible = true;
            progressBar.MarqueeAnimationSpeed = 30;
            btnStart.Enabled = false;
            // Clearing the grid before the run means its rows describe only this run's output
            // files.
            dgv.Rows.Clear();

            try
            {
                // Created before the background work starts, so every Save below can assume the
                // folder exists; a path that cannot be a folder lands in the catch below.
                if (!Directory.Exists(outputFolder)) Directory.CreateDirectory(outputFolder);
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // PdfSharp requires Import mode before pages of this document can be added to
                    // another PdfDocument; the using keeps the source open until every part has
                    // been saved.
                    using (var inputDoc = PdfReader.Open(inputFile, PdfDocumentOpenMode.Import))
                    {
                        int totalPages = inputDoc.PageCount;

                        if (perPage)
                        {
                            // 每页一个文件
                            for (int i = 0; i < totalPages; i++)
                            {
                                using (var outputDoc = new PdfDocument())
                                {
                                    outputDoc.AddPage(inputDoc.Pages[i]);
                                    string name = Path.GetFileNameWithoutExtension(inputFile) + "_第" + (i + 1) + "页.pdf";
                                    string path = Path.Combine(outputFolder, name);
                                    outputDoc.Save(path);
                                    // Invoke runs the row insert on the UI thread and waits for
                                    // it, so rows appear in the order the files were saved.
                                    dgv.Invoke(new Action(() => dgv.Rows.Add(name, "1 页", "✅ 成功")));
                                }
                            }
                        }
                        else if (byRange)
                        {
                            // 按页码范围
                            // Exceptions thrown inside Task.Run come back through the await and
                            // land in the catch below, where their message is shown to the user.
                            if (string.IsNullOrEmpty(rangeText)) throw new Exception("请输入页码范围");

                            // Ranges come back zero-based and inclusive, in the order typed;
                            // duplicates or overlaps are kept, so the same page can appear in more
                            // than one output file.
                            var ranges = ParseRanges(rangeText, totalPages);
                            // Output parts are numbered by their position in the list, not by
                            // their page numbers; "5,1-2" gives part 1 with page 5 and part 2 with
                            // pages 1 to 2.
                            int seq = 1;
                            foreach (var range in ranges)
                            {
                                using (var outputDoc = new PdfDocument())
                                {
                                    for (int i = range.Start; i <= range.End; i++)
                                        outputDoc.AddPage(inputDoc.Pages[i]);

                                    string name = Path.GetFileNameWithoutExtension(inputFile) + "_第" + seq + "份.pdf";
                                    string path = Path.Combine(outputFolder, name);
                                    outputDoc.Save(path);
                                    dgv.Invoke(new Action(() => dgv.Rows.Add(name, (range.End - range.Start + 1) + " 页", "✅ 成功")));
                                }
                                seq++;
                            }
                        }
                        else if (byCount)
                        {
                            // 按每份页数
                            // Zero or negative values are refused because the loop step below
                            // would never advance.
                            if (!int.TryParse(countText, out int pagesPerFile) || pagesPerFile <= 0)
                                throw new Exception("请输入有效的每份页数");

                            int seq = 1;
                            // Steps through the document in blocks of pagesPerFile; the last block
                            // may be shorter.
                            for (int start = 0; start < totalPages; start += pagesPerFile)
                            {
                                // Clamps the last block to the final page. Example: 10 pages at 3
                                // per file gives starts 0, 3, 6, 9 and ends 2, 5, 8, 9, so four
                                // files of 3, 3, 3 and 1 pages.
                                int end = Math.Min(start + pagesPerFile - 1, totalPages - 1);
                                using (var outputDoc = new PdfDocument())
                                {
                                    for (int i = start; i <= end; i++)
                                        outputDoc.AddPage(inputDoc.Pages[i]);

                                    string name = Path.GetFileNameWithoutExtension(inputFile) + "_第" + seq + "份.pdf";
                                    string path = Path.Combine(outputFolder, name);
                                    outputDoc.Save(path);
                                    dgv.Invoke(new Action(() => dgv.Rows.Add(name, (end - start + 1) + " 页", "✅ 成功")));
                                }
                                seq++;
                            }
                        }
                    }
                });

                // Runs only when the task finished without an exception, after every part was
                // saved.
                lblStatus.Text = "拆分完成！";
                btnOpenFolder.Enabled = true;
                MessageBox.Show("拆分完成！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Files saved before the failure stay in the folder, and their rows stay in the
                // grid.
                lblStatus.Text = "拆分失败：" + ex.Message;
            }
            finally
            {
                // Runs on both success and failure, so the start button is always enabled again
                // for the next run.
                progressBar.Visible = false;
                btnStart.Enabled = true;
            }
        }

        /// <summary>
        /// Turns text such as "1-3,5,7-10" into zero-based inclusive ranges. Each comma-separated
        /// part is either a single page or a start-end pair, and any part that does not parse
        /// throws with that part in the message.
        /// </summary>
        private List<PageRange> ParseRanges(string text, int totalPages)
        {
            var result = new List<PageRange>();
            // Support: "1-3,5,7-10" or "1,3,5"
            string[] parts = text.Split(',');
            foreach (var part in parts)
            {
                string trimmed = part.Trim();
                // A leading minus also lands here: "-2" splits into an empty string and "2", and
                // the empty half fails to parse, so it throws instead of being read as a negative
                // page.
                if (trimmed.Contains("-"))
                {
                    string[] bounds = trimmed.Split('-');
                    if (bounds.Length != 2) throw new Exception("无效的页码范围：" + trimmed);
                    if (!int.TryParse(bounds[0], out int start) || !int.TryParse(bounds[1], out int end))
                        throw new Exception("无效的页码：" + trimmed);
                    // Page numbers are clamped into 1..totalPages before becoming zero-based, so
                    // out-of-range input is pulled to the nearest page rather than rejected. With
                    // 10 pages, "0-99" becomes Start 0, End 9 and "12-15" becomes Start 9, End 9.
                    start = Math.Max(1, Math.Min(start, totalPages)) - 1; // 0-indexed
                    end = Math.Max(1, Math.Min(end, totalPages)) - 1;
                    // Checked after clamping, so "5-3" throws, while "20-15" on a 10-page file
                    // clamps both ends to page 10 and passes.
                    if (start > end) throw new Exception("起始页不能大于结束页：" + trimmed);
                    result.Add(new PageRange { Start = start, End = end });
                }
                else
                {
                    // An empty part, as in "1,,3" or a trailing comma, fails to parse and throws.
                    if (!int.TryParse(trimmed, out int page))
                        throw new Exception("无效的页码：" + trimmed);
                    // Clamped the same way as range bounds: page 0 becomes the first page and page
                    // 50 of a 10-page file becomes the last.
                    page = Math.Max(1, Math.Min(page, totalPages)) - 1;
                    result.Add(new PageRange { Start = page, End = page });
                }
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // components is created only in InitializeComponent, so it is disposed here only when
            // that method has run.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }

        /// <summary>
        /// A zero-based, inclusive pair of page indexes; Start is never greater than End and both
        /// lie within the document once ParseRanges has built it.
        /// </summary>
        private class PageRange
        {
            public int Start { get; set; }
            public int End { get; set; }
        }
    }
}
