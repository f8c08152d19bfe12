/*
 * Reads several Excel workbooks, combines their first sheets into one DataTable and writes the
 * result as a new .xlsx file through NPOI. The user builds a file list, then previews, which runs
 * MergeFiles on a background task with each file read by ReadExcel. The user may then confirm, and
 * saves through SaveDataTableToExcel on another background task. The state shared between handlers
 * is _selectedFiles, the cached _mergedTable and the _hasMerged flag; any change to the list drops
 * the cached table, so preview must run again before merge or save.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    public class UcMergeFiles : UserControl
    {
        /// <summary>
        /// Preview result shared by the preview, merge and save handlers. Null means there is no
        /// current preview, and both the merge and save buttons refuse to go on then.
        /// </summary>
        private DataTable _mergedTable;
        private List<string> _selectedFiles = new List<string>();
        /// <summary>
        /// Row count taken at preview time, reused in the later status and dialog messages.
        /// </summary>
        private int _mergedRowCount = 0;
        /// <summary>
        /// Set only by the merge button and cleared by every list change. Save still works without
        /// it but first asks the user to confirm saving the unconfirmed preview.
        /// </summary>
        private bool _hasMerged = false;
        private IContainer components = null;

        private Label lblInfo, lblDesc, lblStatus, lblLoading;
        private DataGridView dgv;
        private Button btnSelect, btnPreview, btnMerge, btnSave;
        private Button btnAddFiles, btnRemoveFile;
        private ProgressBar progressBar;
        private ListBox lstFiles;
        private ComboBox cboMergeMode;
        private CheckBox chkAddSource;
        private Panel panelConfig;

        public UcMergeFiles()
        {
            // InitializeComponent creates the components container before InitUI builds the
            // controls. BindEvents must run after InitUI because it attaches handlers to buttons
            // that InitUI creates.
            InitializeComponent();
            this.BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;
            Panel panelTop = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };
            lblInfo = new Label { Text = "👉 第 1 步：请先选择要合并的 Excel 文件（支持多选）", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(16, 124, 65), AutoSize = false, Size = new Size(650, 22), Location = new Point(16, 4), TextAlign = ContentAlignment.MiddleLeft };
            lblDesc = new Label { Text = "💡 合并文件：将多个结构相同或相似的 Excel 文件合并为一个。支持智能匹配列名，缺失列自动填空值。", Font = new Font("Microsoft YaHei", 8.5F), ForeColor = Color.FromArgb(100, 100, 100), AutoSize = false, Size = new Size(880, 20), Location = new Point(16, 26), TextAlign = ContentAlignment.MiddleLeft };
            lblStatus = new Label { Text = "", Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(150, 150, 150), AutoSize = false, Size = new Size(500, 22), Location = new Point(16, 46), TextAlign = ContentAlignment.MiddleLeft };
            lblLoading = new Label { Text = "⏳ 正在处理，请稍候...", Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(220, 80, 60), AutoSize = false, Size = new Size(300, 22), Location = new Point(680, 4), TextAlign = ContentAlignment.MiddleLeft, Visible = false };
            panelTop.Controls.Add(lblInfo); panelTop.Controls.Add(lblDesc); panelTop.Controls.Add(lblStatus); panelTop.Controls.Add(lblLoading);
            panelConfig = new Panel { Dock = DockStyle.Top, Height = 130, BackColor = Color.FromArgb(252, 252, 252), Padding = new Padding(12, 6, 12, 6) };
            Label lblFilesLabel = new Label { Text = "已选文件：", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(6, 8) };
            lstFiles = new ListBox { Location = new Point(75, 6), Size = new Size(380, 90), Font = new Font("Microsoft YaHei", 8.5F), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            btnAddFiles = new Button { Text = "+ 添加", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 8.5F), Size = new Size(60, 26), Location = new Point(460, 6), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnRemoveFile = new Button { Text = "- 移除", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(180, 180, 180), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 8.5F), Size = new Size(60, 26), Location = new Point(460, 38), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            Label lblMode = new Label { Text = "合并模式：", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(540, 8) };
            cboMergeMode = new ComboBox { Location = new Point(610, 6), Size = new Size(200, 25), DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Microsoft YaHei", 9F), BackColor = Color.White };
            cboMergeMode.Items.Add("智能合并（按列名匹配，推荐）");
            cboMergeMode.Items.Add("严格合并（列必须完全一致）");
            // Index 0 is the smart mode. BtnPreview only tests SelectedIndex == 0, so the order of
            // these two items decides which mode each entry runs.
            cboMergeMode.SelectedIndex = 0;
            chkAddSource = new CheckBox { Text = "合并后添加「来源文件」列", Location = new Point(610, 38), Size = new Size(200, 22), Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), BackColor = Color.Transparent, Checked = true };
            btnPreview = new Button { Text = "预览合并", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 32), Location = new Point(610, 68), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            panelConfig.Controls.Add(lblFilesLabel); panelConfig.Controls.Add(lstFiles); panelConfig.Controls.Add(btnAddFiles); panelConfig.Controls.Add(btnRemoveFile); panelConfig.Controls.Add(lblMode); panelConfig.Controls.Add(cboMergeMode); panelConfig.Controls.Add(chkAddSource); panelConfig.Controls.Add(btnPreview);
            // Read-only grid that is bound to _mergedTable once a preview finishes.
            dgv = new DataGridView { Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.None, AllowUserToAddRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, ReadOnly = true, Font = new Font("Microsoft YaHei", 9F), ColumnHeadersHeight = 32, RowTemplate = { Height = 28 } };
            Panel panelBottom = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = Color.FromArgb(248, 248, 248) };
            btnSelect = new Button { Text = "选择文件（多选）", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(140, 32), Location = new Point(16, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnMerge = new Button { Text = "执行合并", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(110, 32), Location = new Point(170, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnSave = new Button { Text = "另存为新文件", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(120, 32), Location = new Point(296, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            // Marquee style only shows activity, not progress; SetLoadingState shows and hides it.
            progressBar = new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Size = new Size(200, 6), Location = new Point(700, 24), Visible = false };
            panelBottom.Controls.Add(btnSelect); panelBottom.Controls.Add(btnMerge); panelBottom.Controls.Add(btnSave); panelBottom.Controls.Add(progressBar);
            // Docked controls added later are laid out first, so panelTop takes the very top,
            // panelBottom the bottom, panelConfig sits under panelTop, and the grid fills what
            // remains.
            this.Controls.Add(dgv); this.Controls.Add(panelConfig); this.Controls.Add(panelBottom); this.Controls.Add(panelTop);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click; btnAddFiles.Click += BtnAddFiles_Click; btnRemoveFile.Click += BtnRemoveFile_Click;
            btnPreview.Click += BtnPreview_Click; btnMerge.Click += BtnMerge_Click; btnSave.Click += BtnSave_Click;
        }

        private void BtnSelect_Click(object sender, EventArgs e)
        {
            // Both extensions are offered; ReadExcel later picks the reader from the extension.
            using (OpenFileDialog ofd = new OpenFileDialog()) { ofd.Filter = "Excel 文件|*.xlsx;*.xls"; ofd.Title = "选择要合并的 Excel 文件"; ofd.Multiselect = true;
                // Choosing files here replaces the whole list and clears the preview and the
                // confirmation, so a save must preview and confirm again.
                if (ofd.ShowDialog() != DialogResult.OK) return; _selectedFiles.Clear(); _selectedFiles.AddRange(ofd.FileNames); RefreshFileList(); _hasMerged = false;
                lblStatus.Text = $"已选择 {_selectedFiles.Count} 个文件，请点击「预览合并」查看效果"; lblInfo.Text = "✅ 第 2 步：文件已加载　　请选择合并模式，点击「预览合并」"; lblInfo.ForeColor = Color.FromArgb(16, 124, 65); }
        }
        private void BtnAddFiles_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog()) { ofd.Filter = "Excel 文件|*.xlsx;*.xls"; ofd.Title = "添加更多 Excel 文件"; ofd.Multiselect = true;
                // New paths are skipped when the list already holds the same string. The
                // comparison is exact and case-sensitive, so the same file picked with different
                // letter case is added twice.
                if (ofd.ShowDialog() == DialogResult.OK) { foreach (string f in ofd.FileNames) if (!_selectedFiles.Contains(f)) _selectedFiles.Add(f); RefreshFileList(); _hasMerged = false; } }
        }
        /// <summary>
        /// RemoveAt can use the ListBox index because RefreshFileList rebuilds lstFiles from
        /// _selectedFiles in the same order, so the indexes match one to one. Nothing happens when
        /// no item is selected.
        /// </summary>
        private void BtnRemoveFile_Click(object sender, EventArgs e)
        { if (lstFiles.SelectedIndex >= 0) { _selectedFiles.RemoveAt(lstFiles.SelectedIndex); RefreshFileList(); _hasMerged = false; } }
        // A changed list makes the preview stale, so the merge and the save ask for a new preview.
        private void RefreshFileList()
        { _mergedTable = null; lstFiles.Items.Clear(); foreach (string f in _selectedFiles) lstFiles.Items.Add("📄 " + Path.GetFileName(f) + "  (" + Path.GetDirectoryName(f) + ")"); lblStatus.Text = $"已选择 {_selectedFiles.Count} 个文件"; }

        private async void BtnPreview_Click(object sender, EventArgs e)
        {
            if (_selectedFiles.Count == 0) { MessageBox.Show("请先选择要合并的 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            SetLoadingState(true); lblInfo.Text = "⏳ 正在读取并合并文件，请稍候..."; lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
            // The mode and the checkbox are read here on the UI thread, so the background task
            // only receives plain bools.
            try { bool smartMerge = cboMergeMode.SelectedIndex == 0; bool addSource = chkAddSource.Checked;
                // _selectedFiles is handed to the task by reference. It cannot change during the
                // run because SetLoadingState has disabled every button that edits it. After the
                // await, execution is back on the UI thread, so binding the grid here is allowed.
                _mergedTable = await Task.Run(() => MergeFiles(_selectedFiles, smartMerge, addSource)); _mergedRowCount = _mergedTable.Rows.Count; dgv.DataSource = _mergedTable;
                lblInfo.Text = $"✅ 第 3 步：预览完成，共合并 {_mergedRowCount} 行数据　　请点击「执行合并」确认"; lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"⚠ 预览模式：共 {_mergedRowCount} 行，{_mergedTable.Columns.Count} 列（尚未写入文件）"; lblStatus.ForeColor = Color.FromArgb(200, 100, 0);
            } catch (Exception ex) { MessageBox.Show("合并失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); lblInfo.Text = "❌ 合并失败，请检查文件格式"; lblInfo.ForeColor = Color.FromArgb(200, 0, 0); }
            finally { SetLoadingState(false); } }

        /// <summary>
        /// Confirming only sets _hasMerged and reports the counts; no data is changed or written.
        /// </summary>
        private void BtnMerge_Click(object sender, EventArgs e)
        { if (_mergedTable == null) { MessageBox.Show("请先点击「预览合并」查看合并效果！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; } _hasMerged = true; lblInfo.Text = $"✅ 第 4 步：合并完成，共 {_mergedRowCount} 行　　请点击「另存为新文件」"; lblInfo.ForeColor = Color.FromArgb(16, 124, 65); lblStatus.Text = $"✓ 合并完成，共 {_mergedRowCount} 行，{_mergedTable.Columns.Count} 列"; lblStatus.ForeColor = Color.FromArgb(16, 124, 65); MessageBox.Show($"🎉 合并完成！\n\n共 {_selectedFiles.Count} 个文件 → {_mergedRowCount} 行数据", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information); }

        private void BtnSave_Click(object sender, EventArgs e)
        { if (_mergedTable == null) { MessageBox.Show("请先预览并执行合并！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            if (!_hasMerged) { DialogResult confirm = MessageBox.Show("你还没有点击「执行合并」确认，确定直接保存当前预览数据吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question); if (confirm != DialogResult.Yes) return; }
            // The default name is the first file's name without its extension, the file count and
            // a minute-precision timestamp. For example, "sales.xlsx" with 3 files gives
            // "sales_等3个文件_已合并" followed by the timestamp and ".xlsx".
            string firstFile = _selectedFiles.FirstOrDefault() ?? "合并结果"; string defaultName = $"{Path.GetFileNameWithoutExtension(firstFile)}_等{_selectedFiles.Count}个文件_已合并{DateTime.Now:yyyyMMddHHmm}.xlsx";
            using (SaveFileDialog sfd = new SaveFileDialog()) { sfd.Filter = "Excel 文件 (*.xlsx)|*.xlsx"; sfd.FileName = defaultName; sfd.Title = "另存为合并后的文件";
                // Writing runs on a background task, and the continuation touches controls only
                // through Invoke. A faulted task is reported by its innermost exception; the catch
                // below only sees errors raised before the task starts.
                if (sfd.ShowDialog() != DialogResult.OK) return; try { SetLoadingState(true); Task.Run(() => { SaveDataTableToExcel(_mergedTable, sfd.FileName); }).ContinueWith(t => { this.Invoke(new Action(() => { SetLoadingState(false); if (t.IsFaulted) { MessageBox.Show("保存失败：" + t.Exception.GetBaseException().Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); return; } lblInfo.Text = "✅ 完成！文件已保存：" + Path.GetFileName(sfd.FileName); lblInfo.ForeColor = Color.FromArgb(16, 124, 65); MessageBox.Show("🎉 保存成功！\n\n文件位置：" + sfd.FileName, "完成", MessageBoxButtons.OK, MessageBoxIcon.Information); })); });
                } catch (Exception ex) { SetLoadingState(false); MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); } } }

        // ==================== 核心合并逻辑 ====================
        
        /// <summary>
        /// 合并多个 Excel 文件
        /// </summary>
        private DataTable MergeFiles(List<string> files, bool smartMerge, bool addSourceColumn)
        {
            DataTable result = new DataTable();
            bool firstFile = true;

            // Files are handled in list order. The first file's columns, in their order, become
            // the schema of the result.
            foreach (string file in files)
            {
                DataTable table = ReadExcel(file);
                
                // The source column is added to each file's table before any comparison, so in
                // strict mode both sides carry it and the comparison still lines up. A file that
                // already has a column with this name keeps it, and its values are overwritten
                // below.
                if (addSourceColumn && !table.Columns.Contains("_来源文件"))
                    table.Columns.Add("_来源文件", typeof(string));

                if (firstFile)
                {
                    // Copy clones both the schema and the rows, so result does not share rows with
                    // table.
                    result = table.Copy();
                    if (addSourceColumn)
                    {
                        foreach (DataRow row in result.Rows)
                            row["_来源文件"] = Path.GetFileName(file);
                    }
                    firstFile = false;
                }
                else
                {
                    // Smart mode copies values only for column names the result already has.
                    // Columns the first file lacks are dropped, and result columns a file lacks
                    // stay DBNull. For example, if the first file has A,B and the second has B,C,
                    // the second file's rows fill B only, A stays empty and C is discarded.
                    if (smartMerge)
                    {
                        foreach (DataRow srcRow in table.Rows)
                        {
                            DataRow newRow = result.NewRow();
                            foreach (DataColumn col in table.Columns)
                            {
                                if (result.Columns.Contains(col.ColumnName))
                                    newRow[col.ColumnName] = srcRow[col.ColumnName];
                            }
                            if (addSourceColumn)
                                newRow["_来源文件"] = Path.GetFileName(file);
                            result.Rows.Add(newRow);
                        }
                    }
                    else
                    {
                        // Strict mode compares the ordered lists of names, so the same names in a
                        // different order also fail. The exception ends the whole preview.
                        string resultCols = string.Join(",", result.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                        string srcCols = string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                        if (resultCols != srcCols)
                            throw new Exception($"文件「{Path.GetFileName(file)}」的列结构与第一个文件不一致！\n第一个文件：{resultCols}\n当前文件：{srcCols}");

                        foreach (DataRow srcRow in table.Rows)
                        {
                            DataRow newRow = result.NewRow();
                            // Values are copied by position, which holds because the check above
                            // proved the column order is identical.
                            newRow.ItemArray = srcRow.ItemArray.Clone() as object[];
                            if (addSourceColumn)
                                newRow["_来源文件"] = Path.GetFileName(file);
                            result.Rows.Add(newRow);
                        }
                    }
                }
            }
            return result;
        }

        private DataTable ReadExcel(string filePath)
        {
            // Only the first sheet is read. Row 0 is the header and every later row up to
            // LastRowNum becomes a data row; every column has string type.
            DataTable dt = new DataTable();
            using (FileStream stream = File.OpenRead(filePath))
            {
                // Any extension other than .xlsx, including .xls, is opened with the HSSF
                // binary-format reader.
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx" ? (IWorkbook)new XSSFWorkbook(stream) : new HSSFWorkbook(stream);
                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception($"文件「{Path.GetFileName(filePath)}」中没有找到工作表！");
                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception($"文件「{Path.GetFileName(filePath)}」表头为空！");
                // In NPOI, LastCellNum is one past the last cell index, so j covers every header
                // cell. Data cells beyond the header's width are ignored.
                for (int j = 0; j < headerRow.LastCellNum; j++)
                {
                    string colName = CellText.Of(headerRow.GetCell(j))?.Trim();
                    // A blank header becomes 列 plus its 1-based position. A repeated name gets _2,
                    // _3 and so on, so headers Name, blank, Name give Name, 列2, Name_2.
                    string safeCol = string.IsNullOrEmpty(colName) ? $"列{j + 1}" : colName;
                    int seq = 1; string original = safeCol;
                    while (dt.Columns.Contains(safeCol)) { seq++; safeCol = $"{original}_{seq}"; }
                    dt.Columns.Add(safeCol);
                }
                // LastRowNum is the zero-based index of the last row, hence <=. A missing row
                // still adds a row of empty strings, so blank lines in the sheet become blank rows
                // in the result.
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    DataRow newRow = dt.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                        newRow[j] = CellText.Of(row?.GetCell(j))?.Trim() ?? "";
                    dt.Rows.Add(newRow);
                }
            }
            return dt;
        }

        private void SetLoadingState(bool loading)
        {
            // All six buttons are disabled, not just the one clicked, so no handler can edit
            // _selectedFiles or _mergedTable while a background task uses them.
            lblLoading.Visible = loading; progressBar.Visible = loading; btnSelect.Enabled = !loading; btnAddFiles.Enabled = !loading; btnRemoveFile.Enabled = !loading;
            btnPreview.Enabled = !loading; btnMerge.Enabled = !loading; btnSave.Enabled = !loading; this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            // The output is always a new .xlsx workbook with one sheet. Row 0 holds the column
            // names and the data starts at row 1.
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("合并结果");
            IRow headerRow = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
                headerRow.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j]?.ToString() ?? "");
            }
            // File.Create replaces any existing file at the path. The workbook is fully built in
            // memory before the file is opened.
            using (FileStream file = File.Create(filePath))
                workbook.Write(file);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the container made in InitializeComponent is disposed here; the controls are
            // disposed through the base class.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
