/*
 * Provides a Windows Forms panel that converts a batch of .docx files into Markdown files, and
 * optionally plain .txt files, written to a chosen output folder. The user first picks a source,
 * either a whole folder or hand-picked files, which fills the file list and sets the output
 * folder. The user may then pick a different output folder and start the run. The start handler
 * snapshots the settings and runs MarkdownExporter on a worker thread once per file and output
 * kind, then shows the gathered ConvertResult rows in the grid after the worker finishes.
 * MarkdownExporter walks the top-level paragraphs and tables of each document body and writes
 * headings, list items, bold and italic runs, and pipe tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SeldaRen
{
    /// <summary>
    /// Builds its whole layout in code from the constructor; the selection state in the two fields
    /// below is shared by the three click handlers.
    /// </summary>
    public class UcWordToMarkdown : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Panel panelConfig;
        private System.Windows.Forms.Panel panelFooter;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblDesc;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.RadioButton rbFolder;
        private System.Windows.Forms.RadioButton rbFiles;
        private System.Windows.Forms.TextBox txtInputPath;
        private System.Windows.Forms.TextBox txtOutputPath;
        private System.Windows.Forms.Button btnBrowseInput;
        private System.Windows.Forms.Button btnBrowseOutput;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnOpenFolder;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.CheckBox chkTxtMode;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.DataGridView dgv;

        /// <summary>
        /// Full paths of the .docx files to convert, replaced wholesale on each input selection. It
        /// is copied when a run starts, so the worker thread never reads this field.
        /// </summary>
        private System.Collections.Generic.List<string> _selectedFiles = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Folder that receives the outputs. It is empty until a source is chosen, and every input
        /// selection resets it to the source folder, so an output folder chosen before the input is
        /// lost.
        /// </summary>
        private string _outputFolder = "";

        /// <summary>
        /// Only InitializeComponent assigns this container; while it stays null, Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public UcWordToMarkdown()
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "UcWordToMarkdown";

            panelHeader = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 96,
                BackColor = System.Drawing.Color.FromArgb(16, 124, 65)
            };

            lblTitle = new System.Windows.Forms.Label
            {
                Name = "lblTitle",
                Text = "📝 Word → Markdown 转换器",
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 38,
                Font = new System.Drawing.Font("Microsoft YaHei", 15f, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.White,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new System.Windows.Forms.Padding(18, 0, 0, 0)
            };

            lblDesc = new System.Windows.Forms.Label
            {
                Name = "lblDesc",
                Text = "批量把 Word 转为 Markdown（保留标题/表格/列表/加粗），可选同时导出纯文本 .txt。\n步骤：① 选文件来源 → ② 选输入输出路径 → ③ 点「开始转换」",
                Dock = System.Windows.Forms.DockStyle.Fill,
                Font = new System.Drawing.Font("Microsoft YaHei", 9f),
                ForeColor = System.Drawing.Color.FromArgb(225, 255, 225),
                TextAlign = System.Drawing.ContentAlignment.TopLeft,
                Padding = new System.Windows.Forms.Padding(18, 2, 18, 2)
            };

            lblStatus = new System.Windows.Forms.Label
            {
                Name = "lblStatus",
                Text = "等待操作...",
                Dock = System.Windows.Forms.DockStyle.Bottom,
                Height = 26,
                Font = new System.Drawing.Font("Microsoft YaHei", 9f, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(255, 255, 200),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new System.Windows.Forms.Padding(18, 0, 0, 0)
            };

            // Docked controls are laid out from the last added to the first, so lblTitle, added
            // last, takes the top edge of the header.
            panelHeader.Controls.Add(lblStatus);
            panelHeader.Controls.Add(lblDesc);
            panelHeader.Controls.Add(lblTitle);

            panelConfig = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 190,
                BackColor = System.Drawing.Color.FromArgb(248, 248, 248)
            };

            var flow1 = new System.Windows.Forms.FlowLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 42,
                BackColor = System.Drawing.Color.Transparent,
                Padding = new System.Windows.Forms.Padding(16, 8, 16, 0)
            };
            flow1.Controls.Add(new System.Windows.Forms.Label { Name = "lblSource", Text = "① 文件来源：", Font = new System.Drawing.Font("Microsoft YaHei", 9.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(60, 60, 60), AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 8, 6, 0) });
            rbFolder = new System.Windows.Forms.RadioButton { Name = "rbFolder", Text = "📁 整个文件夹", Checked = true, Font = new System.Drawing.Font("Microsoft YaHei", 9.5f), ForeColor = System.Drawing.Color.FromArgb(16, 124, 65), AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 8, 16, 0) };
            rbFiles = new System.Windows.Forms.RadioButton { Name = "rbFiles", Text = "📄 手动选文件", Font = new System.Drawing.Font("Microsoft YaHei", 9.5f), ForeColor = System.Drawing.Color.FromArgb(0, 120, 215), AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 8, 0, 0) };
            flow1.Controls.Add(rbFolder);
            flow1.Controls.Add(rbFiles);

            var flow2 = new System.Windows.Forms.FlowLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 42,
                BackColor = System.Drawing.Color.Transparent,
                Padding = new System.Windows.Forms.Padding(16, 6, 16, 0)
            };
            flow2.Controls.Add(new System.Windows.Forms.Label { Name = "lblInput", Text = "② Word 路径：", Font = new System.Drawing.Font("Microsoft YaHei", 9.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(60, 60, 60), AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 6, 6, 0) });
            txtInputPath = new System.Windows.Forms.TextBox { Name = "txtInputPath", Width = 360, Height = 26, Font = new System.Drawing.Font("Microsoft YaHei", 9f), ReadOnly = true, BackColor = System.Drawing.Color.White, Margin = new System.Windows.Forms.Padding(0, 4, 8, 0) };
            btnBrowseInput = new System.Windows.Forms.Button { Name = "btnBrowseInput", Text = "浏览...", Width = 80, Height = 26, Font = new System.Drawing.Font("Microsoft YaHei", 9f, System.Drawing.FontStyle.Bold), FlatStyle = System.Windows.Forms.FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(16, 124, 65), ForeColor = System.Drawing.Color.White, FlatAppearance = { BorderSize = 0 }, Cursor = System.Windows.Forms.Cursors.Hand };
            flow2.Controls.Add(txtInputPath);
            flow2.Controls.Add(btnBrowseInput);

            var flow3 = new System.Windows.Forms.FlowLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 42,
                BackColor = System.Drawing.Color.Transparent,
                Padding = new System.Windows.Forms.Padding(16, 6, 16, 0)
            };
            flow3.Controls.Add(new System.Windows.Forms.Label { Name = "lblOutput", Text = "③ 输出路径：", Font = new System.Drawing.Font("Microsoft YaHei", 9.5f, System.Drawing.FontStyle.Bold), ForeColor = System.Drawing.Color.FromArgb(60, 60, 60), AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 6, 6, 0) });
            txtOutputPath = new System.Windows.Forms.TextBox { Name = "txtOutputPath", Width = 360, Height = 26, Font = new System.Drawing.Font("Microsoft YaHei", 9f), ReadOnly = true, BackColor = System.Drawing.Color.White, Margin = new System.Windows.Forms.Padding(0, 4, 8, 0) };
            btnBrowseOutput = new System.Windows.Forms.Button { Name = "btnBrowseOutput", Text = "浏览...", Width = 80, Height = 26, Font = new System.Drawing.Font("Microsoft YaHei", 9f, System.Drawing.FontStyle.Bold), FlatStyle = System.Windows.Forms.FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(0, 120, 215), ForeColor = System.Drawing.Color.White, FlatAppearance = { BorderSize = 0 }, Cursor = System.Windows.Forms.Cursors.Hand };
            flow3.Controls.Add(txtOutputPath);
            flow3.Controls.Add(btnBrowseOutput);

            var flow4 = new System.Windows.Forms.FlowLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 48,
                BackColor = System.Drawing.Color.Transparent,
                Padding = new System.Windows.Forms.Padding(16, 8, 16, 0)
            };
            chkOverwrite = new System.Windows.Forms.CheckBox { Name = "chkOverwrite", Text = "覆盖同名文件", Checked = false, Font = new System.Drawing.Font("Microsoft YaHei", 9f), ForeColor = System.Drawing.Color.FromArgb(80, 80, 80), AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 6, 20, 0) };
            chkTxtMode = new System.Windows.Forms.CheckBox { Name = "chkTxtMode", Text = "同时输出纯 .txt", Checked = true, Font = new System.Drawing.Font("Microsoft YaHei", 9f), ForeColor = System.Drawing.Color.FromArgb(80, 80, 80), AutoSize = true, Margin = new System.Windows.Forms.Padding(0, 6, 20, 0) };
            btnStart = new System.Windows.Forms.Button { Name = "btnStart", Text = "▶ 开始转换", Width = 130, Height = 32, Font = new System.Drawing.Font("Microsoft YaHei", 10f, System.Drawing.FontStyle.Bold), FlatStyle = System.Windows.Forms.FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(220, 80, 60), ForeColor = System.Drawing.Color.White, FlatAppearance = { BorderSize = 0 }, Cursor = System.Windows.Forms.Cursors.Hand, Margin = new System.Windows.Forms.Padding(0, 4, 10, 0) };
            btnOpenFolder = new System.Windows.Forms.Button { Name = "btnOpenFolder", Text = "📂 打开文件夹", Width = 120, Height = 32, Font = new System.Drawing.Font("Microsoft YaHei", 9f, System.Drawing.FontStyle.Bold), FlatStyle = System.Windows.Forms.FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(100, 100, 100), ForeColor = System.Drawing.Color.White, FlatAppearance = { BorderSize = 0 }, Cursor = System.Windows.Forms.Cursors.Hand, Enabled = false, Margin = new System.Windows.Forms.Padding(0, 4, 0, 0) };
            flow4.Controls.Add(chkOverwrite);
            flow4.Controls.Add(chkTxtMode);
            flow4.Controls.Add(btnStart);
            flow4.Controls.Add(btnOpenFolder);

            // Added in reverse so flow1 docks highest and flow4, holding the options and buttons,
            // ends up lowest.
            panelConfig.Controls.Add(flow4);
            panelConfig.Controls.Add(flow3);
            panelConfig.Controls.Add(flow2);
            panelConfig.Controls.Add(flow1);

            panelFooter = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Bottom,
                Height = 28,
                BackColor = System.Drawing.Color.FromArgb(240, 240, 240)
            };

            // Marquee style with speed 0 keeps the bar still; BtnStart_Click sets the speed to 30
            // and shows the bar only while a batch runs.
            progressBar = new System.Windows.Forms.ProgressBar
            {
                Name = "progressBar",
                Dock = System.Windows.Forms.DockStyle.Fill,
                Style = System.Windows.Forms.ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 0,
                Visible = false
            };
            panelFooter.Controls.Add(progressBar);

            // Read-only result grid that is cleared at the start of each run and filled from
            // ConvertResult rows after the worker finishes.
            dgv = new System.Windows.Forms.DataGridView
            {
                Name = "dgv",
                Dock = System.Windows.Forms.DockStyle.Fill,
                BackgroundColor = System.Drawing.Color.White,
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true,
                Font = new System.Drawing.Font("Microsoft YaHei", 9f),
                ColumnHeadersHeight = 32
            };
            dgv.Columns.Add("FileName", "文件名");
            dgv.Columns.Add("Status", "状态");
            dgv.Columns.Add("Message", "消息");
            dgv.Columns["Message"].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;

            // dgv is added first so it is docked last and fills whatever space the header, config
            // and footer panels leave.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelFooter);
            this.Controls.Add(panelHeader);

            // Radio buttons in the same container uncheck each other, so watching rbFolder alone
            // is enough to relabel the browse button in both modes.
            rbFolder.CheckedChanged += (s, e) => { btnBrowseInput.Text = rbFolder.Checked ? "浏览..." : "添加文件"; };
            btnBrowseInput.Click += BtnBrowseInput_Click;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;
            btnStart.Click += BtnStart_Click;
            // Opens the output folder in Explorer; the button stays disabled until a run has
            // completed at least once.
            btnOpenFolder.Click += (s, e) => { if (!string.IsNullOrEmpty(_outputFolder)) System.Diagnostics.Process.Start("explorer.exe", _outputFolder); };
        }

        /// <summary>
        /// Fills _selectedFiles from the chosen source and points the output at the source folder,
        /// replacing any output folder picked earlier.
        /// </summary>
        private void BtnBrowseInput_Click(object sender, System.EventArgs e)
        {
            if (rbFolder.Checked)
            {
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog { Description = "选择包含 Word 文件的文件夹" })
                {
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Only .docx files are listed: the exporter reads Open XML packages, which
                        // a legacy binary .doc is not.
                        _selectedFiles = System.IO.Directory.GetFiles(fbd.SelectedPath, "*.docx")
                            .ToList();
                        txtInputPath.Text = fbd.SelectedPath;
                        _outputFolder = fbd.SelectedPath;
                        txtOutputPath.Text = fbd.SelectedPath;
                        lblStatus.Text = string.Format("已选择文件夹，共 {0} 个 Word 文件", _selectedFiles.Count);
                    }
                }
            }
            else
            {
                using (var ofd = new System.Windows.Forms.OpenFileDialog { Filter = "Word 文件|*.docx", Multiselect = true })
                {
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // After OK, FileNames holds at least one path, which the First call below
                        // relies on.
                        _selectedFiles = ofd.FileNames.ToList();
                        txtInputPath.Text = string.Format("已选 {0} 个文件", _selectedFiles.Count);
                        // With files from several folders the output defaults to the folder of the
                        // first one; picking C:\a\x.docx and D:\b\y.docx gives C:\a.
                        _outputFolder = System.IO.Path.GetDirectoryName(_selectedFiles.First());
                        txtOutputPath.Text = _outputFolder;
                        lblStatus.Text = string.Format("已选择 {0} 个文件", _selectedFiles.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the output folder and leaves the file list untouched; a later input
        /// selection resets this choice.
        /// </summary>
        private void BtnBrowseOutput_Click(object sender, System.EventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog { Description = "选择输出文件夹" })
            {
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _outputFolder = fbd.SelectedPath;
                    txtOutputPath.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Declared async void so the UI thread stays responsive while the worker converts. Every
        /// exception is caught inside, because one escaping an async void handler has no caller to
        /// return to.
        /// </summary>
        private async void BtnStart_Click(object sender, System.EventArgs e)
        {
            // Stops here both when no source was chosen and when the chosen folder held no .docx
            // files, since each leaves the list empty.
            if (_selectedFiles.Count == 0) { System.Windows.Forms.MessageBox.Show("请先选择文件！", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information); return; }
            if (string.IsNullOrEmpty(_outputFolder)) _outputFolder = System.IO.Path.GetDirectoryName(_selectedFiles.First());

            // Control values are read here on the UI thread. The worker lambda uses only these
            // locals, because WinForms controls must not be touched from another thread.
            bool overwrite = chkOverwrite.Checked;
            bool txtMode = chkTxtMode.Checked;
            string outFolder = _outputFolder;
            var files = _selectedFiles.ToList();

            // Inputs and Start are disabled so the file list and output folder cannot change, and
            // a second batch cannot start, while this one runs; finally re-enables them.
            progressBar.Visible = true; progressBar.MarqueeAnimationSpeed = 30;
            btnStart.Enabled = false; btnBrowseInput.Enabled = false; btnBrowseOutput.Enabled = false;
            lblStatus.Text = "正在转换...";
            dgv.Rows.Clear();

            // Written only by the single worker loop and read only after the await completes, so
            // no locking is needed.
            var results = new System.Collections.Generic.List<ConvertResult>();
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    foreach (var f in files)
                    {
                        var fn = System.IO.Path.GetFileNameWithoutExtension(f);
                        // Each file has its own try, so one unreadable document yields a failed
                        // row and the loop moves on. A throw during the .md step also skips the
                        // .txt step for that file.
                        try
                        {
                            var md = System.IO.Path.Combine(outFolder, fn + ".md");
                            // An existing .md is left alone unless overwrite is checked.
                            // Hand-picked files with the same name from different folders share
                            // one output path, e.g. a\r.docx and b\r.docx both target r.md, so the
                            // second is skipped unless overwriting.
                            if (!System.IO.File.Exists(md) || overwrite) MarkdownExporter.ExportMarkdown(f, md, false);
                            if (txtMode)
                            {
                                var txt = System.IO.Path.Combine(outFolder, fn + ".txt");
                                // The .txt goes through the same exporter with plainText set,
                                // under the same skip-if-exists rule as the .md file.
                                if (!System.IO.File.Exists(txt) || overwrite) MarkdownExporter.ExportMarkdown(f, txt, true);
                            }
                            // Success means neither export threw, which includes the case where
                            // both outputs already existed and were skipped.
                            results.Add(new ConvertResult { 文件名 = System.IO.Path.GetFileName(f), 状态 = "✅ 成功", 消息 = "已生成到 " + outFolder });
                        }
                        catch (Exception ex) { results.Add(new ConvertResult { 文件名 = System.IO.Path.GetFileName(f), 状态 = "❌ 失败", 消息 = ex.Message }); }
                    }
                });

                // This runs back on the UI thread after the await, so the grid and labels can be
                // updated here.
                foreach (var r in results) dgv.Rows.Add(r.文件名, r.状态, r.消息);
                // Counts depend on the status strings set above, which contain 成功 on success and
                // 失败 on failure; three files with one bad one give ok 2 and fail 1.
                int ok = results.Count(r => r.状态.Contains("成功"));
                int fail = results.Count(r => r.状态.Contains("失败"));
                lblStatus.Text = string.Format("完成！成功 {0} 个，失败 {1} 个。输出：{2}", ok, fail, outFolder);
                btnOpenFolder.Enabled = true;
                System.Windows.Forms.MessageBox.Show(string.Format("转换完成！\n成功：{0}  失败：{1}\n\n文件在：{2}", ok, fail, outFolder), "完成", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Reached only by exceptions raised outside the per-file catch, since each file's
                // conversion errors become grid rows instead.
                System.Windows.Forms.MessageBox.Show("错误：" + ex.Message, "异常", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on both paths to restore the idle state. btnOpenFolder is not reset here
                // and stays enabled after the first completed run.
                progressBar.Visible = false; progressBar.MarqueeAnimationSpeed = 0;
                btnStart.Enabled = true; btnBrowseInput.Enabled = true; btnBrowseOutput.Enabled = true;
            }
        }

        /// <summary>
        /// Disposes the container when present, then lets the base class release the child controls
        /// built in InitializeUI.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }

    /// <summary>
    /// Holds no state, so each call works only on its own document and output file.
    /// </summary>
    public static class MarkdownExporter
    {
        /// <summary>
        /// Opens the package read-only and overwrites outputPath, creating it if needed, in UTF-8
        /// with a byte order mark. Only direct children of the body are visited, so paragraphs
        /// inside tables appear only through the table's cell text, and other element kinds are not
        /// written.
        /// </summary>
        public static void ExportMarkdown(string docxPath, string outputPath, bool plainText)
        {
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(docxPath, false))
            {
                // A package with no main document part throws here, and the caller records that as
                // a failed file.
                var body = doc.MainDocumentPart.Document.Body;
                using (var sw = new StreamWriter(outputPath, false, System.Text.Encoding.UTF8))
                {
                    foreach (var elem in body.Elements())
                    {
                        if (elem is DocumentFormat.OpenXml.Wordprocessing.Paragraph para)
                        {
                            // This is the paragraph style id; when the paragraph has none it is
                            // empty and the paragraph is written as plain body text.
                            string style = para.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? "";
                            // Text is built with bold and italic markers before the style is
                            // checked, so headings and list items keep their inline emphasis.
                            string text = GetParagraphText(para);
                            // Plain-text mode writes each paragraph on its own line, with no
                            // heading or list prefixes and no blank separators.
                            if (plainText) { sw.WriteLine(text); continue; }
                            // Checks run from level 1 to 3 and the first match wins. A localized
                            // id must contain 标题 plus the digit, so an id of 标题2 yields "## text".
                            // The extra "\n" plus WriteLine leaves a blank line, keeping headings
                            // and paragraphs in separate Markdown blocks. List-styled paragraphs
                            // get no blank line, so consecutive items stay in one list.
                            if (style.Contains("Heading1") || (style.Contains("标题") && style.Contains("1"))) sw.WriteLine("# " + text + "\n");
                            else if (style.Contains("Heading2") || (style.Contains("标题") && style.Contains("2"))) sw.WriteLine("## " + text + "\n");
                            else if (style.Contains("Heading3") || (style.Contains("标题") && style.Contains("3"))) sw.WriteLine("### " + text + "\n");
                            else if (style.Contains("List") || style.Contains("列表")) sw.WriteLine("- " + text);
                            else sw.WriteLine(text + "\n");
                        }
                        else if (elem is DocumentFormat.OpenXml.Wordprocessing.Table table && !plainText)
                        {
                            // Blank lines before and after keep the pipe table apart from
                            // neighbouring paragraphs so Markdown recognises it. In plain-text
                            // mode the condition above skips tables entirely.
                            sw.WriteLine();
                            // The column count comes from the first row only and sets the width of
                            // the separator line.
                            int colCount = 0;
                            foreach (var row in table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>())
                            {
                                var cells = row.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>().ToList();
                                if (colCount == 0) colCount = cells.Count;
                                // Each cell contributes its whole InnerText trimmed, so formatting
                                // and paragraph breaks inside a cell are dropped.
                                sw.WriteLine("| " + string.Join(" | ", cells.Select(c => c.InnerText.Trim())) + " |");
                                // The separator follows the first row alone, making that row the
                                // header; a 3-cell first row gives "| a | b | c |" then "| --- |
                                // --- | --- |". Each pass compares the row by reference with a
                                // fresh First(). If the first row has no cells, colCount stays 0
                                // and no separator is written.
                                if (colCount > 0 && row == table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().First())
                                    sw.WriteLine("| " + string.Join(" | ", Enumerable.Repeat("---", colCount)) + " |");
                            }
                            sw.WriteLine();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the text of every run in the paragraph, including runs nested inside other
        /// elements, and wraps emphasised runs in Markdown markers. Only Text children are read, so
        /// tabs and breaks contribute nothing.
        /// </summary>
        private static string GetParagraphText(DocumentFormat.OpenXml.Wordprocessing.Paragraph para)
        {
            string text = "";
            foreach (var run in para.Descendants<DocumentFormat.OpenXml.Wordprocessing.Run>())
            {
                string runText = run.Elements<DocumentFormat.OpenXml.Wordprocessing.Text>().Aggregate("", (a, b) => a + b.Text);
                // Emphasis is detected by the presence of the Bold or Italic property element.
                // Bold is applied first, so a bold italic run "x" becomes "**x**" and then
                // "***x***".
                if (run.RunProperties?.Bold != null) runText = "**" + runText + "**";
                if (run.RunProperties?.Italic != null) runText = "*" + runText + "*";
                text += runText;
            }
            return text;
        }
    }

    /// <summary>
    /// One row of the result grid; its three properties are added in order to the FileName, Status
    /// and Message columns.
    /// </summary>
    public class ConvertResult
    {
        public string 文件名 { get; set; }
        public string 状态 { get; set; }
        public string 消息 { get; set; }
    }
}
