/*
 * Loads the first sheet of an .xls or .xlsx workbook into a DataTable of strings, lets the user
 * pick columns and a direction, marks cells whose text parses as a number, rewrites those cells,
 * and saves the table as a new single-sheet workbook. The buttons run in order. Select loads the
 * table and resets all state, and find fills _convertCells and paints those cells yellow. Process
 * rewrites the marked cells and clears the set, and save writes the table out. Cells turned into
 * numbers are tracked in _numberCells, so the writer can emit them as numeric cells while
 * everything else stays text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    public class UcConvertNumberText : UserControl
    {
        /// <summary>
        /// Every column is a string column, so this holds numbers as text even after conversion. It
        /// stays null until a file loads successfully, which is what each button handler checks
        /// first.
        /// </summary>
        private DataTable _dataTable;
        private Label lblInfo, lblDesc, lblStatus, lblLoading;
        private DataGridView dgv;
        private Button btnSelect, btnFind, btnProcess, btnSave;
        private ProgressBar progressBar;
        private CheckedListBox chkColumns;
        private ComboBox cboDirection;
        private Panel panelConfig;
        /// <summary>
        /// Path of the last loaded or saved file; it seeds the default name and folder of the save
        /// dialog.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Cells changed by the last conversion run; zero makes saving ask for confirmation first.
        /// </summary>
        private int _processedCount = 0;
        // 标记需要转换的单元格
        private readonly HashSet<Tuple<int, int>> _convertCells = new HashSet<Tuple<int, int>>();
        // 已转为数字的单元格，保存时写成数字
        private readonly HashSet<Tuple<int, int>> _numberCells = new HashSet<Tuple<int, int>>();
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters: InitUI must create the buttons before BindEvents attaches handlers, or
        /// BindEvents would subscribe on null fields.
        /// </summary>
        public UcConvertNumberText()
        {
            InitializeComponent();
            this.BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            // Top strip: lblInfo shows step guidance, lblDesc a description, lblStatus the result
            // of the last search, and lblLoading appears only while a file is read.
            Panel panelTop = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };
            lblInfo = new Label { 
                Text = "👉 第 1 步：请先点击「选择 Excel 文件」按钮加载数据",
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false,
                Size = new Size(650, 22),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };
            lblDesc = new Label {
                Text = "💡 数字与文本互转：将选中列中「文本型数字」转为真正数字（用于求和/透视），或将「数字」转为文本（防止身份证号变科学计数法）。",
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(900, 20),
                Location = new Point(16, 26),
                TextAlign = ContentAlignment.MiddleLeft
            };
            lblStatus = new Label { 
                Text = "", 
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), 
                ForeColor = Color.FromArgb(150, 150, 150), 
                AutoSize = false, 
                Size = new Size(500, 22), 
                Location = new Point(16, 46), 
                TextAlign = ContentAlignment.MiddleLeft 
            };
            lblLoading = new Label { 
                Text = "⏳ 正在读取文件，请稍候...", 
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), 
                ForeColor = Color.FromArgb(220, 80, 60), 
                AutoSize = false, 
                Size = new Size(300, 22), 
                Location = new Point(680, 4), 
                TextAlign = ContentAlignment.MiddleLeft, 
                Visible = false 
            };
            panelTop.Controls.Add(lblInfo);
            panelTop.Controls.Add(lblDesc);
            panelTop.Controls.Add(lblStatus);
            panelTop.Controls.Add(lblLoading);

            panelConfig = new Panel { Dock = DockStyle.Top, Height = 70, BackColor = Color.FromArgb(252, 252, 252), Padding = new Padding(12, 6, 12, 6) };

            Label lblCol = new Label { Text = "目标列：", Font = new Font("Microsoft YaHei", 9), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(6, 12) };
            // Entries are column names; the find and process handlers compare them with DataTable
            // column names, so they must match exactly.
            chkColumns = new CheckedListBox {
                Location = new Point(65, 6),
                Size = new Size(280, 56),
                CheckOnClick = true,
                Font = new Font("Microsoft YaHei", 8.5f),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            Label lblDir = new Label { Text = "转换方向：", Font = new Font("Microsoft YaHei", 9), ForeColor = Color.FromArgb(60, 60, 60), AutoSize = true, Location = new Point(360, 12) };
            cboDirection = new ComboBox {
                Location = new Point(430, 9),
                Size = new Size(180, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Microsoft YaHei", 9),
                BackColor = Color.White
            };
            cboDirection.Items.Add("文本转数字（去引号，可计算）");
            cboDirection.Items.Add("数字转文本（防科学计数法）");
            // Index 0 means text to number and 1 means number to text; both handlers test
            // SelectedIndex == 0, so the item order here decides the direction.
            cboDirection.SelectedIndex = 0;
            btnFind = new Button {
                Text = "查找可转换项", FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9), Size = new Size(120, 30),
                Location = new Point(620, 10), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand
            };

            panelConfig.Controls.Add(lblCol);
            panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(lblDir);
            panelConfig.Controls.Add(cboDirection);
            panelConfig.Controls.Add(btnFind);

            dgv = new DataGridView {
                Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true, Font = new Font("Microsoft YaHei", 9), ColumnHeadersHeight = 32,
                RowTemplate = { Height = 28 }
            };

            Panel panelBottom = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = Color.FromArgb(248, 248, 248) };
            btnSelect = new Button { Text = "选择 Excel 文件", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9), Size = new Size(130, 32), Location = new Point(16, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnProcess = new Button { Text = "执行转换", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9), Size = new Size(110, 32), Location = new Point(162, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnSave = new Button { Text = "另存为新文件", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9), Size = new Size(120, 32), Location = new Point(288, 11), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            progressBar = new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Size = new Size(200, 6), Location = new Point(700, 24), Visible = false };

            panelBottom.Controls.Add(btnSelect);
            panelBottom.Controls.Add(btnProcess);
            panelBottom.Controls.Add(btnSave);
            panelBottom.Controls.Add(progressBar);

            // The Fill grid is added first so it is docked last and takes only the space the
            // panels leave; panelTop is added after panelConfig so it ends up above it.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelTop);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnFind.Click += BtnFind_Click;
            btnProcess.Click += BtnProcess_Click;
            btnSave.Click += BtnSave_Click;
        }

        /// <summary>
        /// The workbook is read on a worker thread so the window stays responsive; code after the
        /// await resumes on the UI thread, which is why it can touch the grid and labels directly.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                ofd.Title = "选择 Excel 文件";
                if (ofd.ShowDialog() != DialogResult.OK) return;
                _sourceFilePath = ofd.FileName;
                // Reset before reading so marks and numeric flags from a previous file, which are
                // keyed by row and column position, cannot apply to the new table.
                _processedCount = 0;
                _convertCells.Clear();
                _numberCells.Clear();

                SetLoadingState(true);
                lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                try
                {
                    _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                    dgv.DataSource = _dataTable;

                    chkColumns.Items.Clear();
                    foreach (DataColumn col in _dataTable.Columns)
                        chkColumns.Items.Add(col.ColumnName, true);

                    lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请勾选目标列，选择方向后点击「查找可转换项」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblStatus.Text = "";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("读取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败，请重新选择文件";
                    lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                }
                finally
                {
                    // Runs after success and failure alike, so the buttons are re-enabled either
                    // way.
                    SetLoadingState(false);
                }
            }
        }

        /// <summary>
        /// Only the first sheet is read; row 0 becomes column names and each later row one DataRow
        /// of strings. The width is fixed by the header row's LastCellNum, so cells right of the
        /// last header cell are not read.
        /// </summary>
        private DataTable ReadExcel(string filePath)
        {
            DataTable dt = new DataTable();
            using (FileStream fs = File.OpenRead(filePath))
            {
                // The extension check is case-insensitive; ".xlsx" opens as XSSF and any other
                // extension, including ".xls", opens as HSSF.
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs)
                    : (IWorkbook)new HSSFWorkbook(fs);

                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception("没有找到工作表！");

                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception("表头为空！");

                for (int j = 0; j < headerRow.LastCellNum; j++)
                {
                    string headerValue = CellText.Of(headerRow.GetCell(j))?.Trim();
                    // Blank headers get a one-based placeholder and repeats get a numeric suffix,
                    // so headers "Name", "Name", "" become "Name", "Name_2" and "列3".
                    string columnName = string.IsNullOrEmpty(headerValue) ? $"列{j + 1}" : headerValue;
                    int dup = 1;
                    string baseName = columnName;
                    while (dt.Columns.Contains(columnName))
                    {
                        dup++;
                        columnName = $"{baseName}_{dup}";
                    }
                    dt.Columns.Add(columnName);
                }

                // LastRowNum is inclusive. A missing row still yields a DataRow: row?.GetCell
                // passes null to CellText.Of, and a null result becomes "". So DataTable row r
                // always matches sheet row r + 1.
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    DataRow dataRow = dt.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                        dataRow[j] = CellText.Of(row?.GetCell(j)) ?? "";
                    dt.Rows.Add(dataRow);
                }
            }
            return dt;
        }

        /// <summary>
        /// Disables all four buttons while a file is read, so no search, conversion or save can run
        /// against a table that is being replaced.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            progressBar.Visible = loading;
            btnSelect.Enabled = !loading;
            btnFind.Enabled = !loading;
            btnProcess.Enabled = !loading;
            btnSave.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        private void BtnFind_Click(object sender, EventArgs e)
        {
            if (_dataTable == null) { MessageBox.Show("请先选择 Excel 文件加载数据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            var checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedCols.Count == 0) { MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // 0 = 文本转数字, 1 = 数字转文本
            bool textToNumber = cboDirection.SelectedIndex == 0;
            // Each search replaces the previous marks, so only the latest search feeds the
            // conversion.
            _convertCells.Clear();
            int count = 0;

            for (int r = 0; r < _dataTable.Rows.Count; r++)
            {
                for (int c = 0; c < _dataTable.Columns.Count; c++)
                {
                    if (!checkedCols.Contains(_dataTable.Columns[c].ColumnName)) continue;
                    string val = _dataTable.Rows[r][c]?.ToString() ?? "";

                    // Blank and whitespace-only cells are never marked, in either direction.
                    if (string.IsNullOrWhiteSpace(val)) continue;

                    bool needConvert = false;
                    // Both branches apply the same test: an invariant-culture parse with
                    // NumberStyles.Any. It accepts surrounding spaces, thousands commas, exponents
                    // and parentheses, so " 12 ", "1,234", "1.2E-05" and "(5)" qualify while "12a"
                    // does not.
                    if (textToNumber)
                    {
                        // 文本转数字：值能被解析为数字
                        double dummy;
                        if (double.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dummy))
                        {
                            needConvert = true;
                            count++;
                        }
                    }
                    else
                    {
                        // 数字转文本：值能被解析为数字（说明是数字）
                        double dummy;
                        if (double.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dummy))
                        {
                            needConvert = true;
                            count++;
                        }
                    }

                    if (needConvert)
                    {
                        _convertCells.Add(Tuple.Create(r, c));
                    }
                }
            }

            // 刷新 DGV 标记黄色
            dgv.DataSource = null;
            // Together with the null assignment above, rebinding rebuilds the grid rows, dropping
            // the yellow from an earlier search before the new marks are painted.
            dgv.DataSource = _dataTable;
            foreach (var cell in _convertCells)
            {
                dgv.Rows[cell.Item1].Cells[cell.Item2].Style.BackColor = Color.FromArgb(255, 255, 200);
            }

            string directionText = textToNumber ? "文本转数字" : "数字转文本";
            // count equals _convertCells.Count here, because each (row, column) pair is visited
            // and added once.
            lblStatus.Text = count > 0
                ? $"⚠ 检测到 {count} 个单元格可进行「{directionText}」（已标黄）"
                : $"✓ 未发现可进行「{directionText}」的单元格";
            lblStatus.ForeColor = count > 0 ? Color.FromArgb(180, 150, 0) : Color.FromArgb(16, 124, 65);
            if (count > 0) lblInfo.Text = $"✅ 第 3 步：找到 {count} 个单元格可转换　　请点击「执行转换」";
        }

        private void BtnProcess_Click(object sender, EventArgs e)
        {
            if (_dataTable == null) { MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            var checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedCols.Count == 0) { MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // A conversion needs a fresh search: marks are cleared at the end of each run, so
            // clicking again without searching stops here.
            if (_convertCells.Count == 0) { MessageBox.Show("请先点击「查找可转换项」检测需要处理的单元格！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // The direction is read again here, so the current combo box choice, not the one in
            // effect when searching, decides how marked cells are rewritten.
            bool textToNumber = cboDirection.SelectedIndex == 0;
            string directionText = textToNumber ? "文本转数字" : "数字转文本";

            DialogResult confirm = MessageBox.Show(
                $"确认对 {_convertCells.Count} 个单元格执行「{directionText}」？\n\n转换后数据将直接覆盖原值。",
                "确认转换", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes) return;

            // Reset so the status text and the save message report only this run.
            _processedCount = 0;

            foreach (var cell in _convertCells)
            {
                int row = cell.Item1;
                int col = cell.Item2;
                string val = _dataTable.Rows[row][col]?.ToString() ?? "";

                if (textToNumber)
                {
                    // 文本 → 数字：解析后以纯数字字符串写回
                    double num;
                    // For example, "1,234" parses to 1234 and is written back as "1234", and "
                    // 3.50 " becomes "3.5".
                    if (double.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out num))
                    {
                        // The cast to long drops nothing here because num % 1 == 0 and num is inside
                        // the long range, so 12.0 becomes "12" rather than "12.0"; any other value,
                        // such as 3.5 or 1e20, keeps invariant formatting so the decimal point is
                        // always a dot, whatever the user's locale.
                        _dataTable.Rows[row][col] = num % 1 == 0 && Math.Abs(num) < long.MaxValue ? ((long)num).ToString() : num.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Flags the cell so SaveDataTableToExcel writes it as a numeric cell; the
                        // flag stays until a new file is loaded or a number-to-text run removes
                        // it.
                        _numberCells.Add(cell);
                        _processedCount++;
                    }
                }
                else
                {
                    double num;
                    if (double.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out num))
                    {
                        // Written back as plain digits with a dot, never an exponent, so 0.000012
                        // gives "0.000012" rather than "1.2E-05"; the cell is saved as text. Only a
                        // whole number inside the long range goes through the cast.
                        _dataTable.Rows[row][col] = num % 1 == 0 && Math.Abs(num) < long.MaxValue ? ((long)num).ToString() : num.ToString("0.##############################", System.Globalization.CultureInfo.InvariantCulture);
                        // A cell turned back into text loses its numeric flag, so the save writes
                        // it as a string cell; removing a cell that was never flagged changes
                        // nothing.
                        _numberCells.Remove(cell);
                        _processedCount++;
                    }
                }
            }

            // 刷新表格显示
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;
            // Drops the marks; the rebinding above has already removed their yellow.
            _convertCells.Clear();

            lblInfo.Text = $"✅ 第 4 步：已完成「{directionText}」，共处理 {_processedCount} 个单元格，剩余 {_dataTable.Rows.Count} 行　　请点击「另存为新文件」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblStatus.Text = "✓ " + directionText + " 已完成";
            lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_dataTable == null) { MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

            // Zero means no conversion since the last load, or the last run changed nothing;
            // either way the user confirms before saving unconverted data.
            if (_processedCount == 0)
            {
                DialogResult confirm = MessageBox.Show("还没有执行转换操作，确定直接保存当前数据吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (confirm != DialogResult.Yes) return;
            }

            // For example, "data.xlsx" gives "data_数字文本已转换.xlsx"; because the saved path becomes
            // the source path below, a second save suggests the suffix twice.
            string defaultName = Path.GetFileNameWithoutExtension(_sourceFilePath) + "_数字文本已转换" + Path.GetExtension(_sourceFilePath);

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel 文件|*.xlsx;*.xls";
                sfd.FileName = defaultName;
                sfd.Title = "另存为新文件";
                sfd.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);
                if (sfd.ShowDialog() != DialogResult.OK) return;

                try
                {
                    // The chosen file's extension, not the source's, decides which workbook format
                    // is written.
                    SaveDataTableToExcel(_dataTable, sfd.FileName);
                    _sourceFilePath = sfd.FileName;   // 保存新路径，支持后续继续操作
                    lblInfo.Text = "✅ 完成！文件已保存：" + Path.GetFileName(sfd.FileName);
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    MessageBox.Show($"🎉 保存成功！共转换 {_processedCount} 个单元格", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Builds a fresh workbook with a single sheet named "Sheet1", column names in row 0 and
        /// each DataRow in the following row. Only the table's values and the numeric flags are
        /// written; nothing else from the source workbook is copied.
        /// </summary>
        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                ? (IWorkbook)new XSSFWorkbook()
                : (IWorkbook)new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Sheet1");

            IRow headerRow = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
                headerRow.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);

            for (int r = 0; r < dt.Rows.Count; r++)
            {
                // Table row r goes to sheet row r + 1, the same offset ReadExcel used, so the (r,
                // c) keys in _numberCells line up with the cells created here.
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    // Flagged cells hold text that BtnProcess_Click wrote in invariant form, such
                    // as "1234" or "3.5", so the invariant parse below reads them back as the same
                    // number.
                    string val = dt.Rows[r][c]?.ToString() ?? "";
                    ICell cell = row.CreateCell(c);
                    // Cells converted by the text-to-number direction are written as numbers;
                    // every other value is written as a string cell.
                    if (_numberCells.Contains(Tuple.Create(r, c))) cell.SetCellValue(double.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
                    else cell.SetCellValue(val);
                }
            }

            // File.Create replaces any existing file at the chosen path.
            using (FileStream file = File.Create(filePath))
                workbook.Write(file, false);
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent; the base call releases the
        /// control itself, including the child controls added in InitUI.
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
        /// Sets up only the component container and font-based scaling; every visible control comes
        /// from InitUI.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
