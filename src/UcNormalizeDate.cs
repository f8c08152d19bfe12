/*
 * Loads the first sheet of an Excel workbook into a grid, lets the user pick columns and a target
 * pattern, rewrites each cell in those columns that parses as a date into that pattern, and saves
 * the table to a new workbook. The steps share state through fields: the loaded DataTable, the
 * path last loaded or saved, the (row, column) positions the last preview could parse, and the
 * count of cells last rewritten. A preview must run before formatting, because formatting touches
 * only the positions the preview stored. Loading a new file clears those positions, and so does
 * formatting once it has used them. Reading runs on a worker thread; preview, formatting and
 * saving run on the UI thread.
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
    public class UcNormalizeDate : UserControl
    {
        /// <summary>
        /// Null until a file has loaded, and each button handler checks it before working. Its
        /// columns hold strings, because ReadExcel adds them without a type and a DataColumn
        /// defaults to string.
        /// </summary>
        private DataTable? _dataTable;
        /// <summary>
        /// Path of the file last loaded, replaced by the saved path after a save. The save dialog
        /// takes its default name and folder from it.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Number of cells the last format run rewrote. A load resets it to zero, and zero makes
        /// saving ask for confirmation.
        /// </summary>
        private int _processedCount = 0;
        /// <summary>
        /// Positions as (table row index, table column index) that the last preview could parse.
        /// Tuple compares by value, so each position is held once. Formatting reads the set and
        /// then empties it.
        /// </summary>
        private readonly HashSet<Tuple<int, int>> _formattedCells = new HashSet<Tuple<int, int>>();

        /// <summary>
        /// Patterns offered in the format box, in display order. The chosen one goes to
        /// DateTime.ToString with the invariant culture, so "/" and the Chinese characters come out
        /// literally, as in 2024年01月01日.
        /// </summary>
        private readonly string[] _dateFormatOptions = new[]
        {
            "yyyy-MM-dd",
            "yyyy/MM/dd",
            "yyyy年MM月dd日",
            "MM/dd/yyyy",
            "dd/MM/yyyy",
            "yyyyMMdd"
        };

        /// <summary>
        /// Created by InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;

        public UcNormalizeDate()
        {
            InitializeComponent();
            BorderStyle = BorderStyle.None;
            // InitUI creates every control, and BindEvents attaches handlers to the buttons it
            // made, so these two calls can't swap places.
            InitUI();
            BindEvents();
        }

        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            var headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 78,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            // Shows the current step. Each handler rewrites its text and colour as the work moves
            // on.
            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先点击「选择 Excel 文件」按钮加载数据",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Regular),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false,
                Size = new Size(650, 22),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblDesc = new Label
            {
                Text = "💡 日期统一格式化：将选中列中各种混乱的日期（如 2024.1.1、24/1/1、20240101）统一为你指定的标准格式。无法识别的日期将保留原样。",
                Font = new Font("Microsoft YaHei", 8.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(900, 20),
                Location = new Point(16, 26),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblStatus = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                AutoSize = false,
                Size = new Size(500, 22),
                Location = new Point(16, 46),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Hidden except while a file is read, when SetLoadingState shows it.
            lblLoading = new Label
            {
                Text = "⏳ 正在读取文件，请稍候...",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                AutoSize = false,
                Size = new Size(300, 22),
                Location = new Point(680, 4),
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = false
            };

            headerPanel.Controls.Add(lblInfo);
            headerPanel.Controls.Add(lblDesc);
            headerPanel.Controls.Add(lblStatus);
            headerPanel.Controls.Add(lblLoading);

            // 配置区
            panelConfig = new Panel
            {
                Dock = DockStyle.Top,
                Height = 70,
                BackColor = Color.FromArgb(252, 252, 252),
                Padding = new Padding(12, 6, 12, 6)
            };

            var lblColumn = new Label
            {
                Text = "目标列：",
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(6, 12)
            };

            chkColumns = new CheckedListBox
            {
                Location = new Point(65, 6),
                Size = new Size(280, 56),
                CheckOnClick = true,
                Font = new Font("Microsoft YaHei", 8.5f),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            var lblFormat = new Label
            {
                Text = "目标格式：",
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(360, 12)
            };

            cboDateFormat = new ComboBox
            {
                Location = new Point(430, 9),
                Size = new Size(160, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Microsoft YaHei", 9),
                BackColor = Color.White
            };
            // With index 0 selected and the DropDownList style, the user can't clear the choice,
            // so SelectedItem is set when formatting reads it.
            cboDateFormat.Items.AddRange(_dateFormatOptions);
            cboDateFormat.SelectedIndex = 0;

            btnPreview = new Button
            {
                Text = "预览格式化",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9),
                Size = new Size(110, 30),
                Location = new Point(605, 10),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            panelConfig.Controls.Add(lblColumn);
            panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(lblFormat);
            panelConfig.Controls.Add(cboDateFormat);
            panelConfig.Controls.Add(btnPreview);

            // Read-only, so cell values change only through the format step, which writes the
            // table and rebinds.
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
                Font = new Font("Microsoft YaHei", 9),
                ColumnHeadersHeight = 32,
                RowTemplate = { Height = 28 }
            };

            var footerPanel = new Panel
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
                Font = new Font("Microsoft YaHei", 9),
                Size = new Size(130, 32),
                Location = new Point(16, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            btnProcess = new Button
            {
                Text = "执行格式化",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(220, 80, 60),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9),
                Size = new Size(120, 32),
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
                Font = new Font("Microsoft YaHei", 9),
                Size = new Size(120, 32),
                Location = new Point(298, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Size = new Size(200, 6),
                Location = new Point(700, 24),
                Visible = false
            };

            footerPanel.Controls.Add(btnSelect);
            footerPanel.Controls.Add(btnProcess);
            footerPanel.Controls.Add(btnSave);
            footerPanel.Controls.Add(progressBar);

            // WinForms docks the last-added control first. headerPanel therefore takes the top
            // edge and panelConfig sits below it. The footer takes the bottom, and the grid, added
            // first, fills what is left.
            Controls.Add(dgv);
            Controls.Add(panelConfig);
            Controls.Add(footerPanel);
            Controls.Add(headerPanel);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnPreview.Click += BtnPreview_Click;
            btnProcess.Click += BtnProcess_Click;
            btnSave.Click += BtnSave_Click;
        }

        /// <summary>
        /// ReadExcel runs on a worker thread and is awaited, so the form keeps responding. The
        /// continuation returns to the UI thread, where the grid and column list are filled. Any
        /// exception from reading reaches the catch through the await. SetLoadingState(false) in
        /// finally re-enables the buttons whether reading succeeds or fails.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                ofd.Title = "选择 Excel 文件";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _sourceFilePath = ofd.FileName;
                    // State from the previous file is reset before reading, so an old preview
                    // can't point into the new table.
                    _processedCount = 0;
                    _formattedCells.Clear();

                    SetLoadingState(true);
                    lblInfo.Text = $"⏳ 正在读取：{Path.GetFileName(_sourceFilePath)}";
                    lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                    try
                    {
                        _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                        dgv.DataSource = _dataTable;

                        chkColumns.Items.Clear();
                        foreach (DataColumn col in _dataTable.Columns)
                        {
                            // Every column starts checked. The items are the column names, which
                            // preview and formatting cast back to strings and compare with the
                            // table's column names.
                            chkColumns.Items.Add(col.ColumnName, true);
                        }

                        // Rows.Count excludes the header, since ReadExcel turns sheet row 0 into
                        // column names.
                        lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请勾选目标列，选择格式后点击「预览格式化」";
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
                        SetLoadingState(false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a table of string columns from the first sheet: row 0 gives the column names and
        /// each later row one table row. The header's LastCellNum sets the column count for every
        /// row. Cells to its right are ignored, and short rows are padded with empty strings. A row
        /// missing from the sheet still adds a row of empty strings, which keeps table row i at
        /// sheet row i + 1.
        /// </summary>
        private DataTable ReadExcel(string filePath)
        {
            var dataTable = new DataTable();
            using (var fs = File.OpenRead(filePath))
            {
                // Only a .xlsx extension, in any letter case, opens as XSSF. Every other extension
                // is read as the older binary format.
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs)
                    : new HSSFWorkbook(fs);

                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception("没有找到工作表！");

                IRow? headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception("表头为空！");

                for (int i = 0; i < headerRow.LastCellNum; i++)
                {
                    string? columnName = headerRow.GetCell(i)?.ToString()?.Trim();
                    // A blank header becomes 列 plus its 1-based position, and a repeated name gets
                    // _2, _3 and so on. For example, headers 日期, 日期 and a blank at index 2 give
                    // 日期, 日期_2 and 列3. DataTable column names must be unique, so Add would throw
                    // without this loop.
                    string baseName = string.IsNullOrEmpty(columnName) ? $"列{i + 1}" : columnName!;
                    int suffix = 1;
                    string newName = baseName;
                    while (dataTable.Columns.Contains(newName))
                    {
                        suffix++;
                        newName = $"{baseName}_{suffix}";
                    }
                    dataTable.Columns.Add(newName);
                }

                // Starts at 1 to skip the header. LastRowNum is the index of the last row, so the
                // bound is inclusive.
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow? row = sheet.GetRow(i);
                    DataRow dataRow = dataTable.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        // Missing cells are stored as "" rather than DBNull, so later code can
                        // call ToString and Trim safely. A date-formatted number is stored as its
                        // date in yyyy-MM-dd, since NPOI's own text for it follows the culture.
                        ICell? cell = row?.GetCell(j);
                        dataRow[j] = (cell != null && cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell)
                            ? cell.DateCellValue?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
                            : CellText.Of(cell)) ?? "";
                    }
                    dataTable.Rows.Add(dataRow);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Disables all four buttons while a read runs, so no second load, preview, format or save
        /// can start on a table that is about to be replaced.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            progressBar.Visible = loading;
            btnSelect.Enabled = !loading;
            btnPreview.Enabled = !loading;
            btnProcess.Enabled = !loading;
            btnSave.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Marks, without changing any data, each non-blank cell in a checked column that one of
        /// three parses accepts, and highlights it in yellow. _formattedCells is rebuilt from
        /// scratch, so formatting uses the latest preview. Cells in unchecked columns and blank or
        /// whitespace-only cells are never marked.
        /// </summary>
        private void BtnPreview_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件加载数据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // CheckedItems holds the strings added at load, so the cast to string holds.
            var selectedColumns = chkColumns.CheckedItems.Cast<string>().ToList();
            if (selectedColumns.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            _formattedCells.Clear();
            int formattableCount = 0;

            for (int i = 0; i < _dataTable.Rows.Count; i++)
            {
                for (int j = 0; j < _dataTable.Columns.Count; j++)
                {
                    // Columns are matched by name. ReadExcel makes names unique, so each checked
                    // name selects one column.
                    if (!selectedColumns.Contains(_dataTable.Columns[j].ColumnName))
                        continue;

                    string cellValue = _dataTable.Rows[i][j]?.ToString()?.Trim() ?? "";
                    if (string.IsNullOrEmpty(cellValue))
                        continue;

                    // The current culture is tried first, so an ambiguous value like "01/02/2024"
                    // follows the user's regional order. The invariant culture is used only as a
                    // fallback, and a compact value like "20240101" as yyyyMMdd last.
                    if (DateTime.TryParse(cellValue, System.Globalization.CultureInfo.CurrentCulture,
                        System.Globalization.DateTimeStyles.None, out DateTime dt) ||
                        DateTime.TryParse(cellValue, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out dt) ||
                        DateTime.TryParseExact(cellValue, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out dt))
                    {
                        _formattedCells.Add(Tuple.Create(i, j));
                        formattableCount++;
                    }
                }
            }

            // Clearing and rebinding rebuilds the grid rows, which drops the highlighting from a
            // previous preview. The colours must be applied after this, or they would be lost. A
            // sort the user chose by clicking a header stays on the table's default view, so it is
            // cleared first.
            _dataTable.DefaultView.Sort = "";
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;

            foreach (var cell in _formattedCells)
            {
                // Table indexes are used directly as grid indexes. This holds because the grid is
                // bound to the same table with its sort cleared.
                dgv.Rows[cell.Item1].Cells[cell.Item2].Style.BackColor = Color.FromArgb(255, 255, 200);
            }

            lblStatus.Text = formattableCount > 0
                ? $"⚠ 检测到 {formattableCount} 个单元格可格式化为日期（已标黄），无法识别的将保留原样"
                : "✓ 未找到可识别的日期格式";
            lblStatus.ForeColor = formattableCount > 0 ? Color.FromArgb(180, 150, 0) : Color.FromArgb(16, 124, 65);

            // Step 3 is shown only when something was found. Otherwise lblInfo keeps its step 2
            // text.
            if (formattableCount > 0)
                lblInfo.Text = $"✅ 第 3 步：预览完成，{formattableCount} 个单元格将被格式化　　请点击「执行格式化」";
        }

        /// <summary>
        /// Re-parses each stored position with the same three parses in the same order and writes
        /// back the date in the pattern chosen now. Only _formattedCells decides which cells
        /// change, so checking or unchecking columns after the preview has no effect here. The
        /// checked-list test below only stops a run with no column checked.
        /// </summary>
        private void BtnProcess_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var selectedColumns = chkColumns.CheckedItems.Cast<string>().ToList();
            if (selectedColumns.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The set is empty when no preview ran since the last load or format, or when the
            // preview found nothing. In either case there is nothing to write, and a second click
            // after formatting asks for a new preview.
            if (_formattedCells.Count == 0)
            {
                MessageBox.Show("请先点击「预览格式化」检测需要处理的单元格！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The pattern is read here, not at preview time, so changing it after previewing still
            // takes effect.
            string targetFormat = cboDateFormat.SelectedItem.ToString();
            var confirm = MessageBox.Show(
                $"确认将 {_formattedCells.Count} 个单元格的日期统一格式化为：\n\n  【{targetFormat}】\n\n无法识别的日期将保留原样。",
                "确认格式化",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (confirm != DialogResult.Yes)
                return;

            // Counts only cells actually rewritten in this run. Save_Click then reports this
            // number.
            _processedCount = 0;

            foreach (var cell in _formattedCells)
            {
                int rowIdx = cell.Item1;
                int colIdx = cell.Item2;
                string cellValue = _dataTable.Rows[rowIdx][colIdx]?.ToString()?.Trim() ?? "";

                if (DateTime.TryParse(cellValue, System.Globalization.CultureInfo.CurrentCulture,
                    System.Globalization.DateTimeStyles.None, out DateTime dt) ||
                    DateTime.TryParse(cellValue, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out dt) ||
                    DateTime.TryParseExact(cellValue, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out dt))
                {
                    // The cell keeps a string, so "2024.1.1" with "yyyy/MM/dd" becomes
                    // "2024/01/01" whatever the regional date separator. Any time part is dropped
                    // by these patterns.
                    _dataTable.Rows[rowIdx][colIdx] = dt.ToString(targetFormat, System.Globalization.CultureInfo.InvariantCulture);
                    _processedCount++;
                }
            }

            // Rebinding shows the new strings and rebuilds the rows without the yellow highlight.
            // Clearing the set makes another run need a fresh preview.
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;
            _formattedCells.Clear();

            lblInfo.Text = $"✅ 第 4 步：已格式化 {_processedCount} 个日期单元格，共 {_dataTable.Rows.Count} 行　　请点击「另存为新文件」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblStatus.Text = "✓ 日期格式已统一";
            lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
        }

        /// <summary>
        /// Writes the whole table, formatted or not, to a file the user picks. If no format run has
        /// happened since the load, it asks first.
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
                var confirm = MessageBox.Show(
                    "还没有执行格式化操作，确定直接保存当前数据吗？",
                    "提示",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
                if (confirm != DialogResult.Yes)
                    return;
            }

            // The suffix goes before the source extension. For example, orders.xls gives
            // orders_日期已统一.xls, offered in the source file's folder.
            string defaultFileName = Path.GetFileNameWithoutExtension(_sourceFilePath) + "_日期已统一" + Path.GetExtension(_sourceFilePath);

            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel 文件|*.xlsx;*.xls";
                sfd.FileName = defaultFileName;
                sfd.Title = "另存为新文件";
                sfd.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        SaveDataTableToExcel(_dataTable, sfd.FileName);
                        // The saved file becomes the source path, so a later save suggests a name
                        // built from it, such as orders_日期已统一_日期已统一.xls.
                        _sourceFilePath = sfd.FileName;
                        lblInfo.Text = $"✅ 完成！文件已保存：{Path.GetFileName(sfd.FileName)}";
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                        MessageBox.Show($"🎉 保存成功！共格式化 {_processedCount} 个日期单元格", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"保存失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one sheet named Sheet1 from scratch, with column names in row 0 and table row i
        /// in sheet row i + 1. Sheets after the first in the source are not carried over. Every
        /// value is written as a string cell, so numbers and the formatted dates are stored as
        /// text. The target path's extension, not the source's, picks the workbook type.
        /// </summary>
        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                ? (IWorkbook)new XSSFWorkbook()
                : new HSSFWorkbook();

            var sheet = workbook.CreateSheet("Sheet1");

            var headerRow = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                headerRow.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dataRow = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    dataRow.CreateCell(j).SetCellValue(dt.Rows[i][j]?.ToString() ?? "");
                }
            }

            // File.Create replaces any existing file at this path.
            using (var fs = File.Create(filePath))
            {
                workbook.Write(fs);
            }
        }

        /// <summary>
        /// Disposes the components container when called with disposing true. The base class then
        /// disposes the child controls.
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
        /// Creates the components container and sets font-based auto scaling before InitUI builds
        /// the controls.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }

        /// <summary>
        /// Assigned in InitUI, which the constructor runs before any handler can fire. The null!
        /// initialiser only silences the nullable warning until then.
        /// </summary>
        private Label lblInfo = null!;
        private Label lblDesc = null!;
        private Label lblStatus = null!;
        private Label lblLoading = null!;
        private DataGridView dgv = null!;
        private Button btnSelect = null!;
        private Button btnPreview = null!;
        private Button btnProcess = null!;
        private Button btnSave = null!;
        private ProgressBar progressBar = null!;
        private CheckedListBox chkColumns = null!;
        private ComboBox cboDateFormat = null!;
        private Panel panelConfig = null!;
    }
}
