/*
 * Reads the first sheet of a chosen .xlsx or .xls workbook and turns each non-empty cell of one
 * chosen column into a QR code or Code128 PNG. It can also write a copy of the workbook that lists
 * each image's file name in a new column. Choosing a file fills the column list from the header
 * row. The start handler then walks the data rows, builds a unique file name for each, renders the
 * image and records a status row for the preview grid. InsertBackToExcel reopens the source and
 * repeats the same naming rule row by row, so both loops must stay in step, and all of this work
 * runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using QRCoder;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace SeldaRen
{
    /// <summary>
    /// 批量二维码/条形码生成 - 功能界面
    /// 支持从Excel批量读取内容，生成二维码(QR Code)或条形码(Code128)，
    /// 支持设置模块大小(px)、容错等级，可将生成结果插回Excel。
    /// </summary>
    public class UcBatchQrBarCode : UserControl
    {
        #region Controls

        private TextBox txtFile = null!;
        private ComboBox cmbCol = null!;
        private ComboBox cmbType = null!;
        private ComboBox cmbModuleSize = null!;
        private ComboBox cmbErrorCorrection = null!;
        private TextBox txtOutputDir = null!;
        private CheckBox chkInsertBack = null!;
        private CheckBox chkUseSeqName = null!;
        private Button btnStart = null!;
        private Button btnBrowseFile = null!;
        private Button btnBrowseDir = null!;
        private ProgressBar progressBar = null!;
        private Label lblProgress = null!;
        private Label lblStats = null!;
        private DataGridView dgvPreview = null!;
        /// <summary>
        /// Rebuilt on every start click and bound to the grid only after the whole loop has
        /// finished.
        /// </summary>
        private DataTable? _previewTable;
        /// <summary>
        /// Set by the file browse handler. Empty means no file has been chosen, which the start
        /// handler checks first; InsertBackToExcel reads it again to reopen the source and to place
        /// the copy beside it.
        /// </summary>
        private string _sourceFilePath = string.Empty;

        #endregion

        public UcBatchQrBarCode()
        {
            InitUI();
        }

        private void InitUI()
        {
            this.Dock = DockStyle.Fill;

            // Running top coordinate: each section adds a fixed step, so the rows of controls
            // stack downward in the order they are created.
            int y = 15;

            // === 文件选择 ===
            var lbl1 = new Label { Text = "1. 选择Excel文件", Location = new Point(12, y), AutoSize = true, Parent = this };
            txtFile = new TextBox { Location = new Point(12, y + 23), Width = 380, ReadOnly = true, Parent = this };
            btnBrowseFile = new Button { Text = "浏览...", Location = new Point(400, y + 21), Width = 75, Parent = this };
            btnBrowseFile.Click += BtnBrowseFile_Click;
            y += 60;

            // === 选择列 ===
            var lbl2 = new Label { Text = "2. 选择数据所在列", Location = new Point(12, y), AutoSize = true, Parent = this };
            cmbCol = new ComboBox { Location = new Point(12, y + 23), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, Parent = this };
            var lbl3 = new Label { Text = "输出类型", Location = new Point(230, y), AutoSize = true, Parent = this };
            cmbType = new ComboBox { Location = new Point(230, y + 23), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList, Parent = this };
            cmbType.Items.AddRange(new object[] { "二维码 (QR Code)", "条形码 (Code128)" });
            cmbType.SelectedIndex = 0;
            // Error correction only applies to QR codes, so the box is disabled while Code128
            // (index 1) is selected. The lambda reads cmbErrorCorrection only when the event
            // fires, by which time the field created further down has been assigned.
            cmbType.SelectedIndexChanged += (s, e) => {
                cmbErrorCorrection.Enabled = (cmbType.SelectedIndex == 0);
            };
            y += 60;

            // === 参数设置 ===
            var lbl4 = new Label { Text = "模块大小(px)", Location = new Point(12, y), AutoSize = true, Parent = this };
            cmbModuleSize = new ComboBox { Location = new Point(12, y + 23), Width = 100, DropDownStyle = ComboBoxStyle.DropDownList, Parent = this };
            cmbModuleSize.Items.AddRange(new object[] { "10", "15", "20", "25", "30", "40" });
            // Index 2 selects "20" px as the default module size.
            cmbModuleSize.SelectedIndex = 2;

            var lbl5 = new Label { Text = "容错等级", Location = new Point(130, y), AutoSize = true, Parent = this };
            cmbErrorCorrection = new ComboBox { Location = new Point(130, y + 23), Width = 100, DropDownStyle = ComboBoxStyle.DropDownList, Parent = this };
            cmbErrorCorrection.Items.AddRange(new object[] { "L (7%)", "M (15%)", "Q (25%)", "H (30%)" });
            // Index 2 makes Q the default level, which is also the fallback used in GenerateQR.
            cmbErrorCorrection.SelectedIndex = 2;

            chkUseSeqName = new CheckBox { Text = "文件名用序号(001.png)", Location = new Point(250, y + 23), AutoSize = true, Parent = this };
            chkInsertBack = new CheckBox { Text = "生成后插回Excel新列", Location = new Point(400, y + 23), AutoSize = true, Checked = false, Parent = this };
            y += 60;

            // === 输出目录 ===
            var lbl6 = new Label { Text = "3. 输出文件夹", Location = new Point(12, y), AutoSize = true, Parent = this };
            txtOutputDir = new TextBox { Location = new Point(12, y + 23), Width = 380, Parent = this };
            // The default output folder sits on the desktop; the start handler creates it if it
            // does not exist.
            txtOutputDir.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "批量二维码");
            btnBrowseDir = new Button { Text = "选择...", Location = new Point(400, y + 21), Width = 75, Parent = this };
            btnBrowseDir.Click += BtnBrowseDir_Click;
            y += 60;

            // === 操作行 ===
            btnStart = new Button { Text = "开始批量生成", Location = new Point(12, y), Width = 120, Height = 35, Parent = this };
            btnStart.Click += BtnStart_Click;
            lblStats = new Label { Text = "", Location = new Point(150, y + 8), AutoSize = true, ForeColor = Color.Gray, Parent = this };
            y += 50;

            // === 进度条 ===
            progressBar = new ProgressBar { Location = new Point(12, y), Width = 463, Height = 23, Style = ProgressBarStyle.Continuous, Parent = this };
            lblProgress = new Label { Text = "就绪", Location = new Point(12, y + 28), AutoSize = true, ForeColor = Color.Gray, Parent = this };
            y += 60;

            // === 预览表格 ===
            dgvPreview = new DataGridView
            {
                Location = new Point(12, y),
                Width = 720,
                Height = 220,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White,
                Parent = this
            };
        }

        #region Events

        private void BtnBrowseFile_Click(object? sender, EventArgs e)
        {
            using var ofd = new OpenFileDialog { Filter = "Excel文件|*.xlsx;*.xls", Title = "选择Excel文件" };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                _sourceFilePath = ofd.FileName;
                txtFile.Text = _sourceFilePath;
                // Refills the column list for the newly chosen file, which drops any earlier
                // column selection.
                LoadColumns(_sourceFilePath);
            }
        }

        private void BtnBrowseDir_Click(object? sender, EventArgs e)
        {
            using var fbd = new FolderBrowserDialog { Description = "选择输出文件夹" };
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                txtOutputDir.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Fills cmbCol from the header row of the first sheet. Each item's index equals its cell
        /// index, and the start handler and InsertBackToExcel use that index directly as the column
        /// number.
        /// </summary>
        private void LoadColumns(string filePath)
        {
            try
            {
                cmbCol.Items.Clear();
                // Clearing the selection means a column index from a previous file cannot carry
                // over to the new one.
                cmbCol.SelectedIndex = -1;

                IWorkbook workbook;
                // FileShare.ReadWrite allows the workbook to be opened even while another program
                // holds it open for writing.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The extension chooses the parser: .xlsx in any letter case uses XSSF, and
                    // every other extension is handed to HSSF.
                    if (Path.GetExtension(filePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                        workbook = new XSSFWorkbook(fs);
                    else
                        workbook = new HSSFWorkbook(fs);
                }

                ISheet sheet = workbook.GetSheetAt(0);
                IRow? headerRow = sheet.GetRow(0);
                if (headerRow != null)
                {
                    // LastCellNum is one past the last cell index, so the loop covers every
                    // position up to the end, including gaps.
                    for (int i = 0; i < headerRow.LastCellNum; i++)
                    {
                        ICell? cell = headerRow.GetCell(i);
                        // A missing cell gets a 1-based placeholder name, so a missing third cell
                        // lists as "列3"; a cell that trims to empty is caught by the next check.
                        string colName = cell?.ToString()?.Trim() ?? $"列{i + 1}";
                        if (string.IsNullOrEmpty(colName)) colName = $"列{i + 1}";
                        cmbCol.Items.Add(colName);
                    }
                }

                workbook.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"读取列失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnStart_Click(object? sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_sourceFilePath))
            {
                MessageBox.Show("请先选择Excel文件", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (cmbCol.SelectedIndex < 0)
            {
                MessageBox.Show("请选择数据所在列", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string outputDir = txtOutputDir.Text.Trim();
            if (string.IsNullOrEmpty(outputDir))
            {
                MessageBox.Show("请设置输出文件夹", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!Directory.Exists(outputDir))
            {
                try { Directory.CreateDirectory(outputDir); }
                catch (Exception ex)
                {
                    MessageBox.Show($"创建输出文件夹失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Disabled for the whole run because DoEvents inside the loop could otherwise deliver
            // a second click; the finally block turns it back on.
            btnStart.Enabled = false;
            progressBar.Value = 0;
            lblProgress.Text = "正在读取数据...";

            try
            {
                // The drop-down only offers numeric items, so parsing its text yields one of the
                // listed sizes.
                int moduleSize = int.Parse(cmbModuleSize.Text);
                int total = 0, success = 0, skip = 0;

                // 读取Excel
                IWorkbook workbook;
                using (FileStream fs = new FileStream(_sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (Path.GetExtension(_sourceFilePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                        workbook = new XSSFWorkbook(fs);
                    else
                        workbook = new HSSFWorkbook(fs);
                }
                ISheet sheet = workbook.GetSheetAt(0);
                // LastRowNum is zero-based. With LastRowNum 10, totalRows is 11 and total is 10
                // data rows, and rows that are physically missing still count.
                int totalRows = sheet.LastRowNum + 1;
                total = totalRows - 1; // 减去表头

                // 预览表
                _previewTable = new DataTable();
                _previewTable.Columns.Add("行号", typeof(int));
                _previewTable.Columns.Add("原始内容", typeof(string));
                _previewTable.Columns.Add("输出文件名", typeof(string));
                _previewTable.Columns.Add("状态", typeof(string));

                // Keeps the bar's range at no less than 1 when the sheet holds only a header row.
                progressBar.Maximum = total > 0 ? total : 1;

                bool isQr = (cmbType.SelectedIndex == 0);
                // Takes the first letter of the selected item, so "Q (25%)" becomes "Q", which
                // GenerateQR maps to a QR level.
                string eccLevel = cmbErrorCorrection.Text.Substring(0, 1);
                // Names given so far in this run: a row whose name is taken gets its row number added.
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // r is the zero-based sheet row and starts at 1 to skip the header; the preview
                // shows r + 1 as the row number seen in Excel.
                for (int r = 1; r < totalRows; r++)
                {
                    IRow? row = sheet.GetRow(r);
                    string content = CellText.Of(row?.GetCell(cmbCol.SelectedIndex))?.Trim() ?? string.Empty;
                    if (string.IsNullOrEmpty(content))
                    {
                        _previewTable.Rows.Add(r + 1, "(空)", "", "⚠ 跳过（空值）");
                        skip++;
                        // Clamped to Maximum so the assignment stays within the bar's range.
                        progressBar.Value = Math.Min(progressBar.Maximum, r);
                        continue;
                    }

                    try
                    {
                        string fileName;
                        // With sequence names the name is r padded to four digits, so r = 7 gives
                        // "0007.png".
                        if (chkUseSeqName.Checked)
                            fileName = $"{r:D4}.png";
                        else
                            fileName = SanitizeFileName(content) + ".png";
                        // The plain name is tried first; if it is already taken, the suffix starts
                        // at the row index and counts up. For example, rows 3 and 5 both holding
                        // "A/B" give "A_B.png" and then "A_B_5.png".
                        for (int k = r; !used.Add(fileName); k++) fileName = SanitizeFileName(content) + $"_{k}.png";

                        string filePath = Path.Combine(outputDir, fileName);

                        // The error correction letter only reaches the QR path; Code128 receives
                        // just the module size.
                        if (isQr)
                            GenerateQR(content, filePath, moduleSize, eccLevel);
                        else
                            GenerateBarCode(content, filePath, moduleSize);

                        _previewTable.Rows.Add(r + 1, content, fileName, "✓ 成功");
                        success++;
                    }
                    catch (Exception ex)
                    {
                        // A failed row is counted neither as a success nor as a skip, so failures
                        // equal total minus success minus skip. Its name stays in used, which
                        // keeps later names the same as in InsertBackToExcel.
                        _previewTable.Rows.Add(r + 1, content, "", $"❌ {ex.Message}");
                    }

                    progressBar.Value = Math.Min(progressBar.Maximum, r);
                    lblProgress.Text = $"处理中... {r}/{total}";
                    // Lets the bar and label repaint during a long run, because the loop blocks
                    // the UI thread.
                    Application.DoEvents();
                }

                workbook.Close();
                dgvPreview.DataSource = _previewTable;
                lblStats.Text = $"总计: {total}   成功: {success}   跳过: {skip}";
                lblProgress.Text = $"完成！输出到: {outputDir}";

                // 插回Excel
                if (chkInsertBack.Checked && success > 0)
                {
                    InsertBackToExcel(outputDir);
                }

                if (MessageBox.Show($"生成完成！成功 {success} 张。\n是否打开输出文件夹？", "完成", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    Process.Start("explorer.exe", outputDir);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"处理失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblProgress.Text = "失败";
            }
            finally
            {
                btnStart.Enabled = true;
            }
        }

        /// <summary>
        /// 生成二维码
        /// </summary>
        private void GenerateQR(string content, string filePath, int moduleSize, string eccLevel)
        {
            // Maps the letter taken from the drop-down to a QRCoder level; any other value falls
            // back to Q.
            QRCodeGenerator.ECCLevel ecc;
            switch (eccLevel)
            {
                case "L": ecc = QRCodeGenerator.ECCLevel.L; break;
                case "M": ecc = QRCodeGenerator.ECCLevel.M; break;
                case "Q": ecc = QRCodeGenerator.ECCLevel.Q; break;
                case "H": ecc = QRCodeGenerator.ECCLevel.H; break;
                default: ecc = QRCodeGenerator.ECCLevel.Q; break;
            }

            using (var generator = new QRCodeGenerator())
            using (var qrData = generator.CreateQrCode(content, ecc))
            using (var qrCode = new QRCode(qrData))
            {
                // 设置模块大小（每个模块的像素数）
                var qrBytes = System.Text.Encoding.UTF8.GetBytes(content);
                // Encodes the content as UTF-8 bytes and builds a QR symbol from them at the
                // chosen level; this is the symbol whose bitmap gets saved.
                using (var qrDataObj = generator.CreateQrCode(qrBytes, ecc))
                using (var qrCodeObj = new QRCode(qrDataObj))
                using (var bmp = qrCodeObj.GetGraphic(moduleSize))
                {
                    bmp.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// 生成条形码(Code128)
        /// </summary>
        private void GenerateBarCode(string content, string filePath, int moduleSize)
        {
            // moduleSize is reused only to scale the canvas: 20 gives a 200 px high and 600 px
            // wide image with a 10 px margin. With PureBarcode false, ZXing prints the content
            // text under the bars.
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new EncodingOptions
                {
                    Height = moduleSize * 10,
                    Width = moduleSize * 30,
                    Margin = 10,
                    PureBarcode = false
                }
            };
            // If the writer throws, for example on content Code128 cannot encode, the per-row
            // catch in the start handler records the message for that row.
            using (Bitmap bmp = writer.Write(content))
            {
                bmp.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// 清理文件名中的非法字符
        /// </summary>
        private string SanitizeFileName(string name)
        {
            // Each character that is invalid in a file name on this platform becomes '_', so "a/b"
            // becomes "a_b".
            var invalidChars = Path.GetInvalidFileNameChars();
            string clean = name;
            foreach (char c in invalidChars)
                clean = clean.Replace(c, '_');
            // 限制长度
            if (clean.Length > 50)
                clean = clean.Substring(0, 50);
            return clean;
        }

        /// <summary>
        /// 将生成的图片路径插回Excel
        /// </summary>
        private void InsertBackToExcel(string imageDir)
        {
            // Writes a copy of the source workbook with one extra header cell and, on each data
            // row, the file name of its image. The source file itself is never written.
            try
            {
                // 创建输出Excel副本（原文件名基础上加前缀）
                string outputPath = Path.Combine(
                    Path.GetDirectoryName(_sourceFilePath)!,
                    "带二维码_" + Path.GetFileName(_sourceFilePath));

                IWorkbook workbook;
                using (FileStream fs = new FileStream(_sourceFilePath, FileMode.Open, FileAccess.Read))
                {
                    if (Path.GetExtension(_sourceFilePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                        workbook = new XSSFWorkbook(fs);
                    else
                        workbook = new HSSFWorkbook(fs);
                }

                ISheet sheet = workbook.GetSheetAt(0);
                // LastCellNum is the first free index after the header, so the new column is
                // appended after the existing ones.
                int lastCol = sheet.GetRow(0).LastCellNum;

                // 在最后一列之后添加列名
                sheet.GetRow(0).CreateCell(lastCol).SetCellValue("二维码文件");

                int totalRows = sheet.LastRowNum + 1;
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int r = 1; r < totalRows; r++)
                {
                    IRow? row = sheet.GetRow(r);
                    // Missing and empty rows are skipped before any name is added to used, exactly
                    // as in the start loop, so later names do not shift.
                    if (row == null) continue;

                    string content = CellText.Of(row.GetCell(cmbCol.SelectedIndex))?.Trim() ?? string.Empty;
                    if (string.IsNullOrEmpty(content)) continue;

                    // Rebuilds the file name with the same rule as generation. The sequence name and
                    // the suffix of a name already taken depend on r, so it must match the loop in
                    // the start handler.
                    string fileName;
                    if (chkUseSeqName.Checked)
                        fileName = $"{r:D4}.png";
                    else
                        fileName = SanitizeFileName(content) + ".png";
                    for (int k = r; !used.Add(fileName); k++) fileName = SanitizeFileName(content) + $"_{k}.png";

                    string imagePath = Path.Combine(imageDir, fileName);
                    // A row gets a name only if its image file is present in the output folder;
                    // rows whose generation failed therefore leave the new cell blank.
                    if (File.Exists(imagePath))
                    {
                        // Only the bare file name is stored, not the full path, so the cell text
                        // does not depend on where the output folder is.
                        row.CreateCell(lastCol).SetCellValue(fileName);
                    }
                }

                using (FileStream fs = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
                workbook.Close();
            }
            catch (Exception ex)
            {
                // 插回失败不中断主流程. The failure is still shown, so a missing copy is not taken
                // for success.
                MessageBox.Show($"插回Excel失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion
    }
}
