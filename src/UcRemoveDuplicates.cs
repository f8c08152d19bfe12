/*
 * Loads the first worksheet of an Excel file into a DataTable, flags rows whose checked columns
 * repeat an earlier row, deletes the repeats while keeping either the first or last occurrence,
 * and writes the result to a new workbook. BtnSelect_Click reads the file through ReadExcel on a
 * background task, binds the grid and fills the column list. BtnFind_Click builds a key per row
 * and records flagged indices in _duplicateRowIndices. BtnRemove_Click only proceeds once that
 * list is non-empty, then recomputes what to delete. BtnSave_Click writes through
 * SaveDataTableToExcel. The four handlers share _dataTable, _sourceFilePath, _duplicateRowIndices
 * and _removedCount, so the intended order is select, find, remove, save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    public class UcRemoveDuplicates : UserControl
    {
        private DataTable _dataTable;
        private Label lblInfo;
        private Label lblDesc;
        private Label lblDuplicateCount;
        private Label lblLoading;
        private DataGridView dgv;
        private Button btnSelect;
        private Button btnFind;
        private Button btnRemove;
        private Button btnSave;
        private ProgressBar progressBar;
        private CheckedListBox chkColumns;
        private ComboBox cboKeep;
        private Panel panelConfig;
        /// <summary>
        /// Path of the loaded workbook; after a successful save it points at the saved file, and it
        /// seeds the save dialog's default name and folder.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Table row indices of the second and later occurrences found by the last BtnFind_Click;
        /// cleared on a new load and after each removal, so removal demands a fresh search.
        /// </summary>
        private List<int> _duplicateRowIndices = new List<int>();
        /// <summary>
        /// Rows deleted since the current file was loaded; it accumulates over several removal runs
        /// and is reset only when a file is selected.
        /// </summary>
        private int _removedCount = 0;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// BindEvents must run after InitUI, because the buttons it subscribes to are created there
        /// and would still be null before it.
        /// </summary>
        public UcRemoveDuplicates()
        {
            InitializeComponent();
            BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        private void InitUI()
        {
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            Panel topBar = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };
            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先点击「选择 Excel 文件」按钮加载数据",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false, Size = new Size(650, 22),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };
            lblDesc = new Label
            {
                Text = "💡 去重工具：选择要依据的列，工具会找出这些列值完全相同的重复行，保留你指定的那条，删除其余的。",
                Font = new Font("Microsoft YaHei", 8.5F),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false, Size = new Size(850, 20),
                Location = new Point(16, 26),
                TextAlign = ContentAlignment.MiddleLeft
            };
            lblDuplicateCount = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                AutoSize = false, Size = new Size(350, 22),
                Location = new Point(16, 46),
                TextAlign = ContentAlignment.MiddleLeft
            };
            lblLoading = new Label
            {
                Text = "⏳ 正在读取文件，请稍候...",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                AutoSize = false, Size = new Size(300, 22),
                Location = new Point(680, 4),
                TextAlign = ContentAlignment.MiddleLeft, Visible = false
            };
            topBar.Controls.Add(lblInfo);
            topBar.Controls.Add(lblDesc);
            topBar.Controls.Add(lblDuplicateCount);
            topBar.Controls.Add(lblLoading);

            panelConfig = new Panel { Dock = DockStyle.Top, Height = 70, BackColor = Color.FromArgb(252, 252, 252), Padding = new Padding(12, 6, 12, 6) };
            Label lblKey = new Label
            {
                Text = "去重依据列：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true, Location = new Point(6, 8)
            };
            chkColumns = new CheckedListBox
            {
                Location = new Point(90, 6), Size = new Size(380, 56),
                CheckOnClick = true, Font = new Font("Microsoft YaHei", 8.5F),
                BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle
            };
            Label lblKeep = new Label
            {
                Text = "保留策略：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true, Location = new Point(480, 10)
            };
            cboKeep = new ComboBox
            {
                Location = new Point(550, 7), Size = new Size(160, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Microsoft YaHei", 9F), BackColor = Color.White
            };
            cboKeep.Items.Add("保留首次出现的行");
            cboKeep.Items.Add("保留末次出现的行");
            cboKeep.SelectedIndex = 0;
            btnFind = new Button
            {
                Text = "查找重复", FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(255, 165, 0), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 30),
                Location = new Point(730, 10), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand
            };
            panelConfig.Controls.Add(lblKey);
            panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(lblKeep);
            panelConfig.Controls.Add(cboKeep);
            panelConfig.Controls.Add(btnFind);

            dgv = new DataGridView
            {
                Dock = DockStyle.Fill, BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false, AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true, Font = new Font("Microsoft YaHei", 9F),
                ColumnHeadersHeight = 32,
                RowTemplate = { Height = 28 }
            };

            Panel bottomBar = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = Color.FromArgb(248, 248, 248) };
            btnSelect = new Button
            {
                Text = "选择 Excel 文件", FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F), Size = new Size(130, 32),
                Location = new Point(16, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand
            };
            btnRemove = new Button
            {
                Text = "执行去重", FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F), Size = new Size(110, 32),
                Location = new Point(162, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand
            };
            btnSave = new Button
            {
                Text = "另存为新文件", FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F), Size = new Size(120, 32),
                Location = new Point(288, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand
            };
            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Size = new Size(200, 6), Location = new Point(700, 24), Visible = false
            };
            bottomBar.Controls.Add(btnSelect);
            bottomBar.Controls.Add(btnRemove);
            bottomBar.Controls.Add(btnSave);
            bottomBar.Controls.Add(progressBar);

            // WinForms docks controls from the back of the z-order, so the later-added topBar and
            // bottomBar claim their edges first, panelConfig stacks below topBar, and the Fill
            // grid takes whatever space remains.
            Controls.Add(dgv);
            Controls.Add(panelConfig);
            Controls.Add(bottomBar);
            Controls.Add(topBar);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnFind.Click += BtnFind_Click;
            btnRemove.Click += BtnRemove_Click;
            btnSave.Click += BtnSave_Click;
        }

        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                ofd.Title = "选择 Excel 文件";
                // Cancelling the dialog returns before any state is reset, so a previously loaded
                // table stays usable.
                if (ofd.ShowDialog() != DialogResult.OK) return;

                _sourceFilePath = ofd.FileName;
                _removedCount = 0;
                _duplicateRowIndices.Clear();

                SetLoadingState(true);
                lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                try
                {
                    // ReadExcel runs on a thread-pool thread; the await resumes on the UI thread,
                    // which is why the grid and list can be updated directly afterwards.
                    _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                    dgv.DataSource = _dataTable;

                    chkColumns.Items.Clear();
                    // Every column starts checked, so by default two rows count as duplicates only
                    // when all their values match.
                    foreach (DataColumn col in _dataTable.Columns)
                        chkColumns.Items.Add(col.ColumnName, true);

                    lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请勾选去重依据列，点击「查找重复」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblDuplicateCount.Text = "";
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"读取失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败，请重新选择文件";
                    lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                }
                finally { SetLoadingState(false); }
            }
        }

        private DataTable ReadExcel(string filePath)
        {
            DataTable dt = new DataTable();
            using (FileStream fs = File.OpenRead(filePath))
            {
                // Only the .xlsx extension selects the XSSF reader; any other extension, including
                // .xls, is opened with the HSSF reader for the binary format.
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs) : new HSSFWorkbook(fs);
                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception("没有找到工作表！");

                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception("表头为空！");

                // In NPOI, LastCellNum is one past the last cell index, so this visits every
                // header cell. Blank headers become "列" plus the 1-based position, and repeated
                // names get a counter: three "名称" headers become 名称, 名称_2 and 名称_3.
                for (int i = 0; i < headerRow.LastCellNum; i++)
                {
                    string colName = headerRow.GetCell(i)?.ToString()?.Trim();
                    string safeName = string.IsNullOrEmpty(colName) ? $"列{i + 1}" : colName;
                    int dup = 1;
                    string baseName = safeName;
                    while (dt.Columns.Contains(safeName))
                    {
                        dup++;
                        safeName = $"{baseName}_{dup}";
                    }
                    dt.Columns.Add(safeName);
                }

                // LastRowNum is the zero-based index of the last row, hence the inclusive bound;
                // row 0 is the header. A missing row yields null, and the null-conditional turns
                // each of its cells into an empty string, so blank rows are kept as all-empty
                // rows. Cells past the header width are not read.
                for (int r = 1; r <= sheet.LastRowNum; r++)
                {
                    IRow dataRow = sheet.GetRow(r);
                    DataRow newRow = dt.NewRow();
                    for (int c = 0; c < headerRow.LastCellNum; c++)
                        newRow[c] = CellText.Of(dataRow?.GetCell(c))?.Trim() ?? "";
                    dt.Rows.Add(newRow);
                }
            }
            return dt;
        }

        /// <summary>
        /// Called with false in a finally block, so the buttons are re-enabled and the cursor
        /// restored even when loading fails.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            progressBar.Visible = loading;
            btnSelect.Enabled = !loading;
            btnFind.Enabled = !loading;
            btnRemove.Enabled = !loading;
            btnSave.Enabled = !loading;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        private void BtnFind_Click(object sender, EventArgs e)
        {
            if (_dataTable == null) { MessageBox.Show("请先选择 Excel 文件加载数据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // The cast to string holds because the items were added as column names in
            // BtnSelect_Click.
            var checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedCols.Count == 0) { MessageBox.Show("请至少勾选一列作为去重依据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            _duplicateRowIndices.Clear();
            // Only key presence is tested; the stored first-row index is never read back here.
            Dictionary<string, int> seen = new Dictionary<string, int>();

            for (int i = 0; i < _dataTable.Rows.Count; i++)
            {
                // The key joins the trimmed values of the checked columns in checked order with
                // "||"; for columns A and B holding "x" and " y ", the key is "x||y". Nulls become
                // empty strings.
                string key = string.Join("||", checkedCols.Select(c => _dataTable.Rows[i][c]?.ToString()?.Trim() ?? ""));
                if (seen.ContainsKey(key)) _duplicateRowIndices.Add(i);
                else seen[key] = i;
            }

            // 标注橙色
            // A header click sorts the grid; clearing that sort puts grid row i back on table row i.
            _dataTable.DefaultView.Sort = "";
            // Rows flagged here are the later copies only, which matches the keep-first strategy;
            // the first occurrence of each key stays white.
            foreach (DataGridViewRow dr in dgv.Rows)
                dr.DefaultCellStyle.BackColor = _duplicateRowIndices.Contains(dr.Index) ? Color.FromArgb(255, 240, 210) : Color.White;

            int count = _duplicateRowIndices.Count;
            lblDuplicateCount.Text = count > 0 ? $"⚠ 检测到 {count} 行重复数据（已标橙）" : "✓ 未发现重复行";
            lblDuplicateCount.ForeColor = count > 0 ? Color.FromArgb(200, 100, 0) : Color.FromArgb(16, 124, 65);
            // The step hint advances only when duplicates exist; with none, lblInfo keeps its
            // previous text.
            if (count > 0)
                lblInfo.Text = $"✅ 第 3 步：找到 {count} 行重复　　请点击「执行去重」";
        }

        private void BtnRemove_Click(object sender, EventArgs e)
        {
            if (_dataTable == null) { MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // A non-empty list shows a search found duplicates, but the rows removed below are
            // recomputed from the columns checked now.
            if (_duplicateRowIndices.Count == 0) { MessageBox.Show("请先点击「查找重复」按钮检测重复行！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            if (chkColumns.CheckedItems.Count == 0) { MessageBox.Show("请至少勾选一列作为去重依据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // Index 0 is the first combo entry, keep first occurrence; anything else means keep
            // last.
            string keepMode = cboKeep.SelectedIndex == 0 ? "首次出现" : "末次出现";
            DialogResult r = MessageBox.Show($"确认删除 {_duplicateRowIndices.Count} 行重复数据？\n（保留策略：{keepMode}）", "确认去重", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (r != DialogResult.Yes) return;

            var checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            List<int> toRemove = new List<int>();

            if (cboKeep.SelectedIndex == 0)
            {
                // 保留首次：记录已出现的 key，重复的标记删除
                Dictionary<string, int> seen = new Dictionary<string, int>();
                // Same key construction and first-wins rule as BtnFind_Click, so with unchanged
                // column choices this selects exactly the orange rows.
                for (int i = 0; i < _dataTable.Rows.Count; i++)
                {
                    string key = string.Join("||", checkedCols.Select(c => _dataTable.Rows[i][c]?.ToString()?.Trim() ?? ""));
                    if (seen.ContainsKey(key)) toRemove.Add(i);
                    else seen[key] = i;
                }
            }
            else
            {
                // 保留末次：记录每个 key 最后出现的行，其余行标记删除
                Dictionary<string, int> lastRowByKey = new Dictionary<string, int>();
                for (int i = 0; i < _dataTable.Rows.Count; i++)
                {
                    string key = string.Join("||", checkedCols.Select(c => _dataTable.Rows[i][c]?.ToString()?.Trim() ?? ""));
                    lastRowByKey[key] = i;
                }
                // Later rows overwrite earlier ones in lastRowByKey, so each key maps to its last
                // row. If rows 0, 3 and 5 share a key, only 5 is kept and 0 and 3 are removed.
                HashSet<int> toKeep = new HashSet<int>(lastRowByKey.Values);
                for (int i = 0; i < _dataTable.Rows.Count; i++)
                    if (!toKeep.Contains(i)) toRemove.Add(i);
            }

            // Deleting from the highest index down keeps the remaining indices valid: for {1, 4},
            // row 4 is removed first, whereas removing row 1 first would shift the old row 4 to
            // index 3.
            toRemove.Sort();
            toRemove.Reverse();
            foreach (int idx in toRemove)
            {
                _dataTable.Rows.RemoveAt(idx);
                // Counts each deleted row into the running total shown in lblInfo and the save
                // message.
                _removedCount++;
            }

            // Clearing and rebinding the data source rebuilds the grid rows from the trimmed
            // table, which also drops the orange styling set during the search.
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;
            _duplicateRowIndices.Clear();
            lblInfo.Text = $"✅ 第 4 步：已删除 {_removedCount} 行重复数据，剩余 {_dataTable.Rows.Count} 行　　请点击「另存为新文件」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblDuplicateCount.Text = "✓ 重复行已清除";
            lblDuplicateCount.ForeColor = Color.FromArgb(16, 124, 65);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_dataTable == null) { MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // Zero means nothing has been removed since loading, so saving would just copy the
            // data; the user must confirm.
            if (_removedCount == 0)
            {
                DialogResult r = MessageBox.Show("还没有执行去重操作，确定直接保存当前数据吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (r != DialogResult.Yes) return;
            }

            // For a source named data.xlsx the suggested name is data_已去重.xlsx, offered in the
            // source file's folder.
            string defaultName = Path.GetFileNameWithoutExtension(_sourceFilePath) + "_已去重" + Path.GetExtension(_sourceFilePath);
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel 文件|*.xlsx;*.xls";
                sfd.FileName = defaultName;
                sfd.Title = "另存为新文件";
                sfd.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);
                if (sfd.ShowDialog() != DialogResult.OK) return;

                try
                {
                    SaveDataTableToExcel(_dataTable, sfd.FileName);
                    // Pointing the path at the saved file makes the next save suggest a name and
                    // folder derived from it.
                    _sourceFilePath = sfd.FileName;
                    lblInfo.Text = $"✅ 完成！文件已保存：{Path.GetFileName(sfd.FileName)}";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    MessageBox.Show($"🎉 保存成功！共删除 {_removedCount} 行重复数据", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"保存失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Builds a fresh workbook with one sheet named Sheet1: column names go in row 0 and table
        /// row r goes in sheet row r + 1. Every cell is written as a string, so numeric or date
        /// cells from the source come back as text. The format follows the target extension, with
        /// anything other than .xlsx written as .xls.
        /// </summary>
        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow headerRow = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
                headerRow.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                IRow dataRow = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                    dataRow.CreateCell(c).SetCellValue(dt.Rows[r][c]?.ToString() ?? "");
            }
            // File.Create overwrites an existing file of the same name; any exception here reaches
            // the catch in BtnSave_Click.
            using (FileStream fs = File.Create(filePath))
                workbook.Write(fs);
        }

        /// <summary>
        /// Only the designer container is disposed explicitly; the controls built in InitUI belong
        /// to the Controls collection and are disposed through the base call.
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
        /// Sets font-based autoscaling and the design size; InitUI later switches the control to
        /// fill its parent.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "UcRemoveDuplicates";
            Size = new Size(1117, 691);
            ResumeLayout(false);
        }
    }
}
