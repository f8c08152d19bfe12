/*
 * Splits one Excel sheet into several .xlsx files, one per distinct value of a chosen column.
 * Choosing a file reads its first sheet on a worker thread into _sourceTable and fills the column
 * list. Previewing groups the rows by that column into _splitPreview and shows counts and file
 * names, and splitting writes one workbook per group into the folder in txtFolder. The steps must
 * run in that order: each new file clears _hasPreviewed, only a preview sets it, and the split
 * will not start without it. SetLoadingState locks the buttons while a worker task runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    public class UcSplitFile : UserControl
    {
        /// <summary>
        /// The whole first sheet as strings, one column per header cell; null until a file loads
        /// and again after a failed load, which is what BtnPreview_Click checks.
        /// </summary>
        private DataTable _sourceTable;
        private Label lblInfo;
        private Label lblDesc;
        private Label lblStatus;
        private Label lblLoading;
        private DataGridView dgvPreview;
        private Button btnSelect;
        private Button btnPreview;
        private Button btnSplit;
        private Button btnChooseFolder;
        private ProgressBar progressBar;
        private ComboBox cboSplitColumn;
        private TextBox txtFolder;
        private Panel panelConfig;
        /// <summary>
        /// Path of the loaded file; its name without extension starts every output file name, and
        /// its folder becomes the default save location.
        /// </summary>
        private string _sourceFilePath = "";
        /// <summary>
        /// Maps each trimmed value of the split column to its row count; BtnPreview_Click rebuilds
        /// it and DoSplit writes one file per key.
        /// </summary>
        private Dictionary<string, int> _splitPreview = new Dictionary<string, int>();
        /// <summary>
        /// Column name captured at preview time, so DoSplit filters and names files by it even if
        /// the combo box has changed since.
        /// </summary>
        private string _splitColumn = "";
        /// <summary>
        /// Gate for the split button: true only between a successful preview and the next file
        /// selection.
        /// </summary>
        private bool _hasPreviewed = false;
        private IContainer components = null;

        public UcSplitFile()
        {
            InitializeComponent();
            this.BorderStyle = BorderStyle.None;
            InitUI();
            // BindEvents must follow InitUI, because it attaches handlers to buttons that InitUI
            // creates and that are null before then.
            BindEvents();
        }

        /// <summary>
        /// Builds every child control in code with fixed pixel positions inside four docked areas:
        /// a grey step and status strip, the configuration panel, the preview grid and a bottom bar
        /// holding the split button and progress bar.
        /// </summary>
        private void InitUI()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            // 顶部布局 - 步骤引导 + 加载状态（同一行）
            var infoPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 78,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblInfo = new Label
            {
                Text = "👉 第 1 步：请先选择要拆分的 Excel 文件",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(16, 124, 65),
                AutoSize = false,
                Size = new Size(650, 22),
                Location = new Point(16, 4),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblDesc = new Label
            {
                Text = "💡 按列拆分：选择一个 Excel 文件，按某列的不同值拆分成多个独立文件，每个值生成一个文件。",
                Font = new Font("Microsoft YaHei", 8.5F),
                ForeColor = Color.FromArgb(100, 100, 100),
                AutoSize = false,
                Size = new Size(880, 20),
                Location = new Point(16, 26),
                TextAlign = ContentAlignment.MiddleLeft
            };

            lblStatus = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                AutoSize = false,
                Size = new Size(500, 22),
                Location = new Point(16, 46),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Sits at the right end of the lblInfo row and stays hidden until SetLoadingState
            // shows it during a read or a split.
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

            infoPanel.Controls.Add(lblInfo);
            infoPanel.Controls.Add(lblDesc);
            infoPanel.Controls.Add(lblStatus);
            infoPanel.Controls.Add(lblLoading);

            // 配置行
            panelConfig = new Panel
            {
                Dock = DockStyle.Top,
                Height = 100,
                BackColor = Color.FromArgb(252, 252, 252),
                Padding = new Padding(12, 6, 12, 6)
            };

            // 选择文件行
            var lblFile = new Label
            {
                Text = "已选文件：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(6, 10)
            };

            btnSelect = new Button
            {
                Text = "选择文件",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(80, 28),
                Location = new Point(80, 7),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            // 拆分依据列 + 预览拆分按钮（合并为一行）
            var lblCol = new Label
            {
                Text = "拆分依据列：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(180, 10)
            };

            // DropDownList lets the user pick only names taken from the loaded table's columns,
            // which BtnPreview_Click then uses to index rows by name.
            cboSplitColumn = new ComboBox
            {
                Location = new Point(260, 7),
                Size = new Size(180, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.White
            };

            // 预览拆分按钮（放在同一行）
            btnPreview = new Button
            {
                Text = "预览拆分",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(100, 30),
                Location = new Point(460, 6),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            // 保存位置行（第二行）
            var lblSave = new Label
            {
                Text = "保存位置：",
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(60, 60, 60),
                AutoSize = true,
                Location = new Point(6, 50)
            };

            // Read-only, so the save folder changes only through the folder dialog or when a new
            // file is chosen; BtnSplit_Click still checks that it exists.
            txtFolder = new TextBox
            {
                Location = new Point(80, 48),
                Size = new Size(380, 23),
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
                Location = new Point(470, 46),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            panelConfig.Controls.Add(lblFile);
            panelConfig.Controls.Add(btnSelect);
            panelConfig.Controls.Add(lblCol);
            panelConfig.Controls.Add(cboSplitColumn);
            panelConfig.Controls.Add(btnPreview);
            panelConfig.Controls.Add(lblSave);
            panelConfig.Controls.Add(txtFolder);
            panelConfig.Controls.Add(btnChooseFolder);

            // 预览区
            dgvPreview = new DataGridView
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

            // 底部按钮区
            var bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 55,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            btnSplit = new Button
            {
                Text = "执行拆分",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(220, 80, 60),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9F),
                Size = new Size(120, 32),
                Location = new Point(16, 11),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            // A marquee bar shows activity without a percentage, since neither worker task reports
            // progress.
            progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Size = new Size(200, 6),
                Location = new Point(700, 24),
                Visible = false
            };

            bottomPanel.Controls.Add(btnSplit);
            bottomPanel.Controls.Add(progressBar);

            // Docked controls are laid out in reverse order of addition, so infoPanel takes the
            // top edge first, bottomPanel the bottom, panelConfig the next strip down, and the
            // grid, added first, fills what remains; reordering these calls changes the layout.
            this.Controls.Add(dgvPreview);
            this.Controls.Add(panelConfig);
            this.Controls.Add(bottomPanel);
            this.Controls.Add(infoPanel);
        }

        private void BindEvents()
        {
            // 选择文件
            btnSelect.Click += BtnSelect_Click;

            // 预览拆分
            btnPreview.Click += BtnPreview_Click;

            // 选择文件夹
            btnChooseFolder.Click += BtnChooseFolder_Click;

            // 执行拆分
            btnSplit.Click += BtnSplit_Click;
        }

        /// <summary>
        /// async void lets the Click handler await the read; code after the await resumes on the UI
        /// thread, which is why the combo box and labels are updated directly.
        /// </summary>
        private async void BtnSelect_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls", Title = "选择要拆分的 Excel 文件" })
            {
                if (ofd.ShowDialog() != DialogResult.OK) return;

                _sourceFilePath = ofd.FileName;
                // A new file voids any earlier preview, so the split stays blocked until the user
                // previews again.
                _hasPreviewed = false;
                // Output defaults to the source file's own folder.
                txtFolder.Text = Path.GetDirectoryName(_sourceFilePath);

                SetLoadingState(true);
                lblInfo.Text = "⏳ 正在读取：" + Path.GetFileName(_sourceFilePath);
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

                try
                {
                    // The NPOI read runs on a thread-pool thread so the window keeps painting; an
                    // exception it throws surfaces at the await and reaches the catch below.
                    _sourceTable = await Task.Run(() => ReadExcel(_sourceFilePath));

                    cboSplitColumn.Items.Clear();
                    foreach (DataColumn col in _sourceTable.Columns)
                        cboSplitColumn.Items.Add(col.ColumnName);
                    // Selecting the first column makes a preview possible at once; a sheet with no
                    // header cells leaves the list empty and SelectedIndex at -1.
                    if (cboSplitColumn.Items.Count > 0) cboSplitColumn.SelectedIndex = 0;

                    lblInfo.Text = $"✅ 第 2 步：已加载「{Path.GetFileName(_sourceFilePath)}」，共 {_sourceTable.Rows.Count} 行　　请选择拆分列，点击「预览拆分」";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    lblStatus.Text = $"已加载 {_sourceTable.Rows.Count} 行数据";
                }
                catch (Exception ex)
                {
                    // The old table no longer belongs to _sourceFilePath, so it is dropped.
                    _sourceTable = null;
                    MessageBox.Show($"读取失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    lblInfo.Text = "❌ 读取失败";
                    lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                }
                finally
                {
                    // Runs after success and failure alike, so the buttons are re-enabled either
                    // way.
                    SetLoadingState(false);
                }
            }
        }

        /// <summary>
        /// Loads the first sheet into a table of string columns: row 0 supplies the column names,
        /// and each later row up to LastRowNum becomes one table row, cut to the header's width.
        /// Problems are thrown as exceptions carrying a message for the caller to show.
        /// </summary>
        private DataTable ReadExcel(string filePath)
        {
            var dt = new DataTable();
            using (var fs = File.OpenRead(filePath))
            {
                // The reader is chosen by extension alone: .xlsx in any letter case uses XSSF, and
                // every other extension uses HSSF for the older .xls format.
                IWorkbook workbook = Path.GetExtension(filePath).ToLower() == ".xlsx"
                    ? (IWorkbook)new XSSFWorkbook(fs)
                    : new HSSFWorkbook(fs);
                var sheet = workbook.GetSheetAt(0);
                if (sheet == null) throw new Exception("没有找到工作表！");

                var headerRow = sheet.GetRow(0);
                if (headerRow == null) throw new Exception("表头为空！");

                // LastCellNum is one past the last cell index in NPOI, so i covers every header
                // position, blank cells in between included.
                for (int i = 0; i < headerRow.LastCellNum; i++)
                {
                    string name = headerRow.GetCell(i)?.ToString()?.Trim();
                    string colName = string.IsNullOrEmpty(name) ? $"列{i + 1}" : name;
                    // Blank headers get a position-based name and repeated names get a counter
                    // suffix, because DataTable column names must be unique; headers Name, Name,
                    // Name and a blank fourth cell become Name, Name_2, Name_3 and 列4.
                    int suffix = 1; string baseName = colName;
                    while (dt.Columns.Contains(colName)) { suffix++; colName = $"{baseName}_{suffix}"; }
                    dt.Columns.Add(colName);
                }

                // Data starts at row 1, below the header, and LastRowNum is the index of the last
                // row, hence the <= bound.
                for (int r = 1; r <= sheet.LastRowNum; r++)
                {
                    // A row absent from the sheet still adds a table row, with row?. passing null
                    // cells to CellText.Of, so the table keeps the sheet's row count.
                    var row = sheet.GetRow(r);
                    var dataRow = dt.NewRow();
                    for (int c = 0; c < headerRow.LastCellNum; c++)
                        dataRow[c] = CellText.Of(row?.GetCell(c))?.Trim() ?? "";
                    dt.Rows.Add(dataRow);
                }
            }
            return dt;
        }

        /// <summary>
        /// Counts rows per distinct value of the chosen column and shows one grid line per future
        /// file, sorted by value, with its row count and planned name.
        /// </summary>
        private void BtnPreview_Click(object sender, EventArgs e)
        {
            if (_sourceTable == null)
            {
                MessageBox.Show("请先选择 Excel 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (cboSplitColumn.SelectedIndex < 0)
            {
                MessageBox.Show("请选择拆分依据列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            _splitColumn = cboSplitColumn.SelectedItem.ToString();
            // Cleared before counting so groups from an earlier preview or file cannot carry over
            // into the split.
            _splitPreview.Clear();

            foreach (DataRow row in _sourceTable.Rows)
            {
                // Values that differ only in surrounding spaces share a group, and cells whose
                // text is empty share the empty-string key; values A, " A" and B give {A: 2, B:
                // 1}, so two files.
                string key = row[_splitColumn]?.ToString()?.Trim() ?? "(空值)";
                if (_splitPreview.ContainsKey(key)) _splitPreview[key]++;
                else _splitPreview[key] = 1;
            }

            var previewTable = new DataTable();
            previewTable.Columns.Add("拆分值", typeof(string));
            previewTable.Columns.Add("行数", typeof(int));
            previewTable.Columns.Add("将生成的文件名", typeof(string));

            string fileBase = Path.GetFileNameWithoutExtension(_sourceFilePath);
            int total = 0;
            // Sorting only orders the grid; DoSplit walks the dictionary in its own order.
            foreach (var kv in _splitPreview.OrderBy(x => x.Key))
            {
                // The name joins source name, column and value with underscores: source
                // sales.xlsx, column Region and value East give sales_Region_East.xlsx.
                previewTable.Rows.Add(kv.Key, kv.Value, fileBase + "_" + _splitColumn + "_" + kv.Key + ".xlsx");
                // total sums the group counts and so equals the number of rows in the table.
                total += kv.Value;
            }

            dgvPreview.DataSource = previewTable;
            // Only now will BtnSplit_Click go ahead.
            _hasPreviewed = true;
            lblInfo.Text = $"✅ 第 3 步：预览完成，将拆分为 {_splitPreview.Count} 个文件，共 {total} 行　　请选择保存位置，点击「执行拆分」";
            lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
            lblStatus.Text = $"⚠ 将生成 {_splitPreview.Count} 个文件，共 {total} 行数据";
            lblStatus.ForeColor = Color.FromArgb(200, 100, 0);
        }

        private void BtnChooseFolder_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current save folder.
            using (var fbd = new FolderBrowserDialog { Description = "选择拆分后文件的保存位置", SelectedPath = txtFolder.Text })
            {
                if (fbd.ShowDialog() == DialogResult.OK) txtFolder.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Checks that a preview exists and that the folder exists, asks for confirmation, then
        /// writes the files on a worker thread while the buttons are locked.
        /// </summary>
        private async void BtnSplit_Click(object sender, EventArgs e)
        {
            if (!_hasPreviewed)
            {
                MessageBox.Show("请先点击「预览拆分」查看拆分效果！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (string.IsNullOrEmpty(txtFolder.Text) || !Directory.Exists(txtFolder.Text))
            {
                MessageBox.Show("请选择有效的保存文件夹！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var confirm = MessageBox.Show(
                $"确认将拆分为 {_splitPreview.Count} 个文件？\n保存位置：{txtFolder.Text}",
                "确认拆分",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            // With a Yes/No box, only Yes reaches the split.
            if (confirm == DialogResult.No) return;

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在拆分并生成文件...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            try
            {
                // DoSplit runs off the UI thread; its result is the number of files written.
                int successCount = await Task.Run(() => DoSplit());

                lblInfo.Text = $"✅ 完成！已生成 {successCount} 个文件，保存在：{txtFolder.Text}";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"✓ 拆分完成，共生成 {successCount} 个文件";
                lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
                MessageBox.Show($"🎉 拆分成功！\n\n共生成 {successCount} 个文件\n保存位置：{txtFolder.Text}", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // A failure part-way leaves the files already written in place, and the message
                // shows the error that stopped the loop.
                MessageBox.Show($"拆分失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblInfo.Text = "❌ 拆分失败";
                lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
            }
            finally
            {
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Writes one .xlsx per key of _splitPreview and returns how many were saved. Each key
        /// rescans the whole source table, so the work grows with the number of groups times the
        /// number of rows.
        /// </summary>
        private int DoSplit()
        {
            string fileBase = Path.GetFileNameWithoutExtension(_sourceFilePath);
            int successCount = 0;
            foreach (var kv in _splitPreview)
            {
                string value = kv.Key;
                // Each character that is invalid in a file name becomes an underscore, in the value
                // and in the column name, so the value a/b gives a_b in the file name.
                string safeValue = string.Join("_", value.Split(Path.GetInvalidFileNameChars()));
                string fileName = fileBase + "_" + string.Join("_", _splitColumn.Split(Path.GetInvalidFileNameChars())) + "_" + safeValue + ".xlsx";
                string fullPath = Path.Combine(txtFolder.Text, fileName);

                // Uses the same trimmed-text key as the preview count, so each group holds exactly
                // the rows counted there.
                var filtered = _sourceTable.AsEnumerable()
                    .Where(r => (r[_splitColumn]?.ToString()?.Trim() ?? "(空值)") == value);

                // Clone copies the column layout without rows, so every output keeps all columns,
                // the split column included, in source order.
                var newTable = _sourceTable.Clone();
                foreach (var row in filtered) newTable.ImportRow(row);

                // A file of the same name in the folder is overwritten, since SaveDataTableToExcel
                // creates it with File.Create.
                SaveDataTableToExcel(newTable, fullPath);
                successCount++;
            }
            return successCount;
        }

        /// <summary>
        /// Locks all four buttons during a worker task so a second read or split cannot start over
        /// the shared fields; passing false restores them.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            progressBar.Visible = loading;
            btnSelect.Enabled = !loading;
            btnPreview.Enabled = !loading;
            btnChooseFolder.Enabled = !loading;
            btnSplit.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Builds a new single-sheet workbook with column names in row 0 and table row r in sheet
        /// row r + 1; every value is written as a string cell.
        /// </summary>
        private void SaveDataTableToExcel(DataTable dt, string filePath)
        {
            IWorkbook workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            var headerRow = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
                headerRow.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                    row.CreateCell(c).SetCellValue(dt.Rows[r][c]?.ToString() ?? "");
            }
            // The stream is closed when the using block ends, after the whole workbook has been
            // written.
            using (var fs = File.Create(filePath)) workbook.Write(fs);
        }

        protected override void Dispose(bool disposing)
        {
            // components holds only the designer container; the child controls belong to Controls
            // and are released by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup with font-based scaling and a default size, which the Dock = Fill set in
        /// InitUI overrides once the control has a parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // UcSplitFile
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "UcSplitFile";
            this.Size = new System.Drawing.Size(849, 660);
            this.ResumeLayout(false);
        }
    }
}
