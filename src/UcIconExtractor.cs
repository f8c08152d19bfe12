/*
 * A Windows Forms control pulls icons out of one .exe or .dll file, or out of every .exe and .dll
 * in a folder, and lists them as 64×64 thumbnails. The selected icon is previewed at 120×120 and
 * can be saved as PNG or ICO or copied to the clipboard. Choosing a file or folder stores the path
 * and sets the batch box, then Reload clears all state and calls LoadSingle or LoadBatch, which
 * uses ExtractFrom for each file. Native handles from shell32 are cloned into managed Icon objects
 * and destroyed at once. _icons, imgList and lvIcons are appended in lockstep, so each list item's
 * ImageIndex also indexes _icons, and every selection handler relies on that.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// 📦 提取图标 - 提取exe/dll图标
    /// </summary>
    public class UcIconExtractor : UserControl
    {
        private ListView lvIcons;
        private ImageList imgList;
        private PictureBox picPreview;
        private Button btnFile, btnFolder, btnPng, btnIco, btnCopy;
        private CheckBox chkBatch;
        private ComboBox cboSize;
        private Label lblStatus;
        /// <summary>
        /// Owned icon clones, one per list item and in the same order as imgList; Reload disposes
        /// them before each refill.
        /// </summary>
        private List<Icon> _icons = new List<Icon>();
        /// <summary>
        /// Empty means nothing has been chosen yet, and Reload does nothing until a dialog sets it.
        /// </summary>
        private string _currentPath = "";

        /// <summary>
        /// Called with index -1, null arrays and zero count, it returns the number of icons in the
        /// file; otherwise it fills the large array with up to nIcons handles starting at
        /// nIconIndex.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int ExtractIconEx(string szFileName, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, int nIcons);
        
        /// <summary>
        /// Extracts the icon at one index with the image nearest the given size (low word, large
        /// icon) scaled to it, as ExtractIconEx gives only the system's large size. S_OK is 0.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHDefExtractIcon(string pszIconFile, int iIndex, uint uFlags, out IntPtr phiconLarge, IntPtr phiconSmall, uint nIconSize);

        /// <summary>
        /// Releases each handle produced by ExtractIconEx or SHDefExtractIcon once its managed
        /// clone has been taken.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Used here only as a validity probe; the filled struct is discarded by IsValidIcon.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO pIconInfo);

        /// <summary>
        /// Sequential layout keeps the fields in the native ICONINFO order for marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ICONINFO
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        public UcIconExtractor()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.FromArgb(248, 248, 248);
            InitUI();
        }

        private void InitUI()
        {
            // 标题
            Panel header = new Panel { Dock = DockStyle.Top, Height = 46, BackColor = Color.FromArgb(16, 124, 65) };
            Label lblTitle = new Label
            {
                Text = "  📦 图标提取工具",
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 12, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(14, 12)
            };
            header.Controls.Add(lblTitle);

            // 工具栏
            Panel tb = new Panel { Dock = DockStyle.Top, Height = 50, BackColor = Color.White };
            
            btnFile = new Button
            {
                Text = "📂 选择文件",
                Size = new Size(100, 30),
                Location = new Point(10, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White
            };
            btnFile.FlatAppearance.BorderSize = 0;

            chkBatch = new CheckBox
            {
                Text = "批量模式",
                AutoSize = true,
                Location = new Point(120, 16)
            };

            btnFolder = new Button
            {
                Text = "📁 选择文件夹",
                Size = new Size(110, 30),
                Location = new Point(200, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 100, 50),
                ForeColor = Color.White
            };
            btnFolder.FlatAppearance.BorderSize = 0;

            Label lblSize = new Label { Text = "尺寸：", AutoSize = true, Location = new Point(330, 16) };
            cboSize = new ComboBox
            {
                Size = new Size(80, 28),
                Location = new Point(390, 12),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // Index 0 means no size filter and becomes targetSize 0; every other entry is parsed
            // as a pixel width, so "48" becomes 48.
            cboSize.Items.AddRange(new[] { "全部", "16", "32", "48", "64", "256" });
            // Set before the SelectedIndexChanged handler is attached below, so construction
            // triggers no Reload.
            cboSize.SelectedIndex = 0;

            tb.Controls.Add(btnFile);
            tb.Controls.Add(chkBatch);
            tb.Controls.Add(btnFolder);
            tb.Controls.Add(lblSize);
            tb.Controls.Add(cboSize);

            // 预览区
            Panel previewPanel = new Panel { Dock = DockStyle.Top, Height = 170, BackColor = Color.White };
            
            picPreview = new PictureBox
            {
                Size = new Size(120, 120),
                Location = new Point(15, 15),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.FromArgb(245, 245, 245),
                SizeMode = PictureBoxSizeMode.Zoom
            };

            btnPng = new Button
            {
                Text = "导出 PNG",
                Size = new Size(85, 30),
                Location = new Point(15, 140),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White
            };
            btnPng.FlatAppearance.BorderSize = 0;

            btnIco = new Button
            {
                Text = "导出 ICO",
                Size = new Size(85, 30),
                Location = new Point(110, 140),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(0, 100, 50),
                ForeColor = Color.White
            };
            btnIco.FlatAppearance.BorderSize = 0;

            btnCopy = new Button
            {
                Text = "复制",
                Size = new Size(70, 30),
                Location = new Point(205, 140),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.Gray,
                ForeColor = Color.White
            };
            btnCopy.FlatAppearance.BorderSize = 0;

            previewPanel.Controls.Add(picPreview);
            previewPanel.Controls.Add(btnPng);
            previewPanel.Controls.Add(btnIco);
            previewPanel.Controls.Add(btnCopy);

            // 状态
            lblStatus = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 26,
                BackColor = Color.FromArgb(235, 235, 235),
                Text = "  就绪",
                TextAlign = ContentAlignment.MiddleLeft
            };

            // 图标列表
            imgList = new ImageList
            {
                ImageSize = new Size(64, 64),
                ColorDepth = ColorDepth.Depth32Bit
            };

            lvIcons = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.LargeIcon,
                LargeImageList = imgList,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            // The Fill list is added first and the header last, so docking stacks header, toolbar
            // and preview panel from the top, puts the status bar at the bottom and leaves the
            // rest to the list.
            this.Controls.Add(lvIcons);
            this.Controls.Add(lblStatus);
            this.Controls.Add(previewPanel);
            this.Controls.Add(tb);
            this.Controls.Add(header);

            btnFile.Click += BtnFile_Click;
            btnFolder.Click += BtnFolder_Click;
            btnPng.Click += BtnPng_Click;
            btnIco.Click += BtnIco_Click;
            btnCopy.Click += BtnCopy_Click;
            // Any size change rereads the stored path from scratch, since the filter is applied
            // during extraction.
            cboSize.SelectedIndexChanged += (s, e) => Reload();
            lvIcons.SelectedIndexChanged += LvIcons_SelectedIndexChanged;
        }

        /// <summary>
        /// Clears and disposes everything from the previous load, then refills it. The three
        /// collections are cleared together so indices stay aligned from zero.
        /// </summary>
        private void Reload()
        {
            // Skips the clearing too, so a size change before any file is picked leaves the empty
            // view untouched.
            if (string.IsNullOrEmpty(_currentPath)) return;
            foreach (var icon in _icons) icon.Dispose();
            _icons.Clear();
            imgList.Images.Clear();
            lvIcons.Items.Clear();
            if (picPreview.Image != null)
            {
                picPreview.Image.Dispose();
                picPreview.Image = null;
            }

            // The same stored path is reread under the current size filter, which is why a size
            // change triggers a full reload. A file stays in single mode even if the batch box was
            // ticked after choosing it.
            if (chkBatch.Checked && Directory.Exists(_currentPath))
                LoadBatch(_currentPath);
            else
                LoadSingle(_currentPath);
        }

        private void BtnFile_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "可执行文件|*.exe;*.dll|所有文件|*.*" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Unticking the box makes Reload take the single-file path for this file.
                    chkBatch.Checked = false;
                    _currentPath = dlg.FileName;
                    Reload();
                }
            }
        }

        private void BtnFolder_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Ticking the box makes Reload take the batch path. If the box is later
                    // unticked, a size change passes the folder path to LoadSingle.
                    chkBatch.Checked = true;
                    _currentPath = dlg.SelectedPath;
                    Reload();
                }
            }
        }

        /// <summary>
        /// A zero handle is rejected without a native call; any other handle counts as valid when
        /// GetIconInfo succeeds on it.
        /// </summary>
        private bool IsValidIcon(IntPtr hIcon)
        {
            if (hIcon == IntPtr.Zero) return false;
            ICONINFO iconInfo;
            return GetIconInfo(hIcon, out iconInfo);
        }

        private void LoadSingle(string file)
        {
            // This call only counts icons; a result of zero or less leaves the already cleared
            // view with just a warning.
            int count = ExtractIconEx(file, -1, null, null, 0);
            if (count <= 0)
            {
                lblStatus.Text = "  ⚠ 该文件不包含图标";
                return;
            }

            IntPtr[] buf = new IntPtr[count];
            // A filter of 32, for example, asks SHDefExtractIcon for each index at 32 pixels
            // instead of taking the default large images.
            int targetSize = cboSize.SelectedIndex == 0 ? 0 : int.Parse(cboSize.SelectedItem.ToString());
            // Only the large-icon array is requested, with the small one null; a size filter takes
            // each icon at that size instead. Every returned handle must be released with
            // DestroyIcon, which the loop does on every path.
            if (targetSize == 0) ExtractIconEx(file, 0, buf, null, count);
            else for (int i = 0; i < count; i++) SHDefExtractIcon(file, i, 0, out buf[i], IntPtr.Zero, (uint)targetSize);

            for (int i = 0; i < count; i++)
            {
                // Invalid entries, including zero handles, still go through DestroyIcon before the
                // loop moves on.
                if (!IsValidIcon(buf[i]))
                {
                    DestroyIcon(buf[i]);
                    continue;
                }
                
                try
                {
                    // The icon is cloned from the borrowed handle so that the managed copy is used
                    // after the finally block destroys that handle.
                    using (var ico = (Icon)Icon.FromHandle(buf[i]).Clone())
                    using (var bmp = ico.ToBitmap())
                    {
                        // Drops any image whose width differs from the request, for example a
                        // 48-pixel result when 64 was asked for. The continue still runs the
                        // finally block, so the handle is released.
                        if (targetSize > 0 && bmp.Width != targetSize)
                            continue;
                        
                        // A second clone is stored because ico is disposed when this using block
                        // ends.
                        _icons.Add((Icon)ico.Clone());
                        // The thumbnail is redrawn to 64×64 to match imgList's ImageSize, and a
                        // clone is added because thumb itself is disposed.
                        using (var thumb = new Bitmap(64, 64))
                        using (var g = Graphics.FromImage(thumb))
                        {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(bmp, 0, 0, 64, 64);
                            imgList.Images.Add((Bitmap)thumb.Clone());
                        }
                        
                        var li = new ListViewItem($"{bmp.Width}×{bmp.Height}");
                        // Because _icons and imgList grow together, this index is also
                        // _icons.Count - 1.
                        li.ImageIndex = imgList.Images.Count - 1;
                        lvIcons.Items.Add(li);
                    }
                }
                catch { }
                finally
                {
                    DestroyIcon(buf[i]);
                }
            }

            // The count comes from _icons, so it includes only icons that passed the validity and
            // size checks.
            lblStatus.Text = $"  ✅ 找到 {_icons.Count} 个图标";
            if (lvIcons.Items.Count > 0)
                lvIcons.Items[0].Selected = true;
        }

        /// <summary>
        /// Searches only the folder itself, not subfolders, taking all .exe files and then all .dll
        /// files, so the list order follows that sequence.
        /// </summary>
        private void LoadBatch(string folder)
        {
            int targetSize = cboSize.SelectedIndex == 0 ? 0 : int.Parse(cboSize.SelectedItem.ToString());
            var files = Directory.GetFiles(folder, "*.exe");
            var dlls = Directory.GetFiles(folder, "*.dll");
            int total = 0;
            
            foreach (var f in files) total += ExtractFrom(f, targetSize);
            foreach (var f in dlls) total += ExtractFrom(f, targetSize);
            
            lblStatus.Text = $"  ✅ 批量提取完成，共 {_icons.Count} 个图标";
            if (lvIcons.Items.Count > 0)
                lvIcons.Items[0].Selected = true;
        }

        /// <summary>
        /// Does the same extraction and filtering as LoadSingle, but labels each item with the file
        /// name and returns the number of items it added. A file with no icons contributes zero and
        /// raises no warning.
        /// </summary>
        private int ExtractFrom(string file, int sizeFilter)
        {
            int count = ExtractIconEx(file, -1, null, null, 0);
            if (count <= 0) return 0;
            
            IntPtr[] buf = new IntPtr[count];
            if (sizeFilter == 0) ExtractIconEx(file, 0, buf, null, count);
            else for (int i = 0; i < count; i++) SHDefExtractIcon(file, i, 0, out buf[i], IntPtr.Zero, (uint)sizeFilter);
            int added = 0;
            
            for (int i = 0; i < count; i++)
            {
                if (!IsValidIcon(buf[i]))
                {
                    DestroyIcon(buf[i]);
                    continue;
                }
                
                try
                {
                    using (var ico = (Icon)Icon.FromHandle(buf[i]).Clone())
                    using (var bmp = ico.ToBitmap())
                    {
                        // Same width check as in LoadSingle; the finally block still destroys the
                        // handle when an image is skipped here.
                        if (sizeFilter > 0 && bmp.Width != sizeFilter)
                            continue;
                        
                        _icons.Add((Icon)ico.Clone());
                        using (var thumb = new Bitmap(64, 64))
                        using (var g = Graphics.FromImage(thumb))
                        {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(bmp, 0, 0, 64, 64);
                            imgList.Images.Add((Bitmap)thumb.Clone());
                        }
                        
                        // The file name prefix tells items from different files apart, as in
                        // "app.exe 32×32".
                        var li = new ListViewItem($"{Path.GetFileName(file)} {bmp.Width}×{bmp.Height}");
                        li.ImageIndex = imgList.Images.Count - 1;
                        lvIcons.Items.Add(li);
                        // Counted only after the icon, thumbnail and item have all been appended,
                        // so a caught exception before that point adds nothing.
                        added++;
                    }
                }
                catch { }
                finally
                {
                    DestroyIcon(buf[i]);
                }
            }
            return added;
        }

        /// <summary>
        /// Maps the first selected item to its stored icon through ImageIndex. An empty selection
        /// or an index outside _icons leaves the current preview as it is.
        /// </summary>
        private void LvIcons_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvIcons.SelectedItems.Count == 0) return;
            int idx = lvIcons.SelectedItems[0].ImageIndex;
            if (idx < 0 || idx >= _icons.Count) return;
            
            using (var bmp = _icons[idx].ToBitmap())
            {
                // The new bitmap becomes owned by picPreview, and the previous one is disposed
                // just before it is replaced; Reload disposes the last one.
                var preview = new Bitmap(120, 120);
                using (var g = Graphics.FromImage(preview))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(bmp, 0, 0, 120, 120);
                }
                
                if (picPreview.Image != null)
                    picPreview.Image.Dispose();
                
                picPreview.Image = preview;
            }
        }

        /// <summary>
        /// Saves the stored icon's own bitmap at its native size, not the 64×64 thumbnail or the
        /// 120×120 preview.
        /// </summary>
        private void BtnPng_Click(object sender, EventArgs e)
        {
            if (lvIcons.SelectedItems.Count == 0) return;
            int idx = lvIcons.SelectedItems[0].ImageIndex;
            
            using (var sfd = new SaveFileDialog
            {
                Filter = "PNG 图片|*.png",
                FileName = $"icon_{DateTime.Now:yyyyMMddHHmmss}.png"
            })
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    using (var bmp = _icons[idx].ToBitmap())
                    {
                        bmp.Save(sfd.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    lblStatus.Text = "  ✅ 已导出 PNG";
                }
            }
        }

        private void BtnIco_Click(object sender, EventArgs e)
        {
            if (lvIcons.SelectedItems.Count == 0) return;
            int idx = lvIcons.SelectedItems[0].ImageIndex;
            
            using (var sfd = new SaveFileDialog
            {
                Filter = "ICO 图标|*.ico",
                FileName = $"icon_{DateTime.Now:yyyyMMddHHmmss}.ico"
            })
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // FileMode.Create replaces any existing file of that name.
                    using (var fs = new FileStream(sfd.FileName, FileMode.Create))
                    {
                        // Icon.Save writes the icon in ICO format, unlike the PNG export, which
                        // goes through a bitmap.
                        _icons[idx].Save(fs);
                    }
                    lblStatus.Text = "  ✅ 已导出 ICO";
                }
            }
        }

        private void BtnCopy_Click(object sender, EventArgs e)
        {
            if (lvIcons.SelectedItems.Count == 0) return;
            int idx = lvIcons.SelectedItems[0].ImageIndex;
            // The clipboard receives the bitmap at the icon's native size; the using block
            // disposes the local bitmap once SetImage returns.
            using (var bmp = _icons[idx].ToBitmap())
            {
                Clipboard.SetImage(bmp);
            }
            lblStatus.Text = "  ✅ 已复制到剪贴板";
        }
    }
}
