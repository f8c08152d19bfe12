/*
 * Loads the first sheet of an Excel file into a DataTable, finds cells in the ticked columns that
 * hold control characters, format characters or non-breaking spaces, strips them, and saves the
 * table as a new workbook. The four buttons form a fixed sequence: load, search, clear, save. Each
 * step reads state the earlier one left in the shared fields: the loaded table, the set of flagged
 * cell positions and the count of cleaned cells. Loading runs on a worker thread with every button
 * disabled, and every other step runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    /// <summary>
    /// Builds its controls in code; InitializeComponent only supplies the component container and
    /// the scaling mode.
    /// </summary>
    public class UcRemoveInvisibleChars : UserControl
    {
        /// <summary>
        /// Null until the first successful load. Each of the other handlers checks for null before
        /// touching it and refuses to run while it is null.
        /// </summary>
        private System.Data.DataTable _dataTable;
        private Label lblInfo, lblDesc, lblStatus, lblLoading;
        private DataGridView dgv;
        private Button btnSelect, btnFind, btnProcess, btnSave;
        private ProgressBar progressBar;
        private CheckedListBox chkColumns;
        private Panel panelConfig;

        private string _sourceFilePath = "";
        /// <summary>
        /// Counts the cells the last clear actually changed. A new file selection resets it to
        /// zero. Saving asks for confirmation while it is zero, and the success message reports it.
        /// </summary>
        private int _processedCount = 0;
        /// <summary>
        /// Holds (row index, column index) pairs into _dataTable. The search fills it, the clear
        /// consumes and empties it, and a new file empties it. The clear step refuses to run while
        /// it is empty, so it also records that a search has happened.
        /// </summary>
        private readonly HashSet<Tuple<int, int>> _dirtyCells = new HashSet<Tuple<int, int>>();
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent has to run first because Dispose relies on the container it creates.
        /// InitUI must then create the buttons before BindEvents attaches handlers to them.
        /// </summary>
        public UcRemoveInvisibleChars()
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

            // ===== 顶部说明 =====
            Panel panelTop = new Panel
            {
                Dock = DockStyle.Top,
                Height = 78,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            // The step prompt. Every handler rewrites it to tell the user which step comes next,
            // and its colour turns red while loading and after a failed read.
            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先点击「选择 Excel 文件」按钮加载数据",
                Font = new Font("Microsoft YaHei", 9f),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false,
                Size = new Size(650, 22),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblDesc = new Label
            {
                Text = "💡 删除不可见字符：清除选中列中隐藏的换行符、回车符、制表符等控制字符（常见于从网页或系统导出的数据），解决 VLOOKUP 对不上的问题。",
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(900, 20),
                Location = new Point(16, 26),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblStatus = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                AutoSize = false,
                Size = new Size(500, 22),
                Location = new Point(16, 46),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Shown only while a file is being read, together with the marquee progress bar (see
            // SetLoadingState).
            lblLoading = new Label
            {
                Text = "⏳ 正在读取文件，请稍候...",
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                AutoSize = false,
                Size = new Size(300, 22),
                Location = new Point(680, 4),
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = false
            };

            panelTop.Controls.AddRange(new Control[] { lblInfo, lblDesc, lblStatus, lblLoading });

            // ===== 配置面板 =====
            panelConfig = new Panel
            {
                Dock = DockStyle.Top,
                Height = 70,
                BackColor = Color.FromArgb(252, 252, 252),
                Padding = new Padding(12, 6, 12, 6)
            };

            Label lblColTitle = new Label
            {
                Text = "目标列：",
                Font = new Font("Microsoft YaHei", 9f),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(6, 12)
            };

            // Filled with one entry per table column after each load, all ticked by default.
            // Entries are the exact column names, which the search matches against.
            chkColumns = new CheckedListBox
            {
                Location = new Point(65, 6),
                Size = new Size(400, 56),
                CheckOnClick = true,
                Font = new Font("Microsoft YaHei", 8.5f),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            btnFind = new Button
            {
                Text = "查找不可见字符",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f),
                Size = new Size(130, 30),
                Location = new Point(480, 10),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            panelConfig.Controls.Add(lblColTitle);
            panelConfig.Controls.Add(chkColumns);
            panelConfig.Controls.Add(btnFind);

            // ===== 数据表格 =====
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
                Font = new Font("Microsoft YaHei", 9f),
                ColumnHeadersHeight = 32,
                RowTemplate = { Height = 28 }
            };

            // ===== 底部按钮 =====
            Panel panelBottom = new Panel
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
                Font = new Font("Microsoft YaHei", 9f),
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
                Font = new Font("Microsoft YaHei", 9f),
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
                Font = new Font("Microsoft YaHei", 9f),
                Size = new Size(120, 32),
                Location = new Point(288, 11),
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

            panelBottom.Controls.Add(btnSelect);
            panelBottom.Controls.Add(btnProcess);
            panelBottom.Controls.Add(btnSave);
            panelBottom.Controls.Add(progressBar);

            // 添加到页面
            Controls.Add(dgv);
            // Docked controls are laid out from the last one added backwards. panelTop therefore
            // takes the top edge first, then panelBottom the bottom and panelConfig the space
            // under panelTop. The grid, added before all of them, fills what is left.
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

        /// <summary>
        /// async void is needed for an event handler. The code after the await resumes on the UI
        /// thread, so it can assign the grid and the list directly.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                ofd.Title = "选择 Excel 文件";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The path, the count and the flagged cells are reset before the read starts,
                    // so they no longer refer to the previous file even if this read fails.
                    _sourceFilePath = ofd.FileName;
                    _processedCount = 0;
                    _dirtyCells.Clear();

                    // Disabling the buttons during the read stops the other handlers from running
                    // against a half-loaded state while the UI thread is free.
                    SetLoadingState(true);
                    lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                    lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                    try
                    {
                        // The read runs on a worker thread so the form stays responsive on large
                        // files. Any exception it throws surfaces here and is caught below.
                        _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                        dgv.DataSource = _dataTable;

                        // The column list is rebuilt from the new table's names. Duplicates were
                        // already renamed during the read, so each entry identifies one column.
                        chkColumns.Items.Clear();
                        foreach (DataColumn col in _dataTable.Columns)
                            chkColumns.Items.Add(col.ColumnName, true);

                        lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请勾选目标列，点击「查找不可见字符」";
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
                        // Runs on success and on failure alike, so the buttons are always
                        // re-enabled.
                        SetLoadingState(false);
                    }
                }
            }
        }

        /// <summary>
        /// The first row supplies column names, and every later row becomes one DataRow of strings
        /// with exactly as many fields as the header has cells.
        /// </summary>
        private System.Data.DataTable ReadExcel(string filePath)
        {
            System.Data.DataTable dt = new System.Data.DataTable();

            using (FileStream fs = File.OpenRead(filePath))
            {
                // The format is chosen by extension, ignoring case: ".xlsx" opens as an OOXML
                // workbook and anything else as a legacy binary workbook.
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs)
                    : (IWorkbook)new HSSFWorkbook(fs);

                ISheet sheet = workbook.GetSheetAt(0);
                if (sheet == null)
                    throw new System.Exception("没有找到工作表！");

                // A missing header row is reported as an exception, which BtnSelect_Click catches
                // and shows to the user.
                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null)
                    throw new System.Exception("表头为空！");

                // LastCellNum is one past the index of the last header cell, so it serves as the
                // column count here and in the row loop.
                for (int c = 0; c < headerRow.LastCellNum; c++)
                {
                    string colName = headerRow.GetCell(c)?.ToString()?.Trim();
                    // A blank header becomes a generated name built from its one-based position,
                    // so the header cell at index 2 gets number 3.
                    string safeName = string.IsNullOrEmpty(colName) ? $"列{c + 1}" : colName;

                    // Duplicate names get a numeric suffix starting at 2: three header cells named
                    // Code become Code, Code_2 and Code_3. On the third, Code_2 is already taken,
                    // so the loop advances to 3.
                    int suffix = 1;
                    string originalSafeName = safeName;
                    while (dt.Columns.Contains(safeName))
                    {
                        suffix++;
                        safeName = $"{originalSafeName}_{suffix}";
                    }

                    dt.Columns.Add(safeName);
                }

                // LastRowNum is the zero-based index of the last row, so the loop bound is
                // inclusive. Starting at 1 skips the header row.
                for (int r = 1; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    DataRow dataRow = dt.NewRow();

                    // A missing row gives a row of empty strings, and cells to the right of the
                    // header width are dropped. Every value is kept as its display text, a formula
                    // as its result.
                    for (int c = 0; c < headerRow.LastCellNum; c++)
                        dataRow[c] = CellText.Of(row?.GetCell(c)) ?? "";

                    dt.Rows.Add(dataRow);
                }
            }

            return dt;
        }

        /// <summary>
        /// Toggles the loading indicators and all four buttons together. The same call with false
        /// restores them.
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
        /// Matches one character at a time: Unicode control characters (Cc), such as tab, CR and
        /// LF, format characters (Cf), such as zero-width characters, and the non-breaking space
        /// U+00A0. For example, "A12\r\n" contains two matches.
        /// </summary>
        private static readonly Regex InvisibleCharRegex = new Regex("[\\p{Cc}\\p{Cf}\\u00A0]", RegexOptions.Compiled);

        /// <summary>
        /// Scans every row, but only in the ticked columns, and records each matching cell in
        /// _dirtyCells. It then rebinds the grid and paints those cells yellow.
        /// </summary>
        private void BtnFind_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件加载数据！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Column names are unique after loading, so matching ticked entries by name selects
            // exactly one table column each.
            var checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedCols.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Each search replaces the previous result instead of adding to it.
            _dirtyCells.Clear();
            int findCount = 0;

            for (int r = 0; r < _dataTable.Rows.Count; r++)
            {
                for (int c = 0; c < _dataTable.Columns.Count; c++)
                {
                    if (!checkedCols.Contains(_dataTable.Columns[c].ColumnName)) continue;

                    // Cells hold strings from the load, so ToString returns the text. A DBNull
                    // would give an empty string and never match.
                    string val = _dataTable.Rows[r][c]?.ToString() ?? "";
                    if (InvisibleCharRegex.IsMatch(val))
                    {
                        _dirtyCells.Add(Tuple.Create(r, c));
                        findCount++;
                    }
                }
            }

            // Unbinding and then rebinding rebuilds the grid rows, which drops the highlight
            // colours of an earlier search before the new ones are painted. A header click sorts
            // the default view, which keeps its sort across rebinding, so the sort is cleared first.
            _dataTable.DefaultView.Sort = "";
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;

            // Paints by index, so this relies on grid row r showing table row r, which holds in
            // the load order now that no sort is applied.
            foreach (var cell in _dirtyCells)
            {
                dgv.Rows[cell.Item1].Cells[cell.Item2].Style.BackColor = Color.FromArgb(255, 255, 200);
            }

            lblStatus.Text = findCount > 0
                ? $"⚠ 检测到 {findCount} 个单元格含有不可见字符（已标黄）"
                : "✓ 未发现不可见字符";
            lblStatus.ForeColor = findCount > 0 ? Color.FromArgb(180, 150, 0) : Color.FromArgb(16, 124, 65);

            // When nothing is found, the step prompt is left as it was and only the status line
            // changes.
            if (findCount > 0)
            {
                lblInfo.Text = $"✅ 第 3 步：找到 {findCount} 个单元格含不可见字符　　请点击「执行清除」";
            }
        }

        /// <summary>
        /// Cleans exactly the cells recorded by the last search. The current ticks must only be
        /// non-empty, and they do not filter the recorded cells.
        /// </summary>
        private void BtnProcess_Click(object sender, EventArgs e)
        {
            if (_dataTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var checkedCols = chkColumns.CheckedItems.Cast<string>().ToList();
            if (checkedCols.Count == 0)
            {
                MessageBox.Show("请至少勾选一列作为目标列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // An empty set means no search has run since the last load or clear, or the last
            // search found nothing, so the user is sent back to search.
            if (_dirtyCells.Count == 0)
            {
                MessageBox.Show("请先点击「查找不可见字符」检测需要处理的单元格！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            DialogResult confirm = MessageBox.Show(
                $"确认清除 {_dirtyCells.Count} 个单元格中的不可见字符？\n\n将移除换行符、回车符、制表符等控制字符。",
                "确认清除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (confirm != DialogResult.Yes) return;

            _processedCount = 0;

            // The row and column indices stay valid because the table is not reordered or resized
            // between the search and this loop.
            foreach (var cell in _dirtyCells)
            {
                int r = cell.Item1;
                int c = cell.Item2;
                string val = _dataTable.Rows[r][c]?.ToString() ?? "";
                string cleaned = InvisibleCharRegex.Replace(val, "");
                // Only cells whose text really changed are counted. For "A12\r\n", the result
                // "A12" differs, so the count rises by one.
                if (val != cleaned)
                {
                    _dataTable.Rows[r][c] = cleaned;
                    _processedCount++;
                }
            }

            // Rebinding redraws the cleaned values and drops the yellow highlights.
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;

            // Emptying the set makes a second click ask for a new search instead of reporting the
            // same cells again.
            _dirtyCells.Clear();

            lblInfo.Text = $"✅ 第 4 步：已清除 {_processedCount} 个单元格的不可见字符，共 {_dataTable.Rows.Count} 行　　请点击「另存为新文件」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblStatus.Text = "✓ 不可见字符已清除";
            lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
        }

        /// <summary>
        /// Saves the current table to a path the user picks. It warns first when no cell has been
        /// cleaned, and afterwards it makes the saved file the new source path.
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

            // The suggested name is the source name with a fixed suffix added before the original
            // extension, so "data.xls" stays an .xls file.
            string newName = Path.GetFileNameWithoutExtension(_sourceFilePath) + "_已清除不可见字符" + Path.GetExtension(_sourceFilePath);

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel 文件|*.xlsx;*.xls";
                sfd.FileName = newName;
                sfd.Title = "另存为新文件";
                // The dialog starts in the folder of the current source path, which after a save
                // is the folder of the file just written.
                sfd.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // The filter allows either extension, and SaveDataTableToExcel picks the
                        // workbook format from the extension of the name actually chosen.
                        SaveDataTableToExcel(_dataTable, sfd.FileName);
                        // Later saves then default to this file's folder and name, so the suffix
                        // is added again on top of the one already there.
                        _sourceFilePath = sfd.FileName;
                        lblInfo.Text = $"✅ 完成！文件已保存：{Path.GetFileName(sfd.FileName)}";
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                        MessageBox.Show($"🎉 保存成功！共清除 {_processedCount} 个单元格的不可见字符", "完成",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one sheet whose first row is the column names. Every value is written as text, so
        /// numbers and dates from the source come back as text cells.
        /// </summary>
        private void SaveDataTableToExcel(System.Data.DataTable dt, string filePath)
        {
            // Uses the same extension rule as ReadExcel: ".xlsx" in any case is OOXML and anything
            // else is the legacy binary format.
            IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                ? (IWorkbook)new XSSFWorkbook()
                : (IWorkbook)new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Sheet1");

            // The header row holds the table's column names, including any generated or suffixed
            // names made during loading, not necessarily the source file's header text.
            IRow headerRow = sheet.CreateRow(0);
            for (int c = 0; c < dt.Columns.Count; c++)
                headerRow.CreateCell(c).SetCellValue(dt.Columns[c].ColumnName);

            for (int r = 0; r < dt.Rows.Count; r++)
            {
                // Data starts at row 1 because row 0 holds the header, which mirrors how ReadExcel
                // read the file.
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                    row.CreateCell(c).SetCellValue(dt.Rows[r][c]?.ToString() ?? "");
            }

            // File.Create replaces an existing file of the same name. The workbook is built fully
            // in memory first, so a failure while filling cells leaves any existing file
            // untouched.
            using (FileStream fs = File.Create(filePath))
                workbook.Write(fs);
        }

        /// <summary>
        /// Disposes the component container, then lets the base class dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
