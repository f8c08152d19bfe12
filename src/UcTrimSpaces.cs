/*
 * Loads the first worksheet of an .xlsx or .xls workbook into a DataTable, finds cells in the
 * user's checked columns whose text has leading or trailing white space, trims those cells and
 * saves the table as a new workbook. The four buttons are meant to be used in order: select, find,
 * clear, save. BtnSelect_Click reads the file with ReadExcel on a worker thread and fills the grid
 * and column list. BtnFind_Click records flagged positions in _trimmedCells, and BtnProcess_Click
 * trims only those positions. BtnSave_Click writes the table back through SaveDataTableToExcel,
 * and the handlers share state through _dataTable, _trimmedCells, _processedCount and
 * _sourceFilePath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    public class UcTrimSpaces : UserControl
    {
        /// <summary>
        /// Null until the first successful load. Each column comes from
        /// DataColumnCollection.Add(string), so it is a string column, and every cell gets a
        /// non-null string.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// Empty until a file is chosen and replaced by the saved path after a successful save.
        /// BtnSave_Click builds its default file name and start folder from it.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Count of cells changed by the last clear. It is reset when a file is loaded, and
        /// BtnSave_Click asks for confirmation while it is zero.
        /// </summary>
        private int _processedCount = 0;
        /// <summary>
        /// Positions as (row index, column index) in _dataTable order, filled by BtnFind_Click and
        /// used by BtnProcess_Click. Tuple uses value equality, so the set holds each position at
        /// most once.
        /// </summary>
        private readonly HashSet<Tuple<int, int>> _trimmedCells = new HashSet<Tuple<int, int>>();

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

        private IContainer components = null;

        /// <summary>
        /// InitUI must run before BindEvents, because the buttons that BindEvents subscribes to are
        /// created in InitUI and are null until then.
        /// </summary>
        public UcTrimSpaces()
        {
            InitializeComponent();
            BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        /// <summary>
        /// Builds all controls in code. These are a header panel with three status labels, a
        /// column-picker panel, the read-only grid and a bottom button bar.
        /// </summary>
        private void InitUI()
        {
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            Panel topPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 78,
                BackColor = Color.FromArgb(248, 248, 248)
            };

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
                Text = "💡 清除首尾空格：选中列中每个单元格开头和结尾的空格将被去除（中间空格不受影响），处理后即可正常用于 VLOOKUP 等匹配。",
                Font = new Font("Microsoft YaHei", 8.5F),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(880, 20),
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

            // Made visible only by SetLoadingState while a file is being read.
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

            topPanel.Controls.Add(lblInfo);
            topPanel.Controls.Add(lblDesc);
            topPanel.Controls.Add(lblStatus);
            topPanel.Controls.Add(lblLoading);

            // 配置面板
            panelConfig = new Panel
            {
                Dock = DockStyle.Top,
                Height = 70,
                BackColor = Color.FromArgb(252, 252, 252),
                Padding = new Padding(12, 6, 12, 6)
            };

            Label lblSelectCol = new Label
            {
                Text = "目标列：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(6, 12)
            };

            // Holds one entry per DataTable column name. BtnFind_Click and BtnProcess_Click cast
            // CheckedItems to string and compare those names with column names.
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
                Text = "查找空格",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(100, 30),
                Location = new Point(480, 10),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            panelConfig.Controls.Add(lblSelectCol);
            panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(btnFind);

            // DataGridView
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

            // 底部按钮
            Panel bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 55,
                BackColor = Color.FromArgb(248, 248, 248)
            };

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

            // Marquee style shows only that work is in progress, with no percentage, so nothing
            // ever sets its value.
            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Size = new Size(200, 6),
                Location = new Point(700, 24),
                Visible = false
            };

            bottomPanel.Controls.Add(btnSelect);
            bottomPanel.Controls.Add(btnProcess);
            bottomPanel.Controls.Add(btnSave);
            bottomPanel.Controls.Add(progressBar);

            // WinForms docks controls from the highest Controls index to the lowest. Because the
            // grid is added first, it is docked last and fills whatever space the top and bottom
            // panels leave. The header panel is added last, so it sits above the config panel.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(bottomPanel);
            this.Controls.Add(topPanel);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnFind.Click += BtnFind_Click;
            btnProcess.Click += BtnProcess_Click;
            btnSave.Click += BtnSave_Click;
        }

        /// <summary>
        /// Async so the UI stays responsive while the workbook is parsed. Earlier counts and
        /// flagged cells are reset as soon as a file is picked, before the read starts.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                ofd.Title = "选择 Excel 文件";
                if (ofd.ShowDialog() != DialogResult.OK) return;
                _sourceFilePath = ofd.FileName;
                _processedCount = 0;
                _trimmedCells.Clear();

                // Disables every button during the read, so no handler can touch _dataTable or
                // start a second load before the await finishes.
                SetLoadingState(true);
                lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                try
                {
                    // ReadExcel runs on a thread-pool thread. The await resumes on the UI thread,
                    // which lets the following lines set the grid's DataSource and the list items
                    // directly.
                    _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                    dgv.DataSource = _dataTable;

                    // 填充列选择框
                    chkColumns.Items.Clear();
                    foreach (DataColumn col in _dataTable.Columns)
                    {
                        // Every column starts out checked, so a find straight after loading scans
                        // the whole sheet.
                        chkColumns.Items.Add(col.ColumnName, true);
                    }

                    lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请勾选目标列，点击「查找空格」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblStatus.Text = "";
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"读取失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败，请重新选择文件";
                    lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                }
                finally
                {
                    // Runs on success and failure alike, so the buttons are always re-enabled.
                    SetLoadingState(false);
                }
            }
        }

        /// <summary>
        /// Only ".xlsx" (any case, through ToLower) opens with XSSFWorkbook. Every other extension
        /// is parsed as the older binary format by HSSFWorkbook. Only the first sheet is read, and
        /// its row 0 supplies the column names.
        /// </summary>
        private DataTable ReadExcel(string filePath)
        {
            DataTable table = new DataTable();
            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs)
                    : new HSSFWorkbook(fs);

                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception("没有找到工作表！");

                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception("表头为空！");

                // 读取表头
                for (int j = 0; j < headerRow.LastCellNum; j++)
                {
                    // The header row's LastCellNum fixes the column count for every data row, so
                    // cells to the right of the last header cell are never read.
                    string colName = headerRow.GetCell(j)?.ToString()?.Trim();
                    // A blank or missing header gets a position-based name. For example, an empty
                    // third header cell (j = 2) becomes "列3".
                    string uniqueName = string.IsNullOrEmpty(colName) ? $"列{j + 1}" : colName;

                    int counter = 1;
                    string originalName = uniqueName;
                    // Keeps names unique, because DataTable rejects duplicate column names. Three
                    // headers "Name" become "Name", "Name_2" and "Name_3", since counter is raised
                    // to 2 before the first suffix.
                    while (table.Columns.Contains(uniqueName))
                    {
                        counter++;
                        uniqueName = $"{originalName}_{counter}";
                    }
                    table.Columns.Add(uniqueName);
                }

                // 读取数据行
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    // GetRow returns null for a row that has no cells. That still adds a row of
                    // empty strings, so table row i-1 always corresponds to sheet row i.
                    IRow row = sheet.GetRow(i);
                    DataRow dataRow = table.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        // A null from CellText.Of becomes an empty string, so no cell is left as
                        // DBNull.
                        dataRow[j] = CellText.Of(row?.GetCell(j)) ?? "";
                    }
                    table.Rows.Add(dataRow);
                }
            }
            return table;
        }

        /// <summary>
        /// One switch for the busy indicator, all four buttons and the wait cursor. Callers pair
        /// true with false, the false in a finally block.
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

        /// <summary>
        /// Only flags cells here and never changes data. Each call starts from an empty
        /// _trimmedCells, so flags from an earlier find do not pile up.
        /// </summary>
        private void BtnFind_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件加载数据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var checkedItems = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedItems.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            _trimmedCells.Clear();
            int trimCount = 0;

            for (int r = 0; r < _dataTable.Rows.Count; r++)
            {
                for (int c = 0; c < _dataTable.Columns.Count; c++)
                {
                    string colName = _dataTable.Columns[c].ColumnName;
                    // Columns are matched by name against the checked items, and the position
                    // stored is the column's index in the table.
                    if (!checkedItems.Contains(colName)) continue;

                    string cellValue = _dataTable.Rows[r][c]?.ToString();
                    // Empty cells are skipped because trimming cannot change them.
                    if (string.IsNullOrEmpty(cellValue)) continue;

                    // string.Trim removes leading and trailing white-space characters, including
                    // tabs and non-space white space. " A01 " is flagged and "A 01" is not, since
                    // inner spaces stay. A cell of only spaces, such as "   ", is flagged and
                    // would become "".
                    if (cellValue != cellValue.Trim())
                    {
                        _trimmedCells.Add(Tuple.Create(r, c));
                        trimCount++;
                    }
                }
            }

            // Setting the source to null and back forces the grid to rebuild its rows. That also
            // clears any earlier highlight styles, so the yellow marking must be applied after
            // this rebind. A sort the user chose by clicking a header stays on the table's default
            // view, so it is cleared first.
            _dataTable.DefaultView.Sort = "";
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;

            foreach (var cell in _trimmedCells)
            {
                // Highlighting relies on grid row r matching table row r. That holds because the
                // grid shows the table unsorted, right after the sort is cleared and it is rebound.
                dgv.Rows[cell.Item1].Cells[cell.Item2].Style.BackColor = Color.FromArgb(255, 255, 200);
            }

            // The status shows a count of cells, not rows. One row with two flagged columns adds
            // 2.
            lblStatus.Text = trimCount > 0
                ? $"⚠ 检测到 {trimCount} 个单元格含有首尾空格（已标黄）"
                : "✓ 未发现首尾空格";
            lblStatus.ForeColor = trimCount > 0 ? Color.FromArgb(180, 150, 0) : Color.FromArgb(16, 124, 65);
            // The step-3 hint appears only when something was found. With nothing found, lblInfo
            // keeps its step-2 text.
            if (trimCount > 0)
                lblInfo.Text = $"✅ 第 3 步：找到 {trimCount} 个单元格含首尾空格　　请点击「执行清除」";
        }

        /// <summary>
        /// Changes only the positions stored by the last find and does not rescan. A flagged cell
        /// is still trimmed even if its column was unchecked after the find. The checked list here
        /// only blocks a run when nothing is ticked.
        /// </summary>
        private void BtnProcess_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var checkedItems = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedItems.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // An empty set means either no find was run yet or the last find or clear left nothing
            // flagged. Both cases send the user back to the find step.
            if (_trimmedCells.Count == 0)
            {
                MessageBox.Show("请先点击「查找空格」检测需要处理的单元格！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            DialogResult confirm = MessageBox.Show(
                $"确认清除 {_trimmedCells.Count} 个单元格的首尾空格？",
                "确认清除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm == DialogResult.No) return;

            // Counts only the cells actually written. A flagged position whose value has since
            // become empty is skipped and not counted.
            _processedCount = 0;
            foreach (var cell in _trimmedCells)
            {
                int row = cell.Item1;
                int col = cell.Item2;
                string val = _dataTable.Rows[row][col]?.ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    _dataTable.Rows[row][col] = val.Trim();
                    _processedCount++;
                }
            }

            // Rebinding rebuilds the grid rows, which removes the yellow highlights added by
            // BtnFind_Click.
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;
            // Clearing the set means a second click on the clear button asks for a new find
            // instead of repeating the trim.
            _trimmedCells.Clear();
            lblInfo.Text = $"✅ 第 4 步：已清除 {_processedCount} 个单元格的首尾空格，共 {_dataTable.Rows.Count} 行　　请点击「另存为新文件」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblStatus.Text = "✓ 首尾空格已清除";
            lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
        }

        /// <summary>
        /// The data can be saved without a clear, but only after the user confirms. This prompt
        /// also appears when a file was loaded and never cleared.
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
                DialogResult confirm = MessageBox.Show(
                    "还没有执行清除操作，确定直接保存当前数据吗？",
                    "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (confirm != DialogResult.Yes) return;
            }

            // The default name adds a suffix to the current source name, so "data.xlsx" suggests
            // "data_已清除空格.xlsx". Since _sourceFilePath becomes the saved path, saving again
            // suggests the suffix twice.
            string defaultName = Path.GetFileNameWithoutExtension(_sourceFilePath)
                + "_已清除空格" + Path.GetExtension(_sourceFilePath);

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel 文件|*.xlsx;*.xls";
                sfd.FileName = defaultName;
                sfd.Title = "另存为新文件";
                sfd.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);
                if (sfd.ShowDialog() != DialogResult.OK) return;
                try
                {
                    // The format follows the extension typed in the dialog, not the source file's
                    // format.
                    SaveDataTableToExcel(_dataTable, sfd.FileName);
                    _sourceFilePath = sfd.FileName;
                    lblInfo.Text = $"✅ 完成！文件已保存：{Path.GetFileName(sfd.FileName)}";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    MessageBox.Show(
                        $"🎉 保存成功！共清除 {_processedCount} 个单元格的首尾空格",
                        "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"保存失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Builds a new workbook in memory with one sheet, "Sheet1". Column names go in row 0, and
        /// table row r goes in sheet row r + 1. Every value is written as a text cell, so numbers
        /// and dates from the source come out as text. Nothing else from the source workbook is
        /// copied, including its other sheets and formatting.
        /// </summary>
        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                ? (IWorkbook)new XSSFWorkbook()
                : new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow headerRow = sheet.CreateRow(0);
            for (int c = 0; c < dt.Columns.Count; c++)
                headerRow.CreateCell(c).SetCellValue(dt.Columns[c].ColumnName);

            for (int r = 0; r < dt.Rows.Count; r++)
            {
                IRow dataRow = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                    dataRow.CreateCell(c).SetCellValue(dt.Rows[r][c]?.ToString() ?? "");
            }

            // The file is opened only after the whole workbook is built, so an error while filling
            // cells leaves any existing file untouched. File.Create overwrites an existing file at
            // that path.
            using (FileStream fs = File.Create(filePath))
                workbook.Write(fs);
        }

        /// <summary>
        /// Disposes components only when called from Dispose() and the container exists, then hands
        /// off to the base class.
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
        /// Sets only font-based scaling and a starting size. The Dock set to Fill in InitUI
        /// replaces that size once the control is placed in a parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "UcTrimSpaces";
            this.Size = new Size(489, 150);
            this.ResumeLayout(false);
        }
    }
}
