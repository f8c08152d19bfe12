/*
 * Loads the first sheet of an .xlsx or .xls workbook into a grid, flags problem cells in the
 * columns the user picks, colors them, and can write a colored copy of the table. Choosing a file
 * reads it on a worker task, then fills the grid and the column checklist. Inspecting rebuilds the
 * shared issue map, keyed by table row and column position. The grid coloring and the save step
 * both read that map, so saving reflects the latest inspection. The set of text-typed cells,
 * captured while reading, is what lets the text-number rule tell text from numbers, because the
 * table holds every value as a string.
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

namespace SeldaRen {
    public class UcDataInspection : UserControl {
        /// <summary>
        /// Null until a file loads successfully; the inspect and save handlers return early while
        /// it is null. The issue strings stored in _cellIssues must match the switch cases in
        /// BtnInspect_Click and SaveWithColors, or cells go uncolored.
        /// </summary>
        private DataTable _dataTable;
        private string _sourceFilePath = "";

        // 记录每个单元格的问题（key: (行,列) value: 问题类型）
        private readonly Dictionary<Tuple<int,int>, string> _cellIssues = new Dictionary<Tuple<int,int>, string>();
        // (行,列) of the cells that were text in the file, since the table holds every value as text.
        private HashSet<Tuple<int,int>> _textCells = new HashSet<Tuple<int,int>>();

        private Label lblInfo;
        private Label lblDesc;
        private Label lblStatus;
        private Label lblLoading;
        private Button btnSelect;
        private Button btnInspect;
        private Button btnSave;
        private ProgressBar progressBar;
        private DataGridView dgv;
        private CheckedListBox chkColumns;
        private CheckBox chkRuleEmpty;
        private CheckBox chkRuleTextNum;
        private CheckBox chkRuleDuplicate;
        private CheckBox chkRuleNegative;

        private System.ComponentModel.IContainer components = null;

        public UcDataInspection() {
            InitUI();
        }

        private void InitUI() {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;
            this.Padding = new Padding(0);

            Panel panelInfo = new Panel { Dock = DockStyle.Top, Height = 80, BackColor = Color.FromArgb(248, 248, 248) };
            lblInfo = new Label { Text = "👉 第 1 步：请先点击底部「选择 Excel 文件」按钮加载数据", Dock = DockStyle.Top, Height = 28, Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16,124,65), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14,0,0,0) };
            lblDesc = new Label { Text = "💡 数据巡检：勾选检查规则和目标列，有问题的单元格会被标色（不改原数据）。巡检完可另存为带标记的新文件。", Dock = DockStyle.Top, Height = 22, Font = new Font("Microsoft YaHei", 8.5f), ForeColor = Color.FromArgb(100,100,100), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14,0,0,0) };
            lblStatus = new Label { Text = "", Dock = DockStyle.Top, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(150,150,150), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14,0,0,0) };
            lblLoading = new Label { Text = "⏳ 正在处理，请稍候...", Dock = DockStyle.Bottom, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(220,80,60), TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0,0,14,0), Visible = false };
            // Docked controls are laid out in reverse order of adding, so lblInfo ends up topmost,
            // then lblDesc, then lblStatus, with lblLoading pinned to the bottom.
            panelInfo.Controls.Add(lblLoading);
            panelInfo.Controls.Add(lblStatus);
            panelInfo.Controls.Add(lblDesc);
            panelInfo.Controls.Add(lblInfo);

            Panel panelOptions = new Panel { Dock = DockStyle.Top, Height = 158, BackColor = Color.FromArgb(252, 252, 252), BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(10, 6, 10, 6) };

            FlowLayoutPanel flowRules = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, FlowDirection = FlowDirection.LeftToRight, BackColor = Color.Transparent, Margin = new Padding(0) };
            chkRuleEmpty = new CheckBox { Text = "🔴 标记空值", Checked = true, AutoSize = true, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(180,0,0), Margin = new Padding(0,4,20,0) };
            chkRuleTextNum = new CheckBox { Text = "🟡 标记文本型数字", Checked = true, AutoSize = true, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(150,120,0), Margin = new Padding(0,4,20,0) };
            chkRuleDuplicate = new CheckBox { Text = "🟠 标记重复值", Checked = true, AutoSize = true, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(180,80,0), Margin = new Padding(0,4,20,0) };
            chkRuleNegative = new CheckBox { Text = "🟣 标记负数", Checked = false, AutoSize = true, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(100,0,150), Margin = new Padding(0,4,20,0) };
            flowRules.Controls.Add(chkRuleEmpty);
            flowRules.Controls.Add(chkRuleTextNum);
            flowRules.Controls.Add(chkRuleDuplicate);
            flowRules.Controls.Add(chkRuleNegative);

            Label lblColCheck = new Label { Text = "目标列（默认全选，规则将应用到这些列）：", Dock = DockStyle.Top, Height = 24, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60,60,60), TextAlign = ContentAlignment.BottomLeft };

            chkColumns = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, Font = new Font("Microsoft YaHei", 8.5f), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };

            // chkColumns is added first, so it is docked last and fills whatever height the rule
            // row and the label leave.
            panelOptions.Controls.Add(chkColumns);
            panelOptions.Controls.Add(lblColCheck);
            panelOptions.Controls.Add(flowRules);

            Panel panelBottom = new Panel { Dock = DockStyle.Bottom, Height = 52, BackColor = Color.FromArgb(248,248,248), Padding = new Padding(10,8,10,8) };
            Panel panelBtns = new Panel { Dock = DockStyle.Left, Width = 380, BackColor = Color.Transparent };
            btnSelect = new Button { Text = "选择 Excel 文件", Dock = DockStyle.Left, Width = 128, Height = 36, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16,124,65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnInspect = new Button { Text = "开始巡检", Dock = DockStyle.Left, Width = 108, Height = 36, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220,80,60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnSave = new Button { Text = "另存为新文件", Dock = DockStyle.Left, Width = 118, Height = 36, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0,120,215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            // Added in reverse so that, with left docking, the buttons read select, inspect, save
            // from left to right.
            panelBtns.Controls.Add(btnSave);
            panelBtns.Controls.Add(btnInspect);
            panelBtns.Controls.Add(btnSelect);
            // A marquee style is used because reading reports no progress amount, only that work
            // is running.
            progressBar = new ProgressBar { Dock = DockStyle.Right, Width = 180, Height = 6, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Visible = false };
            panelBottom.Controls.Add(progressBar);
            panelBottom.Controls.Add(panelBtns);

            // AllowUserToAddRows is off, so the grid has no extra blank row and grid row indexes
            // line up with table row indexes when colors are applied.
            dgv = new DataGridView { Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.None, AllowUserToAddRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, ReadOnly = true, Font = new Font("Microsoft YaHei", 9f), ColumnHeadersHeight = 32, RowTemplate = { Height = 28 }, GridColor = Color.FromArgb(220,220,220) };

            // The grid is added first, so it fills the space left after panelInfo and panelOptions
            // take the top and panelBottom takes the bottom.
            this.Controls.Add(dgv);
            this.Controls.Add(panelOptions);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelInfo);

            btnSelect.Click += BtnSelect_Click;
            btnInspect.Click += BtnInspect_Click;
            btnSave.Click += BtnSave_Click;
        }

        /// <summary>
        /// The read runs inside Task.Run so the window stays responsive. The await resumes on the
        /// UI thread, where the grid, the checklist and the labels are updated.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e) {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls" }) {
                if (ofd.ShowDialog() != DialogResult.OK) return;

                // The path is stored before reading. After a failed read it names the new file
                // while _dataTable still holds the previously loaded table.
                _sourceFilePath = ofd.FileName;
                _cellIssues.Clear();
                SetLoadingState(true);
                lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                try {
                    // _dataTable is assigned only if ReadExcel returns; an exception leaves the
                    // old table and grid in place.
                    _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                    dgv.DataSource = _dataTable;

                    chkColumns.Items.Clear();
                    // Every column starts checked. Items are plain column-name strings, which
                    // BtnInspect_Click casts back from CheckedItems.
                    foreach (DataColumn col in _dataTable.Columns)
                        chkColumns.Items.Add(col.ColumnName, true);

                    lblInfo.Text = $"✅ 已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请勾选规则和列，点击底部「开始巡检」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblStatus.Text = "";
                } catch (Exception ex) {
                    MessageBox.Show("读取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败";
                    lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                } finally {
                    // Runs on success and failure alike, so the buttons are always re-enabled.
                    SetLoadingState(false);
                }
            }
        }

        private DataTable ReadExcel(string filePath) {
            DataTable dt = new DataTable();
            using (FileStream fs = File.OpenRead(filePath)) {
                // Any extension other than .xlsx, ignoring case, is opened with the legacy binary
                // reader.
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx" ? (IWorkbook)new XSSFWorkbook(fs) : new HSSFWorkbook(fs);
                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception("没有工作表！");

                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception("表头为空！");

                // LastCellNum is one past the last cell index, and the header alone sets the
                // column count. Data cells to the right of the last header cell are not read.
                for (int i = 0; i < headerRow.LastCellNum; i++) {
                    string colName = headerRow.GetCell(i)?.ToString()?.Trim();
                    // Blank headers become 列 plus the 1-based position. Repeats get _2, _3 and so
                    // on: headers A, A, A become A, A_2, A_3.
                    string uniqueName = string.IsNullOrEmpty(colName) ? $"列{i+1}" : colName;
                    int suffix = 1;
                    string baseName = uniqueName;
                    while (dt.Columns.Contains(uniqueName)) {
                        suffix++;
                        uniqueName = $"{baseName}_{suffix}";
                    }
                    dt.Columns.Add(uniqueName);
                }

                var textCells = new HashSet<Tuple<int,int>>();
                // LastRowNum is the zero-based index of the last row, and sheet row 0 is the
                // header. A missing sheet row still adds a row of empty strings, so sheet row i
                // always becomes table row i-1.
                for (int i = 1; i <= sheet.LastRowNum; i++) {
                    IRow row = sheet.GetRow(i);
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++) {
                        // A null result from CellText.Of is stored as an empty string, so no table
                        // cell is null.
                        dr[j] = CellText.Of(row?.GetCell(j)) ?? "";
                        // The key uses i-1 so it matches table row positions, the same coordinates
                        // as _cellIssues.
                        if (row?.GetCell(j)?.CellType == CellType.String) textCells.Add(Tuple.Create(i - 1, j));
                    }
                    dt.Rows.Add(dr);
                }
                // The field is replaced whole, and only after the full read succeeds.
                _textCells = textCells;
            }
            return dt;
        }

        private void BtnInspect_Click(object sender, EventArgs e) {
            if (_dataTable == null) {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The checked items are column names, matched below against each table column's name.
            List<string> checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedCols.Count == 0) {
                MessageBox.Show("请至少勾选一列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            bool anyRule = chkRuleEmpty.Checked || chkRuleTextNum.Checked || chkRuleDuplicate.Checked || chkRuleNegative.Checked;
            if (!anyRule) {
                MessageBox.Show("请至少勾选一条检查规则！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Cleared so marks from an earlier run, or on columns now unchecked, are not kept.
            _cellIssues.Clear();

            int emptyCount = 0;
            int textNumCount = 0;
            int duplicateCount = 0;
            int negativeCount = 0;

            // 先统计重复值（每列单独统计）
            Dictionary<string, Dictionary<string, int>> colValueCounts = new Dictionary<string, Dictionary<string, int>>();
            // Counts run over every row of each checked column, blanks included, before any
            // marking, so a value's total is known when its first copy is seen. For values 5, 5, 8
            // the counts are 5→2 and 8→1.
            if (chkRuleDuplicate.Checked) {
                foreach (string col in checkedCols) {
                    var valueCounts = new Dictionary<string, int>();
                    foreach (DataRow row in _dataTable.Rows) {
                        string val = row[col]?.ToString() ?? "";
                        if (!valueCounts.ContainsKey(val)) valueCounts[val] = 0;
                        valueCounts[val]++;
                    }
                    colValueCounts[col] = valueCounts;
                }
            }

            // All columns are walked, and unchecked ones skipped, so colIdx stays the table column
            // index stored in the key.
            for (int rowIdx = 0; rowIdx < _dataTable.Rows.Count; rowIdx++) {
                for (int colIdx = 0; colIdx < _dataTable.Columns.Count; colIdx++) {
                    string colName = _dataTable.Columns[colIdx].ColumnName;
                    if (!checkedCols.Contains(colName)) continue;

                    string val = _dataTable.Rows[rowIdx][colIdx]?.ToString() ?? "";
                    var key = Tuple.Create(rowIdx, colIdx);

                    // 检查顺序：空值 > 重复值 > 文本型数字 > 负数（优先级从高到低）
                    if (chkRuleEmpty.Checked && string.IsNullOrWhiteSpace(val)) {
                        // The else-if chain gives each cell at most one issue. For the values "7",
                        // "7", " " the first two are duplicates and the blank one is an empty
                        // value.
                        _cellIssues[key] = "空值";
                        emptyCount++;
                    }
                    // 重复值检测：该列同一值出现2次及以上
                    else if (chkRuleDuplicate.Checked && !string.IsNullOrWhiteSpace(val)
                        && colValueCounts[colName].ContainsKey(val) && colValueCounts[colName][val] > 1) {
                        // Blank cells are left out of the duplicate rule here even though they
                        // were counted above.
                        _cellIssues[key] = "重复值";
                        duplicateCount++;
                    }
                    else if (chkRuleTextNum.Checked && !string.IsNullOrWhiteSpace(val) && _textCells.Contains(key) && System.Text.RegularExpressions.Regex.IsMatch(val, @"^\d+$")) {
                        _cellIssues[key] = "文本型数字";
                        textNumCount++;
                    }
                    else if (chkRuleNegative.Checked && !string.IsNullOrWhiteSpace(val)) {
                        double num;
                        // NumberStyles.Any with the invariant culture accepts thousands
                        // separators, exponents and parentheses, so "(7)" parses as -7 and is
                        // flagged. This is reached only when no earlier rule matched.
                        if (double.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out num) && num < 0) {
                            _cellIssues[key] = "负数";
                            negativeCount++;
                        }
                    }
                }
            }

            // Clearing and resetting the DataSource rebuilds the grid rows, which drops the
            // previous cell colors. The new colors must be applied after this step, never before
            // it. A sort the user chose by clicking a header stays on the table's default view, so
            // it is cleared first.
            _dataTable.DefaultView.Sort = "";
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;

            foreach (var kv in _cellIssues) {
                // The dictionary key holds DataTable row and column positions. These match grid
                // row and column indexes because the grid shows rows and columns in table order
                // once the sort is cleared.
                var cell = dgv.Rows[kv.Key.Item1].Cells[kv.Key.Item2];
                // The cases must match the strings assigned in the loop above; any other value
                // leaves the cell uncolored.
                switch (kv.Value) {
                    case "空值": cell.Style.BackColor = Color.FromArgb(255, 200, 200); break;
                    case "重复值": cell.Style.BackColor = Color.FromArgb(255, 220, 180); break;
                    case "文本型数字": cell.Style.BackColor = Color.FromArgb(255, 255, 200); break;
                    case "负数": cell.Style.BackColor = Color.FromArgb(230, 200, 255); break;
                }
            }

            var sb = new System.Text.StringBuilder();
            // Each count is a number of cells, not rows, and a cell falls into only one count.
            sb.AppendLine($"✅ 巡检完成！共检查 {_dataTable.Rows.Count} 行 × {checkedCols.Count} 列\n📊 发现异常：");
            if (emptyCount > 0) sb.AppendLine($"  🔴 空值：{emptyCount} 个");
            if (duplicateCount > 0) sb.AppendLine($"  🟠 重复值：{duplicateCount} 个");
            if (textNumCount > 0) sb.AppendLine($"  🟡 文本型数字：{textNumCount} 个");
            if (negativeCount > 0) sb.AppendLine($"  🟣 负数：{negativeCount} 个");
            // Shown only when all four counts are zero, which also happens when the checked rules
            // found nothing in the chosen columns.
            if (emptyCount + textNumCount + duplicateCount + negativeCount == 0) sb.AppendLine("  ✨ 未发现异常，数据很干净！");
            sb.AppendLine("\n💡 建议：");
            if (emptyCount > 0) sb.AppendLine("  · 空值可用「空值处理」功能填充或删除");
            if (textNumCount > 0) sb.AppendLine("  · 文本型数字可用「数字与文本互转」功能转换");
            if (duplicateCount > 0) sb.AppendLine("  · 重复值可用「去重」功能处理");

            lblInfo.Text = $"✅ 巡检完成！空值:{emptyCount} 重复:{duplicateCount} 文本数字:{textNumCount} 负数:{negativeCount}";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblStatus.Text = "✓ 巡检完成，可另存为新文件";
            lblStatus.ForeColor = Color.FromArgb(16, 124, 65);

            // The icon is a warning whenever any issue was found.
            MessageBox.Show(sb.ToString(), "巡检报告", MessageBoxButtons.OK, (emptyCount+duplicateCount+textNumCount+negativeCount) > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        private void BtnSave_Click(object sender, EventArgs e) {
            if (_dataTable == null) {
                MessageBox.Show("请先选择文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The prompt appears whenever no issues are recorded, which also covers an inspection
            // that found nothing.
            if (_cellIssues.Count == 0) {
                var result = MessageBox.Show("还没有执行巡检，确定直接保存吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes) return;
            }

            // Example: a source named sales.xls gives sales_已巡检.xls, offered in the source file's
            // folder.
            string defaultName = Path.GetFileNameWithoutExtension(_sourceFilePath) + "_已巡检" + Path.GetExtension(_sourceFilePath);
            using (SaveFileDialog sfd = new SaveFileDialog { Filter = "Excel 文件|*.xlsx;*.xls", FileName = defaultName, InitialDirectory = Path.GetDirectoryName(_sourceFilePath) }) {
                if (sfd.ShowDialog() != DialogResult.OK) return;

                try {
                    // Only the first sheet's table is written, so other sheets in the source do
                    // not reach the new file.
                    SaveWithColors(_dataTable, sfd.FileName);
                    lblInfo.Text = "✅ 已保存：" + Path.GetFileName(sfd.FileName);
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    MessageBox.Show("🎉 保存成功！颜色已写入新文件。", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                } catch (Exception ex) {
                    MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void SaveWithColors(DataTable dt, string filePath) {
            // The format follows the chosen save path, not the source: .xlsx writes the newer
            // format and any other extension writes the legacy binary format.
            IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx" ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");

            // The four fill styles are created once and shared by all flagged cells, so the
            // workbook holds four extra styles rather than one per cell. Indexed palette colors
            // stand in for the grid's RGB colors.
            ICellStyle redStyle = workbook.CreateCellStyle();
            redStyle.FillPattern = FillPattern.SolidForeground;
            redStyle.FillForegroundColor = IndexedColors.Rose.Index;

            ICellStyle orangeStyle = workbook.CreateCellStyle();
            orangeStyle.FillPattern = FillPattern.SolidForeground;
            orangeStyle.FillForegroundColor = IndexedColors.LightOrange.Index;

            ICellStyle yellowStyle = workbook.CreateCellStyle();
            yellowStyle.FillPattern = FillPattern.SolidForeground;
            yellowStyle.FillForegroundColor = IndexedColors.LightYellow.Index;

            ICellStyle purpleStyle = workbook.CreateCellStyle();
            purpleStyle.FillPattern = FillPattern.SolidForeground;
            purpleStyle.FillForegroundColor = IndexedColors.Lavender.Index;

            // The header is sheet row 0, so table row r is written to sheet row r+1, and the issue
            // key (r, c) still matches.
            IRow header = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
                header.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);

            for (int rowIdx = 0; rowIdx < dt.Rows.Count; rowIdx++) {
                IRow row = sheet.CreateRow(rowIdx + 1);
                for (int colIdx = 0; colIdx < dt.Columns.Count; colIdx++) {
                    var cell = row.CreateCell(colIdx);
                    // Every value is written as a string cell, so cells that were numbers in the
                    // source become text in the new file.
                    cell.SetCellValue(dt.Rows[rowIdx][colIdx]?.ToString() ?? "");

                    var key = Tuple.Create(rowIdx, colIdx);
                    string issue;
                    // Cells with no recorded issue keep the default style.
                    if (_cellIssues.TryGetValue(key, out issue)) {
                        switch (issue) {
                            case "空值": cell.CellStyle = redStyle; break;
                            case "文本型数字": cell.CellStyle = yellowStyle; break;
                            case "重复值": cell.CellStyle = orangeStyle; break;
                            case "负数": cell.CellStyle = purpleStyle; break;
                        }
                    }
                }
            }

            // File.Create overwrites an existing file at the chosen path.
            using (FileStream fs = File.Create(filePath)) {
                workbook.Write(fs);
            }
        }

        /// <summary>
        /// While loading, all three buttons are disabled, so a second read cannot start and the
        /// table cannot be inspected or saved mid-read.
        /// </summary>
        private void SetLoadingState(bool loading) {
            lblLoading.Visible = loading;
            progressBar.Visible = loading;
            btnSelect.Enabled = !loading;
            btnInspect.Enabled = !loading;
            btnSave.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Disposes the component container when one exists; the base call then disposes the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets font-based scaling.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
