/*
 * Builds a WinForms panel that copies chosen columns of Excel workbooks into new workbooks. The
 * first-row headers of a sample workbook fill a check list. The user checks names, picks keep or
 * remove, adds files and an optional output folder, then starts a run. BtnProcess_Click turns the
 * checks into a list of target names and, on a worker task, calls ProcessFile for each pending
 * file; ProcessFile matches those names against that file's own first row and writes a new file.
 * The handlers share state through _sampleColumns and _pendingFiles, and SetLoadingState locks the
 * buttons while a read or a run is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace SeldaRen
{
    public class UcSelectColumns : UserControl
    {
        /// <summary>
        /// lblInfo shows the current step and its results, lblStatus shows the sample's column list
        /// and then the final state, and lblLoading is visible only while SetLoadingState(true) is
        /// in effect.
        /// </summary>
        private Label lblInfo;
        private Label lblDesc;
        private Label lblStatus;
        private Label lblLoading;
        private Button btnSelectSample;
        private Button btnAddFiles;
        private Button btnAddFolder;
        private Button btnRemove;
        private Button btnClearFiles;
        private Button btnChooseOutput;
        private Button btnProcess;
        private CheckedListBox chkColumns;
        private RadioButton rbKeep;
        private RadioButton rbRemove;
        private ListBox lstFiles;
        private TextBox txtOutputFolder;
        private ProgressBar progressBar;
        private Panel panelConfig;
        private Panel panelFiles;

        /// <summary>
        /// Set as soon as the dialog returns OK and before the headers are read, so it changes even
        /// when reading then fails.
        /// </summary>
        private string _sampleFilePath = "";
        /// <summary>
        /// Header names of the sample in column order, repeats included. BtnProcess_Click refuses
        /// to run while this is empty, and remove mode builds its target list from it.
        /// </summary>
        private List<string> _sampleColumns = new List<string>();
        /// <summary>
        /// Full paths kept in the same order as the entries of lstFiles, so one index works for
        /// both. An exact duplicate path is never added.
        /// </summary>
        private readonly List<string> _pendingFiles = new List<string>();
        /// <summary>
        /// Created by InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent runs first to create the container and set font scaling. BindEvents
        /// must follow InitUI because the button fields it subscribes to are null until InitUI
        /// creates them.
        /// </summary>
        public UcSelectColumns()
        {
            InitializeComponent();
            this.BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        /// <summary>
        /// Builds every child control in code, with absolute positions inside docked panels. The
        /// three column-action buttons are locals, so they reach their handler only through the
        /// Click wiring and Tag values set here.
        /// </summary>
        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            // 标题区
            Panel panelHeader = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };
            lblInfo = new Label { Text = "👉 第 1 步：请先选择样本文件（用来读取表头）", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(16, 124, 65), AutoSize = false, Size = new Size(650, 22), Location = new Point(16, 4), TextAlign = ContentAlignment.MiddleLeft };
            lblDesc = new Label { Text = "💡 保留/删除指定列：用一个样本文件确定列结构，勾选要保留或删除的列，然后批量应用到多个文件。按列名精确匹配，结构不同的文件会自动跳过或只处理能匹配的部分。", Font = new Font("Microsoft YaHei", 8.5F), ForeColor = Color.FromArgb(100, 100, 100), AutoSize = false, Size = new Size(920, 20), Location = new Point(16, 26), TextAlign = ContentAlignment.MiddleLeft };
            lblStatus = new Label { Text = "", Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(150, 150, 150), AutoSize = false, Size = new Size(600, 22), Location = new Point(16, 46), TextAlign = ContentAlignment.MiddleLeft };
            lblLoading = new Label { Text = "⏳ 正在处理，请稍候...", Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(220, 80, 60), AutoSize = false, Size = new Size(300, 22), Location = new Point(680, 4), TextAlign = ContentAlignment.MiddleLeft, Visible = false };
            panelHeader.Controls.Add(lblInfo); panelHeader.Controls.Add(lblDesc); panelHeader.Controls.Add(lblStatus); panelHeader.Controls.Add(lblLoading);

            // 配置区
            panelConfig = new Panel { Dock = DockStyle.Top, Height = 200, BackColor = Color.White, Padding = new Padding(16, 10, 16, 10) };

            Label lblSample = new Label { Text = "样本文件：", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(0, 0) };
            btnSelectSample = new Button { Text = "选择样本文件", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 28), Location = new Point(70, -2), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };

            Label lblCols = new Label { Text = "选择列（默认全选）：", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(0, 38) };
            // BtnSelectSample_Click fills the items, each added already checked. CheckOnClick
            // toggles an item with a single click instead of first selecting it.
            chkColumns = new CheckedListBox { Location = new Point(0, 62), Size = new Size(420, 100), CheckOnClick = true, Font = new Font("Microsoft YaHei", 8.5F), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };

            // 全选/反选/清空按钮
            Button btnSelectAll = new Button { Text = "全选", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 8F), Size = new Size(50, 24), Location = new Point(430, 62), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand, Tag = "all" };
            Button btnInverse = new Button { Text = "反选", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(100, 100, 100), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 8F), Size = new Size(50, 24), Location = new Point(430, 90), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand, Tag = "inverse" };
            Button btnClearAll = new Button { Text = "清空", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(180, 180, 180), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 8F), Size = new Size(50, 24), Location = new Point(430, 118), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand, Tag = "clear" };
            // All three buttons share one handler, which reads the Tag text ("all", "inverse" or
            // "clear") to choose its action.
            btnSelectAll.Click += BtnColAction_Click; btnInverse.Click += BtnColAction_Click; btnClearAll.Click += BtnColAction_Click;

            // Both radio buttons sit in panelConfig, so they are mutually exclusive. Keep mode is
            // the default, and BtnProcess_Click reads only rbKeep.Checked.
            rbKeep = new RadioButton { Text = "保留选中列", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), Checked = true, Location = new Point(500, 62), AutoSize = true };
            rbRemove = new RadioButton { Text = "删除选中列", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), Location = new Point(500, 88), AutoSize = true };

            Label lblOut = new Label { Text = "输出位置：", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(0, 170) };
            // Read-only, so only BtnChooseOutput_Click sets it. Left empty, it makes ProcessFile
            // write each output beside its source file.
            txtOutputFolder = new TextBox { Location = new Point(70, 168), Size = new Size(360, 23), Font = new Font("Microsoft YaHei", 9F), ReadOnly = true, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            btnChooseOutput = new Button { Text = "选择文件夹", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(100, 100, 100), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(80, 26), Location = new Point(440, 166), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };

            panelConfig.Controls.Add(lblSample); panelConfig.Controls.Add(btnSelectSample);
            panelConfig.Controls.Add(lblCols); panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(btnSelectAll); panelConfig.Controls.Add(btnInverse); panelConfig.Controls.Add(btnClearAll);
            panelConfig.Controls.Add(rbKeep); panelConfig.Controls.Add(rbRemove);
            panelConfig.Controls.Add(lblOut); panelConfig.Controls.Add(txtOutputFolder); panelConfig.Controls.Add(btnChooseOutput);

            // 文件列表区
            panelFiles = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(16, 10, 16, 80) };
            // RefreshFileList finds this label as the first Label in panelFiles to update the
            // count, so it must stay the first Label added there.
            Label lblFiles = new Label { Text = "待处理的文件（0 个）：", Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(0, 0) };
            lstFiles = new ListBox { Location = new Point(0, 26), Size = new Size(520, 120), Font = new Font("Microsoft YaHei", 8.5F), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            btnAddFiles = new Button { Text = "+ 添加文件", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 28), Location = new Point(540, 26), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnAddFolder = new Button { Text = "+ 添加文件夹", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 28), Location = new Point(540, 60), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnRemove = new Button { Text = "移除选中", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(180, 80, 60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 28), Location = new Point(540, 94), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnClearFiles = new Button { Text = "清空列表", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(150, 150, 150), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 28), Location = new Point(540, 128), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };

            panelFiles.Controls.Add(lblFiles); panelFiles.Controls.Add(lstFiles);
            panelFiles.Controls.Add(btnAddFiles); panelFiles.Controls.Add(btnAddFolder); panelFiles.Controls.Add(btnRemove); panelFiles.Controls.Add(btnClearFiles);

            // 执行按钮栏
            Panel panelProcess = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = Color.FromArgb(248, 248, 248) };
            btnProcess = new Button { Text = "执行处理", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), Size = new Size(130, 32), Location = new Point(16, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            // Hidden until SetLoadingState shows it. The marquee style only animates, because no
            // per-file progress is reported.
            progressBar = new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Size = new Size(200, 6), Location = new Point(700, 24), Visible = false };
            panelProcess.Controls.Add(btnProcess);
            panelProcess.Controls.Add(progressBar);

            // WinForms docks controls in reverse order of addition. panelHeader, added last, takes
            // the top edge first, then panelProcess takes the bottom and panelConfig the top below
            // the header, and panelFiles, added first, fills the space left.
            this.Controls.Add(panelFiles);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelProcess);
            this.Controls.Add(panelHeader);
        }

        /// <summary>
        /// Wires only the buttons stored in fields; InitUI already wired the column-action buttons.
        /// </summary>
        private void BindEvents()
        {
            btnSelectSample.Click += BtnSelectSample_Click;
            btnAddFiles.Click += BtnAddFiles_Click;
            btnAddFolder.Click += BtnAddFolder_Click;
            btnRemove.Click += BtnRemove_Click;
            btnClearFiles.Click += BtnClearFiles_Click;
            btnChooseOutput.Click += BtnChooseOutput_Click;
            btnProcess.Click += BtnProcess_Click;
        }

        // ─── 样本文件 ───

        private async void BtnSelectSample_Click(object sender, EventArgs e)
        {
            // On success the check list is replaced with every sample header checked. On failure
            // the earlier columns, check boxes and status text stay as they were.
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls", Title = "选择样本文件（用于读取表头）" })
            {
                if (ofd.ShowDialog() != DialogResult.OK) return;
                _sampleFilePath = ofd.FileName;
                SetLoadingState(true);
                lblInfo.Text = "⏳ 正在读取表头：" + Path.GetFileName(_sampleFilePath);
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                try
                {
                    // ReadHeaders runs off the UI thread so the window stays responsive. After the
                    // await, the code is back on the UI thread, so the check list can be filled
                    // directly.
                    _sampleColumns = await Task.Run(() => ReadHeaders(_sampleFilePath));
                    chkColumns.Items.Clear();
                    foreach (string col in _sampleColumns)
                        chkColumns.Items.Add(col, true);
                    lblInfo.Text = $"✅ 样本已加载，共 {_sampleColumns.Count} 列　　请勾选列，然后添加要处理的文件";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblStatus.Text = "列：" + string.Join("、", _sampleColumns);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"读取失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败"; lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                }
                finally { SetLoadingState(false); }
            }
        }

        /// <summary>
        /// Opens the workbook by extension, treating .xlsx as XSSF and anything else as HSSF, and
        /// reads only the first row of the first sheet. LastCellNum is one past the last used cell
        /// index, so gaps inside the row are counted: filled cells at indexes 0 and 2 give 3 names,
        /// with the gap named "列2". A missing first row gives an empty list, which BtnProcess_Click
        /// later rejects.
        /// </summary>
        private List<string> ReadHeaders(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs) : new HSSFWorkbook(fs);
                ISheet sheet = workbook.GetSheetAt(0);
                IRow firstRow = sheet.GetRow(0);
                if (firstRow == null) return new List<string>();
                var columns = new List<string>();
                for (int col = 0; col < firstRow.LastCellNum; col++)
                {
                    // A missing cell gets a positional name, but a present blank cell trims to an
                    // empty string and is kept. ProcessFile builds its names with the same
                    // expression, so names from the sample and from each file stay comparable.
                    string val = firstRow.GetCell(col)?.ToString()?.Trim() ?? $"列{col + 1}";
                    columns.Add(val);
                }
                return columns;
            }
        }

        // ─── 列操作 ───

        private void BtnColAction_Click(object sender, EventArgs e)
        {
            // InitUI sets a Tag on each of the three buttons wired to this handler, so the cast
            // and ToString only ever see those.
            string action = ((Button)sender).Tag.ToString();
            for (int i = 0; i < chkColumns.Items.Count; i++)
            {
                switch (action)
                {
                    case "all": chkColumns.SetItemChecked(i, true); break;
                    case "clear": chkColumns.SetItemChecked(i, false); break;
                    // Each item's current state is read just before it is flipped, so every item
                    // changes independently.
                    case "inverse": chkColumns.SetItemChecked(i, !chkColumns.GetItemChecked(i)); break;
                }
            }
        }

        // ─── 文件管理 ───

        private void BtnAddFiles_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls", Title = "选择要处理的文件", Multiselect = true })
            {
                if (ofd.ShowDialog() != DialogResult.OK) return;
                // A path is skipped only when the exact same string is already listed. New paths
                // keep the dialog's order.
                foreach (string f in ofd.FileNames) if (!_pendingFiles.Contains(f)) _pendingFiles.Add(f);
                RefreshFileList();
            }
        }

        private void BtnAddFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog { Description = "选择包含 Excel 文件的文件夹" })
            {
                if (fbd.ShowDialog() != DialogResult.OK) return;
                // Only the chosen folder is searched, not its subfolders. On Windows, a pattern
                // with a three-letter extension such as *.xls also matches longer extensions like
                // .xlsx, so the second search can return the .xlsx files again; the Contains check
                // below keeps each path once.
                var files = Directory.GetFiles(fbd.SelectedPath, "*.xlsx").Concat(Directory.GetFiles(fbd.SelectedPath, "*.xls"));
                foreach (string f in files) if (!_pendingFiles.Contains(f)) _pendingFiles.Add(f);
                RefreshFileList();
            }
        }

        private void BtnRemove_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. RefreshFileList adds entries in
            // _pendingFiles order, so the list index is also the index into _pendingFiles.
            if (lstFiles.SelectedIndex < 0) return;
            _pendingFiles.RemoveAt(lstFiles.SelectedIndex);
            RefreshFileList();
        }

        private void BtnClearFiles_Click(object sender, EventArgs e)
        {
            _pendingFiles.Clear();
            RefreshFileList();
        }

        private void RefreshFileList()
        {
            // Rebuilds the whole list from _pendingFiles and shows only file names. Two files with
            // the same name in different folders therefore appear as two identical entries.
            lstFiles.Items.Clear();
            foreach (string p in _pendingFiles) lstFiles.Items.Add(Path.GetFileName(p));
            panelFiles.Controls.OfType<Label>().First().Text = $"待处理的文件（{_pendingFiles.Count} 个）：";
        }

        private void BtnChooseOutput_Click(object sender, EventArgs e)
        {
            // The dialog starts at the current output folder, and cancelling it leaves the text
            // unchanged.
            using (FolderBrowserDialog fbd = new FolderBrowserDialog { Description = "选择输出文件夹", SelectedPath = txtOutputFolder.Text })
            { if (fbd.ShowDialog() == DialogResult.OK) txtOutputFolder.Text = fbd.SelectedPath; }
        }

        // ─── 执行处理 ───

        private async void BtnProcess_Click(object sender, EventArgs e)
        {
            // The checks run in order: a loaded sample, at least one file, at least one checked
            // column, and, in remove mode, at least one column left over.
            if (_sampleColumns.Count == 0) { MessageBox.Show("请先选择样本文件并加载列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            if (_pendingFiles.Count == 0) { MessageBox.Show("请先添加要处理的文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // CheckedItems lists names in check-list order, which is the sample's header order,
            // not the order in which the user ticked them.
            var checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedCols.Count == 0) { MessageBox.Show("请至少勾选一列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // Keep mode targets the checked names, and remove mode targets the sample names that
            // are not checked. Example: with sample A, B, C and B checked, keep gives B and remove
            // gives A, C. Removing by name drops every repeat of a checked name. The order of the
            // targets sets the column order in each output file.
            var targetCols = rbKeep.Checked
                ? checkedCols
                : _sampleColumns.Where(c => !checkedCols.Contains(c)).ToList();

            // Only remove mode can reach this, when every sample column is checked.
            if (targetCols.Count == 0) { MessageBox.Show("删除选中列后没有剩余列了！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在处理文件..."; lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // The report and the three counters are filled on the worker task and read only after
            // that task has been awaited.
            StringBuilder report = new StringBuilder();
            int successCount = 0, partialCount = 0, skipCount = 0;

            try
            {
                // Files are processed one after another. A failure in one file is caught inside
                // the loop, counted as skipped and reported, so the remaining files still run.
                await Task.Run(() =>
                {
                    for (int i = 0; i < _pendingFiles.Count; i++)
                    {
                        string file = _pendingFiles[i];
                        string fileName = Path.GetFileName(file);
                        try
                        {
                            var result = ProcessFile(file, targetCols);
                            switch (result.Status)
                            {
                                case ProcessStatus.FullMatch:
                                    successCount++;
                                    report.AppendLine($"  ✅ {fileName} → 保留 {result.MatchedColumns.Count} 列");
                                    break;
                                case ProcessStatus.PartialMatch:
                                    partialCount++;
                                    string missing = string.Join("、", result.MissingColumns);
                                    report.AppendLine($"  ⚠️ {fileName} → 保留 {result.MatchedColumns.Count} 列（未找到：{missing}）");
                                    break;
                                case ProcessStatus.Skipped:
                                    skipCount++;
                                    report.AppendLine($"  ❌ {fileName} → 跳过（未找到任何匹配的列）");
                                    break;
                            }
                        }
                        catch (Exception ex) { skipCount++; report.AppendLine($"  ❌ {fileName} → 处理失败：{ex.Message}"); }
                    }
                });

                // 报告
                StringBuilder summary = new StringBuilder();
                // The total is the list length, which equals successCount + partialCount +
                // skipCount, because each file lands in exactly one counter.
                summary.AppendLine($"✅ 处理完成！共处理 {_pendingFiles.Count} 个文件\n");
                summary.AppendLine(report.ToString());
                summary.AppendLine($"  成功：{successCount} 个");
                if (partialCount > 0) summary.AppendLine($"  部分匹配：{partialCount} 个");
                if (skipCount > 0) summary.AppendLine($"  跳过/失败：{skipCount} 个");
                // Shows the output box text, which is empty when outputs were written beside their
                // sources.
                summary.AppendLine($"\n  输出位置：{txtOutputFolder.Text}");

                lblInfo.Text = $"✅ 完成！成功 {successCount}，部分 {partialCount}，跳过 {skipCount}";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = "✓ 处理完成"; lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
                // Any skipped or failed file turns the report's icon into a warning.
                MessageBox.Show(summary.ToString(), "处理报告", MessageBoxButtons.OK, skipCount > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            }
            finally { SetLoadingState(false); }
        }

        /// <summary>
        /// FullMatch means every target name was found and PartialMatch means only some were.
        /// Skipped means there was no header row or no name matched, and in that case no file is
        /// written.
        /// </summary>
        private enum ProcessStatus { FullMatch, PartialMatch, Skipped }

        /// <summary>
        /// Carries one file's outcome back to BtnProcess_Click. Both lists start empty, so a
        /// Skipped result still holds usable empty lists.
        /// </summary>
        private class ProcessResult
        {
            public ProcessStatus Status { get; set; }
            public List<string> MatchedColumns { get; set; } = new List<string>();
            public List<string> MissingColumns { get; set; } = new List<string>();
        }

        /// <summary>
        /// Reads the first sheet of one workbook, maps its header names to column indexes, and
        /// copies the target columns in target order into a new workbook of the same format.
        /// Example: targets C, A against a header A, B, C fill output column 0 from source column 2
        /// and output column 1 from source column 0. Rows keep their row numbers.
        /// </summary>
        private ProcessResult ProcessFile(string filePath, List<string> targetCols)
        {
            // An empty output box sends each output to its source file's own folder.
            string outputFolder = string.IsNullOrEmpty(txtOutputFolder.Text)
                ? Path.GetDirectoryName(filePath) : txtOutputFolder.Text;

            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook wb = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs) : new HSSFWorkbook(fs);
                ISheet sheet = wb.GetSheetAt(0);
                IRow header = sheet.GetRow(0);
                if (header == null) return new ProcessResult { Status = ProcessStatus.Skipped };

                // 源列映射
                var colMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                // Names are compared ignoring case. A repeated header name maps to its last
                // column, because each later assignment overwrites the earlier one.
                for (int i = 0; i < header.LastCellNum; i++)
                {
                    string val = header.GetCell(i)?.ToString()?.Trim() ?? $"列{i + 1}";
                    colMap[val] = i;
                }

                var matched = new List<(string, int)>();
                var missed = new List<string>();
                foreach (string c in targetCols)
                {
                    // A target name missing from this file is collected for the report instead of
                    // failing the file.
                    if (colMap.TryGetValue(c, out int si)) matched.Add((c, si));
                    else missed.Add(c);
                }

                // With no matching name, the source is left alone and nothing is written.
                if (matched.Count == 0) return new ProcessResult { Status = ProcessStatus.Skipped };

                // 创建新文件
                var newWb = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
                // Writes a single sheet named Sheet1, whatever the source sheet was called, and
                // copies no other source sheets.
                ISheet newSheet = newWb.CreateSheet("Sheet1");
                IRow newHeader = newSheet.CreateRow(0);
                // The header cells use the target names, so the output takes the sample's spelling
                // even where the file differs in case.
                for (int i = 0; i < matched.Count; i++) newHeader.CreateCell(i).SetCellValue(matched[i].Item1);

                // LastRowNum is the last used row index, so the loop includes it. It starts at 1
                // because the header row was written above.
                for (int row = 1; row <= sheet.LastRowNum; row++)
                {
                    // A missing source row creates no output row, so blank rows stay as gaps at
                    // the same positions.
                    IRow srcRow = sheet.GetRow(row); if (srcRow == null) continue;
                    IRow newRow = newSheet.CreateRow(row);
                    for (int i = 0; i < matched.Count; i++)
                    {
                        // A missing source cell creates no output cell.
                        ICell cell = srcRow.GetCell(matched[i].Item2);
                        // Every value is written as its ToString text, a formula as its result. For
                        // example, a number cell holding 12 becomes the text "12".
                        if (cell != null) newRow.CreateCell(i).SetCellValue(CellText.Of(cell));
                    }
                }

                string fileName = Path.GetFileNameWithoutExtension(filePath);
                string ext = Path.GetExtension(filePath);
                // Example: sales.xlsx becomes sales_已筛选.xlsx in the output folder, and File.Create
                // overwrites any existing file of that name.
                string outPath = Path.Combine(outputFolder, fileName + "_已筛选" + ext);
                using (FileStream outFs = File.Create(outPath))
                    newWb.Write(outFs, false);

                // The status is PartialMatch when any target name was missing, and FullMatch
                // otherwise.
                return new ProcessResult
                {
                    Status = missed.Count > 0 ? ProcessStatus.PartialMatch : ProcessStatus.FullMatch,
                    MatchedColumns = matched.Select(m => m.Item1).ToList(),
                    MissingColumns = missed
                };
            }
        }

        /// <summary>
        /// Called with true before each read or run and with false in a finally block, so the
        /// controls come back even after an exception. Toggles the loading label, the progress bar,
        /// the seven buttons held in fields and the wait cursor.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading; progressBar.Visible = loading;
            btnSelectSample.Enabled = !loading; btnAddFiles.Enabled = !loading;
            btnAddFolder.Enabled = !loading; btnRemove.Enabled = !loading;
            btnClearFiles.Enabled = !loading; btnChooseOutput.Enabled = !loading;
            btnProcess.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Disposes the components container only on an explicit dispose, then lets the base class
        /// dispose the child controls.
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
        /// Sets up only the container and font-based auto scaling; InitUI builds every visible
        /// control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
