/*
 * Runs one find-and-replace over many Excel workbooks and writes each changed workbook as a new
 * file, leaving the sources untouched. The user picks either a folder, which lists its .xlsx and
 * .xls files, or a set of files. The first file supplies the sheet names and header columns for
 * the selectors. Preview copies the settings into fields and scans every file on a worker thread,
 * then replace reruns the same scan with those settings and writes each workbook to the temp
 * folder under a prefixed name. Save copies those temp files to a chosen folder, so the steps must
 * run as preview, then replace, then save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    /// <summary>
    /// The whole screen is built in code by InitUI. The only state shared between the UI thread and
    /// the worker thread is the private fields below.
    /// </summary>
    public class UcBatchReplace : UserControl
    {
        /// <summary>
        /// These controls are created once in InitUI and never replaced. The handlers read and
        /// toggle them directly.
        /// </summary>
        private Panel panelTop, panelConfig, panelBottom;
        private Label lblInfo, lblDesc, lblStatus, lblLoading;
        private Label lblPath, lblFind, lblReplace, lblSheet, lblColumns;
        private TextBox txtFind, txtReplace;
        private ComboBox cmbSheet;
        private CheckedListBox clbColumns;
        private Button btnSelectPath, btnPreview, btnReplace, btnSave, btnAddFiles;
        private RadioButton rbFolder, rbFiles;
        private ProgressBar progressBar;
        private DataGridView dgv;

        /// <summary>
        /// BtnSelectPath_Click sets this field in both modes. In folder mode it holds the folder
        /// whose Excel files were listed.
        /// </summary>
        private string _selectedPath = "";
        /// <summary>
        /// This field mirrors rbFolder.Checked and decides which dialog BtnSelectPath_Click shows.
        /// </summary>
        private bool _isFolderMode = true;
        /// <summary>
        /// Preview and replace iterate this list, and its first entry feeds the sheet and column
        /// selectors. Each pick replaces the whole list, and a mode switch clears it.
        /// </summary>
        private List<string> _selectedFiles = new List<string>();
        /// <summary>
        /// DoPreview fills this list on the worker thread, with one entry per matching cell.
        /// BtnPreview_Click gives it a fresh list before each run and binds the grid to it after
        /// the await.
        /// </summary>
        private List<ReplacePreviewItem> _previewItems = new List<ReplacePreviewItem>();
        /// <summary>
        /// DoReplace fills this list with one entry per file that contains the chosen sheet.
        /// BtnSave_Click groups it by FilePath to find the temp files to copy.
        /// </summary>
        private List<ReplaceResultItem> _replaceResults = new List<ReplaceResultItem>();

        /// <summary>
        /// These fields are a snapshot taken in BtnPreview_Click. Replace reads these fields rather
        /// than the controls, so edits made after a preview take effect only after the next
        /// preview.
        /// </summary>
        private string _findText = "";
        private string _replaceText = "";
        private string _selectedSheet = "";
        private List<string> _selectedColumns = new List<string>();
        /// <summary>
        /// _regexChecked follows the checkbox live, while _useRegex is the copy frozen at preview
        /// time and read by the worker.
        /// </summary>
        private bool _useRegex = false;
        private bool _regexChecked = false;

        /// <summary>
        /// Dispose releases this container only when it is set.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The constructor builds all controls and wires all handlers through InitUI.
        /// </summary>
        public UcBatchReplace()
        {
            InitUI();
        }

        /// <summary>
        /// WinForms docks controls in reverse order of adding. A control added later therefore sits
        /// further out on its docked edge, and each panel adds its children with that in mind.
        /// </summary>
        private void InitUI()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            this.Padding = new Padding(0);

            panelTop = new Panel { Dock = DockStyle.Top, Height = 78, BackColor = Color.FromArgb(248, 248, 248) };
            lblInfo = new Label
            {
                Text = "👉 请选择文件夹或文件，设置替换规则",
                Dock = DockStyle.Top, Height = 26,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(16, 124, 65),
                TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14, 0, 0, 0)
            };
            lblDesc = new Label
            {
                Text = "💡 批量替换（跨文件）：一键对文件夹内所有 Excel 执行相同的查找替换操作，原文件不动，生成新文件。",
                Dock = DockStyle.Top, Height = 22,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(100, 100, 100),
                TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14, 0, 0, 0)
            };
            lblStatus = new Label
            {
                Text = "",
                Dock = DockStyle.Top, Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(14, 0, 0, 0)
            };
            lblLoading = new Label
            {
                Text = "⏳ 正在处理，请稍候...",
                Dock = DockStyle.Bottom, Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 14, 0),
                Visible = false
            };

            // lblInfo is added last, so it ends up topmost, with the description and status
            // stacked below it. lblLoading docks to the bottom edge and is shown only while
            // SetLoading is on.
            panelTop.Controls.Add(lblLoading);
            panelTop.Controls.Add(lblStatus);
            panelTop.Controls.Add(lblDesc);
            panelTop.Controls.Add(lblInfo);

            // The config panel's height must fit its six rows: 30 + 32 + 32 + 32 + 120 + 36 = 282
            // plus 12 of vertical padding gives 294, inside 310.
            panelConfig = new Panel
            {
                Dock = DockStyle.Top, Height = 310,
                BackColor = Color.FromArgb(252, 252, 252),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(10, 6, 10, 6)
            };

            Panel modePanel = new Panel
            {
                Dock = DockStyle.Top, Height = 30,
                BackColor = Color.Transparent
            };
            // The two radio buttons share modePanel as parent, so WinForms makes them mutually
            // exclusive. Folder mode is the default.
            rbFolder = new RadioButton
            {
                Text = "选择文件夹（批量）",
                Dock = DockStyle.Left, Width = 160,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Checked = true
            };
            rbFiles = new RadioButton
            {
                Text = "选择多个文件",
                Dock = DockStyle.Left, Width = 140,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60)
            };
            // rbFiles is added first, so rbFolder, added second, takes the leftmost slot.
            modePanel.Controls.Add(rbFiles);
            modePanel.Controls.Add(rbFolder);

            Panel pathPanel = new Panel { Dock = DockStyle.Top, Height = 32, BackColor = Color.Transparent };
            pathPanel.Controls.Add(new Label
            {
                Text = "路径：", Dock = DockStyle.Left, Width = 60,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft
            });
            lblPath = new Label
            {
                Text = "（未选择）", Dock = DockStyle.Fill,
                AutoSize = false, AutoEllipsis = true,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(80, 80, 80),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(4, 0, 0, 0),
                BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle
            };
            // This button is shown only in folder mode. The mode handler swaps it with
            // btnAddFiles, so only one of the two is ever visible.
            btnSelectPath = new Button
            {
                Text = "选择路径", Dock = DockStyle.Right, Width = 100, Height = 26,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f),
                FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand
            };
            btnAddFiles = new Button
            {
                Text = "添加文件", Dock = DockStyle.Right, Width = 100, Height = 26,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f),
                FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand,
                Visible = false
            };
            pathPanel.Controls.Add(btnAddFiles);
            pathPanel.Controls.Add(btnSelectPath);
            pathPanel.Controls.Add(lblPath);

            // Left-docked controls added later sit further left, so they are added right to left.
            Panel findPanel = new Panel { Dock = DockStyle.Top, Height = 32, BackColor = Color.Transparent };
            txtFind = new TextBox { Dock = DockStyle.Left, Width = 180, Height = 24, Font = new Font("Microsoft YaHei", 9f) };
            txtReplace = new TextBox { Dock = DockStyle.Left, Width = 180, Height = 24, Font = new Font("Microsoft YaHei", 9f) };
            findPanel.Controls.Add(txtReplace);
            findPanel.Controls.Add(new Label
            {
                Text = "替换为：", Dock = DockStyle.Left, Width = 70,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(10, 0, 0, 0)
            });
            findPanel.Controls.Add(txtFind);
            findPanel.Controls.Add(new Label
            {
                Text = "查找内容：", Dock = DockStyle.Left, Width = 70,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft
            });

            Panel sheetPanel = new Panel { Dock = DockStyle.Top, Height = 32, BackColor = Color.Transparent };
            sheetPanel.Controls.Add(new Label
            {
                Text = "Sheet：", Dock = DockStyle.Left, Width = 60,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60), TextAlign = ContentAlignment.MiddleLeft
            });
            cmbSheet = new ComboBox
            {
                Dock = DockStyle.Left, Width = 150,
                Font = new Font("Microsoft YaHei", 9f),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // The checkbox is kept only as a local. Its state reaches the rest of the class solely
            // through _regexChecked.
            CheckBox chkRegex = new CheckBox
            {
                Text = "使用正则表达式", Dock = DockStyle.Left, Width = 140,
                Font = new Font("Microsoft YaHei", 9f), ForeColor = Color.FromArgb(80, 80, 80),
                TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(20, 0, 0, 0)
            };
            chkRegex.CheckedChanged += (s, e) => _regexChecked = chkRegex.Checked;
            sheetPanel.Controls.Add(chkRegex);
            sheetPanel.Controls.Add(cmbSheet);

            // lblColumns is added after the list, so it claims the top 22 pixels and the list
            // fills the rest of the 120.
            Panel colPanel = new Panel { Dock = DockStyle.Top, Height = 120, BackColor = Color.Transparent };
            lblColumns = new Label
            {
                Text = "替换列（勾选要替换的列，默认全选）：",
                Dock = DockStyle.Top, Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60)
            };
            // With CheckOnClick set, one click toggles an item's check instead of first selecting
            // it.
            clbColumns = new CheckedListBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9f),
                CheckOnClick = true
            };
            colPanel.Controls.Add(clbColumns);
            colPanel.Controls.Add(lblColumns);

            Panel btnPanel = new Panel { Dock = DockStyle.Top, Height = 36, BackColor = Color.Transparent };
            btnPreview = new Button
            {
                Text = "预览替换效果", Dock = DockStyle.Left, Width = 140, Height = 30,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(255, 140, 0), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand
            };
            btnPanel.Controls.Add(btnPreview);

            // The rows are added from bottom to top, so modePanel lands at the top of the config
            // panel and btnPanel at the bottom.
            panelConfig.Controls.Add(btnPanel);
            panelConfig.Controls.Add(colPanel);
            panelConfig.Controls.Add(sheetPanel);
            panelConfig.Controls.Add(findPanel);
            panelConfig.Controls.Add(pathPanel);
            panelConfig.Controls.Add(modePanel);

            panelBottom = new Panel
            {
                Dock = DockStyle.Bottom, Height = 50,
                BackColor = Color.FromArgb(248, 248, 248),
                Padding = new Padding(10, 9, 10, 9)
            };
            // This 300-pixel panel holds two 130-pixel buttons. btnReplace is added last, so it
            // sits leftmost.
            Panel leftBtn = new Panel { Dock = DockStyle.Left, Width = 300, BackColor = Color.Transparent };
            btnReplace = new Button
            {
                Text = "执行替换", Dock = DockStyle.Left, Width = 130, Height = 32,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand,
                Enabled = false
            };
            // Save stays disabled until a replace run completes. The preview handler disables it
            // again.
            btnSave = new Button
            {
                Text = "保存结果", Dock = DockStyle.Left, Width = 130, Height = 32,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f),
                FlatAppearance = { BorderSize = 0 }, Cursor = Cursors.Hand,
                Enabled = false
            };
            leftBtn.Controls.Add(btnSave);
            leftBtn.Controls.Add(btnReplace);
            // The marquee style shows activity without a percentage, because neither worker
            // reports progress.
            progressBar = new ProgressBar
            {
                Dock = DockStyle.Right, Width = 180, Height = 6,
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30, Visible = false
            };
            panelBottom.Controls.Add(progressBar);
            panelBottom.Controls.Add(leftBtn);

            dgv = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false, AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true,
                Font = new Font("Microsoft YaHei", 9f),
                ColumnHeadersHeight = 32,
                RowTemplate = { Height = 26 },
                GridColor = Color.FromArgb(220, 220, 220)
            };

            // dgv is added first, so it is docked last and fills whatever space the three panels
            // leave.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelTop);

            // CheckedChanged fires on both rbFolder's check and its uncheck, so this one handler
            // covers both modes. It clears the file list and both selectors but leaves the grid
            // and the preview and result lists as they were.
            rbFolder.CheckedChanged += (s, e) => {
                _isFolderMode = rbFolder.Checked;
                btnSelectPath.Visible = rbFolder.Checked;
                btnAddFiles.Visible = !rbFolder.Checked;
                lblPath.Text = "（未选择）";
                _selectedFiles.Clear();
                cmbSheet.Items.Clear();
                clbColumns.Items.Clear();
            };
            btnSelectPath.Click += BtnSelectPath_Click;
            btnAddFiles.Click += BtnAddFiles_Click;
            cmbSheet.SelectedIndexChanged += CmbSheet_SelectedIndexChanged;
            btnPreview.Click += BtnPreview_Click;
            btnReplace.Click += BtnReplace_Click;
            btnSave.Click += BtnSave_Click;
        }

        /// <summary>
        /// In folder mode, the handler lists the workbooks and loads the selectors from the first
        /// one. Otherwise it only records a chosen folder in _selectedPath.
        /// </summary>
        private void BtnSelectPath_Click(object sender, EventArgs e)
        {
            if (_isFolderMode)
            {
                using (var dlg = new FolderBrowserDialog { Description = "选择包含Excel文件的文件夹" })
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        _selectedPath = dlg.SelectedPath;
                        lblPath.Text = _selectedPath;
                        // Directory.GetFiles searches the top folder only. A three-letter pattern
                        // like "*.xls" also returns .xlsx files, so "a.xlsx" would appear in both
                        // lists, and Distinct with case-insensitive comparison keeps a single
                        // copy.
                        _selectedFiles = Directory.GetFiles(_selectedPath, "*.xlsx").Concat(Directory.GetFiles(_selectedPath, "*.xls")).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        // If the folder holds no Excel file, FirstOrDefault yields null.
                        // LoadSheets then returns at once and leaves the selectors unchanged.
                        LoadSheets(_selectedFiles.FirstOrDefault());
                    }
                }
            }
            else
            {
                using (var dlg = new FolderBrowserDialog { Description = "选择输出文件夹" })
                {
                    if (dlg.ShowDialog() == DialogResult.OK) _selectedPath = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Each pick replaces the whole file list rather than adding to it. The selectors reload
        /// from the first file chosen.
        /// </summary>
        private void BtnAddFiles_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls", Multiselect = true })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _selectedFiles = dlg.FileNames.ToList();
                    lblPath.Text = $"已选择 {_selectedFiles.Count} 个文件";
                    LoadSheets(_selectedFiles.FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// .xlsx is detected case-insensitively and opened with XSSFWorkbook, and any other
        /// extension with HSSFWorkbook. Any read error is swallowed. If it happens before the
        /// clear, the selectors keep their old contents.
        /// </summary>
        private void LoadSheets(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;
            try
            {
                using (var fs = File.OpenRead(filePath))
                {
                    IWorkbook wb = Path.GetExtension(filePath).ToLower() == ".xlsx"
                        ? new NPOI.XSSF.UserModel.XSSFWorkbook(fs, false)
                        : (IWorkbook)new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    cmbSheet.Items.Clear(); clbColumns.Items.Clear();
                    for (int i = 0; i < wb.NumberOfSheets; i++) cmbSheet.Items.Add(wb.GetSheetName(i));
                    // Items.Clear resets SelectedIndex to -1, so setting it to 0 always raises
                    // SelectedIndexChanged. That event loads the columns of the first sheet.
                    if (cmbSheet.Items.Count > 0) cmbSheet.SelectedIndex = 0;
                }
            }
            catch { }
        }

        /// <summary>
        /// The handler fills the column list from header row 0 of the chosen sheet in the first
        /// file. It picks the sheet by position here, while the workers look sheets up by name.
        /// </summary>
        private void CmbSheet_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbSheet.SelectedIndex < 0 || string.IsNullOrEmpty(_selectedFiles.FirstOrDefault())) return;
            try
            {
                using (var fs = File.OpenRead(_selectedFiles.FirstOrDefault()))
                {
                    IWorkbook wb = Path.GetExtension(_selectedFiles.FirstOrDefault()).ToLower() == ".xlsx"
                        ? new NPOI.XSSF.UserModel.XSSFWorkbook(fs, false)
                        : (IWorkbook)new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    var sheet = wb.GetSheetAt(cmbSheet.SelectedIndex);
                    var headerRow = sheet.GetRow(0);
                    clbColumns.Items.Clear();
                    if (headerRow != null)
                    {
                        // LastCellNum is one past the last cell index, so the loop covers every
                        // header cell. A missing cell becomes a 1-based placeholder; an absent
                        // cell in the third column, for example, is listed as "列3". All items
                        // start checked.
                        for (int c = 0; c < headerRow.LastCellNum; c++)
                            clbColumns.Items.Add(headerRow.GetCell(c)?.ToString()?.Trim() ?? $"列{c + 1}", true);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The handler validates the input, then disables Replace and Save so an older result
        /// cannot be acted on. It snapshots the settings and runs DoPreview on the thread pool. The
        /// await resumes on the UI thread, so binding the grid afterwards is allowed. Any exception
        /// from the worker, such as an invalid regex pattern or an unreadable file, ends the whole
        /// preview in the catch.
        /// </summary>
        private async void BtnPreview_Click(object sender, EventArgs e)
        {
            if (!ValidateInput()) return;
            SetLoading(true); btnReplace.Enabled = false; btnSave.Enabled = false;
            try
            {
                // The UI values are copied into fields here so the worker thread in DoPreview and
                // DoReplace never reads controls, and replace uses the settings of this preview.
                _findText = txtFind.Text; _replaceText = txtReplace.Text; _useRegex = _regexChecked;
                // ValidateInput has already checked that SelectedIndex is not negative, so
                // SelectedItem is not null here.
                _selectedSheet = cmbSheet.SelectedItem.ToString();
                // Columns are recorded by header text, not position. The workers match them per
                // file by name.
                _selectedColumns = new List<string>();
                for (int i = 0; i < clbColumns.Items.Count; i++)
                    if (clbColumns.GetItemChecked(i)) _selectedColumns.Add(clbColumns.Items[i].ToString());
                _previewItems = new List<ReplacePreviewItem>();
                await Task.Run(() => DoPreview());
                // Clearing DataSource before assigning makes the grid rebuild its rows and
                // generated columns from the new list.
                dgv.DataSource = null; dgv.DataSource = _previewItems;
                // The last generated column fills the leftover width, so long values have room.
                if (dgv.Columns.Count > 0) dgv.Columns[dgv.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                lblInfo.Text = $"✅ 预览完成，共找到 {_previewItems.Count} 处可替换";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = _previewItems.Count > 0 ? $"可替换 {_previewItems.Count} 处，请确认后点击「执行替换」" : "未找到匹配内容";
                // Replace becomes available only when the preview found at least one matching
                // cell.
                btnReplace.Enabled = _previewItems.Count > 0;
            }
            catch (Exception ex) { MessageBox.Show("预览失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { SetLoading(false); }
        }

        /// <summary>
        /// The confirmation counts the current file list. The find text, sheet, columns and regex
        /// mode come from the last preview's snapshot, while _selectedFiles is read as it stands
        /// now.
        /// </summary>
        private async void BtnReplace_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show($"确定要对 {_selectedFiles.Count} 个文件执行替换吗？\n原文件不会被修改，将生成新文件。", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            SetLoading(true); btnReplace.Enabled = false;
            try
            {
                _replaceResults = new List<ReplaceResultItem>();
                await Task.Run(() => DoReplace());
                dgv.DataSource = null; dgv.DataSource = _replaceResults;
                if (dgv.Columns.Count > 0) dgv.Columns[dgv.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                // ReplaceCount counts cells per file. For example, three files with 2, 0 and 5
                // changed cells report a total of 7.
                int total = _replaceResults.Sum(r => r.ReplaceCount);
                lblInfo.Text = $"✅ 替换完成！共替换 {total} 处";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"已处理 {_selectedFiles.Count} 个文件，共替换 {total} 处";
                // Save is enabled only after a replace run completes.
                btnSave.Enabled = true;
            }
            catch (Exception ex) { MessageBox.Show("替换失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { SetLoading(false); }
        }

        /// <summary>
        /// The handler copies each temp file written by DoReplace into a chosen folder under the
        /// same prefixed name. An existing file with that name is overwritten.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_replaceResults == null || _replaceResults.Count == 0) { MessageBox.Show("没有可保存的结果", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (var dlg = new FolderBrowserDialog { Description = "选择保存结果的文件夹" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // DoReplace adds one result per file, so each group here holds exactly one
                        // entry. Grouping only yields each source path once.
                        foreach (var file in _replaceResults.GroupBy(r => r.FilePath))
                        {
                            string destPath = Path.Combine(dlg.SelectedPath, "替换后_" + Path.GetFileName(file.Key));
                            // This path must be built exactly as in DoReplace, or the copy will
                            // not find the written workbook.
                            string replacedPath = Path.Combine(Path.GetTempPath(), "替换后_" + Path.GetFileName(file.Key));
                            File.Copy(replacedPath, destPath, true);
                        }
                        MessageBox.Show("🎉 文件已保存到所选文件夹！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex) { MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure. Nothing checks that any column is
        /// ticked; with none ticked, a preview reports zero matches.
        /// </summary>
        private bool ValidateInput()
        {
            if (_selectedFiles.Count == 0) { MessageBox.Show("请先选择文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return false; }
            if (string.IsNullOrEmpty(txtFind.Text)) { MessageBox.Show("请输入查找内容！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return false; }
            if (cmbSheet.SelectedIndex < 0) { MessageBox.Show("请选择Sheet！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information); return false; }
            return true;
        }

        /// <summary>
        /// DoPreview runs on a worker thread and reads only the snapshot fields, never the
        /// controls. It appends to _previewItems, which the UI does not touch until the await
        /// returns.
        /// </summary>
        private void DoPreview()
        {
            foreach (var file in _selectedFiles)
            {
                using (var fs = File.OpenRead(file))
                {
                    IWorkbook wb = Path.GetExtension(file).ToLower() == ".xlsx"
                        ? new NPOI.XSSF.UserModel.XSSFWorkbook(fs, false)
                        : (IWorkbook)new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    // The sheet is looked up by name in each file. A file without that sheet is
                    // skipped and adds no preview rows.
                    var sheet = wb.GetSheet(_selectedSheet);
                    if (sheet == null) continue;
                    var headerRow = sheet.GetRow(0);
                    var colIndexes = new List<int>();
                    // Columns are matched by trimmed header text, not position, so the same header
                    // may sit in different columns in different files. Duplicate header names all
                    // match, and a missing header cell matches its "列N" placeholder from the list.
                    if (headerRow != null)
                        for (int c = 0; c < headerRow.LastCellNum; c++)
                            if (_selectedColumns.Contains(headerRow.GetCell(c)?.ToString()?.Trim() ?? $"列{c + 1}")) colIndexes.Add(c);

                    // Row 0 is the header, so scanning starts at row 1. LastRowNum is the index of
                    // the last row, so the bound is inclusive. Missing rows are skipped.
                    for (int r = 1; r <= sheet.LastRowNum; r++)
                    {
                        var row = sheet.GetRow(r);
                        if (row == null) continue;
                        foreach (int c in colIndexes)
                        {
                            string original = CellText.Of(row.GetCell(c)) ?? "";
                            // Both modes are case-sensitive. For example, finding "ab" in "xAbab"
                            // matches only the final "ab", and replacing it with "Z" gives "xAbZ".
                            bool shouldReplace = _useRegex ? Regex.IsMatch(original, _findText) : original.Contains(_findText);
                            if (shouldReplace)
                            {
                                // In regex mode the replacement text may use group references such
                                // as $1. In plain mode it is inserted literally.
                                string newValue = _useRegex ? Regex.Replace(original, _findText, _replaceText) : original.Replace(_findText, _replaceText);
                                // One row is recorded per matching cell, however many occurrences
                                // that cell holds. A header cell that is missing shows an empty
                                // column name here rather than the placeholder.
                                _previewItems.Add(new ReplacePreviewItem
                                {
                                    文件名 = Path.GetFileName(file), Sheet名 = _selectedSheet,
                                    列名 = headerRow.GetCell(c)?.ToString()?.Trim() ?? "",
                                    原值 = original, 新值 = newValue
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DoReplace selects columns and matches cells exactly as DoPreview does, but it changes
        /// the cells and saves each workbook. The source stream is only read, and the modified
        /// workbook goes to a new temp file.
        /// </summary>
        private void DoReplace()
        {
            foreach (var file in _selectedFiles)
            {
                // count counts changed cells, not occurrences. For example, finding "a" in "aXaXa"
                // replaces three occurrences but adds 1.
                int count = 0;
                using (var fs = File.OpenRead(file))
                {
                    IWorkbook wb = Path.GetExtension(file).ToLower() == ".xlsx"
                        ? new NPOI.XSSF.UserModel.XSSFWorkbook(fs, false)
                        : (IWorkbook)new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    var sheet = wb.GetSheet(_selectedSheet);
                    // A file without the sheet gets no result entry and no temp file, so Save
                    // never copies it.
                    if (sheet == null) continue;
                    var headerRow = sheet.GetRow(0);
                    var colIndexes = new List<int>();
                    if (headerRow != null)
                        for (int c = 0; c < headerRow.LastCellNum; c++)
                            if (_selectedColumns.Contains(headerRow.GetCell(c)?.ToString()?.Trim() ?? $"列{c + 1}")) colIndexes.Add(c);

                    for (int r = 1; r <= sheet.LastRowNum; r++)
                    {
                        var row = sheet.GetRow(r);
                        if (row == null) continue;
                        foreach (int c in colIndexes)
                        {
                            var cell = row.GetCell(c);
                            if (cell == null) continue;
                            // The text being matched is what ICell.ToString renders, or a formula's
                            // stored result. For numbers and dates that is a formatted string, not
                            // the raw value.
                            string original = CellText.Of(cell);
                            bool shouldReplace = _useRegex ? Regex.IsMatch(original, _findText) : original.Contains(_findText);
                            if (shouldReplace)
                            {
                                string newValue = _useRegex ? Regex.Replace(original, _findText, _replaceText) : original.Replace(_findText, _replaceText);
                                // Writing a string turns the cell into a text cell, so a numeric
                                // or formula cell that matched becomes text in the output.
                                cell.SetCellType(CellType.String);
                                cell.SetCellValue(newValue);
                                count++;
                            }
                        }
                    }

                    // Each output goes to the temp folder with a fixed prefix on the source file
                    // name. BtnSave_Click rebuilds the same path to find it.
                    string destPath = Path.Combine(Path.GetTempPath(), "替换后_" + Path.GetFileName(file));
                    using (var w = File.Create(destPath)) wb.Write(w, false);
                    // FilePath keeps the full source path, which BtnSave_Click groups by. 文件名
                    // holds only the name shown in the grid.
                    _replaceResults.Add(new ReplaceResultItem { 文件名 = Path.GetFileName(file), FilePath = file, ReplaceCount = count });
                }
            }
        }

        /// <summary>
        /// SetLoading toggles only the loading indicators and the path and preview buttons. Callers
        /// set Replace and Save themselves, because their state depends on how the run ended.
        /// </summary>
        private void SetLoading(bool on)
        {
            lblLoading.Visible = on; progressBar.Visible = on;
            btnSelectPath.Enabled = !on; btnAddFiles.Enabled = !on; btnPreview.Enabled = !on;
            Cursor = on ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Dispose releases the components container when it exists, then lets the base UserControl
        /// dispose its child controls.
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
        /// This method creates the container that Dispose releases and sets font-based
        /// auto-scaling.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
