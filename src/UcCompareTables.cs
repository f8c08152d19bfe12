/*
 * Lets the user pick two Excel workbooks, choose a key column in each and a set of columns to
 * compare, and then sorts rows into three result tables: keys only in A, keys only in B, and keys
 * in both whose compared values differ. Picking a file runs GetHeaders on a worker task to fill
 * the key and column lists. The compare button runs DoCompare, which loads the first sheet of each
 * file through ReadToDataTable and fills the _dtOnlyA, _dtOnlyB and _dtDiff fields. The UI thread
 * then shows a count summary, and BtnSave_Click writes the three fields as sheets of a new .xlsx
 * through WriteSheet. Save stays disabled until a compare has succeeded, so the result fields are
 * set before it runs.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// The whole layout is built in code by InitUI. DoCompare runs on a worker task, reads the file
    /// path fields there and writes the result tables that the UI thread reads after the await.
    /// </summary>
    public class UcCompareTables : UserControl
    {
        /// <summary>
        /// Full path of the chosen workbook. An empty string means none has been picked yet, which
        /// BtnCompare_Click checks before doing anything.
        /// </summary>
        private string _fileA = "";
        private string _fileB = "";
        /// <summary>
        /// Result tables, null until the first successful DoCompare. _dtOnlyA and _dtOnlyB have the
        /// column layout of their source tables, while _dtDiff has a key column plus A_/B_ column
        /// pairs.
        /// </summary>
        private DataTable _dtOnlyA;
        private DataTable _dtOnlyB;
        private DataTable _dtDiff;

        private Panel panelTop;
        private Panel panelConfig;
        private Panel panelBottom;
        private Label lblInfo;
        private Label lblDesc;
        private Label lblStatus;
        private Label lblLoading;
        private Label lblFileA;
        private Label lblFileB;
        private Label lblHeaderRow;
        private Button btnSelectA;
        private Button btnSelectB;
        private Button btnCompare;
        private Button btnSave;
        private ProgressBar progressBar;
        private DataGridView dgv;
        private ComboBox cmbKeyA;
        private ComboBox cmbKeyB;
        private CheckedListBox clbCompareCols;
        private NumericUpDown numHeaderRow;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// All controls are created and wired here; nothing is read until the user picks files.
        /// </summary>
        public UcCompareTables()
        {
            InitUI();
        }

        private void InitUI()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            this.Padding = new Padding(0);

            // 顶部
            panelTop = new Panel
            {
                Dock = DockStyle.Top,
                Height = 78,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblInfo = new Label
            {
                Text = "👉 请先选择两个 Excel 文件进行对比",
                Dock = DockStyle.Top,
                Height = 26,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(16, 124, 65),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(14, 0, 0, 0)
            };

            lblDesc = new Label
            {
                Text = "💡 两个表对比：找出仅在A中、仅在B中、以及两边都有但数据不同的行。",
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
                Text = "⏳ 正在对比，请稍候...",
                Dock = DockStyle.Bottom,
                Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(0, 0, 14, 0),
                Visible = false
            };

            // A docked control added later is laid out first and takes the outer edge. So lblInfo
            // ends up topmost, then lblDesc and then lblStatus, while lblLoading sits at the
            // bottom and is shown only by SetLoading.
            panelTop.Controls.Add(lblLoading);
            panelTop.Controls.Add(lblStatus);
            panelTop.Controls.Add(lblDesc);
            panelTop.Controls.Add(lblInfo);

            // 配置区
            panelConfig = new Panel
            {
                Dock = DockStyle.Top,
                Height = 240,
                BackColor = Color.FromArgb(252, 252, 252),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(10, 6, 10, 6)
            };

            // 选择文件A
            TableLayoutPanel tableA = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 32,
                BackColor = Color.Transparent,
                ColumnCount = 3,
                RowCount = 1
            };
            // The caption and button columns are fixed at 100 pixels and the path label takes the
            // remaining width. AutoEllipsis on that label shortens long file names.
            tableA.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            tableA.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tableA.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));

            Label lblFileAText = new Label
            {
                Text = "文件A（旧表）：",
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                TextAlign = ContentAlignment.MiddleLeft
            };
            tableA.Controls.Add(lblFileAText, 0, 0);

            lblFileA = new Label
            {
                Text = "（未选择）",
                Dock = DockStyle.Fill,
                AutoSize = false,
                AutoEllipsis = true,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(80, 80, 80),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(4, 0, 0, 0),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            tableA.Controls.Add(lblFileA, 1, 0);

            btnSelectA = new Button
            {
                Text = "选择文件A",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };
            tableA.Controls.Add(btnSelectA, 2, 0);

            // 选择文件B
            TableLayoutPanel tableB = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 32,
                BackColor = Color.Transparent,
                ColumnCount = 3,
                RowCount = 1
            };
            tableB.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            tableB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tableB.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));

            Label lblFileBText = new Label
            {
                Text = "文件B（新表）：",
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                TextAlign = ContentAlignment.MiddleLeft
            };
            tableB.Controls.Add(lblFileBText, 0, 0);

            lblFileB = new Label
            {
                Text = "（未选择）",
                Dock = DockStyle.Fill,
                AutoSize = false,
                AutoEllipsis = true,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(80, 80, 80),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(4, 0, 0, 0),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            tableB.Controls.Add(lblFileB, 1, 0);

            btnSelectB = new Button
            {
                Text = "选择文件B",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };
            tableB.Controls.Add(btnSelectB, 2, 0);

            // 表头行 + 匹配列
            Panel panelOption = new Panel
            {
                Dock = DockStyle.Top,
                Height = 32,
                BackColor = Color.Transparent
            };

            Label lblHeaderRowText = new Label
            {
                Text = "表头行：",
                Dock = DockStyle.Left,
                Width = 60,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                TextAlign = ContentAlignment.MiddleLeft
            };
            panelOption.Controls.Add(lblHeaderRowText);

            // One-based number of the header row, from 1 to 10. GetHeaders and ReadToDataTable
            // subtract one to get NPOI's zero-based row index, and the rows below it are read as
            // data.
            numHeaderRow = new NumericUpDown
            {
                Dock = DockStyle.Left,
                Width = 50,
                Minimum = 1,
                Maximum = 10,
                Value = 1,
                Font = new Font("Microsoft YaHei", 9f)
            };
            panelOption.Controls.Add(numHeaderRow);

            Label lblKeyAText = new Label
            {
                Text = "匹配列A：",
                Dock = DockStyle.Left,
                Width = 70,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(10, 0, 0, 0)
            };
            panelOption.Controls.Add(lblKeyAText);

            // DropDownList limits the key to one of the loaded header names, so DoCompare can
            // index DataTable columns by it.
            cmbKeyA = new ComboBox
            {
                Dock = DockStyle.Left,
                Width = 120,
                Font = new Font("Microsoft YaHei", 9f),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            panelOption.Controls.Add(cmbKeyA);

            Label lblKeyBText = new Label
            {
                Text = "匹配列B：",
                Dock = DockStyle.Left,
                Width = 70,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                TextAlign = ContentAlignment.MiddleLeft
            };
            panelOption.Controls.Add(lblKeyBText);

            cmbKeyB = new ComboBox
            {
                Dock = DockStyle.Left,
                Width = 120,
                Font = new Font("Microsoft YaHei", 9f),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            panelOption.Controls.Add(cmbKeyB);

            // 比对列选择
            Panel panelCols = new Panel
            {
                Dock = DockStyle.Top,
                Height = 110,
                BackColor = Color.Transparent
            };

            Label lblColsText = new Label
            {
                Text = "比对列（勾选要比对的列，默认全选）：",
                Dock = DockStyle.Top,
                Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60)
            };

            // Filled only from file A's headers, with every item checked. The checked names become
            // the compare columns, and a name missing from B's table compares as empty text.
            clbCompareCols = new CheckedListBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 9f),
                CheckOnClick = true
            };
            panelCols.Controls.Add(clbCompareCols);
            panelCols.Controls.Add(lblColsText);

            // Added bottom-up so that, under the docking rule above, file A's row shows first,
            // then B's row, the option row and the column list.
            panelConfig.Controls.Add(panelCols);
            panelConfig.Controls.Add(panelOption);
            panelConfig.Controls.Add(tableB);
            panelConfig.Controls.Add(tableA);

            // 底部
            panelBottom = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 50,
                BackColor = Color.FromArgb(248, 248, 248),
                Padding = new Padding(10, 9, 10, 9)
            };

            Panel leftBtnPanel = new Panel
            {
                Dock = DockStyle.Left,
                Width = 280,
                BackColor = Color.Transparent
            };

            btnCompare = new Button
            {
                Text = "开始对比",
                Dock = DockStyle.Left,
                Width = 130,
                Height = 32,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(220, 80, 60),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand
            };

            // Disabled until a compare succeeds. SetLoading leaves it alone, so only
            // BtnCompare_Click turns it on and off.
            btnSave = new Button
            {
                Text = "保存结果",
                Dock = DockStyle.Left,
                Width = 130,
                Height = 32,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9f),
                FlatAppearance = { BorderSize = 0 },
                Cursor = Cursors.Hand,
                Enabled = false
            };
            leftBtnPanel.Controls.Add(btnSave);
            leftBtnPanel.Controls.Add(btnCompare);

            // Marquee style because the worker reports no progress; the bar only shows that work
            // is running.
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
            panelBottom.Controls.Add(leftBtnPanel);

            // DataGridView
            dgv = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true,
                Font = new Font("Microsoft YaHei", 9f),
                ColumnHeadersHeight = 32,
                RowTemplate = { Height = 26 },
                GridColor = Color.FromArgb(220, 220, 220)
            };

            // The same docking rule applies to the whole control. panelTop and panelBottom claim
            // the edges first, panelConfig sits under the top panel, and dgv, added first, fills
            // the remaining space.
            this.Controls.Add(dgv);
            this.Controls.Add(panelConfig);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelTop);

            btnSelectA.Click += BtnSelectA_Click;
            btnSelectB.Click += BtnSelectB_Click;
            btnCompare.Click += BtnCompare_Click;
            btnSave.Click += BtnSave_Click;
        }

        /// <summary>
        /// Reads file A's header names on a worker task and refills both the A key list and the
        /// compare-column list, so picking A again resets every check to on. The await resumes on
        /// the UI thread before any control is touched.
        /// </summary>
        private async void BtnSelectA_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls" })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _fileA = ofd.FileName;
                    lblFileA.Text = Path.GetFileName(_fileA);
                    lblInfo.Text = "⏳ 正在读取文件A...";
                    lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                    SetLoading(true);

                    try
                    {
                        var headers = await Task.Run(() => GetHeaders(_fileA, (int)numHeaderRow.Value));
                        cmbKeyA.Items.Clear();
                        clbCompareCols.Items.Clear();
                        foreach (var h in headers)
                        {
                            cmbKeyA.Items.Add(h);
                            clbCompareCols.Items.Add(h, true);
                        }
                        // Preselects the first header so a key is chosen whenever any header
                        // exists. With no headers the list stays empty, and BtnCompare_Click stops
                        // at its key check.
                        if (cmbKeyA.Items.Count > 0) cmbKeyA.SelectedIndex = 0;
                        lblInfo.Text = "✅ 文件A已加载";
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("读取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        lblInfo.Text = "❌ 读取失败";
                        lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                    }
                    finally
                    {
                        // Runs on success and on failure, so the buttons are never left locked.
                        SetLoading(false);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as BtnSelectA_Click, but only cmbKeyB is filled: the compare columns always
        /// come from file A.
        /// </summary>
        private async void BtnSelectB_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog { Filter = "Excel 文件|*.xlsx;*.xls" })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _fileB = ofd.FileName;
                    lblFileB.Text = Path.GetFileName(_fileB);
                    lblInfo.Text = "⏳ 正在读取文件B...";
                    lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                    SetLoading(true);

                    try
                    {
                        var headers = await Task.Run(() => GetHeaders(_fileB, (int)numHeaderRow.Value));
                        cmbKeyB.Items.Clear();
                        foreach (var h in headers) cmbKeyB.Items.Add(h);
                        if (cmbKeyB.Items.Count > 0) cmbKeyB.SelectedIndex = 0;
                        lblInfo.Text = "✅ 文件B已加载";
                        lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("读取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        lblInfo.Text = "❌ 读取失败";
                        lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
                    }
                    finally
                    {
                        SetLoading(false);
                    }
                }
            }
        }

        /// <summary>
        /// Checks that both files and both keys are set, reads the control values, runs DoCompare
        /// on a worker task and then shows a three-row count summary. On an exception a message box
        /// reports it and btnSave stays disabled.
        /// </summary>
        private async void BtnCompare_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_fileA) || string.IsNullOrEmpty(_fileB))
            {
                MessageBox.Show("请先选择两个文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (cmbKeyA.SelectedIndex < 0 || cmbKeyB.SelectedIndex < 0)
            {
                MessageBox.Show("请选择匹配列！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Control values are read here on the UI thread and handed to the worker as plain
            // strings and a list.
            string keyA = cmbKeyA.SelectedItem.ToString();
            string keyB = cmbKeyB.SelectedItem.ToString();
            int headerRow = (int)numHeaderRow.Value;

            // Example: with items 编号, 姓名 and 分数 and only 分数 unchecked, compareCols is [编号, 姓名].
            // With nothing checked the list is empty, no pair can differ, and _dtDiff stays empty.
            List<string> compareCols = new List<string>();
            for (int i = 0; i < clbCompareCols.Items.Count; i++)
            {
                if (clbCompareCols.GetItemChecked(i))
                    compareCols.Add(clbCompareCols.Items[i].ToString());
            }

            SetLoading(true);
            lblInfo.Text = "⏳ 正在对比...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
            // Disabled first so an earlier result cannot be saved while a new compare runs or
            // after it fails.
            btnSave.Enabled = false;

            try
            {
                await Task.Run(() => DoCompare(keyA, keyB, headerRow, compareCols));

                // 显示结果汇总
                dgv.DataSource = null;
                DataTable summary = new DataTable();
                summary.Columns.Add("对比结果", typeof(string));
                summary.Columns.Add("数量", typeof(int));
                summary.Rows.Add("仅在A中（旧表有、新表无）", _dtOnlyA.Rows.Count);
                summary.Rows.Add("仅在B中（新表有、旧表无）", _dtOnlyB.Rows.Count);
                summary.Rows.Add("两边都有但数据不同", _dtDiff.Rows.Count);
                dgv.DataSource = summary;
                // Stretches the last column, the count, to fill the grid's width.
                if (dgv.Columns.Count > 0)
                    dgv.Columns[dgv.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                lblInfo.Text = "✅ 对比完成！";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"仅在A: {_dtOnlyA.Rows.Count} 行 | 仅在B: {_dtOnlyB.Rows.Count} 行 | 有差异: {_dtDiff.Rows.Count} 行";
                btnSave.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("对比失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblInfo.Text = "❌ 对比失败";
                lblInfo.ForeColor = Color.FromArgb(200, 0, 0);
            }
            finally
            {
                SetLoading(false);
            }
        }

        /// <summary>
        /// Writes the three result tables to one new .xlsx, one sheet each, in the order only-A,
        /// only-B, differing. The suggested file name carries the current time in yyyyMMdd_HHmmss
        /// form.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            using (var sfd = new SaveFileDialog
            {
                Filter = "Excel 文件|*.xlsx",
                FileName = $"对比结果_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx"
            })
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        IWorkbook wb = new XSSFWorkbook();
                        WriteSheet(wb, "仅在A中", _dtOnlyA);
                        WriteSheet(wb, "仅在B中", _dtOnlyB);
                        WriteSheet(wb, "有差异", _dtDiff);

                        // File.Create replaces any existing file at the chosen path.
                        using (FileStream fs = File.Create(sfd.FileName))
                        {
                            wb.Write(fs, false);
                        }
                        MessageBox.Show("🎉 结果已保存！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the first sheet and returns one unique, non-empty name for each cell position in
        /// the header row. Any extension other than .xlsx is read with HSSFWorkbook, the legacy
        /// .xls format. If the header row does not exist, the list is empty.
        /// </summary>
        private List<string> GetHeaders(string filePath, int headerRow)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook wb = Path.GetExtension(filePath).ToLower() != ".xlsx"
                    ? (IWorkbook)new HSSFWorkbook(fs)
                    : new XSSFWorkbook(fs, false);

                ISheet sheet = wb.GetSheetAt(0);
                IRow headerRowData = sheet.GetRow(headerRow - 1);
                List<string> headers = new List<string>();
                if (headerRowData != null)
                {
                    // LastCellNum is one more than the index of the last cell, so blank cells in
                    // the middle of the row still get a name based on their position.
                    for (int i = 0; i < headerRowData.LastCellNum; i++)
                    {
                        // ReadToDataTable names its columns from this list, so the names offered
                        // here are the DataTable columns used in the comparison. An empty or absent
                        // header is named after its place ("列3"); a repeated one gets a suffix
                        // starting at 2 ("分数_2"), since DataTable column names must be unique.
                        string baseName = CellText.Of(headerRowData.GetCell(i))?.Trim();
                        if (string.IsNullOrEmpty(baseName)) baseName = $"列{i + 1}";
                        string name = baseName;
                        // Example: headers 分数, 分数, 分数 become 分数, 分数_2, 分数_3, because the loop
                        // tries each suffix until it finds a name not yet in the list.
                        for (int dup = 2; headers.Contains(name); dup++) name = $"{baseName}_{dup}";
                        headers.Add(name);
                    }
                }
                return headers;
            }
        }

        /// <summary>
        /// Loads both files as string tables, indexes B by trimmed key, then walks A once. A key
        /// not in the index goes to _dtOnlyA; a matched key is checked over compareCols and removed
        /// from the index; whatever remains in the index afterwards becomes _dtOnlyB. Rows with an
        /// empty key are skipped on both sides and appear in no result.
        /// </summary>
        private void DoCompare(string keyA, string keyB, int headerRow, List<string> compareCols)
        {
            // 读取两个文件
            DataTable dtA = ReadToDataTable(_fileA, headerRow, keyA);
            DataTable dtB = ReadToDataTable(_fileB, headerRow, keyB);

            // 建立B的索引
            Dictionary<string, DataRow> dictB = new Dictionary<string, DataRow>();
            foreach (DataRow row in dtB.Rows)
            {
                string key = row[keyB]?.ToString()?.Trim() ?? "";
                if (!string.IsNullOrEmpty(key) && !dictB.ContainsKey(key))
                    dictB.Add(key, row);
            }

            // Clone copies only the column layout, so ImportRow can then add copies of source rows
            // with the same columns.
            _dtOnlyA = dtA.Clone();
            _dtOnlyB = dtB.Clone();
            _dtDiff = new DataTable();
            _dtDiff.Columns.Add("匹配键", typeof(string));
            // A column present only in A gets only its A_ column. Example: compareCols [姓名, 分数],
            // with both columns in A and B, gives 匹配键, A_姓名, B_姓名, A_分数, B_分数.
            foreach (var col in compareCols)
            {
                if (dtA.Columns.Contains(col)) _dtDiff.Columns.Add("A_" + col, typeof(string));
                if (dtB.Columns.Contains(col)) _dtDiff.Columns.Add("B_" + col, typeof(string));
            }

            foreach (DataRow rowA in dtA.Rows)
            {
                string key = rowA[keyA]?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(key)) continue;

                // Matched keys are removed from dictB below, so a second A row with an already
                // matched key lands in _dtOnlyA.
                if (!dictB.ContainsKey(key))
                {
                    // 仅在A中
                    _dtOnlyA.ImportRow(rowA);
                }
                else
                {
                    // 两边都有，比较差异
                    DataRow rowB = dictB[key];
                    bool hasDiff = false;
                    // Stops at the first differing column, since one difference is enough to list
                    // the row. The comparison is exact, case-sensitive text after trimming, so
                    // "abc" and "ABC" differ.
                    foreach (var col in compareCols)
                    {
                        string valA = rowA[col]?.ToString()?.Trim() ?? "";
                        // A column missing from B counts as empty text, so a non-empty A value in
                        // that column marks the row as different.
                        string valB = dtB.Columns.Contains(col) ? (rowB[col]?.ToString()?.Trim() ?? "") : "";
                        if (valA != valB)
                        {
                            hasDiff = true;
                            break;
                        }
                    }

                    if (hasDiff)
                    {
                        // The diff row records every compare column from both sides, not only the
                        // ones that differ, so the whole pair can be read side by side.
                        DataRow newRow = _dtDiff.NewRow();
                        newRow["匹配键"] = key;
                        foreach (var col in compareCols)
                        {
                            if (dtA.Columns.Contains(col)) newRow["A_" + col] = rowA[col]?.ToString()?.Trim() ?? "";
                            if (dtB.Columns.Contains(col)) newRow["B_" + col] = rowB[col]?.ToString()?.Trim() ?? "";
                        }
                        _dtDiff.Rows.Add(newRow);
                    }

                    // Removing the matched key leaves dictB holding only the B-only rows for the
                    // final loop.
                    dictB.Remove(key);
                }
            }

            // 剩下的都是仅在B中
            foreach (var kvp in dictB)
            {
                _dtOnlyB.ImportRow(kvp.Value);
            }
        }

        /// <summary>
        /// Builds a table of trimmed strings from the first sheet. Columns are named by GetHeaders,
        /// data starts on the row after the header row, and each row takes as many cells as the
        /// header row has. Missing rows are skipped, missing cells become empty strings, and cells
        /// past the header width are dropped.
        /// </summary>
        private DataTable ReadToDataTable(string filePath, int headerRow, string keyCol)
        {
            DataTable dt = new DataTable();
            // GetHeaders opens the file on its own, so the workbook is read twice. The names match
            // those shown in the lists because both reads use the same header row.
            List<string> headers = GetHeaders(filePath, headerRow);
            using (FileStream fs = File.OpenRead(filePath))
            {
                IWorkbook wb = Path.GetExtension(filePath).ToLower() != ".xlsx"
                    ? (IWorkbook)new HSSFWorkbook(fs)
                    : new XSSFWorkbook(fs, false);

                ISheet sheet = wb.GetSheetAt(0);
                IRow headerRowData = sheet.GetRow(headerRow - 1);

                for (int i = 0; i < headerRowData.LastCellNum; i++)
                {
                    // The names GetHeaders offered in the key and compare lists, unique and never
                    // empty.
                    dt.Columns.Add(headers[i], typeof(string));
                }

                // headerRow is one-based and NPOI rows are zero-based, so starting r at headerRow
                // begins at the first row below the header. Example: with header row 2, the names
                // are at index 1 and reading starts at index 2. LastRowNum is inclusive.
                for (int r = headerRow; r <= sheet.LastRowNum; r++)
                {
                    IRow dataRow = sheet.GetRow(r);
                    if (dataRow == null) continue;
                    DataRow newRow = dt.NewRow();
                    // Cells are written by position, which matches the order in which the header
                    // columns were added above.
                    for (int c = 0; c < headerRowData.LastCellNum; c++)
                    {
                        newRow[c] = CellText.Of(dataRow.GetCell(c))?.Trim() ?? "";
                    }
                    dt.Rows.Add(newRow);
                }
            }
            return dt;
        }

        /// <summary>
        /// Writes the column names to row 0 and each DataTable row one row lower, all as text
        /// cells. An empty table still yields a sheet holding only the header row.
        /// </summary>
        private void WriteSheet(IWorkbook wb, string sheetName, DataTable dt)
        {
            ISheet sheet = wb.CreateSheet(sheetName);
            IRow headerRowData = sheet.CreateRow(0);
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                headerRowData.CreateCell(i).SetCellValue(dt.Columns[i].ColumnName);
            }
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    row.CreateCell(c).SetCellValue(dt.Rows[r][c]?.ToString() ?? "");
                }
            }
        }

        /// <summary>
        /// Shows the loading label and the marquee, and locks file selection and compare while a
        /// worker task runs. btnSave is handled by BtnCompare_Click instead.
        /// </summary>
        private void SetLoading(bool on)
        {
            lblLoading.Visible = on;
            progressBar.Visible = on;
            btnSelectA.Enabled = !on;
            btnSelectB.Enabled = !on;
            btnCompare.Enabled = !on;
            this.Cursor = on ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Base Control disposal releases the child controls; this override adds the components
        /// container when one exists.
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
        /// Creates the components container that Dispose releases and sets scaling based on font
        /// size.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
