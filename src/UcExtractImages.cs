/*
 * A Windows Forms control exports every picture embedded in an Excel workbook to a folder and
 * lists the written files in a grid. Picking a file reads the first sheet's header row on a worker
 * thread, fills the naming-column list and sets a default output folder. The extract button then
 * runs DoExtract on a worker thread. DoExtract reopens the workbook, walks the drawing of each
 * sheet, writes each picture and returns one ExtractedImageInfo per file. The pickers and the
 * extract step share state only through _sourceFilePath, _outputFolder and the selected combo
 * item, and SetLoading disables the buttons while background work runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.Util;

namespace SeldaRen
{
    public class UcExtractImages : UserControl
    {
        private Panel panelTop, panelConfig, panelBottom;
        private Label lblInfo, lblDesc, lblStatus, lblLoading;
        private Label lblFile, lblFolder;
        private Button btnSelectFile, btnSelectFolder, btnExtract, btnOpenFolder;
        private ProgressBar progressBar;
        private DataGridView dgv;
        private ComboBox cmbNameColumn;

        /// <summary>
        /// Set by the file picker before the header read, and an empty value makes the extract
        /// button stop with a prompt.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Empty until a file loads or an extraction starts. Loading a file resets it to the
        /// default folder next to the workbook, which replaces any folder picked earlier.
        /// </summary>
        private string _outputFolder = "";
        private readonly List<ExtractedImageInfo> _list = new List<ExtractedImageInfo>();

        public UcExtractImages() { InitUI(); }

        private void InitUI()
        {
            this.Dock = DockStyle.Fill; this.BackColor = Color.White; this.Padding = new Padding(0);

            panelTop = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };
            lblInfo = new Label { Text = "👉 第 1 步：请先选择 Excel 文件和输出文件夹", Dock = DockStyle.Top, Height = 26, Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 124, 65), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14, 0, 0, 0) };
            lblDesc = new Label { Text = "💡 提取图片：将 Excel 中所有图片导出到本地，并用指定列的值智能重命名（如\"张三.png\"）。", Dock = DockStyle.Top, Height = 22, Font = new Font("Microsoft YaHei", 8.5f), ForeColor = Color.FromArgb(100, 100, 100), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14, 0, 0, 0) };
            lblStatus = new Label { Text = "", Dock = DockStyle.Top, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(150, 150, 150), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14, 0, 0, 0) };
            lblLoading = new Label { Text = "⏳ 正在提取，请稍候...", Dock = DockStyle.Bottom, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(220, 80, 60), TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 14, 0), Visible = false };
            // Docked controls added later are laid out first. Adding them in reverse order puts
            // lblInfo at the very top of the panel and keeps lblLoading at its bottom edge.
            panelTop.Controls.Add(lblLoading); panelTop.Controls.Add(lblStatus); panelTop.Controls.Add(lblDesc); panelTop.Controls.Add(lblInfo);

            panelConfig = new Panel { Dock = DockStyle.Top, Height = 132, BackColor = Color.FromArgb(252, 252, 252), BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(10, 6, 10, 6) };

            Label lbl1 = new Label { Text = "Excel 文件：", Dock = DockStyle.Top, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.BottomLeft };
            lblFile = new Label { Text = "（未选择）", Dock = DockStyle.Top, Height = 20, Font = new Font("Microsoft YaHei", 8.5f), ForeColor = Color.FromArgb(80, 80, 80), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(4, 0, 0, 0) };
            btnSelectFile = new Button { Text = "选择 Excel 文件", Dock = DockStyle.Top, Height = 28, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };

            Label lbl2 = new Label { Text = "输出文件夹：", Dock = DockStyle.Top, Height = 22, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.BottomLeft };
            lblFolder = new Label { Text = "（默认同文件目录下\"提取图片_文件名\"文件夹）", Dock = DockStyle.Top, Height = 20, Font = new Font("Microsoft YaHei", 8.5f), ForeColor = Color.FromArgb(80, 80, 80), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(4, 0, 0, 0) };
            btnSelectFolder = new Button { Text = "选择输出文件夹", Dock = DockStyle.Top, Height = 28, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };

            // Name column selector
            Panel nameRow = new Panel { Dock = DockStyle.Top, Height = 30, BackColor = Color.Transparent };
            Label lblNameCol = new Label { Text = "图片命名列：", Dock = DockStyle.Left, Width = 100, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft };
            cmbNameColumn = new ComboBox { Dock = DockStyle.Fill, Font = new Font("Microsoft YaHei", 9f), DropDownStyle = ComboBoxStyle.DropDownList };
            // Index 0 is the row-number placeholder. BtnExtract_Click treats SelectedIndex 0 as no
            // naming column, so header names always start at index 1.
            cmbNameColumn.Items.Add("（用行号命名）");
            cmbNameColumn.SelectedIndex = 0;
            nameRow.Controls.Add(cmbNameColumn);
            nameRow.Controls.Add(lblNameCol);

            // Same reversed order as the top panel: lbl1 and the file picker end up at the top,
            // and the naming row ends up at the bottom of the config panel.
            panelConfig.Controls.Add(nameRow);
            panelConfig.Controls.Add(lblFolder); panelConfig.Controls.Add(btnSelectFolder);
            panelConfig.Controls.Add(lbl2);
            panelConfig.Controls.Add(lblFile); panelConfig.Controls.Add(btnSelectFile);
            panelConfig.Controls.Add(lbl1);

            panelBottom = new Panel { Dock = DockStyle.Bottom, Height = 50, BackColor = Color.FromArgb(248, 248, 248), Padding = new Padding(10, 9, 10, 9) };
            Panel bl = new Panel { Dock = DockStyle.Left, Width = 280, BackColor = Color.Transparent };
            btnExtract = new Button { Text = "开始提取图片", Dock = DockStyle.Left, Width = 130, Height = 32, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            btnOpenFolder = new Button { Text = "打开文件夹", Dock = DockStyle.Left, Width = 130, Height = 32, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, Font = new Font("Microsoft YaHei", 9f), FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand };
            bl.Controls.Add(btnOpenFolder); bl.Controls.Add(btnExtract);
            progressBar = new ProgressBar { Dock = DockStyle.Right, Width = 180, Height = 6, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 30, Visible = false };
            panelBottom.Controls.Add(progressBar); panelBottom.Controls.Add(bl);

            dgv = new DataGridView { Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.None, AllowUserToAddRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, ReadOnly = true, Font = new Font("Microsoft YaHei", 9f), ColumnHeadersHeight = 32, RowTemplate = { Height = 28 }, GridColor = Color.FromArgb(220, 220, 220) };

            // The grid is added first, so it is docked last and its Fill takes only the space the
            // top, config and bottom panels leave.
            this.Controls.Add(dgv); this.Controls.Add(panelConfig); this.Controls.Add(panelBottom); this.Controls.Add(panelTop);

            btnSelectFile.Click += BtnSelectFile_Click;
            btnSelectFolder.Click += BtnSelectFolder_Click;
            btnExtract.Click += BtnExtract_Click;
            btnOpenFolder.Click += BtnOpenFolder_Click;
        }

        /// <summary>
        /// The header read runs on a pool thread so the UI stays responsive. After the await the
        /// handler is back on the UI thread, where it may touch the combo box and labels.
        /// </summary>
        private async void BtnSelectFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls" })
            {
                if (ofd.ShowDialog() != DialogResult.OK) return;
                _sourceFilePath = ofd.FileName;
                lblFile.Text = Path.GetFileName(_sourceFilePath);
                lblInfo.Text = "⏳ 正在读取文件...";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                SetLoading(true);

                try
                {
                    // Read column headers from Excel
                    var headers = await Task.Run(() =>
                    {
                        using (FileStream fs = File.OpenRead(_sourceFilePath))
                        {
                            // The extension is compared in lower case, so ".XLSX" also opens as
                            // XSSF. Any other extension is read with HSSF, which the dialog filter
                            // limits to .xls.
                            IWorkbook wb = Path.GetExtension(_sourceFilePath).ToLower() == ".xlsx"
                                ? (IWorkbook)new XSSFWorkbook(fs)
                                : new HSSFWorkbook(fs);

                            ISheet sheet = wb.GetSheetAt(0);
                            IRow headerRow = sheet.GetRow(0);
                            var cols = new List<string>();
                            if (headerRow != null)
                            {
                                // LastCellNum is one past the last cell index, or negative for a
                                // row without cells, in which case nothing is added. A missing
                                // cell gets a numbered placeholder, but an existing blank cell
                                // yields an empty string.
                                for (int c = 0; c < headerRow.LastCellNum; c++)
                                    cols.Add(headerRow.GetCell(c)?.ToString()?.Trim() ?? $"列{c + 1}");
                            }
                            return cols;
                        }
                    });

                    // The list is rebuilt only after a successful read. On failure the previous
                    // workbook's columns stay in place.
                    cmbNameColumn.Items.Clear();
                    cmbNameColumn.Items.Add("（用行号命名）");
                    foreach (var h in headers) cmbNameColumn.Items.Add(h);
                    cmbNameColumn.SelectedIndex = 0;

                    // The default folder sits beside the workbook and is named from a fixed prefix
                    // plus the file name without extension. DoExtract creates it only when
                    // extraction runs.
                    _outputFolder = Path.Combine(Path.GetDirectoryName(_sourceFilePath), "提取图片_" + Path.GetFileNameWithoutExtension(_sourceFilePath));
                    lblFolder.Text = _outputFolder;
                    lblInfo.Text = "✅ 已加载，请点击底部「开始提取图片」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblStatus.Text = $"共 {headers.Count} 列";
                }
                catch (Exception ex) { MessageBox.Show($"读取失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); lblInfo.Text = "❌ 读取失败"; lblInfo.ForeColor = Color.FromArgb(200, 0, 0); }
                finally { SetLoading(false); }
            }
        }

        private void BtnSelectFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog { Description = "选择图片输出文件夹" })
            {
                // The browser opens at the current output folder only if that folder already
                // exists on disk.
                if (!string.IsNullOrEmpty(_outputFolder) && Directory.Exists(_outputFolder))
                    fbd.SelectedPath = _outputFolder;
                if (fbd.ShowDialog() == DialogResult.OK) { _outputFolder = fbd.SelectedPath; lblFolder.Text = _outputFolder; }
            }
        }

        private void BtnOpenFolder_Click(object sender, EventArgs e)
        {
            // Nothing happens until the folder exists, for example before the first extraction has
            // created the default folder.
            if (!string.IsNullOrEmpty(_outputFolder) && Directory.Exists(_outputFolder))
                Process.Start("explorer.exe", _outputFolder);
        }

        private async void BtnExtract_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_sourceFilePath)) { MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // Reached when the header read failed, because _sourceFilePath is set before the read
            // while _outputFolder is set only after it succeeds.
            if (string.IsNullOrEmpty(_outputFolder)) _outputFolder = Path.Combine(Path.GetDirectoryName(_sourceFilePath), "提取图片_" + Path.GetFileNameWithoutExtension(_sourceFilePath));
            // The header text is captured here on the UI thread, because the worker thread in
            // DoExtract must not read the combo box.
            string nameCol = cmbNameColumn.SelectedIndex > 0 ? cmbNameColumn.SelectedItem.ToString() : null;
            SetLoading(true);
            lblInfo.Text = "⏳ 正在提取图片...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            try
            {
                _list.Clear();
                // CreateDirectory also creates missing parent directories, and the Exists test is
                // only a shortcut. A folder that can't be created is reported like any other failure.
                if (!Directory.Exists(_outputFolder)) Directory.CreateDirectory(_outputFolder);
                // The folder and column are passed as arguments, so DoExtract does not depend on
                // UI state while it runs.
                var result = await Task.Run(() => DoExtract(_sourceFilePath, _outputFolder, nameCol));

                DataTable dt = new DataTable();
                dt.Columns.Add("Sheet", typeof(string)); dt.Columns.Add("行", typeof(int));
                dt.Columns.Add("列", typeof(int)); dt.Columns.Add("文件名", typeof(string));
                dt.Columns.Add("格式", typeof(string)); dt.Columns.Add("大小", typeof(string));
                // Anchors are zero-based, so one is added for display. A picture anchored at Row1
                // = 0, Col1 = 2 shows as row 1, column 3.
                foreach (var img in result) dt.Rows.Add(img.SheetName, img.Row + 1, img.Column + 1, img.FileName, img.Extension, FormatSize(img.FileSize));
                dgv.DataSource = dt;

                lblInfo.Text = $"✅ 提取完成！共 {result.Count} 张图片";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = "📁 " + _outputFolder;
            }
            catch (Exception ex) { MessageBox.Show($"提取失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); lblInfo.Text = "❌ 提取失败"; lblInfo.ForeColor = Color.FromArgb(200, 0, 0); }
            finally { SetLoading(false); }
        }

        /// <summary>
        /// Returns one entry per written picture in sheet order, then drawing order. A failure on
        /// any picture aborts the whole run with an exception, and files written before it stay on
        /// disk.
        /// </summary>
        private List<ExtractedImageInfo> DoExtract(string filePath, string outDir, string nameCol)
        {
            var list = new List<ExtractedImageInfo>();
            // Names are compared ignoring case, as the Windows file system does.
            var nameMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // Find the index of the column used for naming
            int nameColIdx = -1;
            // The workbook is opened again with the same extension rule as the header read, and
            // the stream stays open for the whole walk.
            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook wb = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs) : new HSSFWorkbook(fs);

                if (!string.IsNullOrEmpty(nameCol))
                {
                    // The column is located on the first sheet only, using the same text
                    // expression that filled the combo box, so the strings match. The first
                    // matching header wins, and the index found is then applied to every sheet.
                    IRow hr = wb.GetSheetAt(0).GetRow(0);
                    if (hr != null)
                        for (int c = 0; c < hr.LastCellNum; c++)
                            if ((hr.GetCell(c)?.ToString()?.Trim() ?? $"列{c + 1}") == nameCol) { nameColIdx = c; break; }
                }

                for (int si = 0; si < wb.NumberOfSheets; si++)
                {
                    ISheet sheet = wb.GetSheetAt(si);
                    string sheetName = sheet.SheetName;

                    // Collect names for this sheet, indexed by row
                    var namesList = new List<string>();
                    // The list is indexed by row number, so namesList[r] is the name for row r.
                    // Row 0 is the header and maps to an empty name, which sends pictures anchored
                    // there to the row/column fallback. The list stays empty when no naming column
                    // is chosen.
                    if (nameColIdx >= 0)
                        for (int r = 0; r <= sheet.LastRowNum; r++)
                            namesList.Add(r == 0 ? "" : CellText.Of(sheet.GetRow(r)?.GetCell(nameColIdx))?.Trim() ?? "");

                    // Both branches run the same naming and writing steps and share nameMap. Only
                    // the drawing and anchor types differ between the two workbook formats.
                    if (wb is XSSFWorkbook)
                    {
                        XSSFDrawing dwg = sheet.DrawingPatriarch as XSSFDrawing;
                        if (dwg != null)
                        {
                            foreach (var shape in dwg.GetShapes())
                            {
                                var pic = shape as XSSFPicture;
                                // Non-picture shapes and pictures without data are skipped and
                                // produce no entry.
                                if (pic == null || pic.PictureData == null) continue;

                                XSSFClientAnchor anchor = (XSSFClientAnchor)pic.ClientAnchor;
                                // A suggested "jpeg" becomes ".jpg", and a null suggestion becomes
                                // ".png".
                                string ext = "." + (pic.PictureData.SuggestFileExtension() ?? "png").Replace("jpeg", "jpg").Trim();
                                // Covers an empty suggestion, which would otherwise leave just
                                // ".".
                                if (string.IsNullOrEmpty(ext) || ext == ".") ext = ".png";

                                // Determine filename
                                string baseName;
                                // The name comes from the top-left anchor cell's row. A picture
                                // with Row1 = 2 and Col1 = 1 and a blank name cell is saved as
                                // "Row3_Col2".
                                if (nameColIdx >= 0 && anchor.Row1 < namesList.Count && !string.IsNullOrEmpty(namesList[anchor.Row1]))
                                    baseName = namesList[anchor.Row1];
                                else
                                    baseName = $"Row{anchor.Row1 + 1}_Col{anchor.Col1 + 1}";

                                // Each character not allowed in file names is replaced by "_", so
                                // a cell reading "a/b" becomes "a_b".
                                baseName = string.Join("_", baseName.Split(Path.GetInvalidFileNameChars()));
                                string fileName = baseName + ext;
                                // Duplicates are tracked by full file name across all sheets. The
                                // second "Tom.png" becomes "Tom_2.png" and the third "Tom_3.png".
                                // The suffixed name is recorded too, so a cell that is literally
                                // "Tom_2" gets a further suffix instead of overwriting that file.
                                string key = fileName;
                                while (nameMap.ContainsKey(fileName)) { nameMap[key]++; fileName = baseName + $"_{nameMap[key]}" + ext; }
                                nameMap[fileName] = 1;

                                string fp = Path.Combine(outDir, fileName);
                                File.WriteAllBytes(fp, pic.PictureData.Data);
                                // FileSize is read back from the file on disk after the write.
                                list.Add(new ExtractedImageInfo { SheetName = sheetName, Row = anchor.Row1, Column = anchor.Col1, FileName = fileName, Extension = ext.TrimStart('.'), FileSize = new FileInfo(fp).Length });
                            }
                        }
                    }
                    else if (wb is HSSFWorkbook)
                    {
                        // Same steps as the XSSF branch, using the .xls drawing tree. Because
                        // nameMap is shared, a name used on an earlier sheet still forces a suffix
                        // here.
                        HSSFPatriarch dwg = sheet.DrawingPatriarch as HSSFPatriarch;
                        if (dwg != null)
                        {
                            foreach (var shape in dwg.Children)
                            {
                                var pic = shape as HSSFPicture;
                                if (pic == null || pic.PictureData == null) continue;

                                HSSFClientAnchor anchor = (HSSFClientAnchor)pic.ClientAnchor;
                                string ext = "." + (pic.PictureData.SuggestFileExtension() ?? "png").Replace("jpeg", "jpg").Trim();
                                if (string.IsNullOrEmpty(ext) || ext == ".") ext = ".png";

                                string baseName;
                                if (nameColIdx >= 0 && anchor.Row1 < namesList.Count && !string.IsNullOrEmpty(namesList[anchor.Row1]))
                                    baseName = namesList[anchor.Row1];
                                else
                                    baseName = $"Row{anchor.Row1 + 1}_Col{anchor.Col1 + 1}";

                                baseName = string.Join("_", baseName.Split(Path.GetInvalidFileNameChars()));
                                // key stays at the unsuffixed name, so its counter keeps counting
                                // how many pictures wanted that base name.
                                string fileName = baseName + ext, key = fileName;
                                while (nameMap.ContainsKey(fileName)) { nameMap[key]++; fileName = baseName + $"_{nameMap[key]}" + ext; }
                                nameMap[fileName] = 1;

                                string fp = Path.Combine(outDir, fileName);
                                File.WriteAllBytes(fp, pic.PictureData.Data);
                                list.Add(new ExtractedImageInfo { SheetName = sheetName, Row = anchor.Row1, Column = anchor.Col1, FileName = fileName, Extension = ext.TrimStart('.'), FileSize = new FileInfo(fp).Length });
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Called with true before each background step and with false in a finally block. All four
        /// buttons are disabled during the step, while the combo box stays enabled.
        /// </summary>
        private void SetLoading(bool on) { lblLoading.Visible = on; progressBar.Visible = on; btnSelectFile.Enabled = btnSelectFolder.Enabled = btnExtract.Enabled = btnOpenFolder.Enabled = !on; this.Cursor = on ? Cursors.WaitCursor : Cursors.Default; }
        /// <summary>
        /// Sizes below 1024 print as whole bytes; above that, one decimal in KB or MB is used. For
        /// example, 512 gives "512 B", 1536 gives "1.5 KB" and 1048576 gives "1.0 MB".
        /// </summary>
        private string FormatSize(long b) { if (b < 1024) return b + " B"; if (b < 1048576) return (b / 1024.0).ToString("F1") + " KB"; return (b / 1048576.0).ToString("F1") + " MB"; }
    }

    /// <summary>
    /// One row of the result grid. Row and Column are the zero-based anchor cell of the picture,
    /// and FileName is the final name after sanitizing and duplicate suffixes.
    /// </summary>
    public class ExtractedImageInfo
    {
        public string SheetName { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public long FileSize { get; set; }
    }
}
