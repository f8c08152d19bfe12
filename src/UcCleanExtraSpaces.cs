/*
 * A WinForms control that cleans whitespace in an Excel sheet. It loads the first sheet of an
 * .xlsx or .xls workbook into a string-typed DataTable on a background task, lets the user tick
 * columns, and flags cells with leading or trailing whitespace or runs of two or more whitespace
 * characters. The user then collapses those cells and writes the table to a new single-sheet
 * workbook. The steps run in order: select, find, clear, save. Find fills _dirtyCells with table
 * (row, column) positions, clear edits only those cells and then empties the set, and
 * _processedCount decides whether save asks for confirmation first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    public class UcCleanExtraSpaces : UserControl
    {
        /// <summary>
        /// Stays null until a file has loaded; the find, clear and save handlers each show a
        /// message and return while it is null.
        /// </summary>
        private DataTable _dataTable;
        private Label lblInfo;
        private Label lblDesc;
        private Label lblStatus;
        private Label lblLoading;
        private DataGridView dgv;
        private Button btnSelect;
        private Button btnFind;
        private Button btnProcess;
        private Button btnSave;
        private ProgressBar progressBar;
        private CheckedListBox chkColumns;
        private Panel panelConfig;
        /// <summary>
        /// Supplies the default save name and folder; after a successful save it is replaced by the
        /// saved path.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Counts cells whose text the last clear actually changed; zero makes save ask before
        /// writing unchanged data, and loading a new file resets it.
        /// </summary>
        private int _processedCount = 0;
        /// <summary>
        /// Holds (row index, column index) pairs in table order, filled by find and consumed by
        /// clear; Tuple compares by value, so the same cell cannot be listed twice.
        /// </summary>
        private readonly HashSet<Tuple<int, int>> _dirtyCells = new HashSet<Tuple<int, int>>();
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The order matters: BindEvents subscribes to buttons that InitUI creates, so swapping
        /// those two calls would throw a NullReferenceException.
        /// </summary>
        public UcCleanExtraSpaces()
        {
            InitializeComponent();
            this.BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        /// <summary>
        /// Builds the whole layout in code: a header of step and status labels, a column picker
        /// with the find button, the grid, and a footer of action buttons.
        /// </summary>
        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            Panel panelHeader = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };

            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先点击「选择 Excel 文件」按钮加载数据",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false,
                Size = new Size(650, 22),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblDesc = new Label
            {
                Text = "💡 清除多余空格：将选中列中连续的多个空格压缩为单个空格，同时去除首尾空格（如 \"张   三\" → \"张 三\"）。与「清除首尾空格」不同，此功能还会清理中间的多个连续空格。",
                Font = new Font("Microsoft YaHei", 8.5F),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(920, 20),
                Location = new Point(16, 26),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblStatus = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                AutoSize = false,
                Size = new Size(500, 22),
                Location = new Point(16, 46),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Shown only while SetLoadingState(true) is in effect, during the background read.
            lblLoading = new Label
            {
                Text = "⏳ 正在读取文件，请稍候...",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                AutoSize = false,
                Size = new Size(300, 22),
                Location = new Point(680, 4),
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = false
            };

            panelHeader.Controls.Add(lblInfo);
            panelHeader.Controls.Add(lblDesc);
            panelHeader.Controls.Add(lblStatus);
            panelHeader.Controls.Add(lblLoading);

            panelConfig = new Panel
            {
                Dock = DockStyle.Top,
                Height = 70,
                BackColor = Color.FromArgb(252, 252, 252),
                Padding = new Padding(12, 6, 12, 6)
            };

            Label lblColumn = new Label
            {
                Text = "目标列：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(6, 12)
            };

            // Its items are the table's column names; find and clear read CheckedItems back as
            // strings and match them against ColumnName.
            chkColumns = new CheckedListBox
            {
                Location = new Point(65, 6),
                Size = new Size(400, 56),
                CheckOnClick = true,
                Font = new Font("Microsoft YaHei", 8.5F),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            btnFind = new Button
            {
                Text = "查找多余空格",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(120, 30),
                Location = new Point(480, 10),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            panelConfig.Controls.Add(lblColumn);
            panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(btnFind);

            // The grid is display only; every change goes through _dataTable and reaches the grid
            // by rebinding.
            dgv = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true,
                Font = new Font("Microsoft YaHei", 9F),
                ColumnHeadersHeight = 32,
                RowTemplate = { Height = 28 }
            };

            Panel panelFooter = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = Color.FromArgb(248, 248, 248) };

            btnSelect = new Button
            {
                Text = "选择 Excel 文件",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(130, 32),
                Location = new Point(16, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            btnProcess = new Button
            {
                Text = "执行清除",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(220, 80, 60),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(110, 32),
                Location = new Point(162, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            btnSave = new Button
            {
                Text = "另存为新文件",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(120, 32),
                Location = new Point(288, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            // Marquee style because the read gives no progress to report; it only signals that
            // work is under way.
            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Size = new Size(200, 6),
                Location = new Point(700, 24),
                Visible = false
            };

            panelFooter.Controls.Add(btnSelect);
            panelFooter.Controls.Add(btnProcess);
            panelFooter.Controls.Add(btnSave);
            panelFooter.Controls.Add(progressBar);

            // The fill control is added first and the header last: WinForms docks controls in
            // reverse order of addition, so the header takes the top edge first, the config panel
            // sits below it, the footer takes the bottom, and the grid fills the rest.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelFooter);
            this.Controls.Add(panelHeader);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnFind.Click += BtnFind_Click;
            btnProcess.Click += BtnProcess_Click;
            btnSave.Click += BtnSave_Click;
        }

        /// <summary>
        /// The async void handler keeps the UI responsive: parsing runs on a pool thread, and the
        /// await resumes on the UI thread, so the grid and list are updated directly afterwards.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                ofd.Title = "选择 Excel 文件";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _sourceFilePath = ofd.FileName;
                    // Positions from a previous table would point at the wrong cells in a new one,
                    // so the count and the flagged set are reset before reading.
                    _processedCount = 0;
                    _dirtyCells.Clear();

                    SetLoadingState(true);
                    lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                    lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                    try
                    {
                        _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                        dgv.DataSource = _dataTable;

                        // Every column starts ticked, so a find straight after loading scans the
                        // whole sheet.
                        chkColumns.Items.Clear();
                        foreach (DataColumn col in _dataTable.Columns)
                        {
                            chkColumns.Items.Add(col.ColumnName, true);
                        }

                        lblInfo.Text = string.Format("✅ 第 2 步：已加载「{0}」，共 {1} 行\u3000\u3000请勾选目标列，点击「查找多余空格」",
                            Path.GetFileName(_sourceFilePath), _dataTable.Rows.Count);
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
                        // Runs on both success and failure, so the buttons are re-enabled even
                        // when reading throws.
                        SetLoadingState(false);
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the first sheet. An .xlsx extension in any letter case selects XSSF, and
        /// every other extension selects HSSF. Row 0 fixes the column count, and every later row is
        /// cut or padded to that width.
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
                if (sheet == null)
                    throw new Exception("没有找到工作表！");

                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null)
                    throw new Exception("表头为空！");

                // LastCellNum is one past the last cell index, so j covers every header position,
                // including blank ones in the middle.
                for (int j = 0; j < headerRow.LastCellNum; j++)
                {
                    string colName = headerRow.GetCell(j)?.ToString()?.Trim();
                    if (string.IsNullOrEmpty(colName))
                        colName = string.Format("列{0}", j + 1);
                    int suffix = 1;
                    string baseName = colName;
                    // Duplicate headers get numbered suffixes: a second "Name" first tries
                    // "Name_2" and takes it; a third finds "Name" and then "Name_2" taken, so it
                    // becomes "Name_3".
                    while (dt.Columns.Contains(colName))
                    {
                        suffix++;
                        colName = string.Format("{0}_{1}", baseName, suffix);
                    }
                    dt.Columns.Add(colName);
                }

                // LastRowNum is inclusive. A missing sheet row (GetRow returns null) still adds an
                // all-empty DataRow, so table row i always maps to sheet row i + 1.
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow excelRow = sheet.GetRow(i);
                    DataRow dataRow = dt.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        // The null fallback keeps every stored value a non-null string, which the
                        // regex and the later ToString calls rely on.
                        dataRow[j] = CellText.Of(excelRow?.GetCell(j)) ?? "";
                    }
                    dt.Rows.Add(dataRow);
                }
            }

            return dt;
        }

        /// <summary>
        /// Disables all four buttons while a read runs, so find, clear or save cannot act on a
        /// table that is about to be replaced.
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

        /// <summary>
        /// The pattern has three alternatives: leading whitespace, trailing whitespace, or any run
        /// of two or more whitespace characters. \s also matches tabs and line breaks, so "a\t\tb"
        /// matches while "a b" and "a\tb" do not.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex ExtraSpacesRegex =
            new System.Text.RegularExpressions.Regex(@"^\s+|\s+$|\s{2,}", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Rebuilds the flagged set from scratch over the ticked columns only. Each hit is added
        /// once, so foundCount equals the set's size.
        /// </summary>
        private void BtnFind_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件加载数据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var targetColumns = chkColumns.CheckedItems.Cast<string>().ToList();
            if (targetColumns.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            _dirtyCells.Clear();
            int foundCount = 0;
            for (int i = 0; i < _dataTable.Rows.Count; i++)
            {
                for (int j = 0; j < _dataTable.Columns.Count; j++)
                {
                    // Columns are matched by name, which is unique because ReadExcel adds suffixes
                    // to duplicate headers.
                    if (!targetColumns.Contains(_dataTable.Columns[j].ColumnName))
                        continue;

                    string val = _dataTable.Rows[i][j]?.ToString() ?? "";
                    if (ExtraSpacesRegex.IsMatch(val))
                    {
                        _dirtyCells.Add(Tuple.Create(i, j));
                        foundCount++;
                    }
                }
            }

            // Resetting the source makes the grid rebuild its rows, clearing highlights from any
            // earlier search before the new ones are applied. A sort the user chose by clicking a
            // header stays on the table's default view, so it is cleared first.
            _dataTable.DefaultView.Sort = "";
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;

            foreach (var cell in _dirtyCells)
            {
                // Grid row and column positions equal table positions here because the grid is
                // bound straight to the table and its sort was cleared above.
                dgv.Rows[cell.Item1].Cells[cell.Item2].Style.BackColor = Color.FromArgb(255, 255, 200);
            }

            lblStatus.Text = foundCount > 0
                ? string.Format("⚠ 检测到 {0} 个单元格含有多余空格（已标黄）", foundCount)
                : "✓ 未发现多余空格";
            lblStatus.ForeColor = foundCount > 0 ? Color.FromArgb(180, 150, 0) : Color.FromArgb(16, 124, 65);

            // With no hits, the step-2 prompt in lblInfo is left as it was, and only the status
            // line reports the result.
            if (foundCount > 0)
                lblInfo.Text = string.Format("✅ 第 3 步：找到 {0} 个单元格含多余空格\u3000\u3000请点击「执行清除」", foundCount);
        }

        /// <summary>
        /// Changes only the cells flagged by the last find. The ticked columns are checked for
        /// being non-empty but not re-applied, so ticking other columns after a find does not
        /// change which cells are cleaned.
        /// </summary>
        private void BtnProcess_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var targetColumns = chkColumns.CheckedItems.Cast<string>().ToList();
            if (targetColumns.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // An empty set means either no find has run or the last find or clear left nothing to
            // do; either way, clear needs a fresh find.
            if (_dirtyCells.Count == 0)
            {
                MessageBox.Show("请先点击「查找多余空格」检测需要处理的单元格！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            DialogResult result = MessageBox.Show(
                string.Format("确认清除 {0} 个单元格中的多余空格？\n\n将把连续多个空格压缩为单个空格，并去除首尾空格。", _dirtyCells.Count),
                "确认清除",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes)
                return;

            _processedCount = 0;
            foreach (var cell in _dirtyCells)
            {
                int rowIdx = cell.Item1;
                int colIdx = cell.Item2;
                string originalText = _dataTable.Rows[rowIdx][colIdx]?.ToString() ?? "";
                // The anchored alternatives turn edge whitespace into a space rather than removing
                // it, so Trim is needed. Trace: " 张   三 " becomes " 张 三 " after Replace, then "张
                // 三" after Trim.
                string fixedText = ExtraSpacesRegex.Replace(originalText, " ").Trim();

                // Only cells whose text really changes are written and counted, so _processedCount
                // reflects actual edits.
                if (originalText != fixedText)
                {
                    _dataTable.Rows[rowIdx][colIdx] = fixedText;
                    _processedCount++;
                }
            }

            // Rebinding rebuilds the grid rows and drops the yellow highlights. Clearing the set
            // then forces a new find before another clear.
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;
            _dirtyCells.Clear();

            lblInfo.Text = string.Format("✅ 第 4 步：已清除 {0} 个单元格的多余空格，共 {1} 行\u3000\u3000请点击「另存为新文件」",
                _processedCount, _dataTable.Rows.Count);
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblStatus.Text = "✓ 多余空格已清除";
            lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
        }

        /// <summary>
        /// Saves the current table, cleaned or not, to a user-chosen file. Writing never touches
        /// the source unless the user picks its path in the dialog.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (_processedCount == 0)
            {
                DialogResult result = MessageBox.Show("还没有执行清除操作，确定直接保存当前数据吗？",
                    "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes)
                    return;
            }

            // For "data.xlsx" this suggests "data_已清除多余空格.xlsx". Because a save replaces
            // _sourceFilePath, a second save suggests the suffix twice.
            string defaultName = Path.GetFileNameWithoutExtension(_sourceFilePath) + "_已清除多余空格" + Path.GetExtension(_sourceFilePath);

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel 文件|*.xlsx;*.xls";
                sfd.FileName = defaultName;
                sfd.Title = "另存为新文件";
                sfd.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // The output format follows the extension of the chosen save name, not
                        // that of the file that was loaded.
                        SaveDataTableToExcel(_dataTable, sfd.FileName);
                        _sourceFilePath = sfd.FileName;
                        lblInfo.Text = "✅ 完成！文件已保存：" + Path.GetFileName(sfd.FileName);
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                        MessageBox.Show(string.Format("🎉 保存成功！共清除 {0} 个单元格的多余空格", _processedCount),
                            "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one sheet named "Sheet1" with the table's column names as the header, including
        /// generated 列n names and _2 suffixes. Every value becomes a string cell. Other sheets and
        /// the source's cell formatting are not carried over.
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
                IRow dataRow = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                    dataRow.CreateCell(j).SetCellValue(dt.Rows[i][j]?.ToString() ?? "");
            }

            // File.Create replaces any existing file. The workbook is built in memory first, so an
            // error while building it leaves the target untouched.
            using (FileStream fs = File.Create(filePath))
            {
                workbook.Write(fs, false);
            }
        }

        /// <summary>
        /// Child controls added in InitUI belong to this.Controls and are disposed by base.Dispose;
        /// components holds only the container made in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码
        /// <summary>
        /// Creates only the component container and sets font-based scaling; every visible control
        /// comes from InitUI.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion
    }
}
