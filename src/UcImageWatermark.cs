/*
 * Stamps a text or logo watermark onto every image in a chosen folder, with the option to include
 * subfolders. BuildUI lays out the options, and ToggleType enables only the inputs for the chosen
 * watermark kind. BtnStart_Click checks the input, copies the option values and then walks the
 * files on a thread-pool thread. Each image goes to AddTextWatermark or AddImageWatermark, which
 * redraw it onto a new bitmap, paint the mark and save a quality-92 JPEG beside the source under a
 * prefixed name. Per-file results and the final tally go back to the list view and status label
 * through Invoke.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// 电商水印 — 文字水印/图片水印批量添加、透明度、位置、平铺角度
    /// </summary>
    public class UcImageWatermark : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// These controls are built once in BuildUI. BtnStart_Click reads their values on the UI
        /// thread before it hands the work to the background loop.
        /// </summary>
        private TextBox txtInput;
        private Button btnSelectFolder, btnStart;
        private Label lblStatus;
        private CheckBox chkRecursive;
        private ComboBox cmbType; // 文字/图片
        private TextBox txtText;
        private NumericUpDown numFontSize;
        private ComboBox cmbFontColor;
        private TextBox txtLogo;
        private Button btnSelectLogo;
        private NumericUpDown numOpacity;
        private ComboBox cmbPosition;
        private CheckBox chkTile;
        private NumericUpDown numAngle;
        private NumericUpDown numMargin;
        private ListView _listView;

        public UcImageWatermark()
        {
            // Filling the host lets the list view, docked to fill below the option panels, grow
            // with it.
            this.Dock = DockStyle.Fill;
            BuildUI();
        }

        private void BuildUI()
        {
            var tip = new Panel { Dock = DockStyle.Top, Height = 46, BackColor = System.Drawing.Color.FromArgb(255, 251, 230), Padding = new Padding(10, 6, 10, 6) };
            tip.Controls.Add(new Label { Dock = DockStyle.Fill, ForeColor = System.Drawing.Color.FromArgb(102, 77, 0), Font = new System.Drawing.Font("Microsoft YaHei", 9),
                Text = "【电商水印】支持文字水印（店铺名）和图片水印（Logo），可调透明度、位置、旋转角度。\n  批量处理，输出 \"水印_原文件名.jpg\"，不覆盖原图。" });

            var opts = new Panel { Dock = DockStyle.Top, Height = 240, Padding = new Padding(10) };
            // Row tops are 30 px apart. Labels sit at these tops, and most inputs sit 2 px higher
            // so their text lines up with the labels.
            int y1 = 12, y2 = 42, y3 = 72, y4 = 102, y5 = 132, y6 = 162, y7 = 192;

            txtInput = new TextBox { Left = 10, Top = y1, Width = 380, ReadOnly = true, Text = "选择图片文件夹..." };
            btnSelectFolder = new Button { Left = 400, Top = y1 - 2, Width = 100, Text = "选择文件夹" };
            btnSelectFolder.Click += BtnSelectFolder_Click;
            chkRecursive = new CheckBox { Left = 510, Top = y1, AutoSize = true, Text = "包含子文件夹" };

            cmbType = new ComboBox { Left = 80, Top = y2 - 2, Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbType.Items.AddRange(new object[] { "文字水印", "图片水印" });
            cmbType.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set, so it does not fire while
            // txtText and the other text-mode controls are still unbuilt. ToggleType runs once at
            // the end of BuildUI instead.
            cmbType.SelectedIndexChanged += (s, e) => ToggleType();

            txtText = new TextBox { Left = 80, Top = y3 - 2, Width = 150, Text = "店铺名称" };
            numFontSize = new NumericUpDown { Left = 290, Top = y3 - 2, Width = 55, Minimum = 12, Maximum = 120, Value = 36 };
            cmbFontColor = new ComboBox { Left = 400, Top = y3 - 2, Width = 80, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbFontColor.Items.AddRange(new object[] { "白色", "黑色", "红色", "灰色" });
            cmbFontColor.SelectedIndex = 0;

            txtLogo = new TextBox { Left = 80, Top = y4 - 2, Width = 250, ReadOnly = true, Text = "选择PNG透明Logo..." };
            btnSelectLogo = new Button { Left = 340, Top = y4 - 2, Width = 80, Text = "选择Logo" };
            btnSelectLogo.Click += BtnSelectLogo_Click;

            // The value is a percent from 10 to 100. AddTextWatermark turns it into a 0–255 alpha,
            // and AddImageWatermark turns it into a 0–1 alpha factor.
            numOpacity = new NumericUpDown { Left = 70, Top = y5 - 2, Width = 55, Minimum = 10, Maximum = 100, Value = 40, Increment = 5 };
            cmbPosition = new ComboBox { Left = 185, Top = y5 - 2, Width = 100, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbPosition.Items.AddRange(new object[] { "右下角", "左下角", "右上角", "左上角", "居中", "平铺" });
            cmbPosition.SelectedIndex = 0;
            // The lambda reads chkTile only when the selection later changes, and by then the next
            // line has created it. Choosing the tiling entry ticks the box, and choosing any other
            // entry clears it.
            cmbPosition.SelectedIndexChanged += (s, e) => chkTile.Checked = cmbPosition.Text == "平铺";
            chkTile = new CheckBox { Left = 295, Top = y5, AutoSize = true, Text = "平铺水印" };
            // The rotation is in degrees. Only the text watermark applies it; the logo path never
            // reads it.
            numAngle = new NumericUpDown { Left = 420, Top = y5 - 2, Width = 55, Minimum = -90, Maximum = 90, Value = -30 };

            numMargin = new NumericUpDown { Left = 70, Top = y6 - 2, Width = 55, Minimum = 0, Maximum = 200, Value = 20 };

            btnStart = new Button { Left = 10, Top = y7, Width = 120, Text = "开始加水印", BackColor = System.Drawing.Color.FromArgb(0, 120, 60), ForeColor = System.Drawing.Color.White };
            btnStart.Click += BtnStart_Click;
            lblStatus = new Label { Left = 150, Top = y7 + 5, AutoSize = true, Text = "就绪" };

            opts.Controls.AddRange(new Control[] { txtInput, btnSelectFolder, chkRecursive,
                new Label { Left = 10, Top = y2, AutoSize = true, Text = "水印类型：" }, cmbType,
                new Label { Left = 10, Top = y3, AutoSize = true, Text = "水印文字：" }, txtText,
                new Label { Left = 240, Top = y3, AutoSize = true, Text = "字号：" }, numFontSize,
                new Label { Left = 355, Top = y3, AutoSize = true, Text = "颜色：" }, cmbFontColor,
                new Label { Left = 10, Top = y4, AutoSize = true, Text = "Logo图片：" }, txtLogo, btnSelectLogo,
                new Label { Left = 10, Top = y5, AutoSize = true, Text = "透明度：" }, numOpacity,
                new Label { Left = 140, Top = y5, AutoSize = true, Text = "位置：" }, cmbPosition, chkTile,
                new Label { Left = 380, Top = y5, AutoSize = true, Text = "旋转：" }, numAngle,
                new Label { Left = 10, Top = y6, AutoSize = true, Text = "边距(px)：" }, numMargin,
                btnStart, lblStatus });

            _listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            _listView.Columns.Add("文件", 260); _listView.Columns.Add("状态", 70); _listView.Columns.Add("耗时", 65);

            // WinForms docks the last-added control first. As a result, tip takes the top edge,
            // opts sits under it and the list view fills what remains, so changing this order
            // changes the layout.
            this.Controls.Add(_listView);
            this.Controls.Add(opts);
            this.Controls.Add(tip);
            ToggleType();
        }

        private void ToggleType()
        {
            // Index 0 is the text watermark and index 1 is the logo.
            bool isText = cmbType.SelectedIndex == 0;
            txtText.Enabled = isText; numFontSize.Enabled = isText; cmbFontColor.Enabled = isText;
            txtLogo.Enabled = !isText; btnSelectLogo.Enabled = !isText;
        }

        private void BtnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var d = new FolderBrowserDialog { Description = "选择图片文件夹" })
                if (d.ShowDialog() == DialogResult.OK) txtInput.Text = d.SelectedPath;
        }

        private void BtnSelectLogo_Click(object sender, EventArgs e)
        {
            using (var d = new OpenFileDialog { Filter = "图片文件|*.png;*.jpg;*.jpeg;*.webp;*.bmp", Title = "选择Logo图片（推荐PNG透明背景）" })
                if (d.ShowDialog() == DialogResult.OK) txtLogo.Text = d.FileName;
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            // The checks run in order and stop at the first failure. Only the input for the
            // selected mode is checked beyond the folder.
            if (string.IsNullOrEmpty(txtInput.Text) || !Directory.Exists(txtInput.Text)) { MessageBox.Show("请先选择文件夹"); return; }
            if (cmbType.SelectedIndex == 0 && string.IsNullOrEmpty(txtText.Text)) { MessageBox.Show("请输入水印文字"); return; }
            if (cmbType.SelectedIndex == 1 && (string.IsNullOrEmpty(txtLogo.Text) || !File.Exists(txtLogo.Text))) { MessageBox.Show("请选择Logo图片"); return; }

            btnStart.Enabled = false; lblStatus.Text = "处理中..."; _listView.Items.Clear();
            var search = chkRecursive.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            var files = Directory.GetFiles(txtInput.Text, "*.*", search);
            var exts = new[] { ".png", ".jpg", ".jpeg", ".webp", ".bmp" };
            // The option values are copied into locals here so that the worker thread below never
            // has to read controls.
            bool isText = cmbType.SelectedIndex == 0;
            string watermarkText = txtText.Text;
            int fontSize = (int)numFontSize.Value;
            Color fontColor = GetSelectedColor();
            string logoPath = txtLogo.Text;
            int opacity = (int)numOpacity.Value;
            string position = cmbPosition.Text;
            // Tiling is on if either the checkbox is ticked or the tiling position entry is
            // selected.
            bool tile = chkTile.Checked || position == "平铺";
            int angle = (int)numAngle.Value;
            int margin = (int)numMargin.Value;

            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                int ok = 0, skip = 0, fail = 0;
                foreach (var src in files)
                {
                    string name = Path.GetFileNameWithoutExtension(src);
                    // Outputs from earlier runs carry the prefix and are counted as skipped before
                    // the extension test. Even a non-image file with that prefix adds to the skip
                    // count, while other unsupported files are dropped without being counted.
                    if (name.StartsWith("水印_")) { skip++; continue; }
                    if (Array.IndexOf(exts, Path.GetExtension(src).ToLower()) < 0) continue;

                    var item = new ListViewItem(Path.GetFileName(src)); item.SubItems.Add(""); item.SubItems.Add("");
                    // Invoke blocks until the UI thread has added the row, so the later Invoke
                    // calls that set its cells find it already in the list.
                    _listView.Invoke(new Action(() => _listView.Items.Add(item)));
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    try
                    {
                        // The output is always a JPEG in the source's folder, so "photo.png"
                        // becomes the prefixed "photo.jpg". Two sources that differ only by
                        // extension map to the same output, and the second one hits the exists
                        // check and is skipped.
                        var dst = Path.Combine(Path.GetDirectoryName(src), "水印_" + Path.GetFileNameWithoutExtension(src) + ".jpg");
                        if (File.Exists(dst)) { sw.Stop(); _listView.Invoke(new Action(() => { item.SubItems[1].Text = "跳过"; item.SubItems[2].Text = "-"; })); skip++; continue; }

                        if (isText) AddTextWatermark(src, dst, watermarkText, fontSize, fontColor, opacity, position, tile, angle, margin);
                        else AddImageWatermark(src, dst, logoPath, opacity, position, tile, angle, margin);

                        // On success the row shows a tick and the elapsed milliseconds. Any
                        // exception from either watermark method is caught below and shown with
                        // its message cut to 20 characters. It is counted as a failure, and the
                        // loop goes on with the next file.
                        sw.Stop(); _listView.Invoke(new Action(() => { item.SubItems[1].Text = "✓"; item.SubItems[2].Text = sw.ElapsedMilliseconds + "ms"; })); ok++;
                    }
                    catch (Exception ex) { sw.Stop(); _listView.Invoke(new Action(() => { item.SubItems[1].Text = "失败"; item.SubItems[2].Text = ex.Message.Length > 20 ? ex.Message.Substring(0, 20) : ex.Message; })); fail++; }
                }
                // This runs after the loop ends and re-enables the start button that was disabled
                // before the work was queued.
                _listView.Invoke(new Action(() => { lblStatus.Text = $"完成：成功 {ok}，跳过 {skip}，失败 {fail}"; btnStart.Enabled = true; }));
            });
        }

        private void AddTextWatermark(string src, string dst, string text, int fontSize, Color color, int opacity, string position, bool tile, int angle, int margin)
        {
            // The source is drawn onto a new bitmap of the same size and the result is saved from
            // that bitmap, so this method only reads the source file.
            using (var src_img = Image.FromFile(src))
            using (var bmp = new Bitmap(src_img.Width, src_img.Height))
            using (var g = Graphics.FromImage(bmp))
            {
                g.DrawImage(src_img, 0, 0, src_img.Width, src_img.Height);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                using (var font = new Font("Microsoft YaHei", fontSize, FontStyle.Bold))
                using (var brush = new SolidBrush(Color.FromArgb(opacity * 255 / 100, color)))
                {
                    SizeF size = g.MeasureString(text, font);
                    if (tile)
                    {
                        // The step is the diagonal of the text box plus 40 px, so copies do not
                        // overlap at any angle. For example, 200×50 text gives sqrt(42500) ≈
                        // 206.2, plus 40 gives about 246 px.
                        float step = (float)Math.Sqrt(size.Width * size.Width + size.Height * size.Height) + 40;
                        // The grid starts one image size before each edge and runs to twice the
                        // size, so rotated rows still cover the corners.
                        for (float y = -src_img.Height; y < src_img.Height * 2; y += step)
                            for (float x = -src_img.Width; x < src_img.Width * 2; x += step)
                            {
                                // ResetTransform is needed because Translate and Rotate compound
                                // on the current transform. Each copy turns about its own centre
                                // because it is drawn offset by minus half its size.
                                g.ResetTransform(); g.TranslateTransform(x + size.Width / 2, y + size.Height / 2);
                                g.RotateTransform(angle); g.DrawString(text, font, brush, -size.Width / 2, -size.Height / 2);
                            }
                    }
                    else
                    {
                        // Positions are measured against the unrotated text box, so a large angle
                        // can push the text past the margin or off the image.
                        float x = margin, y = margin;
                        switch (position) { case "右下角": x = src_img.Width - size.Width - margin; y = src_img.Height - size.Height - margin; break;
                            case "左下角": x = margin; y = src_img.Height - size.Height - margin; break;
                            case "右上角": x = src_img.Width - size.Width - margin; y = margin; break;
                            case "左上角": x = margin; y = margin; break;
                            case "居中": x = (src_img.Width - size.Width) / 2; y = (src_img.Height - size.Height) / 2; break; }
                        g.ResetTransform(); g.TranslateTransform(x + size.Width / 2, y + size.Height / 2);
                        g.RotateTransform(angle); g.DrawString(text, font, brush, -size.Width / 2, -size.Height / 2);
                    }
                }
                // Quality 92 is on the 0–100 JPEG encoder scale.
                var encoder = GetEncoder(ImageFormat.Jpeg);
                var ep = new EncoderParameters(1); ep.Param[0] = new EncoderParameter(Encoder.Quality, 92L);
                bmp.Save(dst, encoder, ep);
            }
        }

        private void AddImageWatermark(string src, string dst, string logoPath, int opacity, string position, bool tile, int angle, int margin)
        {
            using (var src_img = Image.FromFile(src))
            using (var logo = Image.FromFile(logoPath))
            using (var bmp = new Bitmap(src_img.Width, src_img.Height))
            using (var g = Graphics.FromImage(bmp))
            {
                g.DrawImage(src_img, 0, 0, src_img.Width, src_img.Height);
                // The logo width is capped at a quarter of the image width, the aspect ratio is
                // kept, and smaller logos are not enlarged. For example, a 1000 px wide image and
                // a 400×160 logo give a scale of 0.625 and a 250×100 logo.
                float maxW = src_img.Width * 0.25f;
                float scale = logo.Width > maxW ? maxW / logo.Width : 1f;
                int lw = (int)(logo.Width * scale), lh = (int)(logo.Height * scale);

                // The logo is resized once into lb, so every placement below draws the same
                // pre-scaled bitmap.
                using (var lb = new Bitmap(lw, lh))
                using (var lg = Graphics.FromImage(lb))
                {
                    lg.DrawImage(logo, 0, 0, lw, lh);
                    // Matrix33 scales only the alpha channel, and the rest stays identity so
                    // colours are unchanged. At 40 each pixel's alpha is multiplied by 0.4, and
                    // PNG transparency is kept.
                    var matrix = new ColorMatrix(); matrix.Matrix33 = opacity / 100f;
                    var attr = new ImageAttributes(); attr.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    if (tile)
                    {
                        // Tiles step by the logo size plus a 30 px gap and start one logo before
                        // the top and left edges. No rotation is applied here.
                        for (int y = -lh; y < src_img.Height + lh; y += lh + 30)
                            for (int x = -lw; x < src_img.Width + lw; x += lw + 30)
                                g.DrawImage(lb, new PointF[] { new PointF(x, y), new PointF(x + lw, y), new PointF(x, y + lh) },
                                    new Rectangle(0, 0, lw, lh), GraphicsUnit.Pixel, attr);
                    }
                    else
                    {
                        float x = margin, y = margin;
                        switch (position) { case "右下角": x = src_img.Width - lw - margin; y = src_img.Height - lh - margin; break;
                            case "左下角": x = margin; y = src_img.Height - lh - margin; break;
                            case "右上角": x = src_img.Width - lw - margin; y = margin; break;
                            case "左上角": x = margin; y = margin; break;
                            case "居中": x = (src_img.Width - lw) / 2; y = (src_img.Height - lh) / 2; break; }
                        // The three-point overload maps all of lb onto an unrotated rectangle at
                        // (x, y) and accepts the ImageAttributes that carry the opacity.
                        g.DrawImage(lb, new PointF[] { new PointF(x, y), new PointF(x + lw, y), new PointF(x, y + lh) },
                            new Rectangle(0, 0, lw, lh), GraphicsUnit.Pixel, attr);
                    }
                }
                var encoder = GetEncoder(ImageFormat.Jpeg);
                var ep = new EncoderParameters(1); ep.Param[0] = new EncoderParameter(Encoder.Quality, 92L);
                bmp.Save(dst, encoder, ep);
            }
        }

        private Color GetSelectedColor()
        {
            // Any text that does not match, including the white entry, gives white.
            switch (cmbFontColor.Text) { case "黑色": return Color.Black; case "红色": return Color.Red; case "灰色": return Color.Gray; default: return Color.White; }
        }

        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // The loop returns the first codec whose FormatID matches the format's Guid, or null
            // if none matches.
            foreach (var c in ImageCodecInfo.GetImageDecoders()) if (c.FormatID == format.Guid) return c;
            return null;
        }
    }
}
