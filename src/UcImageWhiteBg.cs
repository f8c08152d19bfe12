/*
 * Batch-converts the images in a chosen folder to white-background JPEG copies and reports each
 * file in a list. The start handler reads its settings on the UI thread. It then queues one
 * thread-pool work item, which walks the files and sends every list and status change back through
 * Invoke. ConvertToWhiteBg flattens each image onto white and turns near-white interior pixels
 * pure white. VerifyWhiteBg then reopens the saved file and grades its 5-pixel border against the
 * same threshold. The start button stays disabled from the click until the worker posts its final
 * tally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SeldaRen
{
    public class UcImageWhiteBg : UserControl
    {
        private TextBox txtInput;
        private Button btnSelectFolder;
        private Button btnStart;
        private Label lblStatus;
        private CheckBox chkRecursive;
        private NumericUpDown numThreshold;
        /// <summary>
        /// Holds one row per accepted image; the worker fills sub-items 1 to 3 with status, elapsed
        /// time and the border check result.
        /// </summary>
        private ListView _listView;

        public UcImageWhiteBg()
        {
            this.Dock = DockStyle.Fill;
            BuildUI();
        }

        private void BuildUI()
        {
            var infoPanel = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.FromArgb(255, 251, 230), Padding = new Padding(10, 6, 10, 6) };
            var lblInfo = new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(102, 77, 0),
                Font = new Font("Microsoft YaHei", 9f),
                Text = "【什么是白底图】纯白色背景（RGB 255,255,255）的商品图片，无阴影、无杂物。\n" +
                       "【电商为什么要用】淘宝/京东/拼多多等平台主图强制要求白底，能突出商品细节，\n" +
                       "  提升点击率，且可用于平台自动抠图、智能场景合成等AI功能。"
            };
            infoPanel.Controls.Add(lblInfo);

            var topPanel = new Panel { Dock = DockStyle.Top, Height = 130, Padding = new Padding(10) };

            txtInput = new TextBox { Left = 10, Top = 12, Width = 430, ReadOnly = true, Text = "选择图片文件夹..." };
            btnSelectFolder = new Button { Left = 450, Top = 10, Width = 100, Text = "选择文件夹" };
            btnSelectFolder.Click += BtnSelectFolder_Click;

            chkRecursive = new CheckBox { Left = 10, Top = 40, AutoSize = true, Text = "包含子文件夹" };
            var lblThreshold = new Label { Left = 10, Top = 68, AutoSize = true, Text = "白底阈值（200-255，越大越白）:" };
            // The threshold is a per-channel minimum: a pixel counts as near-white only when R, G
            // and B are all at or above it, so 240 accepts (245,250,241) but not (239,255,255).
            numThreshold = new NumericUpDown { Left = 200, Top = 66, Width = 60, Minimum = 200, Maximum = 255, Value = 240 };

            btnStart = new Button { Left = 10, Top = 92, Width = 120, Text = "开始转白底", BackColor = Color.FromArgb(0, 120, 60), ForeColor = Color.White };
            btnStart.Click += BtnStart_Click;

            lblStatus = new Label { Left = 150, Top = 97, AutoSize = true, Text = "就绪" };

            topPanel.Controls.Add(txtInput);
            topPanel.Controls.Add(btnSelectFolder);
            topPanel.Controls.Add(chkRecursive);
            topPanel.Controls.Add(lblThreshold);
            topPanel.Controls.Add(numThreshold);
            topPanel.Controls.Add(btnStart);
            topPanel.Controls.Add(lblStatus);

            _listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            _listView.Columns.Add("文件", 260);
            _listView.Columns.Add("状态", 70);
            _listView.Columns.Add("耗时", 65);
            _listView.Columns.Add("验证", 160);

            // Controls added later are docked first, so infoPanel takes the top edge, topPanel
            // sits under it and the list fills the remaining space.
            this.Controls.Add(_listView);
            this.Controls.Add(topPanel);
            this.Controls.Add(infoPanel);
        }

        private void BtnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog { Description = "选择图片文件夹" })
                if (dlg.ShowDialog() == DialogResult.OK) txtInput.Text = dlg.SelectedPath;
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtInput.Text) || !Directory.Exists(txtInput.Text)) { MessageBox.Show("请先选择文件夹"); return; }
            btnStart.Enabled = false;
            lblStatus.Text = "处理中...";
            _listView.Items.Clear();

            // The search option, extension set and threshold are read here, before queuing, so the
            // worker needs no control values except through Invoke.
            var searchOpt = chkRecursive.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            string[] files;
            try { files = Directory.GetFiles(txtInput.Text, "*.*", searchOpt); }
            catch (Exception ex) { lblStatus.Text = "失败：" + ex.Message; btnStart.Enabled = true; return; }
            var exts = new[] { ".png", ".jpg", ".jpeg", ".webp", ".bmp" };
            int threshold = (int)numThreshold.Value;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                int ok = 0, skip = 0, fail = 0;
                foreach (var filePath in files)
                {
                    string name = Path.GetFileNameWithoutExtension(filePath);
                    // Files that already carry the output prefix count as skipped, so a rerun
                    // never treats earlier results as new sources.
                    if (name.StartsWith("白底_")) { skip++; continue; }
                    // The extension test ignores case through ToLower; other files are dropped
                    // without being listed or counted.
                    if (Array.IndexOf(exts, Path.GetExtension(filePath).ToLower()) < 0) continue;

                    var item = new ListViewItem(Path.GetFileName(filePath));
                    // Three blank sub-items make SubItems[1] to [3] exist before the later updates
                    // write to them by index.
                    item.SubItems.Add(""); item.SubItems.Add(""); item.SubItems.Add("");
                    // Invoke blocks until the UI thread has added the row, so the row is already
                    // visible before its status is set.
                    _listView.Invoke(new Action(() => _listView.Items.Add(item)));

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    try
                    {
                        string dir = Path.GetDirectoryName(filePath);
                        // The output is always a JPEG in the source's own folder, so a.png and
                        // a.jpg in one folder both map to the same name, and the second one is
                        // then skipped by the existence check below.
                        string outputPath = Path.Combine(dir, "白底_" + Path.GetFileNameWithoutExtension(filePath) + ".jpg");

                        if (File.Exists(outputPath))
                        {
                            sw.Stop();
                            _listView.Invoke(new Action(() => { item.SubItems[1].Text = "跳过"; item.SubItems[2].Text = "-"; item.SubItems[3].Text = "已存在"; }));
                            skip++;
                            continue;
                        }

                        ConvertToWhiteBg(filePath, outputPath, threshold);
                        string verify = VerifyWhiteBg(outputPath, threshold);
                        sw.Stop();
                        _listView.Invoke(new Action(() => { item.SubItems[1].Text = "✓"; item.SubItems[2].Text = sw.ElapsedMilliseconds + "ms"; item.SubItems[3].Text = verify; }));
                        ok++;
                    }
                    catch (Exception ex)
                    {
                        sw.Stop();
                        // Error text longer than 25 characters is cut to its first 25 to fit the
                        // verify column; the time column stays blank on failure.
                        _listView.Invoke(new Action(() => { item.SubItems[1].Text = "失败"; item.SubItems[3].Text = ex.Message.Length > 25 ? ex.Message.Substring(0, 25) : ex.Message; }));
                        fail++;
                    }
                }
                // This runs only after every file has been handled, and it re-enables the button
                // together with the final counts.
                _listView.Invoke(new Action(() => { lblStatus.Text = $"完成：成功 {ok}，跳过 {skip}，失败 {fail}"; btnStart.Enabled = true; }));
            });
        }

        private void ConvertToWhiteBg(string src, string dst, int threshold)
        {
            // Drawing onto a new bitmap cleared to white replaces any transparent areas with
            // white, since the JPEG output keeps no alpha.
            using (var srcImg = Image.FromFile(src))
            using (var bmp = new Bitmap(srcImg.Width, srcImg.Height))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.DrawImage(srcImg, 0, 0, srcImg.Width, srcImg.Height);

                // Pixels within 5 of any side keep their drawn colour; only interior pixels are
                // changed. For a 100×80 image the interior is x 5 to 94 and y 5 to 74.
                int edgeSize = 5;
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        bool isEdge = y < edgeSize || y >= bmp.Height - edgeSize || x < edgeSize || x >= bmp.Width - edgeSize;
                        var p = bmp.GetPixel(x, y);
                        if (!isEdge && p.R >= threshold && p.G >= threshold && p.B >= threshold)
                            bmp.SetPixel(x, y, Color.White);
                    }

                var encoder = GetEncoder(ImageFormat.Jpeg);
                var ep = new EncoderParameters(1);
                // Saves at JPEG quality 92 through the encoder found by GetEncoder.
                ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 92L);
                bmp.Save(dst, encoder, ep);
            }
        }

        private string VerifyWhiteBg(string imgPath, int threshold)
        {
            // Reads the saved JPEG back, so the grade reflects the pixels after encoding.
            using (var img = Image.FromFile(imgPath))
            using (var bmp = new Bitmap(img))
            {
                int w = bmp.Width, h = bmp.Height;
                int totalEdge = 0, whiteEdge = 0, edgeSize = 5;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        // Only border pixels, within 5 of any side, are counted; interior pixels
                        // are skipped.
                        if (!(y < edgeSize || y >= h - edgeSize || x < edgeSize || x >= w - edgeSize)) continue;
                        totalEdge++;
                        var p = bmp.GetPixel(x, y);
                        if (p.R >= threshold && p.G >= threshold && p.B >= threshold) whiteEdge++;
                    }
                // A zero border count happens only when width or height is zero; that case is
                // reported as passing, which avoids dividing by zero.
                if (totalEdge == 0) return "✅ 合格";
                // For 100×80 the border holds 8000 − 90×70 = 1700 pixels; 34 pixels below the
                // threshold give 2.0%, which falls in the middle band.
                double pct = (double)(totalEdge - whiteEdge) / totalEdge * 100;
                if (pct < 1) return "✅ 合格（边缘干净）";
                if (pct < 5) return $"⚠️ 边缘轻微灰边 {pct:F1}%";
                return $"❌ 边缘灰边明显 {pct:F1}%";
            }
        }

        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Matches on the format's GUID among the installed encoders and returns null when none
            // matches.
            foreach (var codec in ImageCodecInfo.GetImageEncoders()) if (codec.FormatID == format.Guid) return codec;
            return null;
        }
    }
}
