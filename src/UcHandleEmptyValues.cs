/*
 * Loads the first sheet of an Excel workbook into a DataTable, finds rows whose checked columns
 * hold blank text, fills or deletes those blanks, and writes the table to a new workbook. Loading
 * runs ReadExcel on a worker thread through Task.Run, then binds the table to the grid and lists
 * every column in the checklist, already checked. Find, process and save all work on the shared
 * _dataTable, and process rescans the table itself, so it does not depend on find having run.
 * _processedCount links process to save: saving with a zero count first asks for confirmation.
 * Every column is created as text, so cells are written back as strings.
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
    public class UcHandleEmptyValues : UserControl
    {
        /// <summary>
        /// Null until the first load succeeds; each button handler checks for null before touching
        /// it.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// Replaced by the save path after a successful save, so a later save takes its default
        /// name and folder from the last saved file.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Table row indices flagged by the last find, used only to colour grid rows; cleared on
        /// load and after processing, since deleted rows shift indices.
        /// </summary>
        private List<int> _emptyRowIndices = new List<int>();
        /// <summary>
        /// Cells filled or rows deleted by the last process run; reset on load and at the start of
        /// each run, and checked by save to decide whether to warn.
        /// </summary>
        private int _processedCount = 0;

        private Label lblInfo, lblDesc, lblEmptyCount, lblLoading;
        private DataGridView dgv;
        private Button btnSelect, btnFind, btnProcess, btnSave;
        private ProgressBar progressBar;
        private CheckedListBox chkColumns;
        private ComboBox cboFillMode;
        private TextBox txtFillValue;
        private Panel panelConfig;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitUI must create the buttons before BindEvents attaches handlers to them, or
        /// BindEvents would dereference null fields.
        /// </summary>
        public UcHandleEmptyValues()
        {
            InitializeComponent();
            BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        /// <summary>
        /// Docked controls are laid out starting from the last one added, so adding panelTop last
        /// puts it at the very top with panelConfig directly beneath it, panelBottom at the bottom,
        /// and the Fill grid in the remaining space.
        /// </summary>
        private void InitUI()
        {
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            // 顶部信息栏
            Panel panelTop = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };

            lblInfo = new Label { Text = "👉 第 1 步：请先点击「选择 Excel 文件」按钮加载数据", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(16, 124, 65), AutoSize = false, Size = new Size(650, 22), Location = new Point(16, 4), TextAlign = ContentAlignment.MiddleLeft };
            lblDesc = new Label { Text = "💡 空值处理：选中列中的空白单元格，可选择填充固定值、向前/向后填充，或直接删除含空值的整行。", Font = new Font("Microsoft YaHei", 8.5F), ForeColor = Color.FromArgb(100, 100, 100), AutoSize = false, Size = new Size(880, 20), Location = new Point(16, 26), TextAlign = ContentAlignment.MiddleLeft };
            lblEmptyCount = new Label { Text = "", Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(150, 150, 150), AutoSize = false, Size = new Size(400, 22), Location = new Point(16, 46), TextAlign = ContentAlignment.MiddleLeft };
            lblLoading = new Label { Text = "⏳ 正在读取文件，请稍候...", Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(220, 80, 60), AutoSize = false, Size = new Size(300, 22), Location = new Point(680, 4), TextAlign = ContentAlignment.MiddleLeft, Visible = false };

            panelTop.Controls.Add(lblInfo);
            panelTop.Controls.Add(lblDesc);
            panelTop.Controls.Add(lblEmptyCount);
            panelTop.Controls.Add(lblLoading);

            // 配置区
            panelConfig = new Panel { Dock = DockStyle.Top, Height = 80, BackColor = Color.FromArgb(252, 252, 252), Padding = new Padding(12, 6, 12, 6) };

            Label lblColumns = new Label { Text = "目标列：", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(6, 8) };
            chkColumns = new CheckedListBox { Location = new Point(65, 6), Size = new Size(280, 66), CheckOnClick = true, Font = new Font("Microsoft YaHei", 8.5F), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };

            Label lblFillMode = new Label { Text = "处理方式：", Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(350, 10) };
            cboFillMode = new ComboBox
            {
                Location = new Point(420, 7),
                Size = new Size(200, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.White
            };
            // Item positions are the mode numbers used by the switch in BtnProcess_Click: 0 fixed
            // value, 1 fill from above, 2 fill from below, 3 delete rows; reordering these items
            // breaks that mapping.
            cboFillMode.Items.Add("填入指定内容");
            cboFillMode.Items.Add("用上方的值填充（向下补齐）");
            cboFillMode.Items.Add("用下方的值填充（向上补齐");
            cboFillMode.Items.Add("删除含空值的行");
            // The index is set before the handler below is attached, so the handler cannot run
            // while txtFillValue is still null.
            cboFillMode.SelectedIndex = 0;
            cboFillMode.SelectedIndexChanged += (s, e) =>
            {
                // Only mode 0 reads the fill value, so the box is hidden for the other modes.
                txtFillValue.Visible = (cboFillMode.SelectedIndex == 0);
            };

            txtFillValue = new TextBox
            {
                Location = new Point(630, 8),
                Size = new Size(100, 23),
                Font = new Font("Microsoft YaHei", 9F),
                Text = "未知",
                Visible = true,
                BorderStyle = BorderStyle.FixedSingle
            };

            btnFind = new Button { Text = "查找空值", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(100, 30), Location = new Point(750, 10), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };

            panelConfig.Controls.Add(lblColumns);
            panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(lblFillMode);
            panelConfig.Controls.Add(cboFillMode);
            panelConfig.Controls.Add(txtFillValue);
            panelConfig.Controls.Add(btnFind);

            // 数据表格
            dgv = new DataGridView { Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.None, AllowUserToAddRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, ReadOnly = true, Font = new Font("Microsoft YaHei", 9F), ColumnHeadersHeight = 32, RowTemplate = { Height = 28 } };

            // 底部按钮栏
            Panel panelBottom = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = Color.FromArgb(248, 248, 248) };

            btnSelect = new Button { Text = "选择 Excel 文件", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(130, 32), Location = new Point(16, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnProcess = new Button { Text = "执行处理", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(110, 32), Location = new Point(162, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnSave = new Button { Text = "另存为新文件", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9F), Size = new Size(120, 32), Location = new Point(288, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            progressBar = new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Size = new Size(200, 6), Location = new Point(700, 24), Visible = false };

            panelBottom.Controls.Add(btnSelect);
            panelBottom.Controls.Add(btnProcess);
            panelBottom.Controls.Add(btnSave);
            panelBottom.Controls.Add(progressBar);

            // 组装到主界面
            Controls.Add(dgv);
            Controls.Add(panelConfig);
            Controls.Add(panelBottom);
            Controls.Add(panelTop);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnFind.Click += BtnFind_Click;
            btnProcess.Click += BtnProcess_Click;
            btnSave.Click += BtnSave_Click;
        }

        // 选择并读取 Excel 文件
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            // The handler is async so the UI thread keeps pumping messages while the workbook is
            // read in the background.
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Excel 文件|*.xlsx;*.xls";
                openFileDialog.Title = "选择 Excel 文件";

                if (openFileDialog.ShowDialog() != DialogResult.OK)
                    return;

                // The path and counters are reset before the read, so a new file never reuses an
                // old fill count or old flagged rows.
                _sourceFilePath = openFileDialog.FileName;
                _processedCount = 0;
                _emptyRowIndices.Clear();

                // Disabling all four buttons stops any other handler from reading or changing
                // _dataTable while the background read is running.
                SetLoadingState(true);
                lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                try
                {
                    // ReadExcel touches no controls, so it can run on a thread-pool thread; after
                    // the await, execution continues on the UI thread, where binding the grid is
                    // allowed.
                    _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                    dgv.DataSource = _dataTable;
                    chkColumns.Items.Clear();
                    // Items are the column names as strings, which the Cast<string> calls in find
                    // and process rely on; every column starts checked.
                    foreach (DataColumn col in _dataTable.Columns)
                        chkColumns.Items.Add(col.ColumnName, true);
                    lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请勾选目标列，点击「查找空值」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblEmptyCount.Text = "";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("读取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败，请重新选择文件";
                    lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                }
                finally
                {
                    // Runs on success and on failure, so the buttons are re-enabled either way.
                    SetLoadingState(false);
                }
            }
        }

        /// <summary>
        /// Reads only the first sheet and treats row 0 as the header. The header's cell count sets
        /// the table width, so cells to the right of the last header cell are dropped. A .xlsx
        /// extension, matched in any letter case, selects the XSSF reader; any other extension
        /// selects HSSF.
        /// </summary>
        private DataTable ReadExcel(string filePath)
        {
            DataTable dt = new DataTable();
            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook workbook;
                if (Path.GetExtension(filePath).ToLower() == ".xlsx")
                    workbook = new XSSFWorkbook(fs, false);
                else
                    workbook = new HSSFWorkbook(fs);

                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception("没有找到工作表！");

                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception("表头为空！");

                // LastCellNum is one past the last cell index, so a header with cells 0 to 2 gives
                // 3 columns. A blank header at index 4 becomes 列5. Duplicates get a suffix that
                // starts at _2: three "Name" headers become Name, Name_2 and Name_3, because the
                // third copy tries Name_2 and then Name_3.
                for (int j = 0; j < headerRow.LastCellNum; j++)
                {
                    string colName = headerRow.GetCell(j)?.ToString()?.Trim();
                    string finalName = string.IsNullOrEmpty(colName) ? $"列{j+1}" : colName;
                    int counter = 1;
                    string original = finalName;
                    while (dt.Columns.Contains(finalName))
                    {
                        counter++;
                        finalName = $"{original}_{counter}";
                    }
                    dt.Columns.Add(finalName);
                }

                // LastRowNum is the index of the last row, so the bound is inclusive. A missing
                // row passes null for each cell, and a null result becomes "", so gaps in the
                // sheet become rows made entirely of blanks.
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        dr[j] = CellText.Of(row?.GetCell(j))?.Trim() ?? "";
                    }
                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        /// <summary>
        /// The same flag toggles the busy indicators and disables the buttons, so the two can never
        /// get out of step.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            progressBar.Visible = loading;
            btnSelect.Enabled = !loading;
            btnFind.Enabled = !loading;
            btnProcess.Enabled = !loading;
            btnSave.Enabled = !loading;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        // 查找空值
        private void BtnFind_Click(object sender, EventArgs e)
        {
            // The same null guard opens process and save, because no table exists until a load
            // succeeds.
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件加载数据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            List<string> selectedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (selectedCols.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            _emptyRowIndices.Clear();

            // A row is flagged once when any checked column is null, empty or whitespace only;
            // checking stops at the first blank column in that row.
            for (int i = 0; i < _dataTable.Rows.Count; i++)
            {
                bool hasEmpty = false;
                foreach (string col in selectedCols)
                {
                    string val = _dataTable.Rows[i][col]?.ToString();
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        hasEmpty = true;
                        break;
                    }
                }
                if (hasEmpty)
                    _emptyRowIndices.Add(i);
            }

            // 标黄显示
            // A sort the user chose by clicking a header is cleared, so grid rows follow table rows.
            _dataTable.DefaultView.Sort = "";
            for (int i = 0; i < dgv.Rows.Count; i++)
            {
                // The row index is used directly as a DataTable index. This relies on the grid's
                // row order matching the table's row order, which the cleared sort gives.
                dgv.Rows[i].DefaultCellStyle.BackColor = _emptyRowIndices.Contains(i) ? Color.FromArgb(255, 255, 200) : Color.White;
            }

            // When nothing is found, lblInfo is left at its earlier step text and only the count
            // label changes.
            int count = _emptyRowIndices.Count;
            lblEmptyCount.Text = count > 0 ? $"⚠ 检测到 {count} 行含有空值（已标黄）" : "✓ 未发现空值";
            lblEmptyCount.ForeColor = count > 0 ? Color.FromArgb(180, 150, 0) : Color.FromArgb(16, 124, 65);
            if (count > 0)
                lblInfo.Text = $"✅ 第 3 步：找到 {count} 行含空值　　请点击「执行处理」";
        }

        // 执行空值处理
        private void BtnProcess_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            List<string> selectedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (selectedCols.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The combo is a DropDownList with an initial selection, so the index is always one of
            // the four modes.
            int modeIndex = cboFillMode.SelectedIndex;
            string fillValue = txtFillValue.Text;

            // Only an empty box is rejected; a value made of spaces is accepted and written as is.
            if (modeIndex == 0 && string.IsNullOrEmpty(fillValue))
            {
                MessageBox.Show("请填写要填充的固定值！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtFillValue.Focus();
                return;
            }

            string modeLabel = cboFillMode.Text;

            // The prompt reports the total row count, not the number of blank cells that will
            // change.
            DialogResult result = MessageBox.Show(
                $"确认对勾选列执行「{modeLabel}」操作？\n\n将影响 {_dataTable.Rows.Count} 行数据。",
                "确认处理",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes) return;

            _processedCount = 0;

            switch (modeIndex)
            {
                // Every blank cell in every checked column is replaced, and each cell is counted
                // separately: 2 rows by 2 checked columns with 3 blanks gives a count of 3.
                case 0: // 填入指定内容
                    foreach (DataRow row in _dataTable.Rows)
                    {
                        foreach (string col in selectedCols)
                        {
                            string val = row[col]?.ToString();
                            if (string.IsNullOrWhiteSpace(val))
                            {
                                row[col] = fillValue;
                                _processedCount++;
                            }
                        }
                    }
                    break;

                // Each column is walked from top to bottom, carrying the last non-blank value
                // downward. Blanks above the first value have nothing to copy, so they stay blank.
                // For example, "", A, "", "", B, "" becomes "", A, A, A, B, B with a count of 3.
                case 1: // 用上方的值填充
                    foreach (string col in selectedCols)
                    {
                        string lastValue = "";
                        foreach (DataRow row in _dataTable.Rows)
                        {
                            string val = row[col]?.ToString();
                            if (!string.IsNullOrWhiteSpace(val))
                                lastValue = val;
                            else if (!string.IsNullOrEmpty(lastValue))
                            {
                                row[col] = lastValue;
                                _processedCount++;
                            }
                        }
                    }
                    break;

                // This mirrors mode 1, walking each column from the bottom up. The same column "",
                // A, "", "", B, "" becomes A, A, B, B, B, "" with a count of 3, because trailing
                // blanks below the last value stay blank.
                case 2: // 用下方的值填充
                    foreach (string col in selectedCols)
                    {
                        string lastValid = "";
                        for (int i = _dataTable.Rows.Count - 1; i >= 0; i--)
                        {
                            string val = _dataTable.Rows[i][col]?.ToString();
                            if (!string.IsNullOrWhiteSpace(val))
                                lastValid = val;
                            else if (!string.IsNullOrEmpty(lastValid))
                            {
                                _dataTable.Rows[i][col] = lastValid;
                                _processedCount++;
                            }
                        }
                    }
                    break;

                // Uses the same blank test as find, so it removes exactly the rows find would flag
                // for the current checked columns. The count is in rows, not cells.
                case 3: // 删除含空值的行
                    List<int> indicesToRemove = new List<int>();
                    for (int i = 0; i < _dataTable.Rows.Count; i++)
                    {
                        bool hasEmpty = false;
                        foreach (string col in selectedCols)
                        {
                            if (string.IsNullOrWhiteSpace(_dataTable.Rows[i][col]?.ToString()))
                            {
                                hasEmpty = true;
                                break;
                            }
                        }
                        if (hasEmpty)
                            indicesToRemove.Add(i);
                    }

                    // Removing from the highest index down keeps the lower indices pointing at the
                    // same rows. In ascending order, deleting row 2 would shift old row 5 to index
                    // 4, and the next removal would delete the wrong row.
                    indicesToRemove.Reverse();
                    foreach (int idx in indicesToRemove)
                    {
                        _dataTable.Rows.RemoveAt(idx);
                        _processedCount++;
                    }
                    break;
            }

            // Clearing and resetting DataSource makes the grid rebuild its rows from the table,
            // which also drops the yellow highlight set by find.
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;
            _emptyRowIndices.Clear();

            lblInfo.Text = $"✅ 第 4 步：处理完成，共处理 {_processedCount} 处空值，剩余 {_dataTable.Rows.Count} 行　　请点击「另存为新文件」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblEmptyCount.Text = "✓ 空值已处理";
            lblEmptyCount.ForeColor = Color.FromArgb(16, 124, 65);
        }

        // 另存为新文件
        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // A process run that changed nothing also leaves the count at zero, so saving after it
            // still asks for confirmation.
            if (_processedCount == 0)
            {
                DialogResult chk = MessageBox.Show("还没有执行处理操作，确定直接保存当前数据吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (chk != DialogResult.Yes) return;
            }

            // Keeps the source extension, so "data.xls" is offered as "data_已处理空值.xls".
            string defaultName = Path.GetFileNameWithoutExtension(_sourceFilePath) + "_已处理空值" + Path.GetExtension(_sourceFilePath);

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "Excel 文件|*.xlsx;*.xls";
                saveFileDialog.FileName = defaultName;
                saveFileDialog.Title = "另存为新文件";
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);

                if (saveFileDialog.ShowDialog() != DialogResult.OK) return;

                try
                {
                    // The output format follows the extension chosen in the dialog, not the source
                    // file's extension.
                    SaveDataTableToExcel(_dataTable, saveFileDialog.FileName);
                    _sourceFilePath = saveFileDialog.FileName;
                    lblInfo.Text = $"✅ 完成！文件已保存：{Path.GetFileName(saveFileDialog.FileName)}";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    MessageBox.Show($"🎉 保存成功！共处理 {_processedCount} 处空值", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Builds a new workbook with a single sheet named Sheet1. The header row uses the table's
        /// column names, including generated ones such as 列3 or Name_2. Table row i goes to sheet
        /// row i + 1, and every cell is written as a string, so sheets and formatting of the source
        /// file are not carried over.
        /// </summary>
        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            IWorkbook workbook;
            if (Path.GetExtension(filePath).ToLower() == ".xlsx")
                workbook = new XSSFWorkbook();
            else
                workbook = new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Sheet1");

            IRow headerRow = sheet.CreateRow(0);
            for (int j = 0; j < dt.Columns.Count; j++)
                headerRow.CreateCell(j).SetCellValue(dt.Columns[j].ColumnName);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j]?.ToString() ?? "");
            }

            // File.Create overwrites an existing file at the chosen path.
            using (FileStream fs = File.Create(filePath))
            {
                workbook.Write(fs, false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so only the base disposal does any work
            // here.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The size set here is replaced once InitUI docks the control to fill its parent.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "UcHandleEmptyValues";
            Size = new Size(477, 278);
            ResumeLayout(false);
        }
    }
}
