/*
 * A WinForms user control that copies each table of a chosen .docx file into an .xlsx workbook by
 * driving hidden Word and Excel instances through COM interop. BuildLayout creates every control
 * in code, and the two browse handlers fill the read-only source and output path boxes. The
 * execute handler copies the option states into locals, disables the inputs, and runs
 * ExtractTables on a thread-pool thread. ExtractTables writes cell values, which can be cleaned or
 * converted to numbers or dates, and then calls RestoreMerges for horizontal merges. It reports
 * back through Progress objects. After success or failure, a two-second timer hides the progress
 * bar and resets the status line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace SeldaRen
{
    public class UcWordExtractTablesToExcel : UserControl
    {
        private Label lblDesc;
        private Panel pnlSource;
        private Label lblSourceCaption;
        private TextBox txtSource;
        private Button btnBrowseSource;
        private GroupBox gbMode;
        private RadioButton rbPerSheet;
        private RadioButton rbAppendSheet;
        private CheckBox chkCleanChars;
        private CheckBox chkConvertNumber;
        private CheckBox chkRestoreMerge;
        private Panel pnlOutput;
        private Label lblOutputCaption;
        private TextBox txtOutput;
        private Button btnBrowseOutput;
        private Button btnExecute;
        private Label lblInfo;
        private ProgressBar progressBar;
        private Label lblStatus;
        /// <summary>
        /// Started after each run finishes. Its Tick handler stops the timer, so each Start causes
        /// exactly one reset of the progress bar and status label.
        /// </summary>
        private System.Windows.Forms.Timer hideTimer;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// All child controls come from BuildLayout, which is the only call the constructor makes.
        /// </summary>
        public UcWordExtractTablesToExcel()
        {
            BuildLayout();
        }

        /// <summary>
        /// Positions are absolute pixels, and each block's Top is chained to the Bottom of the
        /// block above it. A control inserted in the middle must take part in that chain, or the
        /// blocks below it will overlap.
        /// </summary>
        private void BuildLayout()
        {
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            // lx is the left margin shared by all rows, and pl is the width of every full-width
            // row.
            int lx = 24, pl = 700;

            lblDesc = new Label
            {
                Left = lx, Top = 18, Width = pl, Height = 60,
                Font = new Font("Microsoft YaHei", 9.5f),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "📊 从 Word 文档中提取所有表格，自动清洗并转为可计算的 Excel 数据\r\n原生复制粘贴会导致数字变文本、格式错乱、合并单元格丢失。仅支持 .docx 文件。"
            };
            Controls.Add(lblDesc);

            pnlSource = new Panel { Left = lx, Top = lblDesc.Bottom + 10, Width = pl, Height = 52, BackColor = Color.FromArgb(248, 248, 248) };
            lblSourceCaption = new Label { Left = 12, Top = 16, Width = 72, Height = 24, Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), Text = "Word 文件：", TextAlign = ContentAlignment.MiddleLeft };
            txtSource = new TextBox { Left = 86, Top = 14, Width = 460, Height = 26, Font = new Font("Microsoft YaHei", 9), BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White, ReadOnly = true };
            btnBrowseSource = new Button { Left = 558, Top = 13, Width = 120, Height = 28, Text = "📂 选择文件...", Font = new Font("Microsoft YaHei", 9), BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            btnBrowseSource.FlatAppearance.BorderSize = 0;
            btnBrowseSource.Click += BtnBrowseSource_Click;
            pnlSource.Controls.AddRange(new Control[] { lblSourceCaption, txtSource, btnBrowseSource });
            Controls.Add(pnlSource);

            gbMode = new GroupBox { Left = lx, Top = pnlSource.Bottom + 10, Width = pl, Height = 70, Text = "  提取方式  ", Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), ForeColor = Color.FromArgb(50, 50, 50) };
            // Per-sheet mode is preselected, and the execute handler reads only this button:
            // perSheet is false exactly when rbAppendSheet is chosen.
            rbPerSheet = new RadioButton { Left = 15, Top = 26, Width = 260, Height = 24, Text = "📋 每个表格 → 一个 Sheet（推荐）", Font = new Font("Microsoft YaHei", 9.5f), Checked = true, Cursor = Cursors.Hand };
            rbAppendSheet = new RadioButton { Left = 300, Top = 26, Width = 260, Height = 24, Text = "📋 所有表格 → 追加到同一 Sheet", Font = new Font("Microsoft YaHei", 9.5f), Cursor = Cursors.Hand };
            gbMode.Controls.AddRange(new Control[] { rbPerSheet, rbAppendSheet });
            Controls.Add(gbMode);

            chkCleanChars = new CheckBox { Left = lx, Top = gbMode.Bottom + 6, Width = 280, Height = 24, Text = "🧹 自动清洗单元格不可见字符", Font = new Font("Microsoft YaHei", 9.5f), Checked = true, Cursor = Cursors.Hand };
            chkConvertNumber = new CheckBox { Left = lx + 300, Top = gbMode.Bottom + 6, Width = 280, Height = 24, Text = "🔢 数字/日期自动转为可计算格式", Font = new Font("Microsoft YaHei", 9.5f), Checked = true, Cursor = Cursors.Hand };
            // The +30 offset puts this checkbox on a second line below the two checkboxes that sit
            // at gbMode.Bottom + 6.
            chkRestoreMerge = new CheckBox { Left = lx, Top = gbMode.Bottom + 30, Width = 280, Height = 24, Text = "📐 合并单元格尽量还原", Font = new Font("Microsoft YaHei", 9.5f), Checked = true, Cursor = Cursors.Hand };
            Controls.Add(chkCleanChars);
            Controls.Add(chkConvertNumber);
            Controls.Add(chkRestoreMerge);

            pnlOutput = new Panel { Left = lx, Top = chkRestoreMerge.Bottom + 8, Width = pl, Height = 52, BackColor = Color.FromArgb(248, 248, 248) };
            lblOutputCaption = new Label { Left = 12, Top = 16, Width = 72, Height = 24, Font = new Font("Microsoft YaHei", 9, FontStyle.Bold), ForeColor = Color.FromArgb(60, 60, 60), Text = "输出 Excel：", TextAlign = ContentAlignment.MiddleLeft };
            txtOutput = new TextBox { Left = 86, Top = 14, Width = 460, Height = 26, Font = new Font("Microsoft YaHei", 9), BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White, ReadOnly = true };
            btnBrowseOutput = new Button { Left = 558, Top = 13, Width = 120, Height = 28, Text = "📁 选择位置...", Font = new Font("Microsoft YaHei", 9), BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
            btnBrowseOutput.FlatAppearance.BorderSize = 0;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;
            pnlOutput.Controls.AddRange(new Control[] { lblOutputCaption, txtOutput, btnBrowseOutput });
            Controls.Add(pnlOutput);

            // The button is centred across the margin plus the panel width: (700 + 2*24 - 220) / 2
            // = 264.
            btnExecute = new Button
            {
                Left = (pl + lx * 2 - 220) / 2, Top = pnlOutput.Bottom + 14, Width = 220, Height = 44,
                Text = "🚀 开始提取", Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand
            };
            btnExecute.FlatAppearance.BorderSize = 0;
            btnExecute.Click += BtnExecute_Click;
            Controls.Add(btnExecute);

            lblInfo = new Label { Left = lx, Top = btnExecute.Bottom + 10, Width = pl, Height = 24, Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(102, 102, 102), TextAlign = ContentAlignment.MiddleCenter, Text = "选择 Word 文件后点击按钮开始提取" };
            Controls.Add(lblInfo);

            // Hidden until a run starts. The 0–100 range matches the whole-number percentages that
            // ExtractTables reports.
            progressBar = new ProgressBar { Left = lx, Top = lblInfo.Bottom + 4, Width = pl, Height = 22, Minimum = 0, Maximum = 100, Value = 0, Style = ProgressBarStyle.Continuous, Visible = false };
            Controls.Add(progressBar);

            lblStatus = new Label { Left = lx, Top = progressBar.Bottom + 4, Width = pl, Height = 20, Font = new Font("Microsoft YaHei", 8.5f), ForeColor = Color.FromArgb(150, 150, 150), TextAlign = ContentAlignment.MiddleCenter, Text = "就绪" };
            Controls.Add(lblStatus);

            hideTimer = new System.Windows.Forms.Timer { Interval = 2000 };
            // Only the progress bar and lblStatus are reset here; lblInfo keeps the success or
            // failure text from the last run.
            hideTimer.Tick += (s, e) =>
            {
                hideTimer.Stop();
                progressBar.Visible = false;
                progressBar.Value = 0;
                lblStatus.Text = "就绪";
                lblStatus.ForeColor = Color.FromArgb(150, 150, 150);
            };
        }

        private void BtnBrowseSource_Click(object sender, EventArgs e)
        {
            using (var f = new OpenFileDialog { Filter = "Word 文档 (*.docx)|*.docx", Title = "选择包含表格的 Word 文件" })
            {
                // The previous path seeds the dialog only while that file still exists on disk.
                if (!string.IsNullOrEmpty(txtSource.Text) && System.IO.File.Exists(txtSource.Text))
                    f.FileName = txtSource.Text;
                if (f.ShowDialog() == DialogResult.OK)
                {
                    txtSource.Text = f.FileName;
                    // A new source always replaces any output path chosen earlier. For example,
                    // C:\docs\report.docx yields C:\docs\report_表格.xlsx in the same folder.
                    txtOutput.Text = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(f.FileName),
                        System.IO.Path.GetFileNameWithoutExtension(f.FileName) + "_表格.xlsx");
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始提取";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            // Only the file name part of the current output seeds the dialog. Cancelling leaves
            // txtOutput unchanged.
            using (var f = new SaveFileDialog { Filter = "Excel 文件 (*.xlsx)|*.xlsx", Title = "选择 Excel 保存位置", FileName = System.IO.Path.GetFileName(txtOutput.Text) })
            {
                if (f.ShowDialog() == DialogResult.OK)
                    txtOutput.Text = f.FileName;
            }
        }

        /// <summary>
        /// An async void event handler. All control state is read into locals before Task.Run,
        /// because the worker must not touch WinForms controls; it sees only these locals and the
        /// two Progress objects.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // Validation runs before any UI change, so a rejected click leaves the form exactly as
            // it was.
            if (string.IsNullOrWhiteSpace(txtSource.Text) || !System.IO.File.Exists(txtSource.Text))
            {
                MessageBox.Show("请先选择有效的 .docx 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Only emptiness is checked here. A missing output folder is created later by
            // ExtractTables.
            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                MessageBox.Show("请选择 Excel 保存位置！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string srcPath = txtSource.Text;
            string outPath = txtOutput.Text;
            bool perSheet = rbPerSheet.Checked;
            bool cleanChars = chkCleanChars.Checked;
            bool convertNumber = chkConvertNumber.Checked;
            bool restoreMerge = chkRestoreMerge.Checked;

            progressBar.Value = 0;
            progressBar.Visible = true;
            // Stopping the timer prevents a tick still pending from the previous run from hiding
            // the bar in the middle of this one.
            hideTimer.Stop();
            SetLoadingState(true);

            int tableCount = 0;
            // Progress<T> captures the UI SynchronizationContext when it is constructed, so these
            // callbacks run on the UI thread. Both objects must be created here rather than inside
            // Task.Run.
            IProgress<int> progress = new Progress<int>(pct => progressBar.Value = pct);
            IProgress<string> statusProgress = new Progress<string>(msg => lblStatus.Text = msg);

            try
            {
                // tableCount is assigned inside the lambda and read only after the await
                // completes.
                await Task.Run(() =>
                {
                    tableCount = ExtractTables(srcPath, outPath, perSheet, cleanChars, convertNumber, restoreMerge, progress, statusProgress);
                });

                // Set explicitly because a document with no tables returns before any progress is
                // reported.
                progressBar.Value = 100;
                lblInfo.Text = $"✅ 完成！共提取 {tableCount} 个表格";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = "已保存 → " + outPath;
                lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
                hideTimer.Start();
            }
            catch (Exception ex)
            {
                lblInfo.Text = "❌ 提取失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                hideTimer.Start();
            }
            finally
            {
                // Runs on both paths, so the inputs are always re-enabled and the wait cursor
                // cleared.
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It starts a hidden Word instance, opens the document and counts
        /// its tables, returning 0 before Excel is started when there are none. Otherwise it builds
        /// a workbook table by table, saves it to outPath, and in finally closes and releases the
        /// workbook, Excel, the document and Word. The return value is doc.Tables.Count. Failures
        /// in individual cells are swallowed, but any other exception aborts the whole run.
        /// </summary>
        private int ExtractTables(string srcPath, string outPath, bool perSheet, bool cleanChars, bool convertNumber, bool restoreMerge,
            IProgress<int> progress, IProgress<string> statusProgress)
        {
            int totalTables = 0;
            Microsoft.Office.Interop.Word.Application wordApp = null;
            Microsoft.Office.Interop.Word.Document doc = null;
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbook wb = null;

            try
            {
                // 启动 Word
                wordApp = new Microsoft.Office.Interop.Word.Application();
                wordApp.Visible = false;
                // Suppressing alerts keeps the invisible Word instance from blocking on a dialog
                // that nobody can see.
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;

                doc = wordApp.Documents.Open(srcPath);
                totalTables = doc.Tables.Count;

                // This early return still passes through finally, which closes the document and
                // quits Word. wb and excelApp are still null at this point, so they are skipped.
                if (totalTables == 0) return 0;

                // 启动 Excel
                excelApp = new Microsoft.Office.Interop.Excel.Application();
                excelApp.Visible = false;
                excelApp.DisplayAlerts = false;
                wb = excelApp.Workbooks.Add();

                // 每表格一个 Sheet：先尽量删除默认 Sheet
                if (perSheet)
                {
                    // Deletes default sheets from the front. The loop ends at the first Delete
                    // that Excel rejects, and the empty catch lets extraction go on with whatever
                    // sheets remain.
                    try
                    {
                        while (wb.Sheets.Count > 0)
                        {
                            ((Microsoft.Office.Interop.Excel.Worksheet)wb.Sheets[1]).Delete();
                        }
                    }
                    catch { }
                }

                Microsoft.Office.Interop.Excel.Worksheet singleSheet = null;
                // In append mode, this is the number of Excel rows already used above the current
                // table.
                int appendRowOffset = 0; // 追加模式偏移

                for (int ti = 1; ti <= totalTables; ti++)
                {
                    statusProgress?.Report($"正在处理表格 {ti}/{totalTables}...");

                    Microsoft.Office.Interop.Word.Table tbl = null;
                    try
                    {
                        tbl = doc.Tables[ti];

                        Microsoft.Office.Interop.Excel.Worksheet ws;
                        if (perSheet)
                        {
                            // Each table gets a new sheet named 表格{ti}. The offset is reset so the
                            // table starts at row 1.
                            ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Sheets.Add();
                            ws.Name = $"表格{ti}";
                            appendRowOffset = 0;
                        }
                        else
                        {
                            if (singleSheet == null)
                            {
                                // Created lazily for the first table: the workbook's first
                                // existing sheet is reused and renamed, and every later table goes
                                // onto it.
                                singleSheet = (Microsoft.Office.Interop.Excel.Worksheet)wb.Sheets[1];
                                singleSheet.Name = "所有表格";
                                appendRowOffset = 0;
                            }
                            // 追加模式：表间空一行
                            if (ti > 1)
                                appendRowOffset++;
                            ws = singleSheet;
                        }

                        // 逐行读取 Word 表格内容，写入 Excel
                        int rows = tbl.Rows.Count;
                        // The table is walked as a full rows × cols grid. A position that does not
                        // exist in an irregular or merged row makes tbl.Cell throw, and the
                        // per-cell catch leaves that Excel cell blank.
                        int cols = tbl.Columns.Count;

                        for (int r = 1; r <= rows; r++)
                        {
                            for (int c = 1; c <= cols; c++)
                            {
                                Microsoft.Office.Interop.Word.Cell cell = null;
                                try
                                {
                                    cell = tbl.Cell(r, c);
                                    // Word returns cell text ending with the end-of-cell marker
                                    // "\r\a".
                                    string cellText = cell.Range.Text;

                                    if (cleanChars)
                                    {
                                        // 清洗：移除 Word 特殊控制字符
                                        cellText = cellText.Replace("\r\u0007", "").Trim();
                                        cellText = cellText.Replace("\r", " ").Replace("\u0007", " ");
                                    }

                                    // Example: with offset 4 and r = 1, the value is written to
                                    // Excel row 5 in the same column number as in Word.
                                    int excelRow = appendRowOffset + r;
                                    int excelCol = c;

                                    if (convertNumber && !string.IsNullOrWhiteSpace(cellText))
                                    {
                                        double num;
                                        // Number parsing is tried before date parsing and uses the
                                        // current culture. Under en-US, "1,234.5" becomes 1234.5,
                                        // and "007" is stored as 7.
                                        if (double.TryParse(cellText, out num))
                                        {
                                            ws.Cells[excelRow, excelCol] = num;
                                        }
                                        else if (DateTime.TryParse(cellText, out DateTime dt))
                                        {
                                            ws.Cells[excelRow, excelCol] = dt;
                                            ((dynamic)ws.Cells[excelRow, excelCol]).NumberFormat = "yyyy-mm-dd";
                                        }
                                        else
                                        {
                                            ws.Cells[excelRow, excelCol] = cellText;
                                        }
                                    }
                                    else
                                    {
                                        ws.Cells[excelRow, excelCol] = cellText;
                                    }
                                }
                                catch { }
                                finally
                                {
                                    // Each Word Cell COM wrapper is released as soon as it is
                                    // used, so references do not pile up over large tables.
                                    if (cell != null) Marshal.ReleaseComObject(cell);
                                }
                            }
                        }

                        // 合并单元格还原
                        if (restoreMerge)
                        {
                            try
                            {
                                // This call comes before the append-mode offset is advanced by
                                // rows, so merges use the same offset as the values just written.
                                // Merge failures are ignored and leave the values unmerged.
                                RestoreMerges(tbl, ws, appendRowOffset, cols);
                            }
                            catch { }
                        }

                        if (!perSheet)
                            appendRowOffset += rows;
                    }
                    finally
                    {
                        // Only the table reference is released here. An exception from doc.Tables
                        // or the sheet setup still propagates and aborts the run.
                        if (tbl != null) Marshal.ReleaseComObject(tbl);
                    }

                    // Whole-number percentage after each table. For 3 tables, the reports are 33,
                    // 66 and 100.
                    progress?.Report((int)((ti) * 100.0 / totalTables));
                }

                // 保存
                string saveDir = System.IO.Path.GetDirectoryName(outPath);
                // GetDirectoryName returns an empty string for a bare file name, in which case no
                // folder is created.
                if (!string.IsNullOrEmpty(saveDir) && !System.IO.Directory.Exists(saveDir))
                    System.IO.Directory.CreateDirectory(saveDir);

                wb.SaveAs(outPath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            finally
            {
                // Runs on success and on exception. The workbook is closed without saving again,
                // then Excel quits, then the Word document is closed and Word quits, each COM
                // object being released after its close.
                if (wb != null)
                {
                    wb.Close(false, Type.Missing, Type.Missing);
                    Marshal.ReleaseComObject(wb);
                }
                if (excelApp != null)
                {
                    excelApp.Quit();
                    Marshal.ReleaseComObject(excelApp);
                }
                if (doc != null)
                {
                    doc.Close(Type.Missing, Type.Missing, Type.Missing);
                    Marshal.ReleaseComObject(doc);
                }
                if (wordApp != null)
                {
                    wordApp.Quit(Type.Missing, Type.Missing, Type.Missing);
                    Marshal.ReleaseComObject(wordApp);
                }
            }

            return totalTables;
        }

        /// <summary>
        /// Merges horizontal runs within a single Word row onto the matching Excel row. Starting at
        /// column c, a run continues while each next cell's Range.Cells.Count is greater than 1.
        /// Example: columns 2 and 3 report 2 and column 4 reports 1, so Excel cells (rowOffset+r,
        /// 2) to (rowOffset+r, 3) are merged and the scan resumes at column 4. Only runs spanning
        /// at least two columns are merged.
        /// </summary>
        private void RestoreMerges(Microsoft.Office.Interop.Word.Table table,
            Microsoft.Office.Interop.Excel.Worksheet sheet, int rowOffset, int colCount)
        {
            int rows = table.Rows.Count;
            for (int r = 1; r <= rows; r++)
            {
                for (int c = 1; c <= colCount; c++)
                {
                    Microsoft.Office.Interop.Word.Cell cell = null;
                    try
                    {
                        cell = table.Cell(r, c);
                        // A cell standing alone normally reports 1 here, which skips all merge
                        // work for that cell.
                        int rowSpan = cell.Range.Cells.Count;
                        if (rowSpan > 1)
                        {
                            // 找到合并的结束列
                            try
                            {
                                int startC = c;
                                int endC = c;
                                for (int ec = c + 1; ec <= colCount; ec++)
                                {
                                    Microsoft.Office.Interop.Word.Cell nextCell = null;
                                    try
                                    {
                                        // A neighbour that cannot be fetched throws, and that ends
                                        // the run the same way as an unmerged neighbour does.
                                        nextCell = table.Cell(r, ec);
                                        if (nextCell.Range.Cells.Count > 1)
                                            endC = ec;
                                        else
                                            break;
                                    }
                                    catch { break; }
                                    finally { if (nextCell != null) Marshal.ReleaseComObject(nextCell); }
                                }

                                if (endC > startC)
                                {
                                    Microsoft.Office.Interop.Excel.Range mergeRange = sheet.Range[
                                        sheet.Cells[rowOffset + r, startC],
                                        sheet.Cells[rowOffset + r, endC]];
                                    mergeRange.Merge();
                                    Marshal.ReleaseComObject(mergeRange);
                                    // The for loop's c++ then moves past the merged block, so
                                    // those columns are not scanned again.
                                    c = endC; // 跳过已合并列
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                    finally
                    {
                        if (cell != null) Marshal.ReleaseComObject(cell);
                    }
                }
            }
        }

        /// <summary>
        /// Called with true just before the worker starts and with false in the execute handler's
        /// finally. The path text boxes are read-only, so they are not toggled here.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            btnBrowseSource.Enabled = !loading;
            btnBrowseOutput.Enabled = !loading;
            btnExecute.Enabled = !loading;
            rbPerSheet.Enabled = !loading;
            rbAppendSheet.Enabled = !loading;
            chkCleanChars.Enabled = !loading;
            chkConvertNumber.Enabled = !loading;
            chkRestoreMerge.Enabled = !loading;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Disposes the components container only when it exists; the base Dispose handles the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
