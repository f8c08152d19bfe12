/*
 * A WinForms control that trims or extends the margins of selected pages in a PDF and saves the
 * result under the same file name in an output folder. BuildUI lays out the inputs and wires the
 * buttons; StartCrop checks them on the UI thread, copies their values into locals, and runs
 * CropPdf on a thread-pool task. CropPdf uses ParsePages to choose the pages and moves each chosen
 * page's media and crop boxes. Results and errors come back to the UI through Invoke, which also
 * re-enables the start button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using System.Collections.Generic;

namespace SeldaRen
{
    /// <summary>
    /// Holds no state beyond its child controls; each crop reads the control values again when it
    /// starts.
    /// </summary>
    public class UcPdfCrop : UserControl
    {
        private TextBox txtInput, txtOutput, txtPages;
        /// <summary>
        /// Margins in points (1/72 inch), one per edge, limited to -1000..1000 with one decimal
        /// place.
        /// </summary>
        private NumericUpDown numLeft, numRight, numTop, numBottom;
        private CheckBox chkAllPages;
        private Button btnBrowseInput, btnBrowseOutput, btnStart;
        private ProgressBar progressBar;
        private Label lblStatus;

        /// <summary>
        /// Fills its parent and builds every child control before it is shown.
        /// </summary>
        public UcPdfCrop()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            BuildUI();
        }

        /// <summary>
        /// Places controls with absolute coordinates and a running y offset, then hooks up the
        /// three buttons at the end.
        /// </summary>
        private void BuildUI()
        {
            Panel pnlHeader = new Panel { Dock = DockStyle.Top, Height = 90, BackColor = Color.FromArgb(246, 246, 246) };
            pnlHeader.Controls.Add(new Label { Text = "✂️ PDF 页面裁剪 / 切边", Dock = DockStyle.Top, Height = 32, Font = new Font("Microsoft YaHei", 14, FontStyle.Bold), ForeColor = Color.FromArgb(30, 30, 30), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) });
            lblStatus = new Label { Text = "说明：裁剪单位为 pt（1pt≈0.35mm），正值向内裁剪，负值向外扩展。", Dock = DockStyle.Bottom, Height = 24, Font = new Font("Microsoft YaHei", 9), ForeColor = Color.FromArgb(30, 30, 30), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) };
            pnlHeader.Controls.Add(lblStatus);

            Panel pnlBody = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(248, 248, 248) };
            // x is the left edge, lw the label width, tw the text box width, y the current row top
            // and rh the row step.
            int x = 20, lw = 90, tw = 200, y = 20, rh = 32;

            pnlBody.Controls.Add(new Label { Text = "PDF 文件：", Left = x, Top = y + 4, Width = lw });
            txtInput = new TextBox { Left = x + lw, Top = y, Width = tw };
            btnBrowseInput = new Button { Text = "浏览...", Left = x + lw + tw + 6, Top = y - 1, Width = 68, Height = 26 };
            pnlBody.Controls.Add(txtInput);
            pnlBody.Controls.Add(btnBrowseInput);
            y += rh;

            pnlBody.Controls.Add(new Label { Text = "输出文件夹：", Left = x, Top = y + 4, Width = lw });
            txtOutput = new TextBox { Left = x + lw, Top = y, Width = tw };
            btnBrowseOutput = new Button { Text = "浏览...", Left = x + lw + tw + 6, Top = y - 1, Width = 68, Height = 26 };
            pnlBody.Controls.Add(txtOutput);
            pnlBody.Controls.Add(btnBrowseOutput);
            y += rh;

            pnlBody.Controls.Add(new Label { Text = "裁剪边距(pt)：", Left = x, Top = y + 4, Width = lw });
            numLeft   = new NumericUpDown { Left = x + lw,        Top = y, Width = 70, Minimum = -1000, Maximum = 1000, DecimalPlaces = 1 };
            numRight  = new NumericUpDown { Left = x + lw + 80,  Top = y, Width = 70, Minimum = -1000, Maximum = 1000, DecimalPlaces = 1 };
            numTop    = new NumericUpDown { Left = x + lw + 160, Top = y, Width = 70, Minimum = -1000, Maximum = 1000, DecimalPlaces = 1 };
            numBottom = new NumericUpDown { Left = x + lw + 240, Top = y, Width = 70, Minimum = -1000, Maximum = 1000, DecimalPlaces = 1 };
            pnlBody.Controls.Add(numLeft); pnlBody.Controls.Add(numRight); pnlBody.Controls.Add(numTop); pnlBody.Controls.Add(numBottom);
            // Only 18 is added so the small edge-order caption sits right under the four numeric
            // boxes rather than a full row down.
            y += 18;
            pnlBody.Controls.Add(new Label { Text = "左 / 右 / 上 / 下", Left = x + lw, Top = y, Width = 320, ForeColor = Color.Gray, Font = new Font("Microsoft YaHei", 8) });
            y += rh;

            chkAllPages = new CheckBox { Text = "应用到所有页", Left = x + lw, Top = y + 2, Width = 120, Checked = true };
            pnlBody.Controls.Add(chkAllPages);
            y += 26;

            pnlBody.Controls.Add(new Label { Text = "指定页码：", Left = x, Top = y + 4, Width = lw });
            txtPages = new TextBox { Left = x + lw, Top = y, Width = tw, Enabled = false, Text = "1,3,5-8" };
            // The page list can be typed only when "all pages" is off; its default text is shown
            // greyed out as a sample.
            chkAllPages.CheckedChanged += (s, e) => txtPages.Enabled = !chkAllPages.Checked;
            pnlBody.Controls.Add(txtPages);
            y += rh + 10;

            btnStart = new Button { Text = "✂️ 开始裁剪", Left = x + lw, Top = y, Width = 140, Height = 34,
                Font = new Font("Microsoft YaHei", 10, FontStyle.Bold), BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnStart.FlatAppearance.BorderSize = 0;
            pnlBody.Controls.Add(btnStart);

            Panel pnlBot = new Panel { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.FromArgb(240, 240, 240) };
            // A marquee bar with speed 0 does not animate; StartCrop sets the speed to 30 and
            // shows the bar while a crop runs.
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            pnlBot.Controls.Add(progressBar);

            // WinForms docks the last-added control first, so the header and bottom panel claim
            // their edges before pnlBody fills what is left.
            this.Controls.Add(pnlBody);
            this.Controls.Add(pnlBot);
            this.Controls.Add(pnlHeader);

            btnBrowseInput.Click  += (s, e) => PickFile();
            btnBrowseOutput.Click += (s, e) => PickFolder();
            btnStart.Click        += (s, e) => StartCrop();
        }

        private void PickFile()
        {
            using var dlg = new OpenFileDialog { Filter = "PDF 文件|*.pdf" };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                txtInput.Text = dlg.FileName;
                // Suggests a folder named after the input file next to it, e.g. C:\docs\a.pdf
                // gives C:\docs\a_cropped.
                txtOutput.Text = Path.Combine(Path.GetDirectoryName(dlg.FileName), Path.GetFileNameWithoutExtension(dlg.FileName) + "_cropped");
            }
        }

        private void PickFolder()
        {
            // The dialog opens at whatever path is in the output box, including the suggested one.
            using var dlg = new FolderBrowserDialog { SelectedPath = txtOutput.Text };
            if (dlg.ShowDialog() == DialogResult.OK) txtOutput.Text = dlg.SelectedPath;
        }

        private void StartCrop()
        {
            // Only checks that the input file exists and the output text is non-empty; the folder
            // itself is created later on the worker thread.
            if (!File.Exists(txtInput.Text)) { MessageBox.Show("请选择 PDF 文件"); return; }
            if (string.IsNullOrEmpty(txtOutput.Text)) { MessageBox.Show("请选择输出文件夹"); return; }
            // Disabling the button keeps a second crop from starting until the finally block
            // re-enables it.
            btnStart.Enabled = false;
            progressBar.Visible = true;
            progressBar.MarqueeAnimationSpeed = 30;
            // The text boxes, numeric boxes and the check box are read here on the UI thread, so
            // edits made while the task runs do not reach this crop.
            string src = txtInput.Text, dstDir = txtOutput.Text, pagesText = txtPages.Text;
            bool allPages = chkAllPages.Checked;
            // NumericUpDown values are decimal, so they are turned into double for the PDF
            // coordinate math.
            double l = (double)numLeft.Value, r = (double)numRight.Value, t = (double)numTop.Value, b = (double)numBottom.Value;
            // Runs off the UI thread, so every control access inside must go through this.Invoke.
            Task.Run(() =>
            {
                try
                {
                    // A bad folder path fails here, before CropPdf, and shows in the status label.
                    Directory.CreateDirectory(dstDir);
                    CropPdf(src, dstDir, pagesText, allPages, l, r, t, b);
                    // On success the label and the message box are shown from the UI thread.
                    this.Invoke(new Action(() => { lblStatus.Text = "✅ 裁剪完成"; MessageBox.Show("裁剪完成！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information); }));
                }
                catch (Exception ex)
                {
                    this.Invoke(new Action(() => lblStatus.Text = "❌ " + ex.Message));
                }
                finally
                {
                    // Runs after both success and failure, so the button and the progress bar are
                    // always restored.
                    this.Invoke(new Action(() => { btnStart.Enabled = true; progressBar.Visible = false; }));
                }
            });
        }

        /// <summary>
        /// Opens the source, resizes each chosen page in memory, and writes one new file; an
        /// exception stops the run before Save, so no output file is written.
        /// </summary>
        private void CropPdf(string src, string dstDir, string pagesText, bool allPages, double l, double r, double t, double b)
        {
            // Modify mode lets the loaded pages be changed and saved to a new path.
            using var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify);
            // The set is built even when allPages is true; it is only consulted when allPages is
            // false.
            var pageSet = ParsePages(pagesText, doc.PageCount);
            for (int i = 0; i < doc.PageCount; i++)
            {
                // Page numbers typed by the user start at 1, while doc.Pages uses 0-based indexes.
                int pageIndex = i + 1;
                if (!allPages && !pageSet.Contains(pageIndex))
                    continue;

                PdfPage page = doc.Pages[i];
                double w = page.Width.Point;
                double h = page.Height.Point;
                // X1 and Y1 are the lower-left corner of the current media box, which need not be
                // at 0,0.
                double x0 = page.MediaBox.X1;
                double y0 = page.MediaBox.Y1;

                // Edges are measured from the media box's own corner, so positive values shrink the
                // page and negative ones grow it. Example: a 595×842 page at the origin with l=r=10,
                // t=b=20 gives the box (10,20)-(585,822), 575×802.
                double newLeft   = x0 + l;
                double newBottom = y0 + b;
                double newRight  = x0 + w - r;
                double newTop    = y0 + h - t;

                // Cropping more than the page size, e.g. l=r=300 on a 595pt-wide page, leaves no
                // width and aborts the whole file.
                if (newRight <= newLeft || newTop <= newBottom)
                    throw new Exception($"第 {pageIndex} 页裁剪过度，结果宽或高为 0");

                // XRect takes the lower-left corner plus width and height, so the right and top
                // edges become sizes here.
                var rect = new PdfRectangle(new XRect(newLeft, newBottom, newRight - newLeft, newTop - newBottom));
                // Both boxes get the same rectangle so the page is both displayed and sized at the
                // new bounds.
                page.MediaBox = rect;
                page.CropBox   = rect;
            }

            // Keeps the source file name, so the output folder must differ from the source folder
            // for the original to stay separate.
            string outFile = Path.Combine(dstDir, Path.GetFileName(src));
            doc.Save(outFile);
        }

        /// <summary>
        /// Turns text such as "1,3,5-8" into page numbers clamped to 1..total; with total 6 that
        /// gives {1,3,5,6}.
        /// </summary>
        private HashSet<int> ParsePages(string text, int total)
        {
            var set = new HashSet<int>();
            // Blank text yields an empty set, so with allPages off no page is cropped but the file
            // is still saved.
            if (string.IsNullOrWhiteSpace(text)) return set;
            string[] parts = text.Split(',');
            foreach (string p in parts)
            {
                if (p.Contains("-"))
                {
                    // A part like "5-8" splits into two numbers; "-3" splits into an empty string
                    // and "3", fails to parse and is skipped.
                    var range = p.Split('-');
                    if (range.Length == 2 && int.TryParse(range[0], out int s) && int.TryParse(range[1], out int e))
                        for (int i = Math.Max(1, s); i <= Math.Min(total, e); i++) set.Add(i);
                }
                else if (int.TryParse(p, out int pg))
                {
                    // int.TryParse allows surrounding spaces, so "1, 3" works; numbers outside the
                    // document are ignored.
                    if (pg >= 1 && pg <= total) set.Add(pg);
                }
            }
            return set;
        }
    }
}
