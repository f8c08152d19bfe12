/*
 * Loads the first worksheet of an .xlsx or .xls workbook into a DataTable and shows it in a grid.
 * It marks rows whose cells are all blank, removes them after the user confirms, and writes the
 * result to a new workbook. The three buttons run in order: select, remove, save. Selecting reads
 * the file on a background thread, binds the table and counts blank rows. Remove is gated by that
 * count, and save checks whether a removal has happened. The handlers share the table, the file
 * path and two counters, and reset these fields for each other.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    public class UcRemoveBlankRows : UserControl
    {
        /// <summary>
        /// Holds the loaded rows. It is null until a read succeeds and is set back to null after a
        /// failed read, and both remove and save refuse to run while it is null.
        /// </summary>
        private DataTable _dataTable;
        private Label lblInfo;
        private Label lblBlankCount;
        private Label lblLoading;
        private DataGridView dgv;
        private Button btnSelect;
        private Button btnRemove;
        private Button btnSave;
        private ProgressBar progressBar;
        /// <summary>
        /// Path of the file last opened or last saved. Save uses it for the suggested name and
        /// folder, and a successful save repoints it to the written file.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Set by HighlightBlankRows from the grid and reset to 0 after a removal. BtnRemove_Click
        /// only deletes when it is non-zero.
        /// </summary>
        private int _blankRowCount = 0;
        /// <summary>
        /// Reset to 0 only when a new file is selected, not after saving, so the save message
        /// reports every row removed since the last load.
        /// </summary>
        private int _removedCount = 0;
        private System.ComponentModel.IContainer components = null;

        public UcRemoveBlankRows()
        {
            // Sets the design-time size first. InitUI then docks the control to Fill, so the fixed
            // size only matters until the control is hosted.
            InitializeComponent();
            BorderStyle = System.Windows.Forms.BorderStyle.None;
            InitUI();
            BindEvents();

        }

        /// <summary>
        /// Builds every child control in code and adds it to the control tree. It must run before
        /// BindEvents, which attaches handlers to the buttons created here.
        /// </summary>
        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            // 顶部提示面板 - 放两行文字
            Panel pnlInfo = new Panel
            {
                Dock = DockStyle.Top,
                Height = 50,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            // 上行：操作指引 + 加载状态
            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先点击「选择 Excel 文件」按钮加载数据",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false,
                Size = new Size(600, 25),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // 下行：空白行统计（一键去除后会相应更新）
            lblBlankCount = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                AutoSize = false,
                Size = new Size(350, 25),
                Location = new Point(16, 26),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // 右侧：加载中提示（初始隐藏）
            lblLoading = new Label
            {
                Text = "⏳ 正在读取文件，请稍候...",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                AutoSize = false,
                Size = new Size(300, 25),
                Location = new Point(620, 4),
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = false
            };

            pnlInfo.Controls.Add(lblInfo);
            pnlInfo.Controls.Add(lblBlankCount);
            pnlInfo.Controls.Add(lblLoading);

            // 数据表格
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

            // 底部按钮面板
            Panel pnlBtn = new Panel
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

            btnRemove = new Button
            {
                Text = "一键去除空白行",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(220, 80, 60),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(130, 32),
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
                Location = new Point(308, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            // 进度条（不确定进度模式）
            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Size = new Size(200, 6),
                Location = new Point(700, 24),
                Visible = false
            };

            pnlBtn.Controls.Add(btnSelect);
            pnlBtn.Controls.Add(btnRemove);
            pnlBtn.Controls.Add(btnSave);
            pnlBtn.Controls.Add(progressBar);

            // WinForms docks controls from the end of the Controls collection backwards. pnlInfo,
            // added last, takes the top and pnlBtn the bottom, and the grid added first fills what
            // is left.
            this.Controls.Add(dgv);
            this.Controls.Add(pnlBtn);
            this.Controls.Add(pnlInfo);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnRemove.Click += BtnRemove_Click;
            btnSave.Click += BtnSave_Click;
        }

        #region 事件处理

        /// <summary>
        /// Async so the workbook can be parsed off the UI thread. The awaited continuation comes
        /// back on the UI thread, where the grid and labels are updated.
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
                    // A new file starts a fresh removal tally, so counts from an earlier file do
                    // not leak into the save message.
                    _removedCount = 0;

                    // 进入加载状态，让用户知道正在读取
                    SetLoadingState(true);
                    // Shows the name being read while SetLoadingState has disabled all three
                    // buttons, so no second click can start during the read.
                    lblInfo.Text = $"⏳ 正在读取：{Path.GetFileName(_sourceFilePath)}";
                    lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                    try
                    {
                        // ReadExcel runs on the thread pool and touches no controls, which is what
                        // lets it run off the UI thread.
                        _dataTable = await Task.Run(() => ReadExcel(_sourceFilePath));
                        dgv.DataSource = _dataTable;

                        // 加载完成，引导下一步操作
                        lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_dataTable.Rows.Count} 行　　请点击「一键去除空白行」";
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);

                        // Must follow the binding because it inspects the grid's rows, not the
                        // DataTable. Before binding the grid has no rows and the count would be 0.
                        HighlightBlankRows();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"读取文件失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // The path and count already name the failed file, so the old table is
                        // dropped rather than removed from or saved under that name.
                        _dataTable = null;
                        dgv.DataSource = null;
                        lblInfo.Text = "❌ 读取失败，请重新选择文件";
                        lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                    }
                    finally
                    {
                        // Runs on both success and failure, so the buttons are always re-enabled
                        // and the wait cursor cleared.
                        SetLoadingState(false);
                    }
                }
            }
        }

        /// <summary>
        /// Row 0 becomes the column names. Each later row up to LastRowNum becomes a table row with
        /// exactly as many cells as the header has. Cells to the right of the header's width are
        /// dropped. A row that does not exist in the sheet becomes a row of empty strings, which is
        /// later counted as blank.
        /// </summary>
        private DataTable ReadExcel(string filePath)
        {
            DataTable dt = new DataTable();
            using (var fs = File.OpenRead(filePath))
            {
                // Lower-cases the extension, so ".XLSX" also uses XSSF. Any other extension is
                // parsed as the older binary format.
                IWorkbook wb = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? new XSSFWorkbook(fs)
                    : new HSSFWorkbook(fs);

                ISheet sheet = wb.GetSheetAt(0);
                if (sheet == null)
                    throw new Exception("文件中没有找到工作表！");

                IRow headerRow = sheet.GetRow(0);
                if (headerRow == null)
                    throw new Exception("第一行表头为空！");

                // LastCellNum is one past the last cell index. A header filling A through C gives
                // 3, so the loop creates 3 columns.
                for (int i = 0; i < headerRow.LastCellNum; i++)
                {
                    string colName = CellText.Of(headerRow.GetCell(i))?.Trim();
                    // An empty header cell at index 2 becomes 列3. Duplicates get a numeric suffix:
                    // three "Name" headers become Name, Name_2 and Name_3. The loop keeps going
                    // until the name is unused.
                    string uniqueName = string.IsNullOrEmpty(colName) ? $"列{i + 1}" : colName;
                    int suffix = 1;
                    string baseName = uniqueName;
                    while (dt.Columns.Contains(uniqueName))
                    {
                        suffix++;
                        uniqueName = $"{baseName}_{suffix}";
                    }
                    dt.Columns.Add(uniqueName);
                }

                // Starts at 1 to skip the header. LastRowNum is the zero-based index of the last
                // row, so the bound is inclusive.
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        // A missing row or cell yields "". Trimming turns whitespace-only cells
                        // into "", so they count as blank.
                        dr[j] = CellText.Of(row?.GetCell(j))?.Trim() ?? "";
                    }
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }

        // 设置加载状态：显示进度条 + 禁用按钮 + 更改鼠标样式
        private void SetLoadingState(bool isLoading)
        {
            lblLoading.Visible = isLoading;
            progressBar.Visible = isLoading;
            btnSelect.Enabled = !isLoading;
            btnRemove.Enabled = !isLoading;
            btnSave.Enabled = !isLoading;
            // Covers the whole control so the wait cursor shows over the grid as well as the
            // buttons.
            this.Cursor = isLoading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// A row counts as blank when every cell is null, empty or whitespace. Blank rows are
        /// painted pink and others reset to white, so stale colouring from a previous file is
        /// cleared. The count drives both the status label and the remove gate.
        /// </summary>
        private void HighlightBlankRows()
        {
            _blankRowCount = 0;
            for (int i = 0; i < dgv.Rows.Count; i++)
            {
                bool isBlank = true;
                for (int j = 0; j < dgv.Columns.Count; j++)
                {
                    // DBNull.ToString() returns "", so database nulls count as blank, the same way
                    // the removal loop treats them.
                    if (!string.IsNullOrWhiteSpace(dgv.Rows[i].Cells[j].Value?.ToString()))
                    {
                        isBlank = false;
                        break;
                    }
                }

                dgv.Rows[i].DefaultCellStyle.BackColor =
                    isBlank ? Color.FromArgb(255, 220, 220) : Color.White;
                if (isBlank) _blankRowCount++;
            }

            lblBlankCount.Text = _blankRowCount > 0
                ? $"⚠ 检测到 {_blankRowCount} 行空白行（已标红）"
                : "✓ 未发现空白行";
            lblBlankCount.ForeColor = _blankRowCount > 0
                ? Color.FromArgb(200, 0, 0)
                : Color.FromArgb(16, 124, 65);
        }

        /// <summary>
        /// Checks run in order: file loaded, blank rows present, then the user's confirmation. Only
        /// then are rows deleted from the DataTable itself, not from the grid.
        /// </summary>
        private void BtnRemove_Click(object sender, EventArgs e)
        {
            // 先检查有没有选文件
            if (_dataTable == null || string.IsNullOrEmpty(_sourceFilePath))
            {
                MessageBox.Show("⚠ 你还没有选择 Excel 文件！\n\n请先点击底部的「选择 Excel 文件」按钮。",
                    "操作提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 再检查有没有空白行需要删
            if (_blankRowCount == 0)
            {
                MessageBox.Show("✓ 当前数据中未检测到空白行，无需执行删除操作。",
                    "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 正式执行删除
            var result = MessageBox.Show(
                $"确认删除检测到的 {_blankRowCount} 行空白行？",
                "确认删除",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result != DialogResult.Yes) return;

            // Walks backwards because RemoveAt shifts later rows down. Going forwards, removing
            // index 2 would move old row 3 into slot 2, and the loop would skip it.
            for (int i = _dataTable.Rows.Count - 1; i >= 0; i--)
            {
                bool isBlank = true;
                for (int j = 0; j < _dataTable.Columns.Count; j++)
                {
                    // Same blank rule as HighlightBlankRows, so the number removed here matches
                    // the count shown in the confirmation prompt.
                    if (!string.IsNullOrWhiteSpace(_dataTable.Rows[i][j]?.ToString()))
                    {
                        isBlank = false;
                        break;
                    }
                }
                if (isBlank)
                {
                    _dataTable.Rows.RemoveAt(i);
                    _removedCount++;
                }
            }
            // Zeroing the count makes a second click report that there is nothing to remove.
            // HighlightBlankRows is not re-run.
            _blankRowCount = 0;

            // Clearing and reassigning DataSource makes the grid rebuild its rows from the
            // shortened table. The rebuilt rows no longer carry the pink highlight.
            dgv.DataSource = null;
            dgv.DataSource = _dataTable;

            // 去除完成后更新顶部提示，引导用户下一步保存
            lblInfo.Text = $"✅ 第 3 步：已删除 {_removedCount} 行空白行，剩余 {_dataTable.Rows.Count} 行　　请点击「另存为新文件」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblBlankCount.Text = "✓ 空白行已清除";
            lblBlankCount.ForeColor = Color.FromArgb(16, 124, 65);
        }

        /// <summary>
        /// Asks for confirmation when nothing has been removed, then writes through SaveFileDialog.
        /// The dialog suggests a name derived from the current path and opens in that file's
        /// folder.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            // 先检查有没有选文件，再检查有没有执行过去除操作
            if (_dataTable == null || string.IsNullOrEmpty(_sourceFilePath))
            {
                MessageBox.Show("⚠ 你还没有选择 Excel 文件！\n\n请先点击底部的「选择 Excel 文件」按钮。",
                    "操作提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Zero means either no removal has been run or the file had no blank rows. Both cases
            // get the same prompt.
            if (_removedCount == 0)
            {
                var confirmResult = MessageBox.Show(
                    "⚠ 你还没有执行「一键去除空白行」操作。\n确定要直接保存当前数据吗？",
                    "提示",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (confirmResult != DialogResult.Yes) return;
            }

            // Example: report.xls gives report_已去空白行.xls, keeping the source extension so the
            // default save format matches the input.
            string suggestedName = Path.GetFileNameWithoutExtension(_sourceFilePath)
                + "_已去空白行" + Path.GetExtension(_sourceFilePath);

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel 文件|*.xlsx;*.xls";
                sfd.FileName = suggestedName;
                sfd.Title = "另存为新文件";
                sfd.InitialDirectory = Path.GetDirectoryName(_sourceFilePath);

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        SaveDataTableToExcel(_dataTable, sfd.FileName);
                        // Later saves now suggest names and folders based on the file just
                        // written.
                        _sourceFilePath = sfd.FileName;

                        lblInfo.Text = "✅ 完成！文件已保存：" + Path.GetFileName(sfd.FileName);
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);

                        MessageBox.Show($"🎉 保存成功！\n\n共删除 {_removedCount} 行空白行",
                            "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"保存失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new workbook with one sheet named Sheet1: the column names in row 0, then each
        /// table row. Every value is written as a string, so numbers and dates from the source come
        /// back as text. The extension of the target path picks the format.
        /// </summary>
        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            IWorkbook wb = Path.GetExtension(filePath).ToLower() == ".xlsx"
                ? new XSSFWorkbook()
                : new HSSFWorkbook();

            ISheet sheet = wb.CreateSheet("Sheet1");
            IRow headerRow = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
                headerRow.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Offset by one because row 0 holds the header.
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                    row.CreateCell(j).SetCellValue(dt.Rows[i][j]?.ToString() ?? "");
            }

            // File.Create replaces an existing file at that path. The using block disposes the
            // stream after the workbook is written.
            using (var fs = File.Create(filePath))
                wb.Write(fs, false);
        }

        #endregion

        /// <summary>
        /// Disposes the designer container when one exists. The base call then releases the child
        /// controls added in InitUI.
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
        /// Sets the design-time size and font-based autoscaling. InitUI's Dock = Fill supersedes
        /// the size once the control is placed in a parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "UcRemoveBlankRows";
            this.Size = new Size(646, 527);
            this.ResumeLayout(false);
        }
    }
}
