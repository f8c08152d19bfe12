/*
 * Takes an Excel workbook, downloads the image behind each URL in a chosen column of its first
 * sheet, embeds the pictures into the cells, and logs each row's outcome in a grid. Picking a file
 * reads only the first sheet's header row on a worker thread to fill the column list. Converting
 * reopens the file, builds the result workbook in _resultWorkbook and fills _logTable, which is
 * bound to the grid only after the worker finishes. Saving writes that in-memory workbook to a new
 * file, and the save button is enabled only after a conversion completes without throwing.
 * SetLoading wraps each long step so the file and convert buttons cannot be pressed while work
 * runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    /// <summary>
    /// Keeps the chosen path, the converted workbook and the log between the three button handlers.
    /// The order select file, convert, save is enforced by the save button's enabled state and by
    /// the guards at the start of convert and save.
    /// </summary>
    public class UcUrlToImages : UserControl
    {
        // 控件声明
        private Panel panelTop, panelConfig, panelBottom;
        private Label lblInfo, lblDesc, lblStatus, lblLoading, lblFile;
        private Button btnSelectFile, btnConvert, btnSave;
        private ProgressBar progressBar;
        private DataGridView dgv;
        private ComboBox cmbUrlColumn, cmbPosition, cmbMode;
        private CheckBox chkSkipErrors;

        /// <summary>
        /// Empty until a file is chosen, and BtnConvert_Click checks for empty before doing any
        /// work. DoConvert reopens this path rather than reusing the workbook read for headers.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// DoConvert sets this as soon as the file is opened, so after a failed conversion it can
        /// hold a partly changed workbook. The save button stays disabled in that case, and
        /// selecting a new file resets this to null.
        /// </summary>
        private IWorkbook _resultWorkbook;
        /// <summary>
        /// Recreated on each conversion and filled from the worker thread. It is bound to dgv only
        /// after the worker task ends, so the grid never sees rows being added.
        /// </summary>
        private DataTable _logTable;
        /// <summary>
        /// Written on the worker thread and read on the UI thread only after the await, which
        /// orders the two. Skipped rows (empty or not starting with http) count in neither counter.
        /// </summary>
        private int _successCount = 0;
        private int _failCount = 0;

        public UcUrlToImages()
        {
            InitUI();
        }

        private void InitUI()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            this.Padding = new Padding(0);

            // ===== 顶部区域 =====
            panelTop = new Panel
            {
                Dock = DockStyle.Top,
                Height = 78,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先选择 Excel 文件",
                Dock = DockStyle.Top,
                Height = 26,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(16, 124, 65),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(14, 0, 0, 0)
            };

            lblDesc = new Label
            {
                Text = "💡 URL转图片：批量将列中的图片网址下载并嵌入到 Excel 单元格中，支持调整大小和位置。",
                Dock = DockStyle.Top,
                Height = 22,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(100, 100, 100),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(14, 0, 0, 0)
            };

            lblStatus = new Label
            {
                Text = "",
                Dock = DockStyle.Top,
                Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(14, 0, 0, 0)
            };

            lblLoading = new Label
            {
                Text = "⏳ 正在处理，请稍候...",
                Dock = DockStyle.Bottom,
                Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(0, 0, 14, 0),
                Visible = false
            };

            // With top docking, the control added last is laid out first and sits highest. Adding
            // in reverse therefore puts lblInfo at the top and lblStatus below lblDesc, while
            // lblLoading docks to the bottom instead.
            panelTop.Controls.Add(lblLoading);
            panelTop.Controls.Add(lblStatus);
            panelTop.Controls.Add(lblDesc);
            panelTop.Controls.Add(lblInfo);

            // ===== 配置区域 =====
            panelConfig = new Panel
            {
                Dock = DockStyle.Top,
                Height = 160,
                BackColor = Color.FromArgb(252, 252, 252),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(10, 6, 10, 6)
            };

            Label lblF = new Label { Text = "Excel 文件：", Dock = DockStyle.Top, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.BottomLeft };
            lblFile = new Label { Text = "（未选择）", Dock = DockStyle.Top, Height = 20, Font = new Font("Microsoft YaHei", 8.5f), ForeColor = Color.FromArgb(80, 80, 80), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(4, 0, 0, 0) };
            btnSelectFile = new Button { Text = "选择 Excel 文件", Dock = DockStyle.Top, Height = 28, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };

            // URL列选择 + 位置
            Panel panelRow1 = new Panel { Dock = DockStyle.Top, Height = 32, BackColor = Color.Transparent };
            cmbUrlColumn = new ComboBox { Dock = DockStyle.Left, Width = 150, Font = new Font("Microsoft YaHei", 9f), DropDownStyle = ComboBoxStyle.DropDownList };
            cmbPosition = new ComboBox { Dock = DockStyle.Left, Width = 140, Font = new Font("Microsoft YaHei", 9f), DropDownStyle = ComboBoxStyle.DropDownList };
            // Index 0 replaces the URL column and index 1 inserts a new column. DoConvert tests
            // positionIdx against these two numbers, so reordering the items changes behaviour.
            cmbPosition.Items.AddRange(new object[] { "替换原列", "插入到右侧" });
            cmbPosition.SelectedIndex = 0;
            // Left-docked controls added later sit further left, so each row is added right to left.
            panelRow1.Controls.Add(cmbPosition);
            panelRow1.Controls.Add(new Label { Text = "图片位置：", Dock = DockStyle.Left, Width = 80, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0) });
            panelRow1.Controls.Add(cmbUrlColumn);
            panelRow1.Controls.Add(new Label { Text = "URL 列：", Dock = DockStyle.Left, Width = 70, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft });

            // 显示模式
            Panel panelRow2 = new Panel { Dock = DockStyle.Top, Height = 36, BackColor = Color.Transparent };
            cmbMode = new ComboBox { Dock = DockStyle.Left, Width = 150, Font = new Font("Microsoft YaHei", 9f), DropDownStyle = ComboBoxStyle.DropDownList };
            // Only index 2 ("原始大小") is treated differently by DoConvert, and only for row height;
            // the other three modes give the same result.
            cmbMode.Items.AddRange(new object[] { "适应单元格", "填充单元格", "原始大小", "拉伸" });
            cmbMode.SelectedIndex = 0;
            // Checked by default, so a failed download is logged and the loop goes on. Unchecked,
            // the first failure aborts the whole conversion.
            chkSkipErrors = new CheckBox { Text = "跳过错误 URL（不中断）", Dock = DockStyle.Left, AutoSize = true, Font = new Font("Microsoft YaHei", 9f), ForeColor = Color.FromArgb(80, 80, 80), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(20, 0, 0, 0), Checked = true };
            panelRow2.Controls.Add(chkSkipErrors);
            panelRow2.Controls.Add(cmbMode);
            panelRow2.Controls.Add(new Label { Text = "显示模式：", Dock = DockStyle.Left, Width = 70, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft });

            // Same reverse order for top docking: lblF ends up first, then the button, the file
            // name, row one and row two.
            panelConfig.Controls.Add(panelRow2);
            panelConfig.Controls.Add(panelRow1);
            panelConfig.Controls.Add(lblFile);
            panelConfig.Controls.Add(btnSelectFile);
            panelConfig.Controls.Add(lblF);

            // ===== 底部按钮 =====
            panelBottom = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 50,
                BackColor = Color.FromArgb(248, 248, 248),
                Padding = new Padding(10, 9, 10, 9)
            };

            Panel panelBtnGroup = new Panel { Dock = DockStyle.Left, Width = 300, BackColor = Color.Transparent };
            btnConvert = new Button { Text = "开始转换", Dock = DockStyle.Left, Width = 130, Height = 32, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            // Starts disabled and is enabled only by a conversion that finishes; SetLoading never
            // touches it.
            btnSave = new Button { Text = "保存为新文件", Dock = DockStyle.Left, Width = 130, Height = 32, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand, Enabled = false };
            panelBtnGroup.Controls.Add(btnSave);
            panelBtnGroup.Controls.Add(btnConvert);

            // Marquee style shows activity without a percentage, since the conversion reports no
            // progress while it runs.
            progressBar = new ProgressBar
            {
                Dock = DockStyle.Right,
                Width = 180,
                Height = 6,
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Visible = false
            };

            panelBottom.Controls.Add(progressBar);
            panelBottom.Controls.Add(panelBtnGroup);

            // ===== 表格 =====
            dgv = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true,
                Font = new Font("Microsoft YaHei", 9f),
                ColumnHeadersHeight = 32,
                RowTemplate = { Height = 26 },
                GridColor = Color.FromArgb(220, 220, 220),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
            };

            // ===== 添加控件 =====
            this.Controls.Add(dgv);
            // dgv is added first, so it is laid out last and its Fill takes only the space left
            // between panelTop, panelConfig and panelBottom.
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelTop);

            // ===== 事件 =====
            btnSelectFile.Click += BtnSelectFile_Click;
            btnConvert.Click += BtnConvert_Click;
            btnSave.Click += BtnSave_Click;
        }

        // ===== 选择文件 =====
        private async void BtnSelectFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                if (ofd.ShowDialog() != DialogResult.OK) return;

                _sourceFilePath = ofd.FileName;
                // The last conversion belongs to the previous file, so it can no longer be saved.
                _resultWorkbook = null; btnSave.Enabled = false;
                lblFile.Text = Path.GetFileName(_sourceFilePath);
                lblInfo.Text = "⏳ 正在读取...";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                // Disables the file and convert buttons until the finally block runs, so a second
                // read or a conversion cannot start part-way through.
                SetLoading(true);

                try
                {
                    // The workbook is parsed on a thread-pool thread so the UI thread is not
                    // blocked. Only the header list comes back, and the combo box is filled after
                    // the await on the UI thread.
                    var headers = await Task.Run(() =>
                    {
                        using (FileStream stream = File.OpenRead(_sourceFilePath))
                        {
                            IWorkbook wb;
                            // Any extension other than .xlsx, compared case-insensitively, is
                            // opened as the older binary format; the dialog filter offers only
                            // .xlsx and .xls.
                            if (Path.GetExtension(_sourceFilePath).ToLower() == ".xlsx")
                                wb = new XSSFWorkbook(stream);
                            else
                                wb = new HSSFWorkbook(stream);

                            // Only the first sheet is read, matching DoConvert, which also works
                            // on sheet 0 only.
                            ISheet sheet = wb.GetSheetAt(0);
                            IRow headerRow = sheet.GetRow(0);
                            var list = new System.Collections.Generic.List<string>();
                            if (headerRow != null)
                            {
                                // LastCellNum is one past the last used cell index and is negative
                                // on a row with no cells, so such a row adds nothing. A missing
                                // cell becomes a placeholder such as "列3" for index 2, while a
                                // present but blank cell gives an empty string. DoConvert rebuilds
                                // names by the same rule so the selected text can be matched back
                                // to its column.
                                for (int i = 0; i < headerRow.LastCellNum; i++)
                                    list.Add(headerRow.GetCell(i)?.ToString()?.Trim() ?? $"列{i + 1}");
                            }
                            return list;
                        }
                    });

                    cmbUrlColumn.Items.Clear();
                    foreach (var h in headers) cmbUrlColumn.Items.Add(h);
                    // With no header row the list stays empty and SelectedIndex stays -1, which
                    // BtnConvert_Click rejects.
                    if (cmbUrlColumn.Items.Count > 0) cmbUrlColumn.SelectedIndex = 0;

                    lblInfo.Text = "✅ 已加载，请点击「开始转换」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("读取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败";
                    lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                }
                finally { SetLoading(false); }
            }
        }

        // ===== 开始转换 =====
        private async void BtnConvert_Click(object sender, EventArgs e)
        {
            // This also covers a file whose first sheet had no header row, since the column list
            // is then empty.
            if (string.IsNullOrEmpty(_sourceFilePath) || cmbUrlColumn.SelectedIndex < 0)
            {
                MessageBox.Show("请先选择文件和URL列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The column is passed by its header text, not its index. DoConvert takes the first
            // header with this text, so with two columns both named "图片" at indexes 2 and 5, index
            // 2 is used.
            string urlColName = cmbUrlColumn.SelectedItem.ToString();
            // These values are read from the controls here on the UI thread, because DoConvert
            // runs on a worker thread and does not touch controls.
            int positionIdx = cmbPosition.SelectedIndex;
            int modeIdx = cmbMode.SelectedIndex;
            bool skipErrors = chkSkipErrors.Checked;

            _successCount = 0;
            _failCount = 0;
            SetLoading(true);
            lblInfo.Text = "⏳ 正在转换...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
            btnSave.Enabled = false;

            try
            {
                // The table is created before the worker starts, because DoConvert adds rows to it
                // directly.
                _logTable = new DataTable();
                _logTable.Columns.Add("行号", typeof(int));
                _logTable.Columns.Add("URL", typeof(string));
                _logTable.Columns.Add("状态", typeof(string));
                _logTable.Columns.Add("消息", typeof(string));

                // An exception thrown in DoConvert, including one rethrown when errors are not
                // skipped, resurfaces at this await and goes to the catch below. The log grid is
                // then not refreshed.
                await Task.Run(() => DoConvert(urlColName, positionIdx, modeIdx, skipErrors));

                dgv.DataSource = _logTable;
                // The last column is the message column, and Fill gives it the remaining width.
                if (dgv.Columns.Count > 0)
                    dgv.Columns[dgv.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                lblInfo.Text = $"✅ 转换完成！成功 {_successCount} 张，失败 {_failCount} 张";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = _failCount == 0 ? "🎉 所有图片已嵌入，可保存" : $"⚠ {_failCount} 个URL处理失败，请查看日志";
                // Reached only when DoConvert returns normally, so a partial result from an
                // aborted run cannot be saved.
                btnSave.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("转换失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblInfo.Text = "❌ 转换失败";
                lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
            }
            finally { SetLoading(false); }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_resultWorkbook == null)
            {
                MessageBox.Show("没有可保存的数据，请先执行转换。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                // The result keeps the source's format, so the offered extension follows it.
                sfd.Filter = _resultWorkbook is XSSFWorkbook ? "Excel 文件 (*.xlsx)|*.xlsx" : "Excel 97-2003 文件 (*.xls)|*.xls";
                // The suggested name keeps the source file name with a prefix; for example,
                // "a.xlsx" becomes "图片已嵌入_a.xlsx".
                sfd.FileName = "图片已嵌入_" + Path.GetFileName(_sourceFilePath);
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // File.Create overwrites an existing file of that name. The workbook stays
                        // in memory, so it can be saved again.
                        using (FileStream fs = File.Create(sfd.FileName))
                            _resultWorkbook.Write(fs);
                        MessageBox.Show("🎉 保存成功！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread: it reopens the source, locates the URL column by header text
        /// and, if asked, shifts cells to make a new column. Then, for every data row, it downloads
        /// the URL, embeds the picture and sets the row height, writing one log row per data row.
        /// It throws if the column is not found or, when skipErrors is false, on the first failing
        /// row.
        /// </summary>
        private void DoConvert(string urlColName, int positionIdx, int modeIdx, bool skipErrors)
        {
            // 1. 打开 Excel
            using (FileStream stream = File.OpenRead(_sourceFilePath))
            {
                // The file is reopened here instead of reusing the header read, and the stream is
                // closed as soon as the workbook is loaded. All later changes live only in memory
                // until BtnSave_Click writes them.
                _resultWorkbook = Path.GetExtension(_sourceFilePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(stream)
                    : new HSSFWorkbook(stream);
            }

            ISheet sheet = _resultWorkbook.GetSheetAt(0);
            IRow headerRow = sheet.GetRow(0);

            int urlColIdx = -1;
            for (int i = 0; i < headerRow.LastCellNum; i++)
            {
                // Uses the same naming rule as BtnSelectFile_Click; if the two ever differ, the
                // selected name no longer matches and the "未找到URL列" exception is thrown.
                string h = headerRow.GetCell(i)?.ToString()?.Trim() ?? $"列{i + 1}";
                if (h == urlColName)
                {
                    urlColIdx = i;
                    break;
                }
            }
            if (urlColIdx < 0) throw new Exception("未找到URL列");

            // "替换原列" (index 0) draws over the URL column itself. "插入到右侧" inserts an empty
            // column right of the URL column, moving every cell from there one column right, and
            // draws in it. Formulas that point at moved cells are not rewritten.
            int targetColIdx = positionIdx == 0 ? urlColIdx : urlColIdx + 1;
            // Cells are moved from the rightmost one down to the target, so no cell is overwritten
            // before it has been copied. For a row with cells 0–4 and URL column 2 (target 3),
            // cell 4 goes to 5, then 3 goes to 4, leaving column 3 empty. Iterating the sheet
            // visits only rows that exist.
            if (positionIdx == 1)
                foreach (IRow sr in sheet)
                    for (int c = sr.LastCellNum - 1; c >= targetColIdx; c--)
                        if (sr.GetCell(c) != null) { sr.CopyCell(c, c + 1); sr.RemoveCell(sr.GetCell(c)); }

            // Width is in 1/256 of a character, so 256 × 40 is 40 characters. In replace mode the
            // URL column keeps its width.
            if (positionIdx == 1)
                sheet.SetColumnWidth(targetColIdx, 256 * 40);

            // 绘图对象
            XSSFDrawing xssfDrawing = null;
            HSSFPatriarch hssfPatriarch = null;
            if (_resultWorkbook is XSSFWorkbook)
            {
                // An existing drawing is reused, so pictures already in the sheet stay alongside
                // the new ones; otherwise a drawing is created. Only one of the two variables is
                // non-null, matching the workbook type.
                xssfDrawing = (XSSFDrawing)sheet.DrawingPatriarch ?? (XSSFDrawing)((XSSFSheet)sheet).CreateDrawingPatriarch();
            }
            else
            {
                hssfPatriarch = (HSSFPatriarch)sheet.DrawingPatriarch ?? (HSSFPatriarch)((HSSFSheet)sheet).CreateDrawingPatriarch();
            }

            // One client is reused for all rows, and each download is synchronous, so rows are
            // processed strictly one after another.
            using (WebClient client = new WebClient())
            {
                // Row 0 is the header, and LastRowNum is the last row index, inclusive. Missing
                // rows are created, so every index from 1 upward gets a log entry.
                for (int row = 1; row <= sheet.LastRowNum; row++)
                {
                    IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
                    string url = CellText.Of(r.GetCell(urlColIdx))?.Trim() ?? "";

                    // StartsWith is case-sensitive and accepts both http and https. Other rows are
                    // logged as skipped and count as neither success nor failure.
                    if (string.IsNullOrEmpty(url) || !url.StartsWith("http"))
                    {
                        // row + 1 turns the zero-based index into the row number shown in Excel,
                        // so index 1 is logged as row 2.
                        _logTable.Rows.Add(row + 1, url, "跳过", "空或无效URL");
                        continue;
                    }

                    try
                    {
                        byte[] imgBytes = client.DownloadData(url);

                        // 图片类型
                        PictureType type = PictureType.PNG;
                        // The type is chosen only from how the URL ends and defaults to PNG. For
                        // example, a URL ending in "a.jpg?x=1" does not end in .jpg, so it is
                        // registered as PNG.
                        if (System.Text.RegularExpressions.Regex.IsMatch(url, @"\.jpe?g$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            type = PictureType.JPEG;
                        else if (System.Text.RegularExpressions.Regex.IsMatch(url, @"\.gif$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            type = PictureType.GIF;
                        else if (System.Text.RegularExpressions.Regex.IsMatch(url, @"\.bmp$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            type = PictureType.BMP;

                        // AddPicture stores the bytes in the workbook and returns the index that
                        // the anchor refers to.
                        int pictureIdx = _resultWorkbook.AddPicture(imgBytes, type);

                        // 添加图片
                        if (_resultWorkbook is XSSFWorkbook)
                        {
                            // Both offsets are zero and the anchor runs from (targetColIdx, row)
                            // to (targetColIdx + 1, row + 1), so the picture spans exactly the one
                            // cell in the target column on this row.
                            XSSFClientAnchor anchor = new XSSFClientAnchor(0, 0, 0, 0, targetColIdx, row, targetColIdx + 1, row + 1);
                            xssfDrawing.CreatePicture(anchor, pictureIdx);
                        }
                        else
                        {
                            HSSFClientAnchor anchor = new HSSFClientAnchor(0, 0, 0, 0, targetColIdx, row, targetColIdx + 1, row + 1);
                            hssfPatriarch.CreatePicture(anchor, pictureIdx);
                        }

                        // 调整行高
                        using (MemoryStream ms = new MemoryStream(imgBytes))
                        using (Image img = Image.FromStream(ms))
                        {
                            // Row height is set in twips (1/20 pt). Multiplying pixels by 15
                            // assumes 96 dpi, where one pixel is 0.75 pt and 0.75 × 20 = 15. For
                            // example, a 100 px tall image in any mode but "原始大小" gives 80 × 15 =
                            // 1200, which is 60 pt. A taller image is held to 409 pt (8180), the
                            // highest row Excel allows. Only the row height changes; the column
                            // width is untouched.
                            int h = modeIdx == 2 ? img.Height : (int)(img.Height * 0.8);
                            r.Height = (short)Math.Min(h * 15, 409 * 20);
                        }

                        // 只替换时清空原列 (a formula URL becomes text first, or it would come back)
                        if (positionIdx == 0)
                        { r.GetCell(urlColIdx).SetCellType(CellType.String); r.GetCell(urlColIdx).SetCellValue(""); }

                        _logTable.Rows.Add(row + 1, url, "成功", "");
                        _successCount++;
                    }
                    catch (Exception ex)
                    {
                        // A failure counts even when it is skipped. The URL cell is left as is,
                        // because clearing happens only after a successful embed.
                        _failCount++;
                        if (skipErrors)
                            _logTable.Rows.Add(row + 1, url, "失败（已跳过）", ex.Message);
                        else
                        {
                            _logTable.Rows.Add(row + 1, url, "失败", ex.Message);
                            // throw; rethrows the original exception, which leaves the worker and
                            // ends the conversion; rows after this one are neither processed nor
                            // logged.
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While on, it shows the marquee and wait cursor and disables the file and convert
        /// buttons. The handlers call it with false in finally, so the controls come back even
        /// after an error.
        /// </summary>
        private void SetLoading(bool on)
        {
            lblLoading.Visible = on;
            progressBar.Visible = on;
            btnSelectFile.Enabled = !on;
            btnConvert.Enabled = !on;
            this.Cursor = on ? Cursors.WaitCursor : Cursors.Default;
        }
    }
}
