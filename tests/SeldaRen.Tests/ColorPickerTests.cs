using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class ColorPickerTests
{
    // Runs the program's message loop for a while inside a step, so the page's timers and the window manager go on.
    static void Pump(int milliseconds)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
    }

    // The picker looks through a full-screen, nearly transparent overlay, which needs a desktop as on Windows: a
    // window manager to maximize it and a compositor to see through it, started here on the test display.
    [Fact]
    public void ColorPicker_PicksTheColourOfTheScreenUnderTheCursor()
    {
        var desktop = new[] { "openbox", "xcompmgr" }.Select(name => Process.Start(new ProcessStartInfo(name) { UseShellExecute = false })).ToList();
        try
        {
            Thread.Sleep(1500);
            var colour = Color.FromArgb(200, 30, 90);
            Control page = null; Form overlay = null; Color picked = Color.Empty; string status = null;
            bool maximized = false;
            H.App(60000, (() =>
            {
                // A swatch of a known colour beside the main window, which is topmost and would hide it.
                var swatch = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(1420, 20, 160, 160), BackColor = colour };
                H.OnForm = form => true; // the swatch and the overlay stay open
                page = H.Open("屏幕取色器");
                swatch.Show();
                Pump(1000);
                Cursor.Position = swatch.PointToScreen(new Point(80, 80));
                H.Btn(page, "开始取色").PerformClick();
                overlay = (Form)H.Get(page, "_overlayForm");
                Pump(1500);
                maximized = overlay.Bounds.Size == Screen.PrimaryScreen.Bounds.Size;
                H.Call(page, "Overlay_MouseUp", overlay, new MouseEventArgs(MouseButtons.Left, 1, Cursor.Position.X, Cursor.Position.Y, 0));
                picked = ((Control)H.Get(page, "pnlHistory")).Controls.Cast<Control>().Last().BackColor;
                status = ((Control)H.Get(page, "lblStatus")).Text;
                swatch.Close();
            }, () => true));
            Assert.True(maximized, H.Messages);
            Assert.Equal("✅ 颜色已锁定", status);
            // Composited here, the black overlay at opacity 0.01 darkens what it covers by 1%: at most 3 per channel.
            Assert.True(Math.Abs(picked.R - colour.R) <= 3 && Math.Abs(picked.G - colour.G) <= 3 && Math.Abs(picked.B - colour.B) <= 3, "picked " + picked);
        }
        finally
        {
            foreach (var process in desktop) { process.Kill(); process.WaitForExit(); }
        }
    }
}
