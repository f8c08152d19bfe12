/*
 * Lets the user pick an .xlsx or .xls workbook, lists its sheets as checked items, and writes each
 * checked sheet to its own file in a chosen folder. A sheet is written either as a one-sheet
 * workbook with copied values, formulas, styles, row heights and column widths, or as a UTF-8 CSV
 * with a byte order mark. Selecting a file stores its path in a field, and each export reopens and
 * parses that file with NPOI rather than keeping the workbook in memory. Reading and writing run
 * on the thread pool through Task.Run while SetLoadingState disables all four buttons, and results
 * are shown on the UI thread after each await.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    public class UcExportSheets : UserControl
    {
        private Label lblInfo;
        private Label lblDesc;
        private Label lblStatus;
        private Label lblLoading;
        private Label lblFile;
        private Button btnSelect;
        private Button btnChooseFolder;
        private Button btnExportExcel;
        private Button btnExportCsv;
        private ProgressBar progressBar;
        private CheckedListBox chkSheets;
        private TextBox txtFolder;
        private Panel panelConfig;

        /// <summary>
        /// Empty until a file is chosen, and ValidateBeforeExport refuses to export while it is
        /// empty. The export workers read this field from the worker thread; it cannot change
        /// mid-export because btnSelect stays disabled until the work ends.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Replaced as a whole by the list GetSheetNames returns and used only for the count and
        /// name list in lblStatus; the actual selection is read from chkSheets.
        /// </summary>
        private List<string> _sheetNames = new List<string>();

        private IContainer components = null;

        /// <summary>
        /// InitUI must run before BindEvents, because the buttons that BindEvents subscribes to are
        /// only created in InitUI; reversing the calls would throw a NullReferenceException.
        /// </summary>
        public UcExportSheets()
        {
            InitializeComponent();
            BorderStyle = BorderStyle.None;
            InitUI();
            BindEvents();
        }

        #region 界面初始化
        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            // The top strip holds the step hint, the description, the status line and the loading
            // label, which starts hidden.
            Panel panelInfo = new Panel
            {
                Dock = DockStyle.Top,
                Height = 78,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先选择要导出的 Excel 文件",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false,
                Size = new Size(650, 22),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };
            lblDesc = new Label
            {
                Text = "💡 批量导出工作表：将文件中的每个工作表分别导出为独立文件。点击「导出为 Excel」生成 .xlsx 文件，点击「导出为 CSV」生成 .csv 文件（UTF-8 编码，Excel 打开不乱码）。",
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
                Size = new Size(600, 22),
                Location = new Point(16, 46),
                TextAlign = ContentAlignment.MiddleLeft
            };
            lblLoading = new Label
            {
                Text = "⏳ 正在处理，请稍候...",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                AutoSize = false,
                Size = new Size(300, 22),
                Location = new Point(680, 4),
                TextAlign = ContentAlignment.MiddleLeft,
                Visible = false
            };

            panelInfo.Controls.Add(lblInfo);
            panelInfo.Controls.Add(lblDesc);
            panelInfo.Controls.Add(lblStatus);
            panelInfo.Controls.Add(lblLoading);

            // Children of this panel sit at fixed coordinates, so moving one control means
            // adjusting the Location of its neighbours by hand.
            panelConfig = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Padding = new Padding(16, 16, 16, 80)
            };

            Label lblFL = new Label
            {
                Text = "已选文件：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(0, 0)
            };
            lblFile = new Label
            {
                Text = "（未选择）",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(450, 22),
                Location = new Point(70, 1),
                TextAlign = ContentAlignment.MiddleLeft
            };
            btnSelect = new Button
            {
                Text = "选择文件",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(80, 28),
                Location = new Point(530, -2),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            Label lblSheetTitle = new Label
            {
                Text = "要导出的工作表（默认全选）：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(0, 40)
            };
            // CheckOnClick toggles an item with one click instead of needing one click to select
            // it and a second to check it.
            chkSheets = new CheckedListBox
            {
                Location = new Point(0, 65),
                Size = new Size(610, 180),
                CheckOnClick = true,
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            Label lblFolder = new Label
            {
                Text = "保存位置：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(0, 260)
            };
            // Read-only, so the folder changes only when a file is selected or through the folder
            // dialog; ValidateBeforeExport still checks that the folder exists at export time.
            txtFolder = new TextBox
            {
                Location = new Point(70, 258),
                Size = new Size(450, 23),
                Font = new Font("Microsoft YaHei", 9F),
                ReadOnly = true,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            btnChooseFolder = new Button
            {
                Text = "选择文件夹",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(100, 100, 100),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(90, 28),
                Location = new Point(530, 255),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            panelConfig.Controls.Add(lblFL);
            panelConfig.Controls.Add(lblFile);
            panelConfig.Controls.Add(btnSelect);
            panelConfig.Controls.Add(lblSheetTitle);
            panelConfig.Controls.Add(chkSheets);
            panelConfig.Controls.Add(lblFolder);
            panelConfig.Controls.Add(txtFolder);
            panelConfig.Controls.Add(btnChooseFolder);

            Panel panelBtn = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 55,
                BackColor = Color.FromArgb(248, 248, 248)
            };
            btnExportExcel = new Button
            {
                Text = "导出为 Excel",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(130, 32),
                Location = new Point(16, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };
            btnExportCsv = new Button
            {
                Text = "导出为 CSV",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(130, 32),
                Location = new Point(162, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };
            // The marquee style animates without a value, because the workers report no per-sheet
            // progress.
            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Size = new Size(200, 6),
                Location = new Point(700, 24),
                Visible = false
            };

            panelBtn.Controls.Add(btnExportExcel);
            panelBtn.Controls.Add(btnExportCsv);
            panelBtn.Controls.Add(progressBar);

            // WinForms docks controls starting from the last one added, so panelInfo and panelBtn
            // claim the top and bottom first and panelConfig then fills the space between them.
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelBtn);
            this.Controls.Add(panelInfo);
        }

        private void BindEvents()
        {
            btnSelect.Click += BtnSelect_Click;
            btnChooseFolder.Click += BtnChooseFolder_Click;
            btnExportExcel.Click += BtnExportExcel_Click;
            btnExportCsv.Click += BtnExportCsv_Click;
        }
        #endregion

        #region 文件操作
        /// <summary>
        /// Runs the sheet-name read off the UI thread and fills the checklist. On a read failure
        /// the catch shows the error but leaves chkSheets and _sheetNames as they were, while
        /// _sourceFilePath already holds the new path.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Excel 文件|*.xlsx;*.xls";
                ofd.Title = "选择要导出的 Excel 文件";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _sourceFilePath = ofd.FileName;
                    // The save folder is reset to the source file's directory on every selection,
                    // replacing any folder chosen earlier.
                    txtFolder.Text = Path.GetDirectoryName(_sourceFilePath);
                    lblFile.Text = Path.GetFileName(_sourceFilePath);

                    SetLoadingState(true);
                    lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                    lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                    try
                    {
                        // The awaited call resumes on the UI thread, so the controls below can be
                        // updated directly.
                        _sheetNames = await Task.Run(() => GetSheetNames(_sourceFilePath));

                        // Clearing first makes a second selection replace the list instead of
                        // appending to it.
                        chkSheets.Items.Clear();
                        foreach (string name in _sheetNames)
                            chkSheets.Items.Add(name, true);

                        lblInfo.Text = string.Format("✅ 已加载「{0}」，共 {1} 个 Sheet\u3000\u3000请选择导出格式",
                            Path.GetFileName(_sourceFilePath), _sheetNames.Count);
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                        lblStatus.Text = string.Format("共 {0} 个 Sheet：{1}", _sheetNames.Count, string.Join("、", _sheetNames));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("读取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        lblInfo.Text = "❌ 读取失败";
                        lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                    }
                    finally
                    {
                        // Runs on both paths, so the buttons are enabled again even when reading
                        // throws.
                        SetLoadingState(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sheet names in workbook order by index, from 0 to NumberOfSheets − 1; a
        /// workbook with three sheets yields the names at 0, 1 and 2. A file that cannot be parsed
        /// throws, and the caller catches it.
        /// </summary>
        private List<string> GetSheetNames(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook workbook;
                // ToLower makes ".XLSX" match as well; any other extension, including ".xls", is
                // parsed as the older binary format. The dialog filter admits only these two
                // extensions.
                if (Path.GetExtension(filePath).ToLower() == ".xlsx")
                    workbook = new XSSFWorkbook(fs);
                else
                    workbook = new HSSFWorkbook(fs);

                List<string> names = new List<string>();
                for (int i = 0; i < workbook.NumberOfSheets; i++)
                    names.Add(workbook.GetSheetName(i));
                return names;
            }
        }
        #endregion

        #region 选择文件夹
        private void BtnChooseFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = "选择导出文件的保存位置";
                // The dialog opens at the current save folder, which is the source file's
                // directory unless the user has changed it.
                fbd.SelectedPath = txtFolder.Text;
                if (fbd.ShowDialog() == DialogResult.OK)
                    txtFolder.Text = fbd.SelectedPath;
            }
        }
        #endregion

        #region 导出为 Excel
        /// <summary>
        /// Validates, snapshots the selection, then runs DoExportExcel on the thread pool with all
        /// buttons disabled.
        /// </summary>
        private async void BtnExportExcel_Click(object sender, EventArgs e)
        {
            if (!ValidateBeforeExport()) return;

            // Checked items and the folder are copied before the background work starts, because
            // controls must not be read from the worker thread.
            List<string> selected = chkSheets.CheckedItems.Cast<string>().ToList();
            string folder = txtFolder.Text;

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在导出 Excel 文件...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            try
            {
                // The count can be lower than the number of checked sheets, because names not
                // found in the workbook are skipped without being counted.
                int count = await Task.Run(() => DoExportExcel(selected, folder));

                // txtFolder.Text still equals the folder snapshot here, because btnChooseFolder
                // was disabled during the export.
                lblInfo.Text = string.Format("✅ 完成！已导出 {0} 个 Excel 文件 → {1}", count, txtFolder.Text);
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = string.Format("✓ 导出完成，共 {0} 个 .xlsx 文件", count);
                lblStatus.ForeColor = Color.FromArgb(16, 124, 65);

                MessageBox.Show(string.Format("🎉 导出成功！\n\n共生成 {0} 个 Excel 文件\n保存位置：{1}", count, txtFolder.Text),
                    "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("导出失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Parses the source once, then builds a fresh workbook of the same format for each
        /// selected sheet, copies its cells row by row, sets column widths and writes it to the
        /// folder. Returns the number of files written.
        /// </summary>
        private int DoExportExcel(List<string> selectedSheets, string folder)
        {
            int exportCount = 0;
            string fileNameNoExt = Path.GetFileNameWithoutExtension(_sourceFilePath);

            using (FileStream fs = File.OpenRead(_sourceFilePath))
            {
                IWorkbook srcWorkbook;
                if (Path.GetExtension(_sourceFilePath).ToLower() == ".xlsx")
                    srcWorkbook = new XSSFWorkbook(fs);
                else
                    srcWorkbook = new HSSFWorkbook(fs);

                foreach (string sheetName in selectedSheets)
                {
                    ISheet srcSheet = srcWorkbook.GetSheet(sheetName);
                    // GetSheet looks up by name and returns null when no sheet has that name.
                    if (srcSheet == null) continue;

                    // 创建新工作簿，复制整个 sheet（含格式）
                    IWorkbook newWb;
                    if (Path.GetExtension(_sourceFilePath).ToLower() == ".xlsx")
                        newWb = new XSSFWorkbook();
                    else
                        newWb = new HSSFWorkbook();

                    ISheet newSheet = newWb.CreateSheet(sheetName);
                    // The style cache is local to each new workbook, because a cell style belongs
                    // to the workbook that created it and cannot be reused in another.
                    Dictionary<short, ICellStyle> styleCache = new Dictionary<short, ICellStyle>();

                    // 逐行复制
                    for (int rowIdx = 0; rowIdx <= srcSheet.LastRowNum; rowIdx++)
                    {
                        IRow srcRow = srcSheet.GetRow(rowIdx);
                        // A missing source row becomes an empty row at the same index, so the gap
                        // stays in place.
                        if (srcRow == null)
                        {
                            newSheet.CreateRow(rowIdx);
                            continue;
                        }

                        IRow newRow = newSheet.CreateRow(rowIdx);
                        newRow.Height = srcRow.Height;

                        // LastCellNum is one past the last cell index, or −1 when the row has no
                        // cells, which skips the loop. With cells only in A and D it is 4, so
                        // columns 0 to 3 are visited and the null B and C are skipped.
                        for (int colIdx = 0; colIdx < srcRow.LastCellNum; colIdx++)
                        {
                            ICell srcCell = srcRow.GetCell(colIdx);
                            if (srcCell == null) continue;

                            ICell newCell = newRow.CreateCell(colIdx);
                            CopyCell(srcCell, newCell, styleCache);
                        }
                    }

                    // 列宽
                    IRow firstRow = srcSheet.GetRow(0);
                    // Widths are copied only for as many columns as the first row spans; if row 0
                    // is absent, no width is copied and every column keeps the default.
                    int colCount = firstRow != null ? firstRow.LastCellNum : 0;
                    for (int c = 0; c < colCount; c++)
                        newSheet.SetColumnWidth(c, srcSheet.GetColumnWidth(c));

                    // 保存
                    string safeName = string.Join("_", sheetName.Split(Path.GetInvalidFileNameChars()));
                    // The output name is the source base name, then an underscore, then the sheet
                    // name, with the source's own extension, which matches the format newWb was
                    // made in. For example sheet "Data" of "report.xls" gives "report_Data.xls".
                    // File.Create overwrites an existing file without asking.
                    string outPath = Path.Combine(folder, fileNameNoExt + "_" + safeName + Path.GetExtension(_sourceFilePath));

                    using (FileStream outFs = File.Create(outPath))
                    {
                        // The whole one-sheet workbook is serialized at once, and the counter
                        // below rises only after the write succeeds.
                        newWb.Write(outFs);
                    }
                    exportCount++;
                }
            }
            return exportCount;
        }

        /// <summary>
        /// Gives the destination cell a style cloned from the source and the same kind of value.
        /// Cloned styles are cached by source style index for the current destination workbook.
        /// </summary>
        private void CopyCell(ICell src, ICell dst, Dictionary<short, ICellStyle> styleCache)
        {
            ICellStyle style;
            // Example: the first cell with source style index 5 creates and clones a new style;
            // later cells with index 5 reuse it. The destination therefore gains one style per
            // distinct source style, not one per cell.
            if (!styleCache.TryGetValue(src.CellStyle.Index, out style))
            {
                style = dst.Sheet.Workbook.CreateCellStyle();
                style.CloneStyleFrom(src.CellStyle);
                styleCache[src.CellStyle.Index] = style;
            }
            dst.CellStyle = style;

            switch (src.CellType)
            {
                case CellType.String:
                    dst.SetCellValue(src.StringCellValue);
                    break;
                case CellType.Numeric:
                    // Date-formatted numbers are written as DateTime. The cloned style carries the
                    // date format, so the value still displays as a date.
                    if (DateUtil.IsCellDateFormatted(src) && src.DateCellValue.HasValue)
                        dst.SetCellValue(src.DateCellValue.Value);
                    else
                        dst.SetCellValue(src.NumericCellValue);
                    break;
                case CellType.Boolean:
                    dst.SetCellValue(src.BooleanCellValue);
                    break;
                // Only the formula text is set, not the cached result of the source cell.
                case CellType.Formula:
                    dst.SetCellFormula(src.CellFormula);
                    break;
                // Any other cell type, such as blank or error, is written as its ToString text.
                default:
                    dst.SetCellValue(src.ToString());
                    break;
            }
        }
        #endregion

        #region 导出为 CSV
        /// <summary>
        /// Follows the same sequence as the Excel handler, but runs DoExportCsv and reports .csv
        /// files.
        /// </summary>
        private async void BtnExportCsv_Click(object sender, EventArgs e)
        {
            if (!ValidateBeforeExport()) return;

            List<string> selected = chkSheets.CheckedItems.Cast<string>().ToList();
            string folder = txtFolder.Text;

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在导出 CSV 文件...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            try
            {
                int count = await Task.Run(() => DoExportCsv(selected, folder));

                lblInfo.Text = string.Format("✅ 完成！已导出 {0} 个 CSV 文件 → {1}", count, txtFolder.Text);
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = string.Format("✓ 导出完成，共 {0} 个 .csv 文件（UTF-8 BOM）", count);
                lblStatus.ForeColor = Color.FromArgb(16, 124, 65);

                MessageBox.Show(string.Format("🎉 导出成功！\n\n共生成 {0} 个 CSV 文件（UTF-8 BOM 编码，Excel 打开不乱码）\n保存位置：{1}", count, txtFolder.Text),
                    "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("导出失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Parses the source once and writes each found sheet as comma-separated lines, one line
        /// per row index from 0 to LastRowNum. Returns the number of files written; missing sheet
        /// names are skipped without being counted.
        /// </summary>
        private int DoExportCsv(List<string> selectedSheets, string folder)
        {
            int exportCount = 0;
            string fileNameNoExt = Path.GetFileNameWithoutExtension(_sourceFilePath);
            // Passing true makes the encoder emit the UTF-8 byte order mark at the start of each
            // file.
            System.Text.UTF8Encoding utf8Bom = new System.Text.UTF8Encoding(true);

            using (FileStream fs = File.OpenRead(_sourceFilePath))
            {
                IWorkbook workbook;
                if (Path.GetExtension(_sourceFilePath).ToLower() == ".xlsx")
                    workbook = new XSSFWorkbook(fs);
                else
                    workbook = new HSSFWorkbook(fs);

                foreach (string sheetName in selectedSheets)
                {
                    ISheet sheet = workbook.GetSheet(sheetName);
                    if (sheet == null) continue;

                    // Each character that is invalid in a file name becomes a split point, and the
                    // pieces are rejoined with "_". For example, "a:b?c" becomes "a_b_c".
                    string safeName = string.Join("_", sheetName.Split(Path.GetInvalidFileNameChars()));
                    string outPath = Path.Combine(folder, fileNameNoExt + "_" + safeName + ".csv");

                    // The false argument truncates any existing file at outPath instead of
                    // appending to it.
                    using (StreamWriter writer = new StreamWriter(outPath, false, utf8Bom))
                    {
                        for (int r = 0; r <= sheet.LastRowNum; r++)
                        {
                            IRow row = sheet.GetRow(r);
                            if (row == null)
                            {
                                // A blank line for a missing row keeps each line number equal to
                                // the sheet's row index.
                                writer.WriteLine();
                                continue;
                            }
                            List<string> cols = new List<string>();
                            // A missing cell adds an empty field, keeping columns aligned within a
                            // row. Rows can still end with different field counts, because each
                            // stops at its own LastCellNum.
                            for (int c = 0; c < row.LastCellNum; c++)
                            {
                                ICell cell = row.GetCell(c);
                                // Values use the cell's ToString text, or a formula's stored result,
                                // so numbers and dates follow that rendering rather than the
                                // on-screen format.
                                string val = cell != null ? CellText.Of(cell) : "";
                                // Keeps the quoting checks below from throwing on a null value.
                                if (val == null) val = "";
                                // Example: the value He said "hi", ok contains a comma and quotes,
                                // so it is written as "He said ""hi"", ok"; a value without those
                                // characters is written unchanged.
                                if (val.Contains(",") || val.Contains("\"") || val.Contains("\n") || val.Contains("\r"))
                                    val = "\"" + val.Replace("\"", "\"\"") + "\"";
                                cols.Add(val);
                            }
                            writer.WriteLine(string.Join(",", cols));
                        }
                    }
                    exportCount++;
                }
            }
            return exportCount;
        }
        #endregion

        #region 工具方法
        /// <summary>
        /// Checks, in order, that a file was chosen, that at least one sheet is checked and that
        /// the folder exists. The first failure shows a message and stops the export.
        /// </summary>
        private bool ValidateBeforeExport()
        {
            if (string.IsNullOrEmpty(_sourceFilePath))
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if (chkSheets.CheckedItems.Count == 0)
            {
                MessageBox.Show("请至少选择一个要导出的工作表！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            // Existence is checked at click time, because the folder may have been removed after
            // it was chosen.
            if (string.IsNullOrEmpty(txtFolder.Text) || !Directory.Exists(txtFolder.Text))
            {
                MessageBox.Show("请选择有效的保存文件夹！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Toggles the loading label and progress bar together and disables all four buttons while
        /// work is running, which keeps the field and folder read by the workers fixed until the
        /// work ends.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            progressBar.Visible = loading;

            btnSelect.Enabled = !loading;
            btnChooseFolder.Enabled = !loading;
            btnExportExcel.Enabled = !loading;
            btnExportCsv.Enabled = !loading;

            // The wait cursor applies while the pointer is over this control.
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }
        #endregion

        /// <summary>
        /// Disposes the components container; the child controls are disposed by the base class
        /// through the Controls collection.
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
        /// Creates the components container that Dispose releases and sets font-based auto-scaling
        /// before InitUI builds the controls.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
