/*
 * A WinForms control that converts a chosen spreadsheet or CSV file into another format and writes
 * the results next to the source file. The user picks a file and a mode. The start handler checks
 * that the file exists, runs the converter that matches the mode text, and appends each output
 * path and then a done or error line to the log box. The Excel-reading converters open the
 * workbook through OpenWorkbook, walk each sheet's rows and cells, and take each cell's text from
 * CellText.Of. The CSV import picks an encoding, rejoins quoted fields that span lines through
 * SplitCsvLine, and writes a single .xlsx sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NPOI.SS.UserModel;

//==================================================
// 功能二：Excel 格式互转
//==================================================
namespace SeldaRen
{
    public class UcExcelConvert : UserControl
    {
        /// <summary>
        /// Read-only, so only BtnChoose_Click fills it; BtnStart_Click reads the path from here.
        /// </summary>
        private TextBox txtFile;
        private Button btnChoose;
        /// <summary>
        /// DropDownList style keeps Text equal to one of the item strings, which BtnStart_Click
        /// compares word for word.
        /// </summary>
        private ComboBox cmbMode;
        private Button btnStart;
        /// <summary>
        /// Reset at the start of each run and only appended to after that.
        /// </summary>
        private TextBox txtLog;

        public UcExcelConvert()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.FromArgb(248, 248, 248);

            Panel panelTitle = new Panel(); panelTitle.Dock = DockStyle.Top; panelTitle.Height = 50; panelTitle.BackColor = Color.FromArgb(16, 124, 65);
            Label lblTitle = new Label { Text = "🔄 Excel 格式互转", ForeColor = Color.White, Font = new Font("Microsoft YaHei", 13, FontStyle.Bold), AutoSize = true, Location = new Point(15, 12) };
            panelTitle.Controls.Add(lblTitle);

            Panel panelForm = new Panel(); panelForm.Dock = DockStyle.Top; panelForm.Height = 100; panelForm.BackColor = Color.FromArgb(245, 250, 245);
            Label lb1 = new Label { Text = "文件：", Location = new Point(15, 18), AutoSize = true };
            txtFile = new TextBox { Location = new Point(65, 15), Width = 300, ReadOnly = true };
            btnChoose = new Button { Text = "选择文件", Location = new Point(375, 13), Size = new Size(80, 25) };
            btnChoose.Click += BtnChoose_Click;

            Label lb2 = new Label { Text = "模式：", Location = new Point(15, 50), AutoSize = true };
            cmbMode = new ComboBox { Location = new Point(65, 47), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbMode.Items.Add("Excel → CSV（多Sheet分别输出）");
            cmbMode.Items.Add("Excel → JSON");
            cmbMode.Items.Add("Excel → TSV");
            cmbMode.Items.Add("CSV → Excel");
            cmbMode.Items.Add("拆分工作表（多Excel）");
            cmbMode.SelectedIndex = 0;

            panelForm.Controls.Add(lb1); panelForm.Controls.Add(txtFile); panelForm.Controls.Add(btnChoose);
            panelForm.Controls.Add(lb2); panelForm.Controls.Add(cmbMode);

            btnStart = new Button { Text = "▶ 开始转换", Dock = DockStyle.Top, Height = 40, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft YaHei", 10, FontStyle.Bold) };
            btnStart.FlatAppearance.BorderSize = 0;
            btnStart.Click += BtnStart_Click;

            txtLog = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.FromArgb(250,250,250), Font = new Font("Consolas", 9), BorderStyle = BorderStyle.FixedSingle };

            // Docked controls are laid out from the last one added, so adding the Fill log first
            // and the title last stacks title, form panel and start button from the top, with the
            // log filling the rest.
            this.Controls.Add(txtLog); this.Controls.Add(btnStart); this.Controls.Add(panelForm); this.Controls.Add(panelTitle);
        }

        private void BtnChoose_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel/CSV文件|*.xls;*.xlsx;*.csv|所有文件|*.*";
            // Cancelling the dialog leaves any earlier path in place.
            if (ofd.ShowDialog() == DialogResult.OK) txtFile.Text = ofd.FileName;
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtFile.Text) || !System.IO.File.Exists(txtFile.Text)) { MessageBox.Show("请先选择有效文件"); return; }
            try
            {
                string file = txtFile.Text;
                string dir = Path.GetDirectoryName(file);
                string name = Path.GetFileNameWithoutExtension(file);
                txtLog.Text = "开始处理：" + file + "\r\n";

                // Cases match the item strings exactly; if an item's text changes without its
                // case, no converter runs and the log still says done.
                switch (cmbMode.Text)
                {
                    case "Excel → CSV（多Sheet分别输出）": ConvertExcelToCsv(file, dir, name); break;
                    case "Excel → JSON": ConvertExcelToJson(file, dir, name); break;
                    case "Excel → TSV": ConvertExcelToTsv(file, dir, name); break;
                    case "CSV → Excel": ConvertCsvToExcel(file, dir, name); break;
                    case "拆分工作表（多Excel）": SplitSheets(file, dir, name); break;
                }
                // Reached only when the converter returns normally; on an exception, files already
                // written for earlier sheets stay on disk.
                txtLog.Text += "\r\n✅ 完成！";
            }
            catch (Exception ex) { txtLog.Text += "\r\n❌ 错误：" + ex.Message; }
        }

        // ==================== Excel → CSV（多Sheet分别输出，UTF-8） ====================
        private void ConvertExcelToCsv(string path, string dir, string name)
        {
            // Every sheet gets its own file, named source name, underscore, sheet name, in the
            // source folder.
            IWorkbook wb = OpenWorkbook(path);
            for (int s = 0; s < wb.NumberOfSheets; s++)
            {
                ISheet sheet = wb.GetSheetAt(s);
                string csvPath = Path.Combine(dir, name + "_" + sheet.SheetName + ".csv");
                // append is false, so an existing file is overwritten; Encoding.UTF8 writes a byte
                // order mark first.
                using (StreamWriter sw = new StreamWriter(csvPath, false, Encoding.UTF8))
                {
                    // LastRowNum is the index of the last row, hence <=. Rows never created come
                    // back null and are skipped, so a sheet with only rows 0 and 3 yields two
                    // lines, not four.
                    for (int r = 0; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        if (row == null) continue;
                        // Missing cells inside the row's range are written as empty fields, so
                        // column positions stay aligned. A value holding a comma, quote or line
                        // break is quoted by CsvField, so it stays one field.
                        for (int c = 0; c < row.LastCellNum; c++)
                        {
                            sw.Write(CsvField(CellText.Of(row.GetCell(c)) ?? ""));
                            // A separator goes between fields only, never after the last one.
                            if (c < row.LastCellNum - 1) sw.Write(",");
                        }
                        sw.WriteLine();
                    }
                }
                txtLog.Text += "\r\n📄 " + csvPath;
            }
        }

        // ==================== Excel → JSON（UTF-8） ====================
        private void ConvertExcelToJson(string path, string dir, string name)
        {
            IWorkbook wb = OpenWorkbook(path);
            // The whole document is built in memory: one object keyed by sheet name, each row an
            // array of strings.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("{");
            for (int s = 0; s < wb.NumberOfSheets; s++)
            {
                ISheet sheet = wb.GetSheetAt(s);
                sb.AppendLine("  \"" + sheet.SheetName + "\": [");
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row == null) continue;
                    sb.Append("    [");
                    for (int c = 0; c < row.LastCellNum; c++)
                    {
                        // Every cell becomes a JSON string, numbers included.
                        sb.Append("\"" + EscapeJson(CellText.Of(row.GetCell(c)) ?? "") + "\"");
                        if (c < row.LastCellNum - 1) sb.Append(",");
                    }
                    sb.Append("]");
                    if (r < sheet.LastRowNum) sb.Append(",");
                    sb.AppendLine();
                }
                sb.Append("  ]");
                if (s < wb.NumberOfSheets - 1) sb.Append(",");
                sb.AppendLine();
            }
            sb.AppendLine("}");
            string jsonPath = Path.Combine(dir, name + ".json");
            // All sheets go into one file, source name plus .json.
            File.WriteAllText(jsonPath, sb.ToString(), Encoding.UTF8);
            txtLog.Text += "\r\n📄 " + jsonPath;
        }

        // ==================== Excel → TSV（制表符分隔） ====================
        private void ConvertExcelToTsv(string path, string dir, string name)
        {
            IWorkbook wb = OpenWorkbook(path);
            for (int s = 0; s < wb.NumberOfSheets; s++)
            {
                ISheet sheet = wb.GetSheetAt(s);
                string tsvPath = Path.Combine(dir, name + "_" + sheet.SheetName + ".tsv");
                using (StreamWriter sw = new StreamWriter(tsvPath, false, Encoding.UTF8))
                {
                    for (int r = 0; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        if (row == null) continue;
                        for (int c = 0; c < row.LastCellNum; c++)
                        {
                            // Values are written unquoted, one tab between fields.
                            sw.Write(CellText.Of(row.GetCell(c)) ?? "");
                            if (c < row.LastCellNum - 1) sw.Write("\t");
                        }
                        sw.WriteLine();
                    }
                }
                txtLog.Text += "\r\n📄 " + tsvPath;
            }
        }

        // ==================== 拆分工作表（多Excel） ====================
        private void SplitSheets(string path, string dir, string name)
        {
            IWorkbook wb = OpenWorkbook(path);
            for (int s = 0; s < wb.NumberOfSheets; s++)
            {
                ISheet sheet = wb.GetSheetAt(s);
                // The copy keeps the source format: .xlsx gives .xlsx, anything else gives .xls.
                bool isXlsx = path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase);
                IWorkbook newWb = isXlsx ? (IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
                ISheet newSheet = newWb.CreateSheet(sheet.SheetName);
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row == null) continue;
                    // The new row keeps the source row index, so blank rows in the source stay as
                    // gaps. Cell values are copied as display text only (a formula as its result),
                    // with no styles, formulas or numeric types.
                    IRow nr = newSheet.CreateRow(r);
                    // LastCellNum is one past the last cell index, so c covers each position up to
                    // the last cell, and missing cells become empty text cells.
                    for (int c = 0; c < row.LastCellNum; c++) nr.CreateCell(c).SetCellValue(CellText.Of(row.GetCell(c)) ?? "");
                }
                string fp = Path.Combine(dir, name + "_" + sheet.SheetName + (isXlsx ? ".xlsx" : ".xls"));
                using (FileStream fs = new FileStream(fp, FileMode.Create, FileAccess.Write)) { newWb.Write(fs); }
                txtLog.Text += "\r\n📄 " + fp;
            }
        }

        // ==================== CSV → Excel（识别编码） ====================
        private void ConvertCsvToExcel(string path, string dir, string name)
        {
            // 识别编码：先读取字节判断
            Encoding enc = DetectCsvEncoding(path);
            // ReadAllLines also splits at line breaks inside quoted fields; the loop below rejoins
            // them.
            string[] lines = File.ReadAllLines(path, enc);
            NPOI.XSSF.UserModel.XSSFWorkbook wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            ISheet sheet = wb.CreateSheet("Sheet1");
            // r counts written rows and l counts input lines, so l moves ahead of r whenever a
            // record spans several lines.
            for (int r = 0, l = 0; l < lines.Length; r++, l++)
            {
                IRow row = sheet.CreateRow(r);
                // A quoted field may hold a line break, so while a quoted field is still open at
                // the end of the line the next line belongs to it. An empty line gives a single
                // empty cell.
                string line = lines[l];
                // Example: lines a,"x and y",b. The first split leaves open true, so they are
                // rejoined as a,"x, newline, y",b, which gives a, x-newline-y and b on row 0, with
                // l ending at 1.
                List<string> cols = SplitCsvLine(line, out bool open);
                while (open && l + 1 < lines.Length) cols = SplitCsvLine(line += "\n" + lines[++l], out open);
                // Cells are all stored as text; numeric-looking values are not typed as numbers.
                for (int c = 0; c < cols.Count; c++) row.CreateCell(c).SetCellValue(cols[c]);
            }
            // The output is always .xlsx, named after the source.
            string outPath = Path.Combine(dir, name + ".xlsx");
            using (FileStream fs = new FileStream(outPath, FileMode.Create, FileAccess.Write)) { wb.Write(fs); }
            txtLog.Text += "\r\n📄 " + outPath + "（编码：" + enc.BodyName + "）";
        }

        // ==================== 辅助方法 ====================
        private IWorkbook OpenWorkbook(string path)
        {
            // The workbook is built while the stream is open, and the stream is closed on return.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // Only the .xlsx extension selects the XML reader; every other extension is read
                // as the older binary format.
                if (path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)) return new NPOI.XSSF.UserModel.XSSFWorkbook(fs);
                else return new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
            }
        }

        private Encoding DetectCsvEncoding(string path)
        {
            // Only the first three bytes are read for the byte order mark check.
            byte[] bom = new byte[3];
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                fs.Read(bom, 0, 3);
            }
            // UTF-8 BOM
            if (bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) return Encoding.UTF8;
            // 尝试 UTF-8 解码是否出现乱码
            try
            {
                byte[] content = File.ReadAllBytes(path);
                // The decoder is set to throw on invalid bytes and its result is thrown away; it
                // only tests whether the whole file is valid UTF-8. Plain ASCII passes and is read
                // as UTF-8.
                new UTF8Encoding(false, true).GetString(content);
                return Encoding.UTF8; // 大部分情况
            }
            catch { return Encoding.GetEncoding("GB2312"); }
        }

        // Standard CSV quoting: a field holding a comma, quote or line break goes in double quotes
        // with its quotes doubled, so a"b,c becomes "a""b,c".
        private string CsvField(string s)
        {
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        // Splits a CSV record on commas outside double quotes and undoes the quoting CsvField adds.
        // A quote opens a quoted field only at the field's start; elsewhere it is kept as text.
        // open tells whether the record ends inside a quoted field.
        private List<string> SplitCsvLine(string line, out bool open)
        {
            List<string> cols = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                // Example: "a""b,c",d. The opening quote starts a quoted field, the doubled quote
                // adds one quote, the comma inside quotes stays text, and the next quote closes.
                // The result is a"b,c and d.
                if (quoted && line[i] == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                else if (quoted && line[i] == '"') quoted = false;
                else if (!quoted && line[i] == '"' && field.Length == 0) quoted = true;
                else if (!quoted && line[i] == ',') { cols.Add(field.ToString()); field.Clear(); }
                else field.Append(line[i]);
            }
            // The last field is added after the loop, so a,b with a trailing comma gives a, b and
            // an empty field, and an empty line gives one empty field.
            cols.Add(field.ToString());
            open = quoted;
            return cols;
        }

        private string EscapeJson(string s)
        {
            // Backslashes are doubled first, so the backslashes added for quotes and line breaks
            // are not doubled again.
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
        }
    }
}
