/*
 * A WinForms user control that lays itself out in code and renames the image files in a chosen
 * folder to a numbered scheme. The scheme is either a fixed prefix plus a zero-padded counter, or
 * the original base name plus the counter, with an optional replacement extension. Preview fills
 * the list with up to 200 proposed names and pixel sizes and touches no files. Start copies the
 * option values on the UI thread, then lists and renames files on a thread-pool worker, passing
 * every list and status update back through Invoke. Both paths filter and build names the same
 * way, but only Start adds collision suffixes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SeldaRen
{
    public class UcImageBatchRename : UserControl
    {
        private TextBox txtInput;
        private Button btnSelectFolder;
        private Button btnStart;
        private Label lblStatus;
        private CheckBox chkRecursive;
        private TextBox txtPrefix;
        private NumericUpDown numStart;
        private NumericUpDown numDigits;
        private ComboBox cmbMode;
        private ComboBox cmbFormat;
        /// <summary>
        /// Shared results table, cleared at the start of both preview and rename runs.
        /// </summary>
        private ListView _listView;
        private Label _lblExample;
        /// <summary>
        /// IsImage compares a lowercased extension against these entries, so each must be lowercase
        /// and include the leading dot.
        /// </summary>
        private static readonly string[] _imageExts = { ".png", ".jpg", ".jpeg", ".webp", ".bmp", ".gif", ".tiff" };

        public UcImageBatchRename()
        {
            this.Dock = DockStyle.Fill;
            BuildUI();
        }

        private void BuildUI()
        {
            var panelTip = new Panel { Dock = DockStyle.Top, Height = 54, BackColor = Color.FromArgb(255, 251, 230), Padding = new Padding(10, 6, 10, 6) };
            panelTip.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(102, 77, 0),
                Font = new Font("Microsoft YaHei", 9f),
                Text = "【图片批量重命名】专用于图片文件。支持前缀+序号、原图名+序号，可选统一输出格式。\n  电商场景：主图/详情图统一编号，上传平台时图片顺序与商品一一对应。"
            });

            var panelOpt = new Panel { Dock = DockStyle.Top, Height = 230, Padding = new Padding(10) };
            // Controls use absolute pixel positions, one named offset per visual row.
            int y = 12, row1 = 46, row2 = 80, row3 = 114, row4 = 148;

            // Read-only, so only the folder dialog changes it; the placeholder text is not an
            // existing directory, so the folder checks reject it until a folder is picked.
            txtInput = new TextBox { Left = 10, Top = y, Width = 380, ReadOnly = true, Text = "选择图片文件夹..." };
            btnSelectFolder = new Button { Left = 400, Top = y - 2, Width = 100, Text = "选择文件夹" };
            btnSelectFolder.Click += BtnSelectFolder_Click;
            chkRecursive = new CheckBox { Left = 510, Top = y, AutoSize = true, Text = "包含子文件夹" };

            var lbMode = new Label { Left = 10, Top = row1, AutoSize = true, Text = "命名模式：" };
            cmbMode = new ComboBox { Left = 80, Top = row1 - 2, Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbMode.Items.AddRange(new object[] { "前缀 + 序号（推荐）", "原图名 + 序号" });
            cmbMode.SelectedIndex = 0;
            cmbMode.SelectedIndexChanged += (s, e) => UpdateUI();

            var lbPrefix = new Label { Left = 10, Top = row2, AutoSize = true, Text = "图片前缀：" };
            txtPrefix = new TextBox { Left = 80, Top = row2 - 2, Width = 150, Text = "IMG" };
            var lbStart = new Label { Left = 250, Top = row2, AutoSize = true, Text = "起始：" };
            // The range 0 to 999999 keeps the later int cast in range.
            numStart = new NumericUpDown { Left = 295, Top = row2 - 2, Width = 55, Minimum = 0, Maximum = 999999, Value = 1 };
            var lbDigits = new Label { Left = 370, Top = row2, AutoSize = true, Text = "位数：" };
            // Pad width for the counter; PadLeft never truncates, so with 3 digits the counter
            // 1234 still prints as 1234.
            numDigits = new NumericUpDown { Left = 415, Top = row2 - 2, Width = 50, Minimum = 1, Maximum = 10, Value = 3 };

            var lbFormat = new Label { Left = 480, Top = row2, AutoSize = true, Text = "输出格式：" };
            cmbFormat = new ComboBox { Left = 550, Top = row2 - 2, Width = 80, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbFormat.Items.AddRange(new object[] { "保持原格式", ".jpg", ".png", ".webp" });
            cmbFormat.SelectedIndex = 0;
            cmbFormat.SelectedIndexChanged += (s, e) => UpdateUI();

            _lblExample = new Label { Left = 10, Top = row3, AutoSize = true, ForeColor = Color.DarkBlue, Text = "示例：IMG_001.jpg" };
            panelOpt.Controls.Add(_lblExample);

            var btnPreview = new Button { Left = 10, Top = row4, Width = 100, Text = "预览新名称" };
            btnPreview.Click += BtnPreview_Click;

            btnStart = new Button
            {
                Left = 120, Top = row4, Width = 120,
                Text = "开始重命名",
                BackColor = Color.FromArgb(0, 120, 60), ForeColor = Color.White
            };
            btnStart.Click += BtnStart_Click;
            lblStatus = new Label { Left = 260, Top = row4 + 5, AutoSize = true, Text = "就绪" };

            panelOpt.Controls.AddRange(new Control[]
            {
                txtInput, btnSelectFolder, chkRecursive,
                lbMode, cmbMode,
                lbPrefix, txtPrefix, lbStart, numStart, lbDigits, numDigits, lbFormat, cmbFormat,
                btnPreview, btnStart, lblStatus
            });

            _listView = new ListView
            {
                Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true
            };
            _listView.Columns.Add("原文件名", 200);
            _listView.Columns.Add("尺寸", 80);
            _listView.Columns.Add("新文件名", 200);
            _listView.Columns.Add("状态", 60);

            // Docking is laid out from the last-added control backwards, so the tip panel takes
            // the top edge first, the option panel sits below it and the list fills what remains.
            this.Controls.Add(_listView);
            this.Controls.Add(panelOpt);
            this.Controls.Add(panelTip);

            UpdateUI();
        }

        /// <summary>
        /// Rebuilds the sample name from the current options and enables the prefix box only in
        /// prefix mode; with prefix IMG, 3 digits and keep-format it shows IMG_001.jpg.
        /// </summary>
        private void UpdateUI()
        {
            if (!this.IsHandleCreated) return;
            bool isPrefix = cmbMode.SelectedIndex == 0;
            txtPrefix.Enabled = isPrefix;
            string prefix = isPrefix ? txtPrefix.Text : "原图名";
            string digit = "1".PadLeft((int)numDigits.Value, '0');
            // The keep-format entry has no extension of its own, so the sample falls back to .jpg;
            // the other entries' text is the extension itself.
            string ext = cmbFormat.SelectedIndex == 0 ? ".jpg" : cmbFormat.Text;
            _lblExample.Text = $"示例：{prefix}_{digit}{ext}";
        }

        private void BtnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog { Description = "选择图片文件夹" })
                if (dlg.ShowDialog() == DialogResult.OK) txtInput.Text = dlg.SelectedPath;
        }

        /// <summary>
        /// Case-insensitive because of ToLower: A.JPG matches .jpg, while a name without an
        /// extension yields an empty string and matches nothing.
        /// </summary>
        private static bool IsImage(string path)
        {
            string ext = Path.GetExtension(path).ToLower();
            foreach (var e in _imageExts) if (e == ext) return true;
            return false;
        }

        private void BtnPreview_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtInput.Text) || !Directory.Exists(txtInput.Text))
            { MessageBox.Show("请先选择图片文件夹"); return; }

            _listView.Items.Clear();
            var option = chkRecursive.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            string[] files;
            // Every file is listed and filtered afterwards; any listing error, such as an
            // unreadable subfolder in recursive mode, ends the preview with a status message.
            try { files = Directory.GetFiles(txtInput.Text, "*.*", option); }
            catch (Exception ex) { lblStatus.Text = "失败：" + ex.Message; return; }

            bool isPrefix = cmbMode.SelectedIndex == 0;
            string prefix = txtPrefix.Text.Trim();
            int start = (int)numStart.Value;
            int digits = (int)numDigits.Value;

            // Only images advance the counter, so non-image files never use up a number.
            int idx = start;
            int count = 0;
            foreach (string file in files)
            {
                if (!IsImage(file)) continue;
                string ext = Path.GetExtension(file).ToLower();
                // Preview reads the combo text directly because it runs on the UI thread.
                string extOut = cmbFormat.SelectedIndex == 0 ? ext : cmbFormat.Text;
                string newName;
                if (isPrefix)
                    newName = prefix + "_" + idx.ToString().PadLeft(digits, '0') + extOut;
                else
                    newName = Path.GetFileNameWithoutExtension(file) + "_" + idx.ToString().PadLeft(digits, '0') + extOut;

                string size = "";
                try
                {
                    // The image is loaded just to read its size; the using block disposes it
                    // before anything else touches the file, and any load failure shows a question
                    // mark.
                    using (var img = Image.FromFile(file))
                        size = $"{img.Width}×{img.Height}";
                }
                catch { size = "?"; }

                var item = new ListViewItem(Path.GetFileName(file));
                item.SubItems.Add(size);
                item.SubItems.Add(newName);
                item.SubItems.Add("预览");
                _listView.Items.Add(item);
                idx++; count++;
                // The preview stops at 200 rows, so the status count never exceeds 200 even if
                // more images exist.
                if (count >= 200) break;
            }
            lblStatus.Text = $"预览了 {count} 张图片的新名称";
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtInput.Text) || !Directory.Exists(txtInput.Text))
            { MessageBox.Show("请先选择图片文件夹"); return; }

            // A prefix is required only in prefix mode; the original-name mode ignores the box.
            if (cmbMode.SelectedIndex == 0 && string.IsNullOrEmpty(txtPrefix.Text))
            { MessageBox.Show("请输入图片前缀"); return; }

            var r = MessageBox.Show("确认重命名？此操作仅改文件名，原图片内容不变。",
                "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (r != DialogResult.Yes) return;

            // Disabled so a second run cannot start; it is re-enabled when the worker finishes or
            // fails to list the folder.
            btnStart.Enabled = false;
            lblStatus.Text = "处理中...";
            _listView.Items.Clear();

            // Option values are copied here on the UI thread so the worker uses these snapshots
            // rather than reading the controls.
            string folder = txtInput.Text;
            bool recursive = chkRecursive.Checked;
            bool isPrefix = cmbMode.SelectedIndex == 0;
            string prefix = txtPrefix.Text.Trim();
            int start = (int)numStart.Value;
            int digits = (int)numDigits.Value;
            int formatIdx = cmbFormat.SelectedIndex;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                string[] files;
                try { files = Directory.GetFiles(folder, "*.*", option); }
                catch (Exception ex)
                {
                    // A folder that cannot be listed ends the run here, on the UI thread, with the
                    // button back.
                    this.Invoke(new Action(() => { lblStatus.Text = "失败：" + ex.Message; btnStart.Enabled = true; }));
                    return;
                }
                int ok = 0, skip = 0, fail = 0;
                // The counter advances for renamed, skipped and failed images alike, so each
                // number stays tied to the image's position in the listing order.
                int idx = start;

                foreach (string file in files)
                {
                    if (!IsImage(file)) continue;
                    string ext = Path.GetExtension(file).ToLower();
                    // The extension comes from the item text at the snapshotted index, such as
                    // .png.
                    string extOut = formatIdx == 0 ? ext : cmbFormat.Items[formatIdx].ToString();
                    string newName;
                    if (isPrefix)
                        newName = prefix + "_" + idx.ToString().PadLeft(digits, '0') + extOut;
                    else
                        newName = Path.GetFileNameWithoutExtension(file) + "_" + idx.ToString().PadLeft(digits, '0') + extOut;

                    // Files stay in their own folder, but in recursive mode one counter runs
                    // across all folders: a/x.jpg becomes IMG_001.jpg and then b/y.jpg becomes
                    // IMG_002.jpg.
                    string newPath = Path.Combine(Path.GetDirectoryName(file), newName);
                    int suffix = 0;
                    // While another file already holds the target, _1, _2 and so on are appended
                    // after the counter: if IMG_001.jpg exists the target becomes IMG_001_1.jpg,
                    // then IMG_001_2.jpg. A target equal to the source itself stops the loop.
                    while (File.Exists(newPath) && !string.Equals(newPath, file, StringComparison.OrdinalIgnoreCase))
                    {
                        suffix++;
                        string n = isPrefix ? $"{prefix}_{idx.ToString().PadLeft(digits, '0')}_{suffix}{extOut}"
                            : $"{Path.GetFileNameWithoutExtension(file)}_{idx.ToString().PadLeft(digits, '0')}_{suffix}{extOut}";
                        newPath = Path.Combine(Path.GetDirectoryName(file), n);
                        newName = n;
                    }

                    // A file already carrying its target name, ignoring case, is counted as
                    // skipped; img_001.jpg is skipped for the target IMG_001.jpg, and the counter
                    // still moves on.
                    if (string.Equals(Path.GetFileName(file), newName, StringComparison.OrdinalIgnoreCase))
                    { skip++; idx++; continue; }

                    // The row is added before the move with blank size and status; this path does
                    // not read image dimensions.
                    var item = new ListViewItem(Path.GetFileName(file));
                    item.SubItems.Add("");
                    item.SubItems.Add(newName);
                    item.SubItems.Add("");
                    // Invoke blocks until the UI thread has added the row, so the later status
                    // updates can rely on SubItems[3] existing.
                    this.Invoke(new Action(() => _listView.Items.Add(item)));

                    try
                    {
                        // Only the name changes; when a different output extension is chosen, the
                        // file content is left as it was. A target that appears after the
                        // existence check makes the move throw and lands in the failure branch.
                        File.Move(file, newPath);
                        this.Invoke(new Action(() => item.SubItems[3].Text = "✓"));
                        ok++;
                    }
                    catch (Exception)
                    {
                        // Any exception marks this row as failed and the loop continues with the
                        // next file.
                        this.Invoke(new Action(() => item.SubItems[3].Text = "失败"));
                        fail++;
                    }
                    idx++;
                }

                // A final summary with the three counters, after which the button is usable again.
                this.Invoke(new Action(() =>
                {
                    lblStatus.Text = $"完成：成功 {ok}，跳过 {skip}，失败 {fail}";
                    btnStart.Enabled = true;
                }));
            });
        }
    }
}
