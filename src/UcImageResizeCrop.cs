/*
 * Batch resizes the pictures of a chosen folder to one width and height and writes each one as a
 * new JPEG beside its source. The start handler checks the folder, lists the files and copies the
 * settings on the UI thread. A thread-pool loop then filters the files by extension, adds a list
 * row for each picture and calls ResizeImage, sending each row update and the final counts back
 * through Invoke. ResizeImage draws the scaled picture on a white canvas and saves it with the
 * JPEG codec that GetEncoder finds. The start button stays disabled from the start of a run until
 * its final status is shown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// 图片批量裁剪缩放 — 统一宽高：等比缩放（留白）或裁剪填满（居中裁剪）
    /// </summary>
    public class UcImageResizeCrop : UserControl
    {
        private TextBox txtInput;
        private Button btnSelectFolder, btnStart;
        private Label lblStatus;
        private CheckBox chkRecursive;
        /// <summary>
        /// Both sizes are bounded to 16–8000, so ResizeImage never gets a zero or negative canvas
        /// size.
        /// </summary>
        private NumericUpDown numWidth, numHeight;
        private ComboBox cmbMode; // 等比缩放/裁剪填满
        private ListView _listView;

        public UcImageResizeCrop()
        {
            this.Dock = DockStyle.Fill;
            BuildUI();
        }

        private void BuildUI()
        {
            var tip = new Panel { Dock = DockStyle.Top, Height = 46, BackColor = Color.FromArgb(255, 251, 230), Padding = new Padding(10, 6, 10, 6) };
            tip.Controls.Add(new Label { Dock = DockStyle.Fill, ForeColor = Color.FromArgb(102, 77, 0), Font = new Font("Microsoft YaHei", 9),
                Text = "【图片批量裁剪缩放】把图片统一成指定宽高：等比缩放（整图放入，空白处补白）或裁剪填满（居中裁掉多出部分）。\n  批量处理，输出 \"缩放_原文件名.jpg\"，不覆盖原图。" });

            var opts = new Panel { Dock = DockStyle.Top, Height = 110, Padding = new Padding(10) };
            int y1 = 12, y2 = 42, y3 = 72;

            txtInput = new TextBox { Left = 10, Top = y1, Width = 380, ReadOnly = true, Text = "选择图片文件夹..." };
            btnSelectFolder = new Button { Left = 400, Top = y1 - 2, Width = 100, Text = "选择文件夹" };
            btnSelectFolder.Click += BtnSelectFolder_Click;
            chkRecursive = new CheckBox { Left = 510, Top = y1, AutoSize = true, Text = "包含子文件夹" };

            numWidth = new NumericUpDown { Left = 70, Top = y2 - 2, Width = 65, Minimum = 16, Maximum = 8000, Value = 800 };
            numHeight = new NumericUpDown { Left = 200, Top = y2 - 2, Width = 65, Minimum = 16, Maximum = 8000, Value = 800 };
            cmbMode = new ComboBox { Left = 325, Top = y2 - 2, Width = 170, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbMode.Items.AddRange(new object[] { "等比缩放（留白）", "裁剪填满（居中裁剪）" });
            // Index 0 is fitting and index 1 is filling; BtnStart_Click reads only whether the
            // index is 1.
            cmbMode.SelectedIndex = 0;

            btnStart = new Button { Left = 10, Top = y3, Width = 120, Text = "开始处理", BackColor = Color.FromArgb(0, 120, 60), ForeColor = Color.White };
            btnStart.Click += BtnStart_Click;
            lblStatus = new Label { Left = 150, Top = y3 + 5, AutoSize = true, Text = "就绪" };

            opts.Controls.AddRange(new Control[] { txtInput, btnSelectFolder, chkRecursive,
                new Label { Left = 10, Top = y2, AutoSize = true, Text = "宽度(px)：" }, numWidth,
                new Label { Left = 140, Top = y2, AutoSize = true, Text = "高度(px)：" }, numHeight,
                new Label { Left = 280, Top = y2, AutoSize = true, Text = "模式：" }, cmbMode,
                btnStart, lblStatus });

            _listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            _listView.Columns.Add("文件", 260); _listView.Columns.Add("原尺寸", 80); _listView.Columns.Add("新尺寸", 80); _listView.Columns.Add("状态", 70);

            // Docked controls are laid out in reverse order of adding: the tip on top, the options
            // below it and the list filling the rest.
            this.Controls.Add(_listView);
            this.Controls.Add(opts);
            this.Controls.Add(tip);
        }

        private void BtnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var d = new FolderBrowserDialog { Description = "选择图片文件夹" })
                if (d.ShowDialog() == DialogResult.OK) txtInput.Text = d.SelectedPath;
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            // The box starts with placeholder text that is not a folder path, so the
            // Directory.Exists check also catches a folder that was never chosen.
            if (string.IsNullOrEmpty(txtInput.Text) || !Directory.Exists(txtInput.Text)) { MessageBox.Show("请先选择图片文件夹"); return; }

            // Disabling the button keeps a second run from starting while the pool thread is still
            // working; only the final Invoke enables it again.
            btnStart.Enabled = false; lblStatus.Text = "处理中..."; _listView.Items.Clear();
            var search = chkRecursive.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // The file list is captured once, so outputs written during the run are not picked up.
            var files = Directory.GetFiles(txtInput.Text, "*.*", search);
            var exts = new[] { ".png", ".jpg", ".jpeg", ".webp", ".bmp" };
            // Settings are copied into locals because the loop runs on a pool thread.
            int width = (int)numWidth.Value, height = (int)numHeight.Value;
            bool crop = cmbMode.SelectedIndex == 1;

            // The loop runs off the UI thread so the window stays responsive; every control change
            // inside it goes through _listView.Invoke.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                int ok = 0, skip = 0, fail = 0;
                foreach (var src in files)
                {
                    // Outputs from an earlier run are counted as skipped without a row.
                    if (Path.GetFileNameWithoutExtension(src).StartsWith("缩放_")) { skip++; continue; }
                    // Extensions are compared lowercased, so ".JPG" matches; other files are
                    // passed over silently and appear in none of the three counts.
                    if (Array.IndexOf(exts, Path.GetExtension(src).ToLower()) < 0) continue;

                    // The three empty sub-items exist so that SubItems[1] to [3] can be set later
                    // by index.
                    var item = new ListViewItem(Path.GetFileName(src)); item.SubItems.Add(""); item.SubItems.Add(""); item.SubItems.Add("");
                    // Invoke waits until the row is added on the UI thread, so every later update
                    // to item acts on a row already in the list.
                    _listView.Invoke(new Action(() => _listView.Items.Add(item)));
                    // Any exception in reading, scaling or saving marks this row as failed, and
                    // the loop goes on with the next file.
                    try
                    {
                        // The output is always .jpg beside the source, and an existing one is never
                        // overwritten.
                        var dst = Path.Combine(Path.GetDirectoryName(src), "缩放_" + Path.GetFileNameWithoutExtension(src) + ".jpg");
                        if (File.Exists(dst)) { _listView.Invoke(new Action(() => item.SubItems[3].Text = "跳过")); skip++; continue; }

                        string origSz = ResizeImage(src, dst, width, height, crop);
                        _listView.Invoke(new Action(() => { item.SubItems[1].Text = origSz; item.SubItems[2].Text = width + "×" + height; item.SubItems[3].Text = "✓"; }));
                        ok++;
                    }
                    catch (Exception) { _listView.Invoke(new Action(() => item.SubItems[3].Text = "失败")); fail++; }
                }
                _listView.Invoke(new Action(() => { lblStatus.Text = $"完成：成功 {ok}，跳过 {skip}，失败 {fail}"; btnStart.Enabled = true; }));
            });
        }

        /// <summary>
        /// Returns the source size as "W×H"; the canvas is always exactly width×height, whatever
        /// the mode.
        /// </summary>
        private string ResizeImage(string src, string dst, int width, int height, bool crop)
        {
            using (var img = Image.FromFile(src))
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            {
                // Fit takes the smaller ratio so the whole picture goes in, centred on white; fill
                // takes the larger so the picture covers the canvas, and the centred overhang is cut
                // off by the canvas edge. For example, 1000×500 into 800×800 is drawn 800×400 at
                // (0, 200) when fitting and 1600×800 at (-400, 0) when filling.
                double scale = crop ? Math.Max((double)width / img.Width, (double)height / img.Height)
                                    : Math.Min((double)width / img.Width, (double)height / img.Height);
                // Sizes are rounded to whole pixels: fitting 333×1000 into 800×800 gives scale 0.8
                // and a 266×800 drawing.
                int dw = (int)Math.Round(img.Width * scale), dh = (int)Math.Round(img.Height * scale);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // JPEG has no alpha, so the canvas is white first.
                g.Clear(Color.White);
                // Integer division centres the picture, e.g. (800 - 266) / 2 = 267; in fill mode
                // the offset is zero or negative, so the overhang lies outside the canvas.
                g.DrawImage(img, (width - dw) / 2, (height - dh) / 2, dw, dh);

                // Quality 92 on the 0–100 JPEG scale is passed as a long, the type the Quality
                // encoder parameter takes.
                var ep = new EncoderParameters(1); ep.Param[0] = new EncoderParameter(Encoder.Quality, 92L);
                bmp.Save(dst, GetEncoder(ImageFormat.Jpeg), ep);
                return img.Width + "×" + img.Height;
            }
        }

        /// <summary>
        /// Finds the codec whose FormatID equals the format's Guid, and returns null when no codec
        /// in the list matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (var c in ImageCodecInfo.GetImageDecoders()) if (c.FormatID == format.Guid) return c;
            return null;
        }
    }
}
