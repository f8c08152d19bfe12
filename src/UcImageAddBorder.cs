/*
 * Adds a solid border to every image in a chosen folder and saves each result as a JPEG next to
 * its source. BuildUI lays out the control, and the color combo box and color dialog keep
 * _borderColor up to date. BtnStart_Click reads all settings on the UI thread. It then lists,
 * draws and saves files on a thread-pool thread, and uses Invoke to send each list row and status
 * change back to the UI. Outer mode enlarges the canvas, inner mode keeps its size and shrinks the
 * picture, and optional rounded corners are applied afterwards by ApplyRoundCorner.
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
    public class UcImageAddBorder : UserControl
    {
        /// <summary>
        /// Extensions are compared exactly with the lowercased extension in IsImage, so every entry
        /// must be lowercase and include its leading dot.
        /// </summary>
        private static readonly string[] _imageExts = { ".png", ".jpg", ".jpeg", ".webp", ".bmp" };
        private TextBox txtInput;
        private Button btnSelectFolder;
        private Button btnStart;
        private Label lblStatus;
        private CheckBox chkRecursive;
        private NumericUpDown numBorder;
        private ComboBox cmbColor;
        private Button btnCustomColor;
        private ComboBox cmbMode;
        private CheckBox chkRoundCorner;
        private NumericUpDown numCornerRadius;
        private ListView _listView;
        /// <summary>
        /// White to match combo index 0. The preset entries or the color dialog change it, and
        /// BtnStart_Click copies it once at the start of each run.
        /// </summary>
        private Color _borderColor = Color.White;

        public UcImageAddBorder()
        {
            this.Dock = DockStyle.Fill;
            BuildUI();
        }

        /// <summary>
        /// Builds three stacked regions: a description panel, a settings panel with controls at
        /// fixed pixel positions, and a list view that fills the rest.
        /// </summary>
        private void BuildUI()
        {
            Panel descPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 54,
                BackColor = Color.FromArgb(255, 251, 230),
                Padding = new Padding(10, 6, 10, 6)
            };
            Label lblDesc = new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(102, 77, 0),
                Font = new Font("Microsoft YaHei", 9F),
                Text = "【图片批量加边框】电商主图白边补齐、社媒卡片效果、产品目录统一边框。\n  支持外边框（原图不变四周加边）和内边框（原图缩小内部留边），颜色/粗细可调。"
            };
            descPanel.Controls.Add(lblDesc);

            Panel btnPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 200,
                Padding = new Padding(10)
            };

            // Top offsets in pixels for the settings rows and the start row. Inputs sit 2px higher
            // than their labels so the two line up visually.
            int r1Y = 12, r2Y = 46, r3Y = 80, r5Y = 148;

            txtInput = new TextBox
            {
                Left = 10,
                Top = r1Y,
                Width = 380,
                ReadOnly = true,
                Text = "选择图片文件夹..."
            };
            btnSelectFolder = new Button
            {
                Left = 400,
                Top = r1Y - 2,
                Width = 100,
                Text = "选择文件夹"
            };
            btnSelectFolder.Click += BtnSelectFolder_Click;
            chkRecursive = new CheckBox
            {
                Left = 510,
                Top = r1Y,
                AutoSize = true,
                Text = "包含子文件夹"
            };

            Label lblMode = new Label
            {
                Left = 10,
                Top = r2Y,
                AutoSize = true,
                Text = "边框模式："
            };
            // The item order matters: BtnStart_Click treats SelectedIndex 0 as outer mode and any
            // other index as inner mode.
            cmbMode = new ComboBox
            {
                Left = 80,
                Top = r2Y - 2,
                Width = 160,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Items = { "外边框（推荐）", "内边框" },
                SelectedIndex = 0
            };
            Label lblBorder = new Label
            {
                Left = 260,
                Top = r2Y,
                AutoSize = true,
                Text = "边框粗细(px)："
            };
            // Limited to 1–100 px. In inner mode, a value at least half the image's width or
            // height makes that file fail instead of being clamped.
            numBorder = new NumericUpDown
            {
                Left = 350,
                Top = r2Y - 2,
                Width = 55,
                Minimum = 1,
                Maximum = 100,
                Value = 20
            };

            Label lblColor = new Label
            {
                Left = 10,
                Top = r3Y,
                AutoSize = true,
                Text = "边框颜色："
            };
            // The indexes match the switch in CmbColor_SelectedIndexChanged: 0–3 are preset colors
            // and 4 is the custom entry that enables the color button.
            cmbColor = new ComboBox
            {
                Left = 80,
                Top = r3Y - 2,
                Width = 100,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Items = { "白色", "黑色", "浅灰", "深灰", "自定义..." },
                SelectedIndex = 0
            };
            cmbColor.SelectedIndexChanged += CmbColor_SelectedIndexChanged;
            btnCustomColor = new Button
            {
                Left = 190,
                Top = r3Y - 2,
                Width = 60,
                Text = "选颜色",
                BackColor = Color.White
            };
            btnCustomColor.Click += BtnCustomColor_Click;
            // Stays disabled until the custom entry (index 4) is selected.
            btnCustomColor.Enabled = false;

            chkRoundCorner = new CheckBox
            {
                Left = 270,
                Top = r3Y,
                AutoSize = true,
                Text = "圆角边框"
            };
            Label lblCorner = new Label
            {
                Left = 380,
                Top = r3Y,
                AutoSize = true,
                Text = "圆角半径："
            };
            // Stays disabled until the rounded-corner box is checked. Its value is still read at
            // the start of every run but only used when rounding is on.
            numCornerRadius = new NumericUpDown
            {
                Left = 450,
                Top = r3Y - 2,
                Width = 50,
                Minimum = 5,
                Maximum = 100,
                Value = 20,
                Enabled = false
            };
            chkRoundCorner.CheckedChanged += (s, e) =>
                numCornerRadius.Enabled = chkRoundCorner.Checked;

            btnStart = new Button
            {
                Left = 10,
                Top = r5Y,
                Width = 120,
                Text = "开始处理",
                BackColor = Color.FromArgb(0, 120, 60),
                ForeColor = Color.White
            };
            btnStart.Click += BtnStart_Click;
            lblStatus = new Label
            {
                Left = 150,
                Top = r5Y + 5,
                AutoSize = true,
                Text = "就绪"
            };

            btnPanel.Controls.AddRange(new Control[] {
                txtInput, btnSelectFolder, chkRecursive,
                lblMode, cmbMode, lblBorder, numBorder,
                lblColor, cmbColor, btnCustomColor, chkRoundCorner,
                lblCorner, numCornerRadius,
                btnStart, lblStatus
            });

            // Columns 1–4 match SubItems[1]–[4], which the worker fills with original size, new
            // size, border width and status.
            _listView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true
            };
            _listView.Columns.Add("原文件名", 200);
            _listView.Columns.Add("原尺寸", 80);
            _listView.Columns.Add("新尺寸", 80);
            _listView.Columns.Add("边框", 60);
            _listView.Columns.Add("状态", 60);

            // The fill control is added first and the two Top panels after it. WinForms docks the
            // later-added controls first, so descPanel ends up on top, btnPanel below it, and the
            // list view gets the remaining space.
            this.Controls.Add(_listView);
            this.Controls.Add(btnPanel);
            this.Controls.Add(descPanel);
        }

        /// <summary>
        /// Indexes 0–3 set both the color and the button swatch. Index 4 only enables the button
        /// and keeps the previous _borderColor until the dialog returns a color.
        /// </summary>
        private void CmbColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnCustomColor.Enabled = cmbColor.SelectedIndex == 4;
            switch (cmbColor.SelectedIndex)
            {
                case 0: _borderColor = Color.White; btnCustomColor.BackColor = Color.White; break;
                case 1: _borderColor = Color.Black; btnCustomColor.BackColor = Color.Black; break;
                case 2: _borderColor = Color.LightGray; btnCustomColor.BackColor = Color.LightGray; break;
                case 3: _borderColor = Color.Gray; btnCustomColor.BackColor = Color.Gray; break;
            }
        }

        private void BtnCustomColor_Click(object sender, EventArgs e)
        {
            // The dialog opens on the current color. Cancelling leaves both the color and the
            // swatch unchanged.
            using (var dlg = new ColorDialog { Color = _borderColor })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _borderColor = dlg.Color;
                    btnCustomColor.BackColor = dlg.Color;
                }
            }
        }

        private void BtnSelectFolder_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog { Description = "选择图片文件夹" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                    txtInput.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// For example, "Photo.JPG" gives ".jpg", which matches. A path with no extension gives an
        /// empty string, which matches nothing.
        /// </summary>
        private static bool IsImage(string path)
        {
            string ext = Path.GetExtension(path).ToLower();
            foreach (string e in _imageExts)
                if (e == ext) return true;
            return false;
        }

        /// <summary>
        /// Checks the folder, locks the button, copies the settings, then processes the files on a
        /// pool thread. Every control update goes back through Invoke.
        /// </summary>
        private void BtnStart_Click(object sender, EventArgs e)
        {
            // The placeholder text shown before a folder is chosen is not an existing directory,
            // so this check also catches the case where no folder was picked.
            if (string.IsNullOrEmpty(txtInput.Text) || !Directory.Exists(txtInput.Text))
            {
                MessageBox.Show("请先选择图片文件夹");
                return;
            }

            // Disabling the button prevents overlapping runs. Only the two Invoke paths below
            // (listing failure and completion) enable it again.
            btnStart.Enabled = false;
            lblStatus.Text = "处理中...";
            _listView.Items.Clear();

            // The settings are copied into locals on the UI thread, so the worker never reads the
            // controls. Changes made during a run take effect only on the next run.
            string folder = txtInput.Text;
            bool recursive = chkRecursive.Checked;
            int border = (int)numBorder.Value;
            Color borderColor = _borderColor;
            bool isOuter = cmbMode.SelectedIndex == 0;
            bool roundCorner = chkRoundCorner.Checked;
            int cornerRadius = (int)numCornerRadius.Value;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var searchOption = recursive
                    ? SearchOption.AllDirectories
                    : SearchOption.TopDirectoryOnly;
                string[] files;
                // Lists every file. Non-images are filtered out later by IsImage.
                try { files = Directory.GetFiles(folder, "*.*", searchOption); }
                catch (Exception ex)
                {
                    // A folder that cannot be listed ends the run here, on the UI thread, with the
                    // button back.
                    this.Invoke(new Action(() => { lblStatus.Text = "失败：" + ex.Message; btnStart.Enabled = true; }));
                    return;
                }
                // These counters are changed only on the worker thread and read once in the final
                // Invoke.
                int ok = 0, skip = 0, fail = 0;

                foreach (string file in files)
                {
                    // Non-image files get no row and are not counted.
                    if (!IsImage(file)) continue;
                    string nameOnly = Path.GetFileNameWithoutExtension(file);
                    // Files that already carry the output prefix are earlier results. They count
                    // as skipped and get no row, so repeated runs never border a border.
                    if (nameOnly.StartsWith("边框_")) { skip++; continue; }

                    // The row is given four empty subitems so that indexes 1–4 exist before the
                    // worker fills them in.
                    var item = new ListViewItem(Path.GetFileName(file));
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    // Invoke blocks until the UI thread has added the row, so later updates to
                    // this item always find it in the list.
                    this.Invoke(new Action(() => _listView.Items.Add(item)));

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    try
                    {
                        string outFolder = Path.GetDirectoryName(file);
                        // The output always goes to the same folder as a .jpg. For example,
                        // "cat.png" becomes "边框_cat.jpg", so "cat.png" and "cat.jpg" map to the
                        // same output and whichever comes second is skipped.
                        string outPath = Path.Combine(outFolder,
                            "边框_" + Path.GetFileNameWithoutExtension(file) + ".jpg");

                        // An existing output is never overwritten. The row shows dashes for both
                        // sizes and the file counts as skipped.
                        if (File.Exists(outPath))
                        {
                            sw.Stop();
                            this.Invoke(new Action(() =>
                            {
                                item.SubItems[1].Text = "-";
                                item.SubItems[2].Text = "-";
                                item.SubItems[3].Text = border + "px";
                                item.SubItems[4].Text = "跳过";
                            }));
                            skip++;
                            continue;
                        }

                        string newSz;

                        // Unreadable or corrupt files throw here and land in the catch below as
                        // failures. The using block releases the source only after the result is
                        // saved.
                        using (var img = Image.FromFile(file))
                        {
                            // The lambda reads img, which is safe only because Invoke is
                            // synchronous and img is still inside its using block.
                            this.Invoke(new Action(() =>
                                item.SubItems[1].Text = String.Format("{0}×{1}", img.Width, img.Height)));

                            Bitmap result;

                            if (isOuter)
                            {
                                // Example: 800×600 with a 20px border gives 840×640, with the
                                // original drawn unscaled at (20,20).
                                int newW = img.Width + border * 2;
                                int newH = img.Height + border * 2;
                                result = new Bitmap(newW, newH);
                                using (var g = Graphics.FromImage(result))
                                {
                                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    g.SmoothingMode = SmoothingMode.HighQuality;
                                    g.Clear(borderColor);
                                    g.DrawImage(img, border, border, img.Width, img.Height);
                                }
                                newSz = String.Format("{0}×{1}", newW, newH);
                            }
                            else
                            {
                                // Example: 800×600 with a 20px border gives inner 760×560, scale
                                // min(0.95, 0.933)=0.933, drawn size 746×560, offset (27,20). The
                                // tighter axis gets exactly the border and the other axis gets
                                // more.
                                int innerW = img.Width - border * 2;
                                int innerH = img.Height - border * 2;
                                if (innerW <= 0 || innerH <= 0)
                                    throw new InvalidOperationException("图片太小，无法加内边框");
                                result = new Bitmap(img.Width, img.Height);
                                using (var g = Graphics.FromImage(result))
                                {
                                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    g.SmoothingMode = SmoothingMode.HighQuality;
                                    g.Clear(borderColor);
                                    float scale = Math.Min((float)innerW / img.Width, (float)innerH / img.Height);
                                    int drawW = (int)(img.Width * scale);
                                    int drawH = (int)(img.Height * scale);
                                    int dx = (img.Width - drawW) / 2;
                                    int dy = (img.Height - drawH) / 2;
                                    g.DrawImage(img, dx, dy, drawW, drawH);
                                }
                                newSz = String.Format("{0}×{1}", img.Width, img.Height);
                            }

                            // The rounded copy replaces result, and the unrounded bitmap is
                            // disposed right away.
                            if (roundCorner)
                            {
                                var rounded = ApplyRoundCorner(result, cornerRadius, borderColor);
                                result.Dispose();
                                result = rounded;
                            }

                            // Saves as JPEG at quality 92. GetEncoder returns null if no JPEG
                            // encoder is installed.
                            var encoder = GetEncoder(ImageFormat.Jpeg);
                            var encParams = new EncoderParameters(1);
                            encParams.Param[0] = new EncoderParameter(Encoder.Quality, 92L);
                            result.Save(outPath, encoder, encParams);
                            result.Dispose();
                        }

                        sw.Stop();
                        this.Invoke(new Action(() =>
                        {
                            item.SubItems[2].Text = newSz;
                            item.SubItems[3].Text = border + "px";
                            item.SubItems[4].Text = "✓";
                        }));
                        ok++;
                    }
                    catch (Exception)
                    {
                        sw.Stop();
                        this.Invoke(new Action(() =>
                        {
                            item.SubItems[4].Text = "失败";
                        }));
                        fail++;
                    }
                }

                // Runs once after the loop, shows the three counters and enables the button again.
                this.Invoke(new Action(() =>
                {
                    lblStatus.Text = String.Format("完成：成功 {0}，跳过 {1}，失败 {2}", ok, skip, fail);
                    btnStart.Enabled = true;
                }));
            });
        }

        /// <summary>
        /// Returns a new bitmap of the same size, and the caller disposes src. The area outside the
        /// rounded rectangle is filled with bgColor, which the caller passes as the border color.
        /// </summary>
        private Bitmap ApplyRoundCorner(Bitmap src, int radius, Color bgColor)
        {
            var result = new Bitmap(src.Width, src.Height);
            using (var g = Graphics.FromImage(result))
            {
                g.Clear(bgColor);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (var path = new GraphicsPath())
                {
                    // Keeps the radius at no more than half the shorter side so opposite arcs
                    // never overlap. For example, radius 100 on a 150×120 image becomes 60.
                    int clampedRadius = Math.Min(radius, Math.Min(src.Width, src.Height) / 2);
                    // The four arcs go clockwise from the top-left corner (180°, 270°, 0°, 90°
                    // starts). CloseFigure adds the straight edges between them.
                    path.AddArc(0, 0, clampedRadius * 2, clampedRadius * 2, 180, 90);
                    path.AddArc(src.Width - clampedRadius * 2, 0, clampedRadius * 2, clampedRadius * 2, 270, 90);
                    path.AddArc(src.Width - clampedRadius * 2, src.Height - clampedRadius * 2, clampedRadius * 2, clampedRadius * 2, 0, 90);
                    path.AddArc(0, src.Height - clampedRadius * 2, clampedRadius * 2, clampedRadius * 2, 90, 90);
                    path.CloseFigure();
                    // Only pixels inside the rounded path are copied. Outside the corners the
                    // result keeps the bgColor fill from the Clear call above.
                    g.SetClip(path);
                    g.DrawImage(src, 0, 0);
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the installed encoder whose FormatID matches the format's Guid, or returns null if
        /// none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            var codecs = ImageCodecInfo.GetImageEncoders();
            foreach (var codec in codecs)
                if (codec.FormatID == format.Guid)
                    return codec;
            return null;
        }
    }
}
