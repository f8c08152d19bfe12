/*
 * A WinForms user control that samples the screen colour under the mouse and shows it as RGB, HEX
 * and HSL. The pick button opens an almost transparent, maximized, topmost overlay form and starts
 * a 30 ms timer. On each tick the timer reads the pixel under the cursor, redraws a magnified view
 * and updates the preview and the text boxes. Releasing the left button on the overlay locks the
 * last sampled colour into the history, and Escape ends picking without touching the history. The
 * timer tick and StopPicking share _isPicking, _overlayForm and _currentColor, and history
 * swatches copy their hex code when clicked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// Builds all of its child controls in code at fixed pixel positions rather than through the
    /// designer method.
    /// </summary>
    public class UcColorPicker : UserControl
    {
        private Panel pnlTitle;
        private Button btnPick;
        private PictureBox picMagnifier;
        private Panel pnlColorPreview;
        private TextBox txtRgb;
        private TextBox txtHex;
        private TextBox txtHsl;
        private Button btnCopyRgb;
        private Button btnCopyHex;
        private Button btnCopyHsl;
        private FlowLayoutPanel pnlHistory;
        private Label lblStatus;

        /// <summary>
        /// Exists only while picking and is set back to null in StopPicking, which the timer tick
        /// checks before sampling.
        /// </summary>
        private Form _overlayForm;
        /// <summary>
        /// A System.Windows.Forms timer, so its Tick runs on the UI thread and can update controls
        /// directly.
        /// </summary>
        private Timer _pickTimer;
        /// <summary>
        /// Written on every tick and read by StopPicking when a colour is locked. If the button is
        /// released before the first tick, it still holds the previous colour, or the default Color
        /// on first use.
        /// </summary>
        private Color _currentColor;
        private bool _isPicking = false;
        /// <summary>
        /// Ordered oldest first and capped at 10 entries by AddToHistory.
        /// </summary>
        private List<Color> _history = new List<Color>();
        // One tooltip serves every history swatch.
        private readonly ToolTip _historyTip = new ToolTip();
        private System.ComponentModel.IContainer components = null;

        public UcColorPicker()
        {
            InitUI();
        }

        private void InitUI()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.FromArgb(248, 248, 248);
            this.Font = new Font("Microsoft YaHei", 9F);

            // 标题栏
            pnlTitle = new Panel();
            pnlTitle.Dock = DockStyle.Top;
            pnlTitle.Height = 50;
            pnlTitle.BackColor = Color.FromArgb(16, 124, 65);
            var lblTitle = new Label { Text = "🎨 屏幕取色器", ForeColor = Color.White, Font = new Font("Microsoft YaHei", 13F, FontStyle.Bold), AutoSize = true, Location = new Point(15, 12) };
            pnlTitle.Controls.Add(lblTitle);

            // 取色按钮
            btnPick = new Button();
            btnPick.Text = "🖱 开始取色";
            btnPick.Size = new Size(120, 36);
            btnPick.Location = new Point(20, 65);
            btnPick.FlatStyle = FlatStyle.Flat;
            btnPick.BackColor = Color.FromArgb(16, 124, 65);
            btnPick.ForeColor = Color.White;
            btnPick.FlatAppearance.BorderSize = 0;
            btnPick.Font = new Font("Microsoft YaHei", 10F, FontStyle.Bold);
            btnPick.Cursor = Cursors.Hand;
            btnPick.Click += BtnPick_Click;

            // 放大镜预览
            picMagnifier = new PictureBox();
            picMagnifier.Location = new Point(20, 115);
            picMagnifier.Size = new Size(150, 150);
            picMagnifier.BorderStyle = BorderStyle.FixedSingle;
            picMagnifier.BackColor = Color.White;

            // 颜色预览
            pnlColorPreview = new Panel();
            pnlColorPreview.Location = new Point(190, 115);
            pnlColorPreview.Size = new Size(200, 80);
            pnlColorPreview.BorderStyle = BorderStyle.FixedSingle;
            pnlColorPreview.BackColor = Color.Gray;

            // 颜色值
            int cy = 210;
            int gap = 32;
            var lbl1 = new Label { Text = "RGB:", Location = new Point(190, cy), Size = new Size(40, 25), TextAlign = ContentAlignment.MiddleRight };
            txtRgb = new TextBox { Location = new Point(235, cy), Size = new Size(120, 25), ReadOnly = true, Font = new Font("Consolas", 10F), Text = "(0, 0, 0)" };
            btnCopyRgb = new Button { Text = "复制", Location = new Point(360, cy), Size = new Size(50, 25), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(240, 240, 240) };
            // The copy handlers read the text box when clicked, so they copy whatever value is
            // currently displayed.
            btnCopyRgb.Click += (s, e) => CopyToClipboard(txtRgb.Text);

            var lbl2 = new Label { Text = "HEX:", Location = new Point(190, cy + gap), Size = new Size(40, 25), TextAlign = ContentAlignment.MiddleRight };
            txtHex = new TextBox { Location = new Point(235, cy + gap), Size = new Size(120, 25), ReadOnly = true, Font = new Font("Consolas", 10F), Text = "#000000" };
            btnCopyHex = new Button { Text = "复制", Location = new Point(360, cy + gap), Size = new Size(50, 25), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(240, 240, 240) };
            btnCopyHex.Click += (s, e) => CopyToClipboard(txtHex.Text);

            var lbl3 = new Label { Text = "HSL:", Location = new Point(190, cy + gap * 2), Size = new Size(40, 25), TextAlign = ContentAlignment.MiddleRight };
            txtHsl = new TextBox { Location = new Point(235, cy + gap * 2), Size = new Size(120, 25), ReadOnly = true, Font = new Font("Consolas", 10F), Text = "(0°, 0%, 0%)" };
            btnCopyHsl = new Button { Text = "复制", Location = new Point(360, cy + gap * 2), Size = new Size(50, 25), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(240, 240, 240) };
            btnCopyHsl.Click += (s, e) => CopyToClipboard(txtHsl.Text);

            // 历史记录
            var lblHistory = new Label { Text = "历史记录：", Location = new Point(20, 290), Size = new Size(80, 25), Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold) };
            pnlHistory = new FlowLayoutPanel();
            pnlHistory.Location = new Point(20, 315);
            pnlHistory.Size = new Size(390, 40);
            pnlHistory.FlowDirection = FlowDirection.LeftToRight;
            // Keeps swatches on one scrolling row: ten 30-pixel swatches with a 2-pixel margin on
            // each side take 340 pixels, which fits within 390.
            pnlHistory.WrapContents = false;
            pnlHistory.AutoScroll = true;

            // 状态栏
            lblStatus = new Label { Text = "💡 点击「开始取色」按钮，然后按住鼠标拖动取色，松开左键锁定", Location = new Point(20, 370), Size = new Size(400, 20), ForeColor = Color.FromArgb(100, 100, 100), Font = new Font("Microsoft YaHei", 8.5F) };

            this.Controls.Add(pnlTitle);
            this.Controls.Add(btnPick);
            this.Controls.Add(picMagnifier);
            this.Controls.Add(pnlColorPreview);
            this.Controls.Add(lbl1);
            this.Controls.Add(txtRgb);
            this.Controls.Add(btnCopyRgb);
            this.Controls.Add(lbl2);
            this.Controls.Add(txtHex);
            this.Controls.Add(btnCopyHex);
            this.Controls.Add(lbl3);
            this.Controls.Add(txtHsl);
            this.Controls.Add(btnCopyHsl);
            this.Controls.Add(lblHistory);
            this.Controls.Add(pnlHistory);
            this.Controls.Add(lblStatus);

            _pickTimer = new Timer();
            // A 30 ms interval gives about 33 samples and redraws per second.
            _pickTimer.Interval = 30;
            _pickTimer.Tick += PickTimer_Tick;
        }

        private void BtnPick_Click(object sender, EventArgs e)
        {
            // Clicks during an active pick are ignored, so a second overlay is never opened over
            // the first.
            if (!_isPicking)
            {
                StartPicking();
            }
        }

        private void StartPicking()
        {
            _isPicking = true;
            btnPick.Text = "取色中... (按ESC取消)";
            btnPick.BackColor = Color.FromArgb(200, 50, 50);
            lblStatus.Text = "🔴 取色中：按住鼠标左键拖动取色，松开锁定";
            lblStatus.ForeColor = Color.FromArgb(200, 50, 50);

            _overlayForm = new Form();
            _overlayForm.FormBorderStyle = FormBorderStyle.None;
            _overlayForm.WindowState = FormWindowState.Maximized;
            _overlayForm.BackColor = Color.Black;
            // At 0.01 opacity the screen stays visible while the overlay still receives the mouse
            // and key events that end picking.
            _overlayForm.Opacity = 0.01;
            _overlayForm.TopMost = true;
            _overlayForm.Cursor = Cursors.Cross;
            _overlayForm.ShowInTaskbar = false;
            _overlayForm.MouseDown += Overlay_MouseDown;
            _overlayForm.MouseUp += Overlay_MouseUp;
            _overlayForm.KeyDown += Overlay_KeyDown;
            // Show is non-modal, so the UI thread keeps running the timer while the overlay is up.
            _overlayForm.Show();

            // Started only after the overlay exists, because the tick returns early while
            // _overlayForm is null.
            _pickTimer.Start();
        }

        private void PickTimer_Tick(object sender, EventArgs e)
        {
            if (!_isPicking || _overlayForm == null) return;

            // Cursor.Position is in screen coordinates, which is what CopyFromScreen expects.
            Point cursorPos = Cursor.Position;
            Color pickedColor = GetColorAt(cursorPos);
            _currentColor = pickedColor;

            UpdateMagnifier(cursorPos);
            UpdateColorInfo(pickedColor);
        }

        private void Overlay_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void Overlay_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a left-button release locks the colour, and no mouse-down is needed first.
            // Sampling runs from the start of picking, so the locked colour is whatever the last
            // tick read.
            if (e.Button == MouseButtons.Left)
            {
                StopPicking();
            }
        }

        private void Overlay_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape ends picking as cancelled, so the colour is shown but not added to
                // history.
                StopPicking(true);
            }
        }

        /// <summary>
        /// Stops the timer before closing the overlay so that no tick runs against a closed form. A
        /// cancel leaves the preview and text boxes showing the last sampled colour.
        /// </summary>
        private void StopPicking(bool cancelled = false)
        {
            _isPicking = false;
            _pickTimer.Stop();

            if (_overlayForm != null)
            {
                _overlayForm.Close();
                // Nulling the field makes the tick guard and any repeated StopPicking call skip
                // the overlay.
                _overlayForm = null;
            }

            btnPick.Text = "🖱 开始取色";
            btnPick.BackColor = Color.FromArgb(16, 124, 65);

            if (cancelled)
            {
                lblStatus.Text = "💡 已取消取色";
                lblStatus.ForeColor = Color.FromArgb(100, 100, 100);
            }
            else
            {
                // Only a non-cancelled stop passes _currentColor on to the history.
                lblStatus.Text = "✅ 颜色已锁定";
                lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
                // 添加到历史
                AddToHistory(_currentColor);
            }
        }

        /// <summary>
        /// Copies a single screen pixel into a 1x1 bitmap and reads it back. A new bitmap and
        /// Graphics are created on every 30 ms tick.
        /// </summary>
        private Color GetColorAt(Point point)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(point, Point.Empty, new Size(1, 1));
                    return bmp.GetPixel(0, 0);
                }
            }
        }

        private void UpdateMagnifier(Point centerPos)
        {
            int zoomSize = 15; // 放大的区域大小
            int pixelSize = 10; // 放大后每个像素的大小
            int halfZoom = zoomSize / 2;

            // halfZoom is 7, so the 15x15 area spans X-7 to X+7 and the cursor pixel lands at
            // index 7, the centre of the grid.
            Rectangle area = new Rectangle(
                centerPos.X - halfZoom,
                centerPos.Y - halfZoom,
                zoomSize,
                zoomSize
            );

            using (Bitmap zoomedBmp = new Bitmap(zoomSize, zoomSize))
            {
                using (Graphics g = Graphics.FromImage(zoomedBmp))
                {
                    g.CopyFromScreen(area.Location, Point.Empty, new Size(zoomSize, zoomSize));
                }

                // 放大显示
                Bitmap magnifiedBmp = new Bitmap(picMagnifier.Width, picMagnifier.Height);
                using (Graphics g = Graphics.FromImage(magnifiedBmp))
                {
                    // Nearest-neighbour scaling keeps each of the 15 source pixels as a solid
                    // 10x10 block in the 150x150 view. The half-pixel offset keeps the edge blocks
                    // from being cut in half.
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(zoomedBmp, 0, 0, picMagnifier.Width, picMagnifier.Height);

                    // 画十字准星
                    int centerX = picMagnifier.Width / 2;
                    int centerY = picMagnifier.Height / 2;
                    using (Pen crossPen = new Pen(Color.Red, 1))
                    {
                        g.DrawLine(crossPen, centerX - 5, centerY, centerX + 5, centerY);
                        g.DrawLine(crossPen, centerX, centerY - 5, centerX, centerY + 5);
                    }
                }

                // Disposes the previous frame before swapping in the new one, since a new bitmap
                // is made on every tick.
                picMagnifier.Image?.Dispose();
                picMagnifier.Image = magnifiedBmp;
            }
        }

        private void UpdateColorInfo(Color color)
        {
            pnlColorPreview.BackColor = color;

            txtRgb.Text = $"({color.R}, {color.G}, {color.B})";
            // Alpha is ignored. For example, (16, 124, 65) formats as #107C41.
            txtHex.Text = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
            float h, s, l;
            ColorToHsl(color, out h, out s, out l);
            // F0 rounds each component to a whole number.
            txtHsl.Text = $"({h:F0}°, {s:F0}%, {l:F0}%)";
        }

        private void AddToHistory(Color color)
        {
            // Only a repeat of the most recent entry is skipped, so a colour can appear again
            // after a different one.
            if (_history.Count > 0 && _history[_history.Count - 1].Equals(color))
                return;

            _history.Add(color);
            // With the 11th entry the oldest one is dropped, keeping ten swatches.
            if (_history.Count > 10)
                _history.RemoveAt(0);

            RefreshHistoryPanel();
        }

        private void RefreshHistoryPanel()
        {
            // All swatches are rebuilt from _history on every change; the old ones and their tips
            // are released.
            var old = pnlHistory.Controls.Cast<Control>().ToList();
            pnlHistory.Controls.Clear();
            old.ForEach(c => c.Dispose());
            // Clears every tip before new swatches are registered, so tips for disposed panels are
            // not kept.
            _historyTip.RemoveAll();
            foreach (var color in _history)
            {
                var panel = new Panel();
                panel.Size = new Size(30, 30);
                panel.BackColor = color;
                panel.BorderStyle = BorderStyle.FixedSingle;
                panel.Cursor = Cursors.Hand;
                panel.Margin = new Padding(2);
                // Computed per loop iteration, so each click handler and tooltip captures its own
                // swatch's code.
                string hex = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
                panel.Click += (s, e) =>
                {
                    Clipboard.SetText(hex);
                    lblStatus.Text = "✅ 已复制：" + hex;
                    lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
                };

                // 添加tooltip
                _historyTip.SetToolTip(panel, "点击复制 " + hex);

                pnlHistory.Controls.Add(panel);
            }
        }

        private void CopyToClipboard(string text)
        {
            // Also reports the copied text in the status label, like the history swatch handler.
            Clipboard.SetText(text);
            lblStatus.Text = "✅ 已复制：" + text;
            lblStatus.ForeColor = Color.FromArgb(16, 124, 65);
        }

        /// <summary>
        /// Converts to hue in degrees 0–360 and saturation and lightness in percent. For example,
        /// (16, 124, 65) gives max g = 0.486, min r = 0.063 and delta 0.424. Lightness is 27%,
        /// saturation is 0.424/0.549 = 77%, and hue is 60 × (0.192/0.424 + 2) ≈ 147°.
        /// </summary>
        private void ColorToHsl(Color color, out float h, out float s, out float l)
        {
            float r = color.R / 255f;
            float g = color.G / 255f;
            float b = color.B / 255f;

            float max = Math.Max(r, Math.Max(g, b));
            float min = Math.Min(r, Math.Min(g, b));
            float delta = max - min;

            l = (max + min) / 2f;
            // Greys have max equal to min, and their hue and saturation are set to 0 to avoid
            // dividing by zero.
            if (delta == 0)
            {
                h = 0f;
                s = 0f;
            }
            else
            {
                // Pure red (255, 0, 0) has l = 0.5, so this takes the delta/(max+min) branch and
                // gives s = 1 and h = 0, which is (0°, 100%, 50%).
                s = l > 0.5f ? delta / (2f - max - min) : delta / (max + min);

                if (max == r)
                    h = 60f * (((g - b) / delta) % 6);
                else if (max == g)
                    h = 60f * (((b - r) / delta) + 2);
                else
                    h = 60f * (((r - g) / delta) + 4);

                // C# % keeps the sign, so the red branch can produce a negative hue. (255, 0, 128)
                // gives about -30°, which wraps to about 330°.
                if (h < 0) h += 360f;
            }

            s *= 100f;
            l *= 100f;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The tooltip is created outside the components container, so it is disposed here
            // separately.
            if (disposing) _historyTip.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
