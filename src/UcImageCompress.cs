/*
 * Batch re-encodes the images in a chosen folder into JPEG copies saved beside the originals with
 * the prefix 压缩_, leaving the source files as they are. BuildUI lays out the settings and a result
 * list, and UpdateUI enables only the inputs of the chosen mode. BtnStart_Click reads every
 * setting on the UI thread, then hands the whole run to a thread-pool thread. That thread handles
 * one file at a time, adds a list row per image and fills it in through synchronous Invoke calls,
 * counting outcomes for a final summary. Mode 0 searches for a JPEG quality near a byte target
 * through CompressToTargetSize and SaveToBytes, mode 1 caps the longer side at a fixed quality,
 * and mode 2 converts at quality 85.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace SeldaRen
{
    public class UcImageCompress : UserControl
    {
        /// <summary>
        /// Lowercase extensions that IsImage accepts; every other file found in the folder is
        /// ignored without being counted.
        /// </summary>
        private static readonly string[] _imageExts = { ".png", ".jpg", ".jpeg", ".webp", ".bmp" };
        /// <summary>
        /// Result table whose sub-item indexes the worker writes by position: 0 name, 1 original
        /// size, 2 pixel size, 3 new size, 4 saving ratio, 5 status.
        /// </summary>
        private ListView _listView;
        public UcImageCompress()
        {
            this.Dock = DockStyle.Fill;
            BuildUI();
        }

        private TextBox txtInput;
        private Button btnSelectFolder;
        private Button btnStart;
        private Label lblStatus;
        private CheckBox chkRecursive;
        private ComboBox cmbMode;
        private NumericUpDown numTargetSize;
        private NumericUpDown numMaxDim;
        private NumericUpDown numQuality;
        private CheckBox chkPngToJpg;
        private Label lblTargetSize;
        private Label lblMaxDim;
        private Label lblQuality;


        private void BuildUI()
        {
            var topPanel = new Panel { Dock = DockStyle.Top, Height = 60, BackColor = Color.FromArgb(255, 251, 230), Padding = new Padding(10, 6, 10, 6) };
            var tipLabel = new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(102, 77, 0),
                Font = new System.Drawing.Font("Microsoft YaHei", 9F),
                Text = "【图片批量压缩】电商卖家刚需。模式一：压到目标文件大小（如200KB，原图已达标自动跳过）；\n  模式二：限制长边像素+固定画质；模式三：PNG转JPG（透明变白底）。输出 压缩_原名.jpg，不覆盖原图。"
            };
            topPanel.Controls.Add(tipLabel);

            var settingsPanel = new Panel { Dock = DockStyle.Top, Height = 220, Padding = new Padding(10) };

            // Fixed vertical positions for the six setting rows, 34 pixels apart, with inputs
            // nudged 2 pixels up to line up with their labels.
            int row1 = 12, row2 = 46, row3 = 80, row4 = 114, row5 = 148, row6 = 182;

            txtInput = new TextBox { Left = 10, Top = row1, Width = 380, ReadOnly = true, Text = "选择图片文件夹..." };
            btnSelectFolder = new Button { Left = 400, Top = row1 - 2, Width = 100, Text = "选择文件夹" };
            btnSelectFolder.Click += BtnSelectFolder_Click;
            chkRecursive = new CheckBox { Left = 510, Top = row1, AutoSize = true, Text = "包含子文件夹" };

            var lblMode = new Label { Left = 10, Top = row2, AutoSize = true, Text = "压缩模式：" };
            cmbMode = new ComboBox { Left = 80, Top = row2 - 2, Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbMode.Items.AddRange(new object[] { "目标文件大小（推荐）", "限制长边像素+画质", "PNG转JPG（透明变白底）" });
            // Index 0 selects mode 0, the target-size mode, so that is the starting mode.
            cmbMode.SelectedIndex = 0;
            // Each mode change re-runs UpdateUI so that only the inputs the new mode uses stay
            // enabled.
            cmbMode.SelectedIndexChanged += (s, e) => { UpdateUI(); };

            lblTargetSize = new Label { Left = 10, Top = row3, AutoSize = true, Text = "目标大小(KB)：" };
            // The target is in KB and limited to 50–2000, so the byte limit used later runs from
            // 51200 to 2048000.
            numTargetSize = new NumericUpDown { Left = 100, Top = row3 - 2, Width = 70, Minimum = 50, Maximum = 2000, Value = 200 };

            lblMaxDim = new Label { Left = 190, Top = row3, AutoSize = true, Text = "长边像素：" };
            numMaxDim = new NumericUpDown { Left = 260, Top = row3 - 2, Width = 70, Minimum = 400, Maximum = 4000, Value = 1920 };

            lblQuality = new Label { Left = 350, Top = row3, AutoSize = true, Text = "画质(1-100)：" };
            numQuality = new NumericUpDown { Left = 430, Top = row3 - 2, Width = 55, Minimum = 40, Maximum = 100, Value = 82 };

            chkPngToJpg = new CheckBox { Left = 10, Top = row4, AutoSize = true, Text = "所有图片统一转JPG格式（勾选后忽略原格式，全部输出JPG）" };

            var lblTip = new Label { Left = 10, Top = row5, AutoSize = true, ForeColor = Color.Gray, Text = "提示：原图已 ≤ 目标大小时自动跳过（状态\"已达标\"），不重复处理。输出文件前缀为 压缩_。" };

            btnStart = new Button { Left = 10, Top = row6, Width = 120, Text = "开始压缩", BackColor = Color.FromArgb(0, 120, 60), ForeColor = Color.White };
            btnStart.Click += BtnStart_Click;
            lblStatus = new Label { Left = 150, Top = row6 + 5, AutoSize = true, Text = "就绪" };

            settingsPanel.Controls.AddRange(new Control[] { txtInput, btnSelectFolder, chkRecursive, lblMode, cmbMode, lblTargetSize, numTargetSize, lblMaxDim, numMaxDim, lblQuality, numQuality, chkPngToJpg, lblTip, btnStart, lblStatus });

            // The six columns are added in the order of the sub-item indexes that BtnStart_Click
            // fills.
            _listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            _listView.Columns.Add("原文件名", 180);
            _listView.Columns.Add("原大小", 70);
            _listView.Columns.Add("原尺寸", 80);
            _listView.Columns.Add("压缩后", 70);
            _listView.Columns.Add("压缩率", 60);
            _listView.Columns.Add("状态", 70);

            // WinForms docks the most recently added control first, so topPanel takes the very
            // top, settingsPanel sits below it and the list fills the remaining space.
            this.Controls.Add(_listView);
            this.Controls.Add(settingsPanel);
            this.Controls.Add(topPanel);

            UpdateUI();
        }

        private void UpdateUI()
        {
            // Nothing is changed until the control has a window handle, and that includes the call
            // made from BuildUI during construction.
            if (!this.IsHandleCreated) return;
            // Mode 0 uses target size, mode 1 uses long side plus quality, and mode 2 uses the JPG
            // check box.
            int mode = cmbMode.SelectedIndex;
            lblTargetSize.Enabled = mode == 0; numTargetSize.Enabled = mode == 0;
            lblMaxDim.Enabled = mode == 1; numMaxDim.Enabled = mode == 1;
            lblQuality.Enabled = mode == 1; numQuality.Enabled = mode == 1;
            chkPngToJpg.Enabled = mode == 2;
        }

        private void BtnSelectFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "选择图片文件夹";
                if (dialog.ShowDialog() == DialogResult.OK)
                    txtInput.Text = dialog.SelectedPath;
            }
        }

        private static bool IsImage(string path)
        {
            // Lowercasing makes the match case-insensitive, so "photo.PNG" counts as an image.
            string ext = Path.GetExtension(path).ToLower();
            foreach (string e in _imageExts) if (e == ext) return true;
            return false;
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            // The placeholder text shown before a folder is picked is not an existing directory,
            // so it is rejected here as well.
            if (string.IsNullOrEmpty(txtInput.Text) || !Directory.Exists(txtInput.Text))
            {
                MessageBox.Show("请先选择图片文件夹");
                return;
            }

            // The button stays disabled for the whole background run so a second run cannot start.
            // It is re-enabled only in the final Invoke or when listing the folder fails.
            btnStart.Enabled = false;
            lblStatus.Text = "处理中...";
            _listView.Items.Clear();

            // All settings are copied into locals here on the UI thread, because the worker thread
            // must not read control properties directly.
            string folder = txtInput.Text;
            bool recursive = chkRecursive.Checked;
            int mode = cmbMode.SelectedIndex;
            int targetKB = (int)numTargetSize.Value;
            int maxDim = (int)numMaxDim.Value;
            int quality = (int)numQuality.Value;
            bool toJpg = chkPngToJpg.Checked;

            // The run happens on a thread-pool thread so the window stays responsive. Every touch
            // of a control from inside it goes through this.Invoke, which blocks the worker until
            // the UI thread has run the delegate.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                string[] files;
                // Every file is listed, and the extension filter is applied per file by IsImage.
                try { files = Directory.GetFiles(folder, "*.*", option); }
                catch (Exception ex)
                {
                    // A folder that cannot be listed ends the run here, on the UI thread, with the
                    // button back.
                    this.Invoke(new Action(() => { lblStatus.Text = "失败：" + ex.Message; btnStart.Enabled = true; }));
                    return;
                }
                // ok counts files written, skip counts earlier outputs and existing targets, reach
                // counts files left alone because they already meet the limit, and fail counts
                // exceptions. Only the worker thread changes them.
                int ok = 0, skip = 0, reach = 0, fail = 0;

                foreach (string path in files)
                {
                    if (!IsImage(path)) continue;
                    string name = Path.GetFileNameWithoutExtension(path);
                    // Files that already carry the output prefix are counted as skipped and get no
                    // row, so running again on the same folder does not compress the outputs.
                    if (name.StartsWith("压缩_")) { skip++; continue; }

                    var item = new ListViewItem(Path.GetFileName(path));
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    // The row is added before any work starts, and the later Invoke calls update
                    // this same item object in place.
                    this.Invoke(new Action(() => _listView.Items.Add(item)));

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    try
                    {
                        // The output always ends in .jpg in the same directory, so "a.png" and
                        // "a.jpg" map to the same output. Whichever of the two comes second finds
                        // the file already there and is skipped.
                        string outPath = Path.Combine(Path.GetDirectoryName(path), "压缩_" + Path.GetFileNameWithoutExtension(path) + ".jpg");
                        // An existing output is never overwritten; the row shows "-" and 跳过
                        // instead.
                        if (File.Exists(outPath))
                        {
                            this.Invoke(new Action(() =>
                            {
                                item.SubItems[1].Text = "-";
                                item.SubItems[5].Text = "跳过";
                            }));
                            sw.Stop();
                            skip++;
                            continue;
                        }

                        var fi = new FileInfo(path);
                        long origSize = fi.Length;
                        string originalSizeStr = FormatFileSize(origSize);

                        // Decoding happens inside the try block, so an unreadable or non-image
                        // file ends up in the catch block as a failure.
                        using (Image img = Image.FromFile(path))
                        {
                            // Reading img inside the delegate works because Invoke returns only
                            // after the delegate has run, while img is still open.
                            this.Invoke(new Action(() => item.SubItems[2].Text = $"{img.Width}x{img.Height}"));

                            if (mode == 0)
                            {
                                // 压到目标大小 - 支持降尺寸达标
                                if (origSize <= (long)targetKB * 1024)
                                {
                                    this.Invoke(new Action(() => { item.SubItems[1].Text = originalSizeStr; item.SubItems[3].Text = originalSizeStr; item.SubItems[4].Text = "0%"; item.SubItems[5].Text = "已达标"; }));
                                    sw.Stop();
                                    reach++;
                                    continue;
                                }

                                // Works on a Bitmap copy, which is disposed straight after
                                // encoding. The copy is drawn on white, so transparent pixels
                                // come out white in the JPEG, which has no alpha channel.
                                Bitmap whiteBacked = new Bitmap(img.Width, img.Height);
                                using (var g = Graphics.FromImage(whiteBacked)) { g.Clear(Color.White); g.DrawImage(img, 0, 0, img.Width, img.Height); }
                                // The returned bytes may come from a scaled-down image, because
                                // CompressToTargetSize shrinks large inputs on its own.
                                byte[] result = CompressToTargetSize(whiteBacked, targetKB);
                                whiteBacked.Dispose();

                                File.WriteAllBytes(outPath, result);
                                long newSize = result.Length;
                                string newSizeStr = FormatFileSize(newSize);
                                // The ratio is the saving in whole percent: 1,000,000 bytes down
                                // to 200,000 gives 100 − 20 = 80%, and a larger result gives a
                                // negative figure such as −20%. A zero-byte original shows "-"
                                // instead of dividing by zero.
                                string ratioStr = origSize > 0 ? (100 - (int)(newSize * 100.0 / origSize)) + "%" : "-";
                                this.Invoke(new Action(() =>
                                {
                                    item.SubItems[1].Text = originalSizeStr;
                                    item.SubItems[3].Text = newSizeStr;
                                    item.SubItems[4].Text = ratioStr;
                                    item.SubItems[5].Text = "ok";
                                }));
                                ok++;
                            }
                            else if (mode == 1)
                            {
                                // 限制长边 - 待达标处理也生效（过大就缩，不简单跳过）
                                int origMax = Math.Max(img.Width, img.Height);
                                // A file is left alone only when both the longer side and the byte
                                // size are within limits. The byte limit comes from the
                                // target-size setting even though that input is disabled in this
                                // mode.
                                if (origMax <= maxDim && origSize <= (long)targetKB * 1024)
                                {
                                    this.Invoke(new Action(() => { item.SubItems[1].Text = originalSizeStr; item.SubItems[3].Text = originalSizeStr; item.SubItems[4].Text = "0%"; item.SubItems[5].Text = "已达标"; }));
                                    sw.Stop();
                                    reach++;
                                    continue;
                                }

                                int newW = img.Width, newH = img.Height;
                                // The longer side is set to maxDim and the other side is scaled in
                                // proportion and truncated: 4000x3000 with 1920 gives 1920x1440. A
                                // square image goes through the else branch.
                                if (origMax > maxDim)
                                {
                                    if (newW > newH) { newH = (int)(newH * (double)maxDim / newW); newW = maxDim; }
                                    else { newW = (int)(newW * (double)maxDim / newH); newH = maxDim; }
                                }

                                // When only the byte size was over the limit, newW and newH are
                                // still the original size, and the image is just re-encoded at the
                                // chosen quality.
                                using (var resized = new Bitmap(newW, newH))
                                {
                                    using (var g = Graphics.FromImage(resized))
                                    {
                                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                        // White under the image, as JPEG keeps no transparency.
                                        g.Clear(Color.White);
                                        g.DrawImage(img, 0, 0, newW, newH);
                                        ImageCodecInfo jpegCodec = GetEncoder(ImageFormat.Jpeg);
                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                        encoderParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                                        resized.Save(outPath, jpegCodec, encoderParams);
                                    }
                                }

                                FileInfo rfi = new FileInfo(outPath);
                                string newSizeStr = FormatFileSize(rfi.Length);
                                string ratioStr = origSize > 0 ? (100 - (int)(rfi.Length * 100.0 / origSize)) + "%" : "-";
                                this.Invoke(new Action(() =>
                                {
                                    item.SubItems[1].Text = originalSizeStr;
                                    item.SubItems[3].Text = newSizeStr;
                                    item.SubItems[4].Text = ratioStr;
                                    item.SubItems[5].Text = "ok";
                                }));
                                ok++;
                            }
                            else
                            {
                                // PNG转JPG - 所有图片统一转换
                                // 检查是否为JPG且已达标
                                string ext = Path.GetExtension(path).ToLower();
                                // Only JPEG files within the byte limit are left alone; PNG, WebP
                                // and BMP files are always converted, whatever their size.
                                if ((ext == ".jpg" || ext == ".jpeg") && origSize <= (long)targetKB * 1024)
                                {
                                    this.Invoke(new Action(() => { item.SubItems[1].Text = originalSizeStr; item.SubItems[3].Text = originalSizeStr; item.SubItems[4].Text = "0%"; item.SubItems[5].Text = "已达标"; }));
                                    sw.Stop();
                                    reach++;
                                    continue;
                                }
                                // 强制透明转白底 + 统一转 JPG
                                using (Bitmap bmp = new Bitmap(img.Width, img.Height))
                                {
                                    using (Graphics g = Graphics.FromImage(bmp))
                                    {
                                        // JPEG has no alpha channel, so the canvas is filled with
                                        // white first and transparent pixels end up white instead
                                        // of black. The size is given in pixels, so the image's
                                        // own DPI does not scale it.
                                        g.Clear(Color.White);
                                        g.DrawImage(img, 0, 0, img.Width, img.Height);
                                        ImageCodecInfo jpegCodec = GetEncoder(ImageFormat.Jpeg);
                                        EncoderParameters encoderParams = new EncoderParameters(1);
                                        // This mode always encodes at a fixed quality of 85 and
                                        // ignores the quality setting.
                                        encoderParams.Param[0] = new EncoderParameter(Encoder.Quality, 85L);
                                        bmp.Save(outPath, jpegCodec, encoderParams);
                                    }
                                }

                                FileInfo rfi = new FileInfo(outPath);
                                string newSizeStr = FormatFileSize(rfi.Length);
                                string ratioStr = origSize > 0 ? (100 - (int)(rfi.Length * 100.0 / origSize)) + "%" : "-";
                                this.Invoke(new Action(() =>
                                {
                                    item.SubItems[1].Text = originalSizeStr;
                                    item.SubItems[3].Text = newSizeStr;
                                    item.SubItems[4].Text = ratioStr;
                                    item.SubItems[5].Text = "ok";
                                }));
                                ok++;
                            }
                        }
                        sw.Stop();
                    }
                    catch
                    {
                        sw.Stop();
                        this.Invoke(new Action(() =>
                        {
                            item.SubItems[5].Text = "失败";
                        }));
                        fail++;
                    }
                }

                // The summary is written once after the last file. Because the earlier Invoke
                // calls were synchronous, every row update has already been applied by then.
                this.Invoke(new Action(() =>
                {
                    lblStatus.Text = $"完成：成功 {ok}，已达标 {reach}，跳过 {skip}，失败 {fail}";
                    btnStart.Enabled = true;
                }));
            });
        }

        /// <summary>
        /// 二分法压缩到目标大小，支持降尺寸达标
        /// </summary>
        private byte[] CompressToTargetSize(Bitmap img, int targetKB)
        {
            // Same byte limit as in the caller: 200 KB gives 204800 bytes.
            long targetLimit = (long)targetKB * 1024;

            // 先缩小到合理尺寸再压缩
            Bitmap workImg = img;
            bool needDispose = false;
            // Only images with a side over 2500 are first redrawn so the longer side is 2000:
            // 5000x3000 becomes 2000x1200. The inner check always passes once the outer one has.
            if (img.Width > 2500 || img.Height > 2500)
            {
                int maxDim = 2000;
                int w = img.Width, h = img.Height;
                if (w > maxDim || h > maxDim)
                {
                    if (w > h) { h = (int)(h * (double)maxDim / w); w = maxDim; }
                    else { w = (int)(w * (double)maxDim / h); h = maxDim; }
                    workImg = new Bitmap(w, h);
                    using (var g = Graphics.FromImage(workImg))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.DrawImage(img, 0, 0, w, h);
                    }
                    needDispose = true;
                }
            }

            // 二分法找最佳质量区间（范围20-85，避免压太狠）
            int low = 20, high = 85;
            int bestQuality = 70;
            byte[] best = null;
            // bestDiff starts at long.MaxValue, so the first encoding always becomes best, and
            // best is never null after the loop.
            long bestDiff = long.MaxValue;

            for (int i = 0; i < 8; i++)
            {
                int mid = (low + high) / 2;
                byte[] result = SaveToBytes(workImg, mid);
                long diff = Math.Abs(result.Length - targetLimit);
                // The kept result is the one closest to the limit in absolute bytes, so it may be
                // slightly over the limit rather than under it.
                if (diff < bestDiff)
                {
                    bestDiff = diff;
                    bestQuality = mid;
                    best = result;
                }
                if (result.Length > targetLimit)
                    high = mid - 1;
                else
                    low = mid + 1;

                // 如果压缩结果已经够接近目标（偏差<10%），提前结束
                if (Math.Abs(result.Length - targetLimit) < targetLimit * 0.1)
                    break;
                if (low > high)
                    break;
            }

            // Only the scaled copy made here is disposed; the caller's bitmap stays open and the
            // caller disposes it.
            if (needDispose && workImg != img) workImg.Dispose();

            // 如果压缩结果依然远大于目标（例如 4MB -> 1MB），说明原始分辨率确实太高
            // 进一步缩小尺寸 50%，最多缩小到 400px
            if (best != null && best.Length > targetLimit * 1.5 && (img.Width > 1200 || img.Height > 1200))
            {
                // Each side is halved from the original, not the 2000-pixel copy, and each side is
                // raised to at least 400 on its own, so 3000x700 becomes 1500x400.
                int newW = img.Width / 2;
                int newH = img.Height / 2;
                if (newW < 400) newW = 400;
                if (newH < 400) newH = 400;
                using (var halved = new Bitmap(newW, newH))
                {
                    using (var g = Graphics.FromImage(halved))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(img, 0, 0, newW, newH);
                        // The recursive call replaces best with the search result for the halved
                        // image. Each level halves again, so the recursion ends once both sides
                        // are 1200 or less or the result fits.
                        best = CompressToTargetSize(halved, targetKB);
                    }
                }
            }

            return best ?? SaveToBytes(workImg, bestQuality);
        }

        private byte[] SaveToBytes(Bitmap img, int quality)
        {
            // The JPEG is encoded to memory instead of a file, so each search attempt can be
            // measured by its byte length and the chosen one written once by the caller.
            using (MemoryStream ms = new MemoryStream())
            {
                ImageCodecInfo jpegCodec = GetEncoder(ImageFormat.Jpeg);
                EncoderParameters encoderParams = new EncoderParameters(1);
                encoderParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                img.Save(ms, jpegCodec, encoderParams);
                return ms.ToArray();
            }
        }

        private string FormatFileSize(long bytes)
        {
            // Sizes use 1024 steps: 512 gives "512 B", 204800 gives "200.0 KB", and 1572864 gives
            // "1.50 MB".
            if (bytes < 1024)
                return $"{bytes} B";
            else if (bytes < 1024 * 1024)
                return $"{bytes / 1024.0:F1} KB";
            else
                return $"{bytes / 1024.0 / 1024.0:F2} MB";
        }

        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // This returns the first installed encoder whose format GUID matches, or null when
            // there is none.
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }
    }
}
