/*
 * A Windows Forms panel that collects file paths, computes a new name for each under one of six
 * rename rules, previews old and new names side by side, renames the files on disk, and can move
 * the last batch back. The path list _files is the shared state: adding files or folders appends
 * to it, rename and undo replace it with a list of the same length and order holding each file's
 * current path, and the preview is re-rendered from it every time. GetNewName is the one place
 * names are computed, used by both preview and rename, and it reads the rule and its parameters
 * straight from the controls. Renaming records new-path to old-path pairs in _undoMap, which undo
 * consumes and empties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SeldaRen
{
    public class UcBatchRename : UserControl
    {
        /// <summary>
        /// Paths of the files to rename, in the order shown and numbered; rename and undo swap in a
        /// rebuilt list so positions stay aligned with the 1-based index GetNewName receives.
        /// </summary>
        private List<string> _files = new List<string>();
        /// <summary>
        /// Maps each path a file was renamed to onto the path it had before, filled by the latest
        /// rename run only; undo looks up current paths here.
        /// </summary>
        private Dictionary<string, string> _undoMap = new Dictionary<string, string>();

        private Label lblStatus;
        private ListView lvPreview;
        private ComboBox cmbRule;
        private Panel pnlRuleParams;
        private Button btnAddFiles;
        private Button btnAddFolder;
        private Button btnClear;
        private Button btnPreview;
        private Button btnStart;
        private Button btnUndo;
        private CheckBox chkIncludeSub;
        private ProgressBar progressBar;

        /// <summary>
        /// Parameter inputs for all rules live together in pnlRuleParams, several at the same
        /// coordinates, and ShowRuleParams shows just the set for the chosen rule.
        /// </summary>
        private TextBox txtFind, txtReplace, txtPrefix, txtSuffix, txtExt, txtDateFmt, txtLen;
        private NumericUpDown numStart, numDigits, numStep;
        private CheckBox chkCase, chkFromFront;
        private ComboBox cmbDateSource;
        private Label lblDateSample;

        public UcBatchRename()
        {
            Dock = DockStyle.Fill;
            BackColor = Color.FromArgb(248, 248, 248);
            BuildUI();
        }

        private void BuildUI()
        {
            var pnlHeader = new Panel { Dock = DockStyle.Top, Height = 90, BackColor = Color.FromArgb(16, 124, 65) };
            var lblTitle = new Label
            {
                Text = "📁 批量文件重命名",
                Dock = DockStyle.Top,
                Height = 36,
                Font = new Font("Microsoft YaHei", 14f, FontStyle.Bold),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(16, 0, 0, 0)
            };
            lblStatus = new Label
            {
                Text = "就绪。共 0 个文件。",
                Dock = DockStyle.Bottom,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9f),
                ForeColor = Color.FromArgb(255, 255, 200),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(16, 0, 0, 0)
            };
            pnlHeader.Controls.Add(lblTitle);
            pnlHeader.Controls.Add(lblStatus);

            var pnlToolbar = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Color.White };
            btnAddFiles = new Button { Text = "➕ 添加文件", Left = 20, Top = 8, Width = 90, Height = 24 };
            btnAddFolder = new Button { Text = "📁 添加文件夹", Left = 120, Top = 8, Width = 110, Height = 24 };
            btnClear = new Button { Text = "🗑 清空", Left = 240, Top = 8, Width = 70, Height = 24 };
            chkIncludeSub = new CheckBox { Text = "包含子文件夹", Left = 320, Top = 10, AutoSize = true };
            pnlToolbar.Controls.AddRange(new Control[] { btnAddFiles, btnAddFolder, btnClear, chkIncludeSub });

            var pnlRule = new Panel { Dock = DockStyle.Top, Height = 36, BackColor = Color.White };
            var lblRule = new Label { Text = "规则：", Left = 20, Top = 10, Width = 40 };
            cmbRule = new ComboBox { Left = 60, Top = 8, Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
            // The item texts double as rule keys: ShowRuleParams and GetNewName compare
            // cmbRule.Text against these exact strings, so changing one here means changing it in
            // both places.
            cmbRule.Items.AddRange(new object[] { "查找替换", "添加前缀/后缀", "序号编号", "修改扩展名", "添加日期前缀", "长度截取" });
            // Set before the SelectedIndexChanged handler is attached below, so it raises nothing;
            // the ShowRuleParams call at the end of BuildUI sets up the first rule's inputs
            // instead.
            cmbRule.SelectedIndex = 0;
            pnlRule.Controls.Add(lblRule);
            pnlRule.Controls.Add(cmbRule);

            pnlRuleParams = new Panel
            {
                Dock = DockStyle.Top,
                Height = 110,
                BackColor = Color.FromArgb(245, 250, 245)
            };
            // Must run before the event wiring below, because txtDateFmt and cmbDateSource are
            // created there.
            InitRuleParams();

            var pnlBottom = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Color.White };
            btnPreview = new Button
            {
                Text = "👁 预览",
                Left = 20,
                Top = 8,
                Width = 80,
                Height = 24,
                BackColor = Color.FromArgb(70, 130, 200),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnStart = new Button
            {
                Text = "▶ 开始重命名",
                Left = 110,
                Top = 8,
                Width = 100,
                Height = 24,
                BackColor = Color.FromArgb(220, 80, 60),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnUndo = new Button
            {
                Text = "↺ 撤销",
                Left = 220,
                Top = 8,
                Width = 80,
                Height = 24,
                BackColor = Color.Gray,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Enabled = false
            };
            pnlBottom.Controls.Add(btnPreview);
            pnlBottom.Controls.Add(btnStart);
            pnlBottom.Controls.Add(btnUndo);

            var pnlTable = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(20, 5, 20, 5) };
            lvPreview = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                Font = new Font("Microsoft YaHei", 9f)
            };
            lvPreview.Columns.Add("序号", 50);
            lvPreview.Columns.Add("原文件名", 200);
            lvPreview.Columns.Add("新文件名", 200);
            lvPreview.Columns.Add("状态", 100);
            pnlTable.Controls.Add(lvPreview);

            var pnlStatus = new Panel { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.FromArgb(240, 240, 240) };
            // A marquee with speed 0 stays still; BtnStart raises the speed and shows the bar only
            // while a batch runs.
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            pnlStatus.Controls.Add(progressBar);

            // WinForms docks children from the last added to the first, so pnlHeader takes the top
            // edge first, the other Top panels stack beneath it in reverse order of adding,
            // pnlStatus takes the bottom, and pnlTable, added first, fills whatever is left.
            Controls.Add(pnlTable);
            Controls.Add(pnlStatus);
            Controls.Add(pnlBottom);
            Controls.Add(pnlRuleParams);
            Controls.Add(pnlRule);
            Controls.Add(pnlToolbar);
            Controls.Add(pnlHeader);

            btnAddFiles.Click += BtnAddFiles_Click;
            btnAddFolder.Click += BtnAddFolder_Click;
            btnClear.Click += BtnClear_Click;
            chkIncludeSub.CheckedChanged += ChkIncludeSub_CheckedChanged;
            cmbRule.SelectedIndexChanged += CmbRule_SelectedIndexChanged;
            btnPreview.Click += BtnPreview_Click;
            btnStart.Click += BtnStart_Click;
            btnUndo.Click += BtnUndo_Click;
            // Only the date rule's two inputs refresh the sample and preview as they change; edits
            // in the other parameter fields show once Preview is pressed or the rule or file list
            // changes.
            txtDateFmt.TextChanged += (s, e) => { UpdateDateSample(); DoPreview(); };
            cmbDateSource.SelectedIndexChanged += (s, e) => { UpdateDateSample(); DoPreview(); };

            // Applies the initial rule's layout, then writes the file count; both end in
            // DoPreview, which on an empty list just clears the table.
            ShowRuleParams();
            RefreshUI();
        }

        private void InitRuleParams()
        {
            txtFind = new TextBox { Left = 60, Top = 8, Width = 160 };
            txtReplace = new TextBox { Left = 290, Top = 8, Width = 160 };
            chkCase = new CheckBox { Text = "区分大小写", Left = 460, Top = 10, AutoSize = true };
            var l1 = new Label { Text = "查找：", Left = 20, Top = 10, Width = 40 };
            var l2 = new Label { Text = "替换为：", Left = 230, Top = 10, Width = 60 };
            pnlRuleParams.Controls.Add(l1); pnlRuleParams.Controls.Add(txtFind);
            pnlRuleParams.Controls.Add(l2); pnlRuleParams.Controls.Add(txtReplace);
            pnlRuleParams.Controls.Add(chkCase);

            txtPrefix = new TextBox { Left = 60, Top = 38, Width = 160 };
            txtSuffix = new TextBox { Left = 290, Top = 38, Width = 160 };
            var l3 = new Label { Text = "前缀：", Left = 20, Top = 40, Width = 40 };
            var l4 = new Label { Text = "后缀：", Left = 230, Top = 40, Width = 60 };
            pnlRuleParams.Controls.Add(l3); pnlRuleParams.Controls.Add(txtPrefix);
            pnlRuleParams.Controls.Add(l4); pnlRuleParams.Controls.Add(txtSuffix);

            // No Maximum is given for start and step, so the NumericUpDown default upper bound
            // applies to them.
            numStart = new NumericUpDown { Left = 60, Top = 68, Width = 60, Minimum = 1, Value = 1 };
            numDigits = new NumericUpDown { Left = 170, Top = 68, Width = 50, Minimum = 1, Maximum = 10, Value = 3 };
            numStep = new NumericUpDown { Left = 270, Top = 68, Width = 50, Minimum = 1, Value = 1 };
            var l5 = new Label { Text = "起始：", Left = 20, Top = 70, Width = 40 };
            var l6 = new Label { Text = "位数：", Left = 130, Top = 70, Width = 40 };
            var l7 = new Label { Text = "步长：", Left = 230, Top = 70, Width = 40 };
            pnlRuleParams.Controls.Add(l5); pnlRuleParams.Controls.Add(numStart);
            pnlRuleParams.Controls.Add(l6); pnlRuleParams.Controls.Add(numDigits);
            pnlRuleParams.Controls.Add(l7); pnlRuleParams.Controls.Add(numStep);

            // The extension and date inputs reuse the top row of the find/replace inputs, and the
            // length row reuses the prefix/suffix row; the rules keep them from showing together.
            txtExt = new TextBox { Left = 90, Top = 8, Width = 80, Text = "jpg" };
            var l8 = new Label { Text = "新扩展名：", Left = 20, Top = 10, Width = 70 };
            pnlRuleParams.Controls.Add(l8); pnlRuleParams.Controls.Add(txtExt);

            cmbDateSource = new ComboBox { Left = 60, Top = 8, Width = 110, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbDateSource.Items.AddRange(new object[] { "修改时间", "创建时间" });
            cmbDateSource.SelectedIndex = 0;
            var l9 = new Label { Text = "日期来源：", Left = 20, Top = 10, Width = 70 };
            txtDateFmt = new TextBox { Left = 180, Top = 8, Width = 120, Text = "yyyyMMdd_" };
            var l10 = new Label { Text = "格式：", Left = 310, Top = 10, Width = 45 };
            lblDateSample = new Label { Left = 360, Top = 10, Width = 180, ForeColor = Color.Gray, Font = new Font("Microsoft YaHei", 8f) };
            pnlRuleParams.Controls.Add(l9); pnlRuleParams.Controls.Add(cmbDateSource);
            pnlRuleParams.Controls.Add(l10); pnlRuleParams.Controls.Add(txtDateFmt);
            pnlRuleParams.Controls.Add(lblDateSample);

            txtLen = new TextBox { Left = 60, Top = 38, Width = 50, Text = "5" };
            chkFromFront = new CheckBox { Text = "从前截取", Left = 120, Top = 40, AutoSize = true, Checked = true };
            var l11 = new Label { Text = "保留：", Left = 20, Top = 40, Width = 40 };
            pnlRuleParams.Controls.Add(l11); pnlRuleParams.Controls.Add(txtLen);
            pnlRuleParams.Controls.Add(chkFromFront);

            // Everything starts hidden; ShowRuleParams decides what appears.
            foreach (Control c in pnlRuleParams.Controls)
                c.Visible = false;
        }

        /// <summary>
        /// Renders the current format against today's date so the prefix shape is visible before
        /// any file is touched; a blank format falls back to the same default GetNewName uses.
        /// </summary>
        private void UpdateDateSample()
        {
            try
            {
                string fmt = string.IsNullOrWhiteSpace(txtDateFmt.Text) ? "yyyyMMdd_" : txtDateFmt.Text;
                lblDateSample.Text = "示例：" + DateTime.Now.ToString(fmt) + "原文件名";
            }
            catch
            {
                // DateTime.ToString throws FormatException on a malformed pattern; the label then
                // reports an invalid format instead of a sample.
                lblDateSample.Text = "格式无效";
            }
        }

        /// <summary>
        /// Hides all parameter inputs, then shows the ones the selected rule reads in GetNewName
        /// and sizes the panel to the rows they occupy: 45 for one row, 75 for two, 105 for three.
        /// </summary>
        private void ShowRuleParams()
        {
            foreach (Control c in pnlRuleParams.Controls)
                c.Visible = false;

            string rule = cmbRule.Text;
            if (rule == "查找替换")
            {
                txtFind.Visible = true; txtReplace.Visible = true; chkCase.Visible = true;
                pnlRuleParams.Height = 45;
            }
            else if (rule == "添加前缀/后缀")
            {
                txtPrefix.Visible = true; txtSuffix.Visible = true;
                pnlRuleParams.Height = 75;
            }
            else if (rule == "序号编号")
            {
                numStart.Visible = true; numDigits.Visible = true; numStep.Visible = true;
                pnlRuleParams.Height = 105;
            }
            else if (rule == "修改扩展名")
            {
                txtExt.Visible = true;
                pnlRuleParams.Height = 45;
            }
            else if (rule == "添加日期前缀")
            {
                cmbDateSource.Visible = true; txtDateFmt.Visible = true; lblDateSample.Visible = true;
                pnlRuleParams.Height = 45;
                UpdateDateSample();
            }
            else if (rule == "长度截取")
            {
                txtLen.Visible = true; chkFromFront.Visible = true;
                pnlRuleParams.Height = 75;
            }

            // A rule change alters every computed name, so the table is rebuilt.
            DoPreview();
        }

        private void BtnAddFiles_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Multiselect = true })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    foreach (string file in ofd.FileNames)
                    {
                        // Exact, case-sensitive string match, so a path already listed is not
                        // added twice; each check scans the whole list.
                        if (!_files.Contains(file))
                            _files.Add(file);
                    }
                }
            }
            RefreshUI();
        }

        private void BtnAddFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    // The checkbox is read only here, when a folder is added; toggling it later
                    // does not change files already listed.
                    SearchOption option = chkIncludeSub.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                    string[] files;
                    // With AllDirectories a single unreadable subfolder makes GetFiles throw, so
                    // the whole folder is skipped and nothing from it is added.
                    try { files = Directory.GetFiles(fbd.SelectedPath, "*.*", option); }
                    catch (Exception ex)
                    {
                        MessageBox.Show("添加文件夹失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    foreach (string file in files)
                    {
                        if (!_files.Contains(file))
                            _files.Add(file);
                    }
                }
            }
            RefreshUI();
        }

        private void BtnClear_Click(object sender, EventArgs e)
        {
            _files.Clear();
            // With the map empty, a later Undo click returns at once, since it finds nothing to
            // restore.
            _undoMap.Clear();
            RefreshUI();
        }

        private void ChkIncludeSub_CheckedChanged(object sender, EventArgs e)
        {
            RefreshUI();
        }

        private void CmbRule_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowRuleParams();
        }

        private void BtnPreview_Click(object sender, EventArgs e)
        {
            DoPreview();
        }

        private void RefreshUI()
        {
            lblStatus.Text = "就绪。共 " + _files.Count + " 个文件。";
            DoPreview();
        }

        /// <summary>
        /// Rebuilds the whole table from _files on each call, numbering rows from 1 with the same
        /// index the rename run passes to GetNewName, so sequence numbers and dates match what will
        /// be written. The new name is shown before any "_n" suffix the rename adds on collision,
        /// and only bare file names appear, so equal names from different folders look alike.
        /// </summary>
        private void DoPreview()
        {
            lvPreview.Items.Clear();
            for (int i = 0; i < _files.Count; i++)
            {
                string original = Path.GetFileName(_files[i]);
                string newName = GetNewName(original, i + 1);
                var item = new ListViewItem((i + 1).ToString());
                item.SubItems.Add(original);
                item.SubItems.Add(newName);
                // Ordinal string equality, matching the check BtnStart uses to skip a file.
                item.SubItems.Add(original == newName ? "未变化" : "待重命名");
                lvPreview.Items.Add(item);
            }
        }

        /// <summary>
        /// Splits off the extension, applies the selected rule to the base name (or, for the
        /// extension rule, to the extension) and joins them again. idx is 1-based and must be the
        /// file's position in _files, because the sequence rule counts from it and the date rule
        /// reads the timestamp of _files[idx - 1].
        /// </summary>
        private string GetNewName(string fileName, int idx)
        {
            string nameNoExt = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);

            switch (cmbRule.Text)
            {
                case "查找替换":
                    string find = txtFind.Text;
                    string replace = txtReplace.Text;
                    // An empty search text leaves the name as is in both modes.
                    if (!string.IsNullOrEmpty(find))
                    {
                        // string.Replace compares ordinally, so this branch is case-sensitive; the
                        // other branch escapes the search text so characters like "." or "(" match
                        // literally, and doubles "$" so the replacement is inserted verbatim
                        // rather than read as a group reference. With case ignored, find "img" and
                        // replace "photo" turn "IMG_01" into "photo_01".
                        if (chkCase.Checked)
                            nameNoExt = nameNoExt.Replace(find, replace);
                        else
                            nameNoExt = System.Text.RegularExpressions.Regex.Replace(
                                nameNoExt,
                                System.Text.RegularExpressions.Regex.Escape(find),
                                replace.Replace("$", "$$"),
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    }
                    break;

                case "添加前缀/后缀":
                    // Affixes go around the base name, so the extension stays last: prefix "a_"
                    // and suffix "_b" turn "x.txt" into "a_x_b.txt".
                    nameNoExt = txtPrefix.Text + nameNoExt + txtSuffix.Text;
                    break;

                case "序号编号":
                    // With start 1, step 2 and 3 digits, the third file gets 1 + 2 × 2 = 5, padded
                    // to "005", giving "005_name". PadLeft never shortens, so 1234 with 3 digits
                    // stays "1234".
                    decimal num = numStart.Value + (idx - 1) * numStep.Value;
                    string numStr = num.ToString().PadLeft((int)numDigits.Value, '0');
                    nameNoExt = numStr + "_" + nameNoExt;
                    break;

                case "修改扩展名":
                    // TrimStart removes every leading dot, so "jpg", ".jpg" and "..jpg" all give
                    // ".jpg"; an empty box keeps the old extension, and a file without one gains
                    // the new one.
                    ext = string.IsNullOrEmpty(txtExt.Text) ? ext : ("." + txtExt.Text.TrimStart('.'));
                    break;

                case "添加日期前缀":
                    string path = _files[idx - 1];
                    // Index 1 is the creation-time entry; any other selection uses the last write
                    // time. Timestamps are read from disk on every preview as well as on rename.
                    DateTime dt = cmbDateSource.SelectedIndex == 1 ? File.GetCreationTime(path) : File.GetLastWriteTime(path);
                    string fmt = string.IsNullOrWhiteSpace(txtDateFmt.Text) ? "yyyyMMdd_" : txtDateFmt.Text;
                    // On a malformed format the FormatException is caught and the base name is
                    // left without a prefix, in line with the invalid-format text UpdateDateSample
                    // shows.
                    try
                    {
                        nameNoExt = dt.ToString(fmt) + nameNoExt;
                    }
                    catch (FormatException)
                    {
                    }
                    break;

                case "长度截取":
                    // TryParse writes 0 into len on failure, overriding the initial 5, so a
                    // non-numeric entry leaves the name uncut; the len > 0 test also skips zero or
                    // negative values, and names no longer than len are kept whole.
                    int len = 5;
                    int.TryParse(txtLen.Text, out len);
                    if (len > 0 && nameNoExt.Length > len)
                    {
                        // With len 5, "holiday2024" becomes "holid" from the front and "y2024"
                        // from the back.
                        if (chkFromFront.Checked)
                            nameNoExt = nameNoExt.Substring(0, len);
                        else
                            nameNoExt = nameNoExt.Substring(nameNoExt.Length - len);
                    }
                    break;
            }

            return nameNoExt + ext;
        }

        /// <summary>
        /// Renames every listed file in order within the click handler, computing each name with
        /// GetNewName and the same 1-based index as the preview, then rebuilds _files so each entry
        /// holds the file's current path.
        /// </summary>
        private void BtnStart_Click(object sender, EventArgs e)
        {
            if (_files.Count == 0)
            {
                MessageBox.Show("请先添加文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Only the newest batch is kept for undo; earlier pairs are discarded here before any
            // rename runs.
            _undoMap.Clear();
            progressBar.Visible = true;
            progressBar.MarqueeAnimationSpeed = 30;
            btnStart.Enabled = false;

            int success = 0, fail = 0;
            var newList = new List<string>();

            for (int i = 0; i < _files.Count; i++)
            {
                string filePath = _files[i];
                string dir = Path.GetDirectoryName(filePath);
                string oldName = Path.GetFileName(filePath);
                string newName = GetNewName(oldName, i + 1);

                // A file whose name the rule leaves unchanged is not moved and keeps its path.
                if (string.Equals(oldName, newName, StringComparison.Ordinal))
                {
                    newList.Add(filePath);
                    continue;
                }

                string newPath = Path.Combine(dir, newName);
                int suffix = 1;
                // Appends "_n" to the already adjusted name until the target is free, so with
                // "a.txt" and "a_1.txt" both present the name goes to "a_1.txt" and then
                // "a_1_2.txt". The case-insensitive comparison with the source path lets a
                // case-only rename such as "A.txt" to "a.txt" go straight to File.Move instead of
                // treating the file itself as a clash.
                while (File.Exists(newPath) && !string.Equals(filePath, newPath, StringComparison.OrdinalIgnoreCase))
                {
                    string newNameNoExt = Path.GetFileNameWithoutExtension(newName);
                    newName = newNameNoExt + "_" + suffix + Path.GetExtension(newName);
                    newPath = Path.Combine(dir, newName);
                    suffix++;
                }

                try
                {
                    File.Move(filePath, newPath);
                    // Recorded only after the move succeeds, keyed by the new path because that is
                    // what _files holds afterwards and what undo looks up.
                    _undoMap[newPath] = filePath;
                    newList.Add(newPath);
                    success++;
                }
                catch (Exception ex)
                {
                    // A failed file keeps its old path and position; the error is shown per file,
                    // so one batch can raise several dialogs before finishing.
                    newList.Add(filePath);
                    fail++;
                    MessageBox.Show("重命名失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // newList has one entry per original file in the same order, so row numbers and
            // sequence indexes stay the same in the next preview.
            _files = newList;
            progressBar.Visible = false;
            btnStart.Enabled = true;
            // Undo is offered only when at least one file actually moved.
            btnUndo.Enabled = _undoMap.Count > 0;
            lblStatus.Text = "完成！成功 " + success + "，失败 " + fail + "。";
            MessageBox.Show("重命名完成！\n成功：" + success + "\n失败：" + fail, "完成", MessageBoxButtons.OK, success > 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            DoPreview();
        }

        /// <summary>
        /// Moves each file whose current path is a key in _undoMap back to its recorded old path
        /// and lists that path instead; files not in the map, or no longer at their new path, stay
        /// as they are.
        /// </summary>
        private void BtnUndo_Click(object sender, EventArgs e)
        {
            if (_undoMap.Count == 0)
                return;

            int restored = 0, failed = 0;
            var newList = new List<string>();

            // Undo walks the file list in its order, so every file stays in the list where it
            // was; files the batch left alone are kept as they are.
            foreach (string path in _files)
            {
                if (!_undoMap.TryGetValue(path, out string original)) { newList.Add(path); continue; }
                try
                {
                    // A file moved or deleted outside the panel since the rename counts as failed
                    // and keeps its listed path.
                    if (File.Exists(path))
                    {
                        // File.Move throws if the old path has been taken again, for instance by a
                        // new file of that name; the catch below counts it as failed.
                        File.Move(path, original);
                        newList.Add(original);
                        restored++;
                    }
                    else
                    {
                        newList.Add(path);
                        failed++;
                    }
                }
                catch
                {
                    newList.Add(path);
                    failed++;
                }
            }

            _files = newList;
            // The whole map is cleared, failures included, so entries that could not be restored
            // are not offered again.
            _undoMap.Clear();
            btnUndo.Enabled = false;
            // The status line reports only the restored count; the dialog also shows failures.
            lblStatus.Text = "撤销完成，恢复 " + restored + " 个文件。";
            MessageBox.Show("撤销完成！\n已恢复：" + restored + "\n失败：" + failed, "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            DoPreview();
        }
    }
}
