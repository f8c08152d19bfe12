using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaRen
{
    /// <summary>
    /// User control for the batch conversion of Word files to PDF. The user picks a folder or a set
    /// of files and an output folder. One hidden Word instance converts the files one after another
    /// on a worker task, and the result grid is filled only after every file has been tried.
    /// </summary>
    public class UcWordToPdf : System.Windows.Forms.UserControl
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
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.DataGridView dgv;

        private System.Collections.Generic.List<string> _selectedFiles = new System.Collections.Generic.List<string>();
        private string _outputFolder = "";

        private System.ComponentModel.IContainer components = null;

        public UcWordToPdf()
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "UcWordToPdf";

            panelHeader = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 96,
                BackColor = System.Drawing.Color.FromArgb(16, 124, 65)
            };

            lblTitle = new System.Windows.Forms.Label
            {
                Name = "lblTitle",
                Text = "📄 Word → PDF 批量转换",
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
                Text = "批量把 Word（.doc/.docx）转为 PDF，每个文件以同名 .pdf 保存到输出文件夹。\n步骤：① 选文件来源 → ② 选输入输出路径 → ③ 点「开始转换」",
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

            // Docked controls added later are laid out first: the title takes the top, the status
            // label the bottom, and the description fills what is left.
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
            btnStart = new System.Windows.Forms.Button { Name = "btnStart", Text = "▶ 开始转换", Width = 130, Height = 32, Font = new System.Drawing.Font("Microsoft YaHei", 10f, System.Drawing.FontStyle.Bold), FlatStyle = System.Windows.Forms.FlatStyle.Flat, BackColor = System.Drawing.Color.FromArgb(220, 80, 60), ForeColor = System.Drawing.Color.White, FlatAppearance = { BorderSize = 0 }, Cursor = System.Windows.Forms.Cursors.Hand, Margin = new System.Windows.Forms.Padding(0, 4, 10, 0) };
            flow4.Controls.Add(btnStart);

            // These are added in reverse so that flow1, added last, ends up topmost and the rows
            // read ① to ④ downwards.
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

            // A speed of 0 keeps the marquee still until a run starts.
            progressBar = new System.Windows.Forms.ProgressBar
            {
                Name = "progressBar",
                Dock = System.Windows.Forms.DockStyle.Fill,
                Style = System.Windows.Forms.ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 0,
                Visible = false
            };
            panelFooter.Controls.Add(progressBar);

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

            // Same reverse rule: the header docks first at the top, then the footer at the bottom,
            // then the config panel below the header. The grid, added first, fills the rest.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelFooter);
            this.Controls.Add(panelHeader);

            // The same button either browses for a folder or adds files, depending on the source
            // mode.
            rbFolder.CheckedChanged += (s, e) => { btnBrowseInput.Text = rbFolder.Checked ? "浏览..." : "添加文件"; };
            btnBrowseInput.Click += BtnBrowseInput_Click;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;
            btnStart.Click += BtnStart_Click;
        }

        private void BtnBrowseInput_Click(object sender, System.EventArgs e)
        {
            if (rbFolder.Checked)
            {
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog { Description = "选择包含 Word 文件的文件夹" })
                {
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // On Windows "*.doc" also matches ".docx" names; the case-insensitive
                        // Distinct keeps each path once.
                        _selectedFiles = System.IO.Directory.GetFiles(fbd.SelectedPath, "*.docx")
                            .Concat(System.IO.Directory.GetFiles(fbd.SelectedPath, "*.doc"))
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .ToList();
                        txtInputPath.Text = fbd.SelectedPath;
                        // Choosing a new input resets the output folder to the input folder, so
                        // pick the output after the input.
                        _outputFolder = fbd.SelectedPath;
                        txtOutputPath.Text = fbd.SelectedPath;
                        lblStatus.Text = string.Format("已选择文件夹，共 {0} 个 Word 文件", _selectedFiles.Count);
                    }
                }
            }
            else
            {
                using (var ofd = new System.Windows.Forms.OpenFileDialog { Filter = "Word 文件|*.docx;*.doc", Multiselect = true })
                {
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _selectedFiles = ofd.FileNames.ToList();
                        txtInputPath.Text = string.Format("已选 {0} 个文件", _selectedFiles.Count);
                        // In file mode the output defaults to the folder of the first selected
                        // file.
                        _outputFolder = System.IO.Path.GetDirectoryName(_selectedFiles.First());
                        txtOutputPath.Text = _outputFolder;
                        lblStatus.Text = string.Format("已选择 {0} 个文件", _selectedFiles.Count);
                    }
                }
            }
        }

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

        private async void BtnStart_Click(object sender, System.EventArgs e)
        {
            if (_selectedFiles.Count == 0) { System.Windows.Forms.MessageBox.Show("请先选择文件！", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information); return; }
            if (string.IsNullOrEmpty(_outputFolder)) _outputFolder = System.IO.Path.GetDirectoryName(_selectedFiles.First());

            // The folder and the list are copied on the UI thread, so the worker never touches
            // controls and a new selection does not affect a run in progress.
            string outFolder = _outputFolder;
            var files = _selectedFiles.ToList();

            progressBar.Visible = true; progressBar.MarqueeAnimationSpeed = 30;
            btnStart.Enabled = false; btnBrowseInput.Enabled = false; btnBrowseOutput.Enabled = false;
            lblStatus.Text = "正在转换...";
            dgv.Rows.Clear();

            var results = new System.Collections.Generic.List<ConvertResult>();
            try
            {
                // The results list is only added to on the worker, and read here only after the
                // await completes.
                await System.Threading.Tasks.Task.Run(() => ConvertFiles(files, outFolder, results));

                foreach (var r in results) dgv.Rows.Add(r.文件名, r.状态, r.消息);
                int ok = results.Count(r => r.状态.Contains("成功"));
                int fail = results.Count(r => r.状态.Contains("失败"));
                lblStatus.Text = string.Format("完成！成功 {0} 个，失败 {1} 个。输出：{2}", ok, fail, outFolder);
                System.Windows.Forms.MessageBox.Show(string.Format("转换完成！\n成功：{0}  失败：{1}\n\n文件在：{2}", ok, fail, outFolder), "完成", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Reached when Word itself cannot be started or quit; a single file's failure is
                // recorded as its row instead.
                lblStatus.Text = "错误：" + ex.Message;
                System.Windows.Forms.MessageBox.Show("错误：" + ex.Message, "异常", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                progressBar.Visible = false; progressBar.MarqueeAnimationSpeed = 0;
                btnStart.Enabled = true; btnBrowseInput.Enabled = true; btnBrowseOutput.Enabled = true;
            }
        }

        /// <summary>
        /// Opens each file read-only in one hidden Word instance and saves it as PDF under the
        /// same base name in outFolder, overwriting a PDF of that name. A file that fails gets a
        /// failure row and the batch goes on. Each document is closed in its own finally, and Word
        /// is quit in the outer one, so no Word process is left behind.
        /// </summary>
        private void ConvertFiles(System.Collections.Generic.List<string> files, string outFolder, System.Collections.Generic.List<ConvertResult> results)
        {
            Microsoft.Office.Interop.Word.Application wordApp = null;

            try
            {
                wordApp = new Microsoft.Office.Interop.Word.Application();
                wordApp.Visible = false;
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;

                foreach (var f in files)
                {
                    Microsoft.Office.Interop.Word.Document doc = null;
                    try
                    {
                        var pdf = System.IO.Path.Combine(outFolder, System.IO.Path.GetFileNameWithoutExtension(f) + ".pdf");
                        doc = wordApp.Documents.Open(f, ReadOnly: true, AddToRecentFiles: false);
                        doc.SaveAs(FileName: pdf, FileFormat: Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF);
                        results.Add(new ConvertResult { 文件名 = System.IO.Path.GetFileName(f), 状态 = "✅ 成功", 消息 = "已生成到 " + outFolder });
                    }
                    catch (Exception ex) { results.Add(new ConvertResult { 文件名 = System.IO.Path.GetFileName(f), 状态 = "❌ 失败", 消息 = ex.Message }); }
                    finally
                    {
                        // The source is closed without saving: only the PDF is written.
                        if (doc != null)
                        {
                            ((Microsoft.Office.Interop.Word._Document)doc).Close(SaveChanges: false);
                            Marshal.ReleaseComObject(doc);
                        }
                    }
                }
            }
            finally
            {
                if (wordApp != null)
                {
                    ((Microsoft.Office.Interop.Word._Application)wordApp).Quit();
                    Marshal.ReleaseComObject(wordApp);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
