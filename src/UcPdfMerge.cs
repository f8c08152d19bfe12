/*
 * Provides a Windows Forms panel, built entirely in code, that merges several PDF files into one
 * in a user-chosen order. The path list in _selectedFiles sets the merge order, and lstFiles only
 * mirrors it with numbered names, either rebuilt or appended whenever the list changes. The add,
 * remove and move handlers edit that list, and the folder handlers set _outputFolder.
 * BtnStart_Click copies both, reads each file's page count with PdfSharp on a background task,
 * merges the files that open into 合并结果.pdf, and then fills the result grid back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace SeldaRen
{
    public partial class UcPdfMerge : UserControl
    {
        private Panel panelHeader, panelConfig, panelFooter;
        private Label lblTitle, lblDesc, lblStatus, lblEngine;
        private TextBox txtOutputPath;
        private Button btnAddFiles, btnClearList, btnMoveUp, btnMoveDown, btnBrowseOutput, btnStart, btnOpenFolder;
        private CheckBox chkOverwrite;
        private ProgressBar progressBar;
        private DataGridView dgv;
        private ListBox lstFiles;
        /// <summary>
        /// Full paths in merge order; index i here is always shown at index i of lstFiles, so every
        /// edit must keep both in step.
        /// </summary>
        private List<string> _selectedFiles = new List<string>();
        /// <summary>
        /// Folder that receives 合并结果.pdf; empty until the user picks one, a file is added, or a
        /// merge falls back to the first file's directory.
        /// </summary>
        private string _outputFolder = "";

        public UcPdfMerge()
        {
            InitializeUI();
        }

        /// <summary>
        /// The constructor calls only this method, not InitializeComponent, so all layout and event
        /// wiring lives here.
        /// </summary>
        private void InitializeUI()
        {
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            Name = "UcPdfMerge";

            // The header height of 132 is the sum of its four labels: 38 + 48 + 22 + 24.
            panelHeader = new Panel { Dock = DockStyle.Top, Height = 132, BackColor = Color.FromArgb(16, 124, 65) };
            lblTitle = new Label
            {
                Text = "📄 合并 PDF", Dock = DockStyle.Top, Height = 38,
                Font = new Font("Microsoft YaHei", 15, FontStyle.Bold),
                ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(18, 0, 0, 0)
            };
            lblDesc = new Label
            {
                Text = "把多个 PDF 按顺序合并成一个 PDF，保留每一页的原始排版。\n步骤：① 添加要合并的 PDF → ② 选输出文件夹 → ③ 点「开始合并」",
                Dock = DockStyle.Top, Height = 48,
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(225, 255, 225), TextAlign = ContentAlignment.TopLeft,
                Padding = new Padding(18, 4, 18, 2)
            };
            lblEngine = new Label
            {
                Text = "合并引擎：✅ 已就绪（PdfSharp，开源免费）", Dock = DockStyle.Bottom, Height = 22,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(18, 0, 0, 0)
            };
            lblStatus = new Label
            {
                Text = "等待操作...", Dock = DockStyle.Bottom, Height = 24,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(18, 0, 0, 0)
            };
            // WinForms docks children from the last added to the first, so lblTitle takes the top
            // edge before lblDesc, and lblEngine takes the bottom edge before lblStatus, leaving
            // lblStatus just above it.
            panelHeader.Controls.Add(lblStatus);
            panelHeader.Controls.Add(lblEngine);
            panelHeader.Controls.Add(lblDesc);
            panelHeader.Controls.Add(lblTitle);

            // 配置区：① 待选文件列表 + 添加/清空 + 排序
            panelConfig = new Panel { Dock = DockStyle.Top, Height = 232, BackColor = Color.FromArgb(248, 248, 248) };

            var panelFiles = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 8, 16, 0) };
            var lblFilesTitle = new Label { Text = "① 待合并文件：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 8, 6, 0) };
            panelFiles.Controls.Add(lblFilesTitle);

            btnAddFiles = Btn("➕ 添加 PDF", 110, Color.FromArgb(16, 124, 65));
            btnAddFiles.Margin = new Padding(0, 4, 8, 0);
            btnClearList = Btn("🗑 清空列表", 100, Color.FromArgb(180, 80, 70));
            btnClearList.Margin = new Padding(0, 4, 12, 0);
            btnMoveUp = Btn("↑ 上移", 80, Color.FromArgb(0, 120, 215));
            btnMoveUp.Margin = new Padding(0, 4, 8, 0);
            btnMoveDown = Btn("↓ 下移", 80, Color.FromArgb(0, 120, 215));
            btnMoveDown.Margin = new Padding(0, 4, 0, 0);
            panelFiles.Controls.Add(btnAddFiles);
            panelFiles.Controls.Add(btnClearList);
            panelFiles.Controls.Add(btnMoveUp);
            panelFiles.Controls.Add(btnMoveDown);
            btnAddFiles.Click += BtnAddFiles_Click;
            btnClearList.Click += BtnClearList_Click;
            btnMoveUp.Click += BtnMoveUp_Click;
            btnMoveDown.Click += BtnMoveDown_Click;

            // Each line reads "n. name", where n is the position plus one; RefreshList and
            // BtnAddFiles_Click are the only places that write these lines.
            lstFiles = new ListBox
            {
                Dock = DockStyle.Top, Height = 96,
                Font = new Font("Microsoft YaHei", 9),
                BorderStyle = BorderStyle.FixedSingle
            };
            // The key handler gives Delete removal and arrow-key reordering on top of the move
            // buttons.
            lstFiles.KeyDown += LstFiles_KeyDown;

            // 输出文件夹行
            var panelOutput = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(16, 6, 16, 0) };
            var lblOutputTitle = new Label { Text = "② 输出文件夹：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 6, 6, 0) };
            panelOutput.Controls.Add(lblOutputTitle);

            // Read-only display of the folder; merging reads _outputFolder, never this text, and
            // the placeholder string is compared by exact text in the focus handlers and
            // BtnAddFiles_Click.
            txtOutputPath = new TextBox
            {
                Width = 360, Height = 26, Font = new Font("Microsoft YaHei", 9),
                ReadOnly = true, BackColor = Color.White,
                Margin = new Padding(0, 4, 8, 0),
                Text = "合并结果将保存为「合并结果.pdf」",
                ForeColor = Color.Gray
            };
            txtOutputPath.GotFocus += TxtOutputPath_GotFocus;
            txtOutputPath.LostFocus += TxtOutputPath_LostFocus;

            btnBrowseOutput = new Button
            {
                Text = "选择文件夹...", Width = 110, Height = 26,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0 }
            };
            panelOutput.Controls.Add(txtOutputPath);
            panelOutput.Controls.Add(btnBrowseOutput);

            // 按钮行
            var panelBtns = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 48, Padding = new Padding(16, 8, 16, 0) };

            // Checked by default, so an existing 合并结果.pdf is replaced unless the user unticks it.
            chkOverwrite = new CheckBox
            {
                Text = "覆盖同名文件",
                Checked = true,
                Font = new Font("Microsoft YaHei", 9),
                AutoSize = true,
                Margin = new Padding(0, 6, 20, 0)
            };

            btnStart = new Button
            {
                Text = "▶ 开始合并", Width = 130, Height = 32,
                Font = new Font("Microsoft YaHei", 10, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0 },
                Margin = new Padding(0, 4, 10, 0)
            };
            // Stays disabled until a merge completes, so it only opens a folder that has just
            // received output.
            btnOpenFolder = new Button
            {
                Text = "📂 打开文件夹", Width = 120, Height = 32,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(100, 100, 100), ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0 },
                Enabled = false,
                Margin = new Padding(0, 4, 10, 0)
            };

            panelBtns.Controls.Add(chkOverwrite);
            panelBtns.Controls.Add(btnStart);
            panelBtns.Controls.Add(btnOpenFolder);

            // Reverse docking again stacks panelFiles, lstFiles, panelOutput and panelBtns from
            // the top; their heights 42 + 96 + 42 + 48 = 228 fit inside the 232 panel.
            panelConfig.Controls.Add(panelBtns);
            panelConfig.Controls.Add(panelOutput);
            panelConfig.Controls.Add(lstFiles);
            panelConfig.Controls.Add(panelFiles);

            // 进度条
            panelFooter = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Color.FromArgb(240, 240, 240) };
            // A marquee bar with speed 0 does not animate; BtnStart_Click sets 30 while working
            // and restores 0 afterwards.
            progressBar = new ProgressBar
            {
                Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 0, Visible = false
            };
            panelFooter.Controls.Add(progressBar);

            // 结果表格（合并成功/失败明细）
            dgv = new DataGridView
            {
                Dock = DockStyle.Fill, BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None, AllowUserToAddRows = false,
                RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, ReadOnly = true,
                Font = new Font("Microsoft YaHei", 9),
                ColumnHeadersHeight = 32
            };
            // Column order must match the three-item object arrays built in BtnStart_Click: name,
            // page text, status.
            dgv.Columns.Add("FileName", "文件名");
            dgv.Columns.Add("Pages", "页数");
            dgv.Columns.Add("Status", "状态");
            dgv.Columns["Status"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            // The grid is added first, so it is docked last and its Fill takes whatever space
            // header, footer and config leave.
            Controls.Add(dgv);
            Controls.Add(panelConfig);
            Controls.Add(panelFooter);
            Controls.Add(panelHeader);

            btnBrowseOutput.Click += BtnBrowseOutput_Click;
            btnStart.Click += BtnStart_Click;
            btnOpenFolder.Click += BtnOpenFolder_Click;
            lstFiles.SelectedIndexChanged += LstFiles_SelectedIndexChanged;
        }

        /// <summary>
        /// Clears the placeholder on focus so the box shows empty black text; the LostFocus handler
        /// puts it back when nothing but whitespace remains.
        /// </summary>
        private void TxtOutputPath_GotFocus(object sender, EventArgs e)
        {
            if (txtOutputPath.Text == "合并结果将保存为「合并结果.pdf」")
            {
                txtOutputPath.Text = "";
                txtOutputPath.ForeColor = Color.Black;
            }
        }

        private void TxtOutputPath_LostFocus(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtOutputPath.Text))
            {
                txtOutputPath.Text = "合并结果将保存为「合并结果.pdf」";
                txtOutputPath.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Rebuilds every line so the numbers follow positions after a removal or move. Clearing
        /// Items drops the selection, so UpdateMoveButtons sees -1 and disables both buttons unless
        /// the caller reselects, as MoveItem does.
        /// </summary>
        private void RefreshList()
        {
            lstFiles.Items.Clear();
            for (int i = 0; i < _selectedFiles.Count; i++)
                lstFiles.Items.Add($"{i + 1}. {Path.GetFileName(_selectedFiles[i])}");
            UpdateMoveButtons();
        }

        /// <summary>
        /// Example: for [a, b, c], moving 2 to 1 removes c to give [a, b], then inserts it at 1 to
        /// give [a, c, b]. Out-of-range indexes leave the list untouched. Setting SelectedIndex
        /// last raises SelectedIndexChanged, which re-enables the buttons for the new position.
        /// </summary>
        private void MoveItem(int from, int to)
        {
            if (from < 0 || to < 0 || from >= _selectedFiles.Count || to >= _selectedFiles.Count)
                return;
            string item = _selectedFiles[from];
            _selectedFiles.RemoveAt(from);
            _selectedFiles.Insert(to, item);
            RefreshList();
            lstFiles.SelectedIndex = to;
        }

        /// <summary>
        /// Up needs an item above and Down needs one below. With three items, index 2 enables only
        /// Up and index -1 disables both.
        /// </summary>
        private void UpdateMoveButtons()
        {
            int idx = lstFiles.SelectedIndex;
            btnMoveUp.Enabled = idx > 0;
            btnMoveDown.Enabled = idx >= 0 && idx < lstFiles.Items.Count - 1;
        }

        private void BtnAddFiles_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "PDF 文件|*.pdf", Multiselect = true, Title = "选择要合并的 PDF（可多选，按选择顺序合并）" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Duplicates are skipped by exact path string. A new line is appended instead
                    // of rebuilding, because after Add its number equals Count; a third file gets
                    // "3. ".
                    foreach (var f in dlg.FileNames)
                    {
                        if (!_selectedFiles.Contains(f))
                        {
                            _selectedFiles.Add(f);
                            lstFiles.Items.Add($"{_selectedFiles.Count}. {Path.GetFileName(f)}");
                        }
                    }
                    if (_selectedFiles.Count > 0)
                    {
                        // The output folder follows the last selected file only while the text box
                        // still shows the placeholder, so a folder the box already shows is kept.
                        // 输出框还是占位文字时，才填入最后一个文件所在的目录。
                        if (txtOutputPath.Text == "合并结果将保存为「合并结果.pdf」")
                        {
                            // Last() is the newest path in the whole list, which is an earlier
                            // entry when every pick was a duplicate.
                            _outputFolder = Path.GetDirectoryName(_selectedFiles.Last());
                            txtOutputPath.Text = _outputFolder;
                            txtOutputPath.ForeColor = Color.Black;
                        }
                    }
                    lblStatus.Text = $"已添加，共 {_selectedFiles.Count} 个 PDF（Delete 移除，↑↓ 调整顺序）";
                }
            }
        }

        /// <summary>
        /// Only the file list is reset; _outputFolder and the output text box keep their values.
        /// </summary>
        private void BtnClearList_Click(object sender, EventArgs e)
        {
            _selectedFiles.Clear();
            lstFiles.Items.Clear();
            lblStatus.Text = "列表已清空";
        }

        private void BtnMoveUp_Click(object sender, EventArgs e)
        {
            // Same condition that enables btnMoveUp, so a click with nothing selected does
            // nothing.
            if (lstFiles.SelectedIndex > 0)
                MoveItem(lstFiles.SelectedIndex, lstFiles.SelectedIndex - 1);
        }

        private void BtnMoveDown_Click(object sender, EventArgs e)
        {
            // Same condition that enables btnMoveDown, so the last item cannot move past the end.
            if (lstFiles.SelectedIndex >= 0 && lstFiles.SelectedIndex < lstFiles.Items.Count - 1)
                MoveItem(lstFiles.SelectedIndex, lstFiles.SelectedIndex + 1);
        }

        private void LstFiles_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes at the selected index; RefreshList then renumbers the rest, so
            // removing item 2 of 3 turns the old "3." into "2.".
            if (e.KeyCode == Keys.Delete && lstFiles.SelectedIndex >= 0)
            {
                int idx = lstFiles.SelectedIndex;
                _selectedFiles.RemoveAt(idx);
                RefreshList();
                lblStatus.Text = $"已移除第 {idx + 1} 个文件";
            }
            else if (e.KeyCode == Keys.Up && lstFiles.SelectedIndex > 0)
            {
                MoveItem(lstFiles.SelectedIndex, lstFiles.SelectedIndex - 1);
                // Marking the key handled keeps the ListBox from also moving its own selection
                // after MoveItem has already set it.
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down && lstFiles.SelectedIndex >= 0 && lstFiles.SelectedIndex < lstFiles.Items.Count - 1)
            {
                MoveItem(lstFiles.SelectedIndex, lstFiles.SelectedIndex + 1);
                e.Handled = true;
            }
        }

        private void LstFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateMoveButtons();
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog { Description = "选择合并结果的保存文件夹（将生成「合并结果.pdf」）" })
            {
                // Opens the dialog at the current folder when one is set.
                if (!string.IsNullOrEmpty(_outputFolder))
                    dlg.SelectedPath = _outputFolder;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _outputFolder = dlg.SelectedPath;
                    txtOutputPath.Text = _outputFolder;
                    txtOutputPath.ForeColor = Color.Black;
                    lblStatus.Text = $"输出文件夹：{_outputFolder}";
                }
            }
        }

        private void BtnOpenFolder_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_outputFolder))
            {
                // Opens Explorer on the folder, not on the merged file.
                Process.Start("explorer.exe", _outputFolder);
            }
        }

        /// <summary>
        /// Runs on the UI thread up to the await and resumes there after it, so controls are
        /// touched only before and after the background work.
        /// </summary>
        private async void BtnStart_Click(object sender, EventArgs e)
        {
            if (_selectedFiles.Count == 0)
            {
                MessageBox.Show("请先添加要合并的 PDF！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string folder = _outputFolder;
            // With no usable folder, output goes next to the first file in the list, and that
            // folder is saved for the open-folder button.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                folder = _selectedFiles.Count > 0 ? Path.GetDirectoryName(_selectedFiles[0]) : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                _outputFolder = folder;
            }

            string outputFileName = "合并结果.pdf";
            string output = Path.Combine(folder, outputFileName);

            // The overwrite rule is checked before any work starts, so declining it leaves the
            // grid and status unchanged.
            if (File.Exists(output) && !chkOverwrite.Checked)
            {
                MessageBox.Show($"文件已存在：{output}\n请勾选「覆盖同名文件」或更换输出文件夹。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The task works on this copy, so list edits made while it runs do not change what is
            // merged.
            var files = _selectedFiles.ToList();
            var results = new List<object[]>();

            progressBar.Visible = true;
            progressBar.MarqueeAnimationSpeed = 30;
            // Only the start button is locked during the run, which prevents a second merge into
            // the same output at once.
            btnStart.Enabled = false;
            lblStatus.Text = "正在合并...";
            dgv.Rows.Clear();

            try
            {
                // The results list is filled only inside the task and read only after the await,
                // so the two threads never use it at the same time.
                await Task.Run(() =>
                {
                    // The first pass records one row per file; any file PdfSharp cannot open gets
                    // a skip row holding the exception message.
                    foreach (var f in files)
                    {
                        try
                        {
                            int pages = GetPageCount(f);
                            results.Add(new object[] { Path.GetFileName(f), $"{pages} 页", "✅ 已加入" });
                        }
                        catch (Exception ex)
                        {
                            results.Add(new object[] { Path.GetFileName(f), "-", "⚠️ 跳过：" + ex.Message });
                        }
                    }

                    // The second pass opens each file again and keeps those that succeed,
                    // preserving list order; only these reach MergePdfs.
                    var validFiles = files.Where(f =>
                    {
                        try { GetPageCount(f); return true; } catch { return false; }
                    }).ToList();

                    // Reaches the outer catch, which shows the message; the grid stays empty
                    // because rows are added only on the success path.
                    if (validFiles.Count == 0)
                        throw new InvalidOperationException("没有可用的 PDF 文件用于合并");

                    MergePdfs(validFiles, output);
                });

                // Runs after the await, back on the UI thread, where grid rows may be added.
                foreach (var r in results) dgv.Rows.Add(r);

                // Counts rows whose status marks success; with three files and one unreadable, ok
                // is 2.
                int ok = results.Count(r => r[2].ToString().Contains("已加入"));
                lblStatus.Text = $"完成！已合并 {ok} 个文件 → {output}";
                btnOpenFolder.Enabled = true;
                MessageBox.Show($"合并完成！\n\n输出文件：{output}", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"合并失败：{ex.Message}", "异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = $"合并失败：{ex.Message}";
            }
            finally
            {
                // Runs on success and failure alike, so the start button is always re-enabled.
                progressBar.Visible = false;
                progressBar.MarqueeAnimationSpeed = 0;
                btnStart.Enabled = true;
            }
        }

        /// <summary>
        /// Import mode is what lets AddPage take pages from another document. Pages are appended in
        /// input order, and each input is disposed once its pages are added. Save runs once at the
        /// end, so an exception opening any file stops before anything is written.
        /// </summary>
        private static void MergePdfs(IEnumerable<string> inputs, string output)
        {
            using (PdfSharp.Pdf.PdfDocument outputDoc = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (var file in inputs)
                {
                    using (PdfSharp.Pdf.PdfDocument inputDoc = PdfSharp.Pdf.IO.PdfReader.Open(file, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                    {
                        for (int i = 0; i < inputDoc.PageCount; i++)
                        {
                            outputDoc.AddPage(inputDoc.Pages[i]);
                        }
                    }
                }
                outputDoc.Save(output);
            }
        }

        /// <summary>
        /// Opens the file only to count pages; BtnStart_Click uses both the returned count and a
        /// thrown exception, which marks the file as unusable.
        /// </summary>
        private static int GetPageCount(string file)
        {
            using (PdfSharp.Pdf.PdfDocument doc = PdfSharp.Pdf.IO.PdfReader.Open(file, PdfSharp.Pdf.IO.PdfDocumentOpenMode.ReadOnly))
                return doc.PageCount;
        }

        /// <summary>
        /// Shared style for the small flat file-list buttons; callers set Margin and Click
        /// themselves.
        /// </summary>
        private Button Btn(string txt, int w, Color c) => new Button
        {
            Text = txt, Width = w, Height = 26,
            Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
            FlatStyle = FlatStyle.Flat, BackColor = c, ForeColor = Color.White,
            FlatAppearance = { BorderSize = 0 }
        };
    }
}
