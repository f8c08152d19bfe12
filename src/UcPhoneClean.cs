/*
 * Reads the first sheet of an .xlsx or .xls workbook, checks, cleans and masks the phone numbers
 * in one chosen column, previews the outcome and writes it to a new .xlsx. Browsing loads the
 * header row into the column combo. Processing reads the file again and runs each data row through
 * IsValidPhone and MaskPhone into a five-column DataTable kept in _previewTable, which is bound to
 * the grid and summed up in the stats label. Export writes _previewTable and is enabled only after
 * a run yields rows. The checkboxes are read only during processing, so changing them takes effect
 * on the next run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    public class UcPhoneClean : UserControl
    {
        #region 控件声明
        private TextBox txtFile;
        private ComboBox cmbCol;
        private CheckBox chkClean;
        private CheckBox chkMask;
        private CheckBox chkMark;
        private CheckBox chkDedup;
        private DataGridView dgvPreview;
        private Label lblStats;
        private Button btnExport;
        #endregion

        #region 字段
        /// <summary>
        /// Set only by browsing; empty means no file has been chosen, which BtnProcess_Click
        /// rejects. The export file name is also built from it.
        /// </summary>
        private string _sourceFilePath = string.Empty;
        /// <summary>
        /// Result of the last successful processing run, null before the first one; export writes
        /// it as it stands.
        /// </summary>
        private DataTable _previewTable;
        #endregion

        public UcPhoneClean()
        {
            InitUI();
        }

        private void InitUI()
        {
            // Children sit at fixed coordinates, so filling the parent does not reflow them.
            this.Dock = DockStyle.Fill;

            // 1. 选择Excel文件
            var lbl1 = new Label { Text = "1. 选择Excel文件", Location = new Point(12, 15), AutoSize = true, Parent = this };
            // Read-only so the path can change only through the browse dialog, keeping this text
            // and _sourceFilePath in step.
            txtFile = new TextBox { Location = new Point(12, 38), Width = 350, ReadOnly = true, Parent = this };
            var btnBrowse = new Button { Text = "浏览...", Location = new Point(375, 36), Width = 75, Parent = this };
            btnBrowse.Click += BtnBrowse_Click;

            // 2. 选择列
            var lbl2 = new Label { Text = "2. 请选择手机号所在列 ↓", Location = new Point(12, 70), AutoSize = true, Parent = this };
            // DropDownList allows only header entries, and the selected index is used directly as
            // the cell index, so entries must stay in header cell order.
            cmbCol = new ComboBox { Location = new Point(12, 93), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, Parent = this };

            // 3. 功能选项
            chkClean = new CheckBox { Text = "输出清洗后号码（格式化+校验）", Location = new Point(12, 130), AutoSize = true, Checked = true, Parent = this };
            chkMask = new CheckBox { Text = "输出脱敏号码（138****5678）", Location = new Point(12, 155), AutoSize = true, Checked = true, Parent = this };
            chkMark = new CheckBox { Text = "标记异常行", Location = new Point(12, 180), AutoSize = true, Checked = true, Parent = this };
            chkDedup = new CheckBox { Text = "去除重复号码（保留首次出现）", Location = new Point(12, 205), AutoSize = true, Parent = this };

            // 开始处理按钮
            var btnProcess = new Button { Text = "开始处理", Location = new Point(12, 240), Width = 100, Height = 35, Parent = this };
            btnProcess.Click += BtnProcess_Click;

            // 4. 预览区域
            dgvPreview = new DataGridView
            {
                Location = new Point(12, 290),
                Width = 720,
                Height = 280,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White,
                Parent = this
            };
            // Rows exist only once binding completes, so row colouring is done in this handler.
            dgvPreview.DataBindingComplete += DgvPreview_DataBindingComplete;

            // 统计信息
            lblStats = new Label { Text = "", Location = new Point(12, 580), AutoSize = true, ForeColor = Color.Gray, Parent = this };

            // 导出按钮
            btnExport = new Button { Text = "导出Excel", Location = new Point(650, 575), Width = 100, Height = 30, Enabled = false, Parent = this };
            // Starts disabled; BtnProcess_Click enables it once a run produces rows.
            btnExport.Click += BtnExport_Click;
        }

        #region 文件选择与列加载

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = "Excel文件|*.xlsx;*.xls",
                Title = "选择Excel文件"
            };
            // On cancel the previous file and columns stay as they were.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                _sourceFilePath = ofd.FileName;
                txtFile.Text = _sourceFilePath;
                LoadColumns(_sourceFilePath);
            }
        }

        private void LoadColumns(string filePath)
        {
            try
            {
                // Cleared first so columns from a previous file do not linger, and the index is
                // reset so a column must be chosen again.
                cmbCol.Items.Clear();
                cmbCol.SelectedIndex = -1;

                IWorkbook wb;
                // FileShare.ReadWrite lets the file be read while another program has it open for
                // writing.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Any-case .xlsx goes to XSSF and every other extension to the binary HSSF
                    // reader; the workbook is used after the stream closes, which relies on the
                    // constructor reading the whole file.
                    if (Path.GetExtension(filePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                        wb = new XSSFWorkbook(fs, false);
                    else
                        wb = new HSSFWorkbook(fs);
                }
                ISheet sheet = wb.GetSheetAt(0);
                IRow headerRow = sheet.GetRow(0);

                if (headerRow != null)
                {
                    // LastCellNum is one past the last cell index, so the loop covers every header
                    // position. Missing or blank cells get a name such as 列3 for i = 2, so each
                    // index keeps an entry and combo positions match column positions.
                    for (int i = 0; i < headerRow.LastCellNum; i++)
                    {
                        ICell cell = headerRow.GetCell(i);
                        string colName = cell != null ? cell.ToString().Trim() : $"列{i + 1}";
                        if (string.IsNullOrEmpty(colName))
                            colName = $"列{i + 1}";
                        cmbCol.Items.Add(colName);
                    }
                }

                wb.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"读取文件列失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region 核心处理逻辑

        private void BtnProcess_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_sourceFilePath))
            {
                MessageBox.Show("请先选择Excel文件", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (cmbCol.SelectedIndex < 0)
            {
                MessageBox.Show("请先选择手机号所在列", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // Re-reads the file from disk, so edits made to the workbook after browsing are
                // picked up.
                _previewTable = ProcessFile(_sourceFilePath, cmbCol.SelectedIndex);
                dgvPreview.DataSource = _previewTable;

                int total = _previewTable.Rows.Count;
                // Only ✓ rows count as normal; empty rows, skipped duplicates and blanked statuses
                // all count as abnormal. Example: 10 rows with 7 ✓, 2 ❌ and 1 ⚠ give 正常 7 and 异常
                // 3.
                int valid = _previewTable.AsEnumerable().Count(r => r["状态"].ToString().Contains("✓"));
                int abnormal = total - valid;
                lblStats.Text = $"总计: {total} 条   正常: {valid}   异常: {abnormal}";
                // A sheet holding only a header yields zero rows and leaves export disabled.
                btnExport.Enabled = total > 0;
            }
            catch (Exception ex)
            {
                // On failure the previous table, grid and stats stay as they were.
                MessageBox.Show($"处理失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DgvPreview_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Guards against a bound source that has no 状态 column.
            if (!dgvPreview.Columns.Contains("状态")) return;

            foreach (DataGridViewRow row in dgvPreview.Rows)
            {
                // Rows with a blank status, as when marking is off, match no branch and keep the
                // default colour.
                var statusVal = row.Cells["状态"]?.Value?.ToString() ?? "";
                if (statusVal.Contains("✓"))
                    row.DefaultCellStyle.BackColor = Color.FromArgb(240, 255, 240);   // 浅绿
                else if (statusVal.Contains("❌"))
                    row.DefaultCellStyle.BackColor = Color.FromArgb(255, 240, 240);   // 浅红
                else if (statusVal.Contains("⚠"))
                    row.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 230);   // 浅黄
            }
        }

        private DataTable ProcessFile(string filePath, int colIndex)
        {
            DataTable result = new DataTable();
            // The Rows.Add calls below pass values by position in this column order, and export
            // writes the columns in the same order.
            result.Columns.Add("行号", typeof(int));
            result.Columns.Add("原始号码", typeof(string));
            result.Columns.Add("清洗后号码", typeof(string));
            result.Columns.Add("脱敏号码", typeof(string));
            result.Columns.Add("状态", typeof(string));

            IWorkbook workbook;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (Path.GetExtension(filePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                    workbook = new XSSFWorkbook(fs, false);
                else
                    workbook = new HSSFWorkbook(fs);
            }

            ISheet sheet = workbook.GetSheetAt(0);
            // Row 0 is the header, so data starts at index 1.
            int startRow = 1;
            // LastRowNum is the zero-based index of the last row, so adding 1 gives an exclusive
            // bound. A header-only sheet gives rowCount 1 and the loop does not run.
            int rowCount = sheet.LastRowNum + 1;

            // Holds cleaned numbers already accepted. Numbers are added only while dedup is on and
            // only for valid rows, so the first occurrence is kept.
            HashSet<string> seen = new HashSet<string>();

            for (int i = startRow; i < rowCount; i++)
            {
                IRow row = sheet.GetRow(i);
                // Rows with nothing stored come back null and are listed rather than skipped, so
                // every sheet row has a result row.
                if (row == null)
                {
                    result.Rows.Add(i + 1, "(空行)", "", "", chkMark.Checked ? "❌ 空行" : "");
                    continue;
                }

                ICell cell = row.GetCell(colIndex);
                // A null from CellText.Of becomes an empty string.
                string rawStr = CellText.Of(cell)?.Trim() ?? string.Empty;

                string cleanPhone, status;
                // Runs before the emptiness check, and for empty input its output is overwritten
                // below.
                bool isValid = IsValidPhone(rawStr, out cleanPhone);
                if (string.IsNullOrEmpty(rawStr))
                {
                    status = "❌ 空值";
                    cleanPhone = string.Empty;
                }
                else if (!isValid)
                {
                    // The codes give the failure reason. A wrong first or second digit leaves the
                    // code empty, which falls to the default 号段错误.
                    switch (cleanPhone)
                    {
                        case "EMPTY":
                            status = "❌ 空值";
                            break;
                        case "TOO_SHORT":
                            status = "❌ 位数不足";
                            break;
                        case "TOO_LONG":
                            status = "❌ 位数过多";
                            break;
                        default:
                            status = "❌ 号段错误";
                            break;
                    }
                    // Cleared so invalid rows carry neither a cleaned nor a masked number.
                    cleanPhone = string.Empty;
                }
                else
                {
                    if (chkDedup.Checked)
                    {
                        // Example: 138-1234-5678 in row 2 and +86 13812345678 in row 5 both clean
                        // to 13812345678, so with dedup on row 5 is marked ⚠ and left blank.
                        if (seen.Contains(cleanPhone))
                        {
                            status = "⚠ 重复（已跳过）";
                            cleanPhone = string.Empty;
                        }
                        else
                        {
                            seen.Add(cleanPhone);
                            status = "✓ 正常";
                        }
                    }
                    else
                    {
                        status = "✓ 正常";
                    }
                }

                // Masking depends only on the cleaned value, not on the clean checkbox, so the
                // masked column can be filled while the cleaned column is blank.
                string maskedPhone = (!string.IsNullOrEmpty(cleanPhone) && chkMask.Checked) ? MaskPhone(cleanPhone) : string.Empty;
                // With 标记异常行 unticked, ❌ and ⚠ rows get no status, so they are neither
                // marked nor coloured; they still count as abnormal, being not ✓.
                if (!chkMark.Checked && !status.Contains("✓")) status = string.Empty;

                // i + 1 converts the zero-based sheet index into the row number Excel displays.
                // For example, the first data row, i = 1, is shown as row 2.
                // With 输出清洗后号码 unticked, the cleaned column stays empty, as the masked one does.
                result.Rows.Add(i + 1, rawStr, chkClean.Checked ? cleanPhone : string.Empty, maskedPhone, status);
            }

            // The workbook is closed only on this normal path.
            workbook.Close();
            return result;
        }

        #endregion

        #region 手机号校验与处理

        /// <summary>
        /// 校验并清洗手机号：
        /// - 去除空格、横杠等符号
        /// - 处理 +86 和 86 前缀
        /// - 校验11位数字且以1开头、第二位3-9
        /// </summary>
        public static bool IsValidPhone(string input, out string result)
        {
            // Stays empty for the digit-rule failures below, which ProcessFile reports through its
            // default case.
            result = string.Empty;
            if (string.IsNullOrWhiteSpace(input))
            {
                // EMPTY signals null or whitespace-only input.
                result = "EMPTY";
                return false;
            }

            // 去除前后空格
            string trimmed = input.Trim();

            // 去除所有非数字字符（空格、横杠、括号、点等）
            string cleaned = Regex.Replace(trimmed, @"[^\d]", "");

            // 处理国际号码前缀
            // +86 开头的情况：去掉+号后剩下的 86，但不能误删真实号码中的 86 数字
            if (trimmed.StartsWith("+86") || trimmed.StartsWith("86"))
            {
                // 先检查清洗后的字符串是否恰好以 86 开头且总长度为 13（86+11=13）
                if (cleaned.StartsWith("86") && cleaned.Length == 13)
                {
                    // Example: "+86 138 1234 5678" cleans to "8613812345678", which is 13 digits,
                    // so it becomes "13812345678". An 86-prefixed input of any other length is
                    // kept whole and is then judged by the length checks.
                    cleaned = cleaned.Substring(2);
                }
            }

            // 校验规则
            if (cleaned.Length < 11)
            {
                // Length is checked before the digit rules, so a short number with a wrong first
                // digit is reported as too short.
                result = "TOO_SHORT";
                return false;
            }
            if (cleaned.Length > 11)
            {
                result = "TOO_LONG";
                return false;
            }
            // Example: "23812345678" has 11 digits but starts with 2, so this returns false with
            // an empty result.
            if (cleaned[0] != '1')
            {
                return false; // 号段错误
            }
            char second = cleaned[1];
            // Example: "12345678901" fails here because its second digit is 2.
            if (!"3456789".Contains(second))
            {
                return false; // 号段错误
            }

            // Only this path puts a number in result; on failure it holds a code or stays empty.
            result = cleaned;
            return true;
        }

        /// <summary>
        /// 脱敏手机号：11位 → 前3后4中间****
        /// </summary>
        public static string MaskPhone(string phone)
        {
            // Any value that is not 11 characters comes back unchanged, and a null input comes
            // back as null.
            if (string.IsNullOrEmpty(phone) || phone.Length != 11)
                return phone;
            // Example: "13812345678" becomes "138" + "****" + "5678"; Substring(7, 4) takes
            // indices 7 to 10.
            return phone.Substring(0, 3) + "****" + phone.Substring(7, 4);
        }

        #endregion

        #region 导出

        private void BtnExport_Click(object sender, EventArgs e)
        {
            // Guards against export running with no processed table, or with a table that has no
            // rows.
            if (_previewTable == null || _previewTable.Rows.Count == 0)
            {
                MessageBox.Show("没有数据可导出", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The suggested name combines the source file name, without its extension, and the
            // current time down to the second.
            var sfd = new SaveFileDialog
            {
                Filter = "Excel文件|*.xlsx",
                FileName = $"手机号清洗_{Path.GetFileNameWithoutExtension(_sourceFilePath)}_{DateTime.Now:yyyyMMddHHmmss}.xlsx",
                Title = "保存导出文件"
            };

            // Cancelling returns without creating a file.
            if (sfd.ShowDialog() != DialogResult.OK) return;

            try
            {
                // Always writes .xlsx, whatever the format of the source.
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("清洗结果");

                // 写表头
                IRow headerRow = sheet.CreateRow(0);
                for (int c = 0; c < _previewTable.Columns.Count; c++)
                {
                    // Headers come from the DataTable column names, so the exported headers match
                    // the preview.
                    headerRow.CreateCell(c).SetCellValue(_previewTable.Columns[c].ColumnName);
                }

                // 写数据
                for (int r = 0; r < _previewTable.Rows.Count; r++)
                {
                    // r + 1 because row 0 holds the headers.
                    IRow dataRow = sheet.CreateRow(r + 1);
                    for (int c = 0; c < _previewTable.Columns.Count; c++)
                    {
                        // Each value, 行号 included, is written as text, so row numbers become
                        // string cells rather than numbers.
                        dataRow.CreateCell(c).SetCellValue(_previewTable.Rows[r][c]?.ToString() ?? "");
                    }
                }

                // 自动列宽
                for (int c = 0; c < _previewTable.Columns.Count; c++)
                {
                    // Runs after the data is written, because auto-size measures the cell
                    // contents.
                    sheet.AutoSizeColumn(c);
                }

                // FileMode.Create overwrites an existing file at the chosen path.
                using (FileStream fs = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs, false);
                }
                workbook.Close();

                MessageBox.Show($"导出成功！共 {_previewTable.Rows.Count} 条数据。", "完成",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                // 询问是否打开文件夹
                if (MessageBox.Show("是否打开文件所在文件夹？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // /select opens the folder with the file highlighted; the quotes keep a path
                    // with spaces as one argument.
                    Process.Start("explorer.exe", $"/select,\"{sfd.FileName}\"");
                }
            }
            catch (Exception ex)
            {
                // A failure while launching Explorer also lands here, after the success message
                // has already been shown.
                MessageBox.Show($"导出失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
    }
}
