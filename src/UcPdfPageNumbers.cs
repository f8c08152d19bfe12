/*
 * A WinForms user control that stamps page-number text onto selected pages of one PDF and saves
 * the result to a new file. InitUI builds every control in code. BtnSelectInput_Click stores the
 * source path and suggests an output name. BtnStart_Click copies all settings on the UI thread and
 * then runs AddPageNumbers on a worker task, sending status updates back through Invoke.
 * AddPageNumbers filters pages through ParsePages and calls DrawText for each page it keeps, then
 * writes the document to the path chosen in the save dialog.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    public class UcPdfPageNumbers : UserControl
    {
        private TextBox txtInput;
        private Button btnSelectInput;
        private ComboBox cboPosition;
        private TextBox txtPrefix, txtSuffix;
        private Label lblMid;
        private CheckBox chkShowTotal;
        private NumericUpDown numStart, numFontSize, numMargin;
        private ComboBox cboFont;
        private TextBox txtPages;
        private CheckBox chkAllPages;
        private Button btnStart;
        private Label lblStatus;
        private ProgressBar progressBar;
        /// <summary>
        /// Shared by both click handlers: BtnSelectInput_Click presets its FileName, and
        /// BtnStart_Click shows it to get the destination path.
        /// </summary>
        private SaveFileDialog sfdSave;

        public UcPdfPageNumbers()
        {
            Dock = DockStyle.Fill;
            BackColor = System.Drawing.Color.White;
            InitUI();
        }

        private void InitUI()
        {
            // x is the label column and lx the input column; y moves down 38 pt per row, with
            // extra space after the title, the range row and the start button.
            int y = 20, x = 20, lx = 140;
            var lblTitle = new Label { Text = "PDF 单文件加页码/页脚", Font = new System.Drawing.Font("Microsoft YaHei", 14f, System.Drawing.FontStyle.Bold), Location = new System.Drawing.Point(x, y), AutoSize = true };
            Controls.Add(lblTitle); y += 45;

            Controls.Add(new Label { Text = "PDF 文件：", Location = new System.Drawing.Point(x, y + 5), AutoSize = true });
            txtInput = new TextBox { Location = new System.Drawing.Point(lx, y), Width = 300, ReadOnly = true };
            btnSelectInput = new Button { Text = "选择...", Location = new System.Drawing.Point(lx + 310, y), Width = 75 };
            btnSelectInput.Click += BtnSelectInput_Click;
            Controls.Add(txtInput); Controls.Add(btnSelectInput); y += 38;

            Controls.Add(new Label { Text = "位置：", Location = new System.Drawing.Point(x, y + 5), AutoSize = true });
            cboPosition = new ComboBox { Location = new System.Drawing.Point(lx, y), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            cboPosition.Items.AddRange(new object[] { "中下", "左下", "右下", "中上", "左上", "右上" });
            cboPosition.SelectedIndex = 0;
            Controls.Add(cboPosition); y += 38;

            Controls.Add(new Label { Text = "文字格式：", Location = new System.Drawing.Point(x, y + 5), AutoSize = true });
            txtPrefix = new TextBox { Location = new System.Drawing.Point(lx, y), Width = 55, Text = "第" };
            lblMid = new Label { Text = "页", Location = new System.Drawing.Point(lx + 60, y + 5), AutoSize = true };
            txtSuffix = new TextBox { Location = new System.Drawing.Point(lx + 85, y), Width = 55, Text = "" };
            // lblMid is only a static caption between the two text boxes and is not part of the
            // stamped text. With the default prefix, an empty suffix and this box checked, page 3
            // of 10 reads "第3 / 共 10".
            chkShowTotal = new CheckBox { Text = "显示总页数（第 X / 共 Y）", Location = new System.Drawing.Point(lx + 150, y + 3), AutoSize = true, Checked = true };
            Controls.Add(txtPrefix); Controls.Add(lblMid); Controls.Add(txtSuffix); Controls.Add(chkShowTotal); y += 38;

            Controls.Add(new Label { Text = "起始页码：", Location = new System.Drawing.Point(x, y + 5), AutoSize = true });
            numStart = new NumericUpDown { Location = new System.Drawing.Point(lx, y), Width = 60, Minimum = 1, Value = 1 };
            Controls.Add(numStart);
            Controls.Add(new Label { Text = "字号：", Location = new System.Drawing.Point(lx + 75, y + 5), AutoSize = true });
            numFontSize = new NumericUpDown { Location = new System.Drawing.Point(lx + 120, y), Width = 55, Minimum = 6, Maximum = 72, Value = 10 };
            Controls.Add(numFontSize);
            Controls.Add(new Label { Text = "边距(pt)：", Location = new System.Drawing.Point(lx + 190, y + 5), AutoSize = true });
            numMargin = new NumericUpDown { Location = new System.Drawing.Point(lx + 260, y), Width = 60, Minimum = 0, Maximum = 200, Value = 24 };
            Controls.Add(numMargin); y += 38;

            Controls.Add(new Label { Text = "字体：", Location = new System.Drawing.Point(x, y + 5), AutoSize = true });
            cboFont = new ComboBox { Location = new System.Drawing.Point(lx, y), Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
            // The items are anonymous objects, so BtnStart_Click has to read Value through dynamic
            // because the type cannot be named.
            cboFont.Items.Add(new { Text = "黑体", Value = "SimHei" });
            cboFont.Items.Add(new { Text = "宋体", Value = "SimSun" });
            cboFont.DisplayMember = "Text"; cboFont.ValueMember = "Value";
            cboFont.SelectedIndex = 0;
            Controls.Add(cboFont); y += 38;

            Controls.Add(new Label { Text = "页码范围：", Location = new System.Drawing.Point(x, y + 5), AutoSize = true });
            txtPages = new TextBox { Location = new System.Drawing.Point(lx, y), Width = 120, Text = "" };
            // When this box is checked, which is the default, any text in txtPages is ignored. An
            // empty txtPages also means all pages.
            chkAllPages = new CheckBox { Text = "所有页（空即全选）", Location = new System.Drawing.Point(lx + 130, y + 3), AutoSize = true, Checked = true };
            Controls.Add(txtPages); Controls.Add(chkAllPages); y += 45;

            btnStart = new Button { Text = "开始添加页码（另存）", Location = new System.Drawing.Point(lx, y), Width = 190, Height = 35, BackColor = System.Drawing.Color.FromArgb(0, 122, 204), ForeColor = System.Drawing.Color.White, FlatStyle = FlatStyle.Flat };
            btnStart.Click += BtnStart_Click;
            Controls.Add(btnStart); y += 50;

            lblStatus = new Label { Location = new System.Drawing.Point(x, y), AutoSize = true, Text = "就绪" };
            progressBar = new ProgressBar { Location = new System.Drawing.Point(lx, y), Width = 300, Visible = false, Style = ProgressBarStyle.Marquee };
            Controls.Add(lblStatus); Controls.Add(progressBar);

            sfdSave = new SaveFileDialog { Filter = "PDF 文件 (*.pdf)|*.pdf", FileName = "带页码.pdf" };
        }

        private void BtnSelectInput_Click(object sender, EventArgs e)
        {
            // Only the source's base name is carried over to the suggested output name; the save
            // dialog's folder is not set here.
            using (var ofd = new OpenFileDialog { Filter = "PDF|*.pdf", Title = "选择 PDF 文件" })
                if (ofd.ShowDialog() == DialogResult.OK) { txtInput.Text = ofd.FileName; sfdSave.FileName = System.IO.Path.GetFileNameWithoutExtension(ofd.FileName) + "_页码.pdf"; }
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            // The source is checked before the save dialog opens, so the user is never asked for a
            // destination without a valid input.
            if (!File.Exists(txtInput.Text)) { MessageBox.Show("请先选择 PDF 文件"); return; }
            if (sfdSave.ShowDialog() != DialogResult.OK) return;
            // Every control value is copied into a local here because the Task.Run worker must not
            // read WinForms controls directly.
            var dst = sfdSave.FileName; var src = txtInput.Text;
            var prefix = txtPrefix.Text; var suffix = txtSuffix.Text;
            var showTotal = chkShowTotal.Checked; var start = (int)numStart.Value;
            var fontSize = (double)numFontSize.Value; var margin = (double)numMargin.Value;
            string fontName = ((dynamic)cboFont.SelectedItem).Value;
            var position = cboPosition.Text;
            var allPages = chkAllPages.Checked; var pagesText = txtPages.Text;
            // The button stays disabled until the finally block inside the task re-enables it,
            // which blocks a second concurrent run.
            btnStart.Enabled = false; progressBar.Visible = true; progressBar.MarqueeAnimationSpeed = 30;
            lblStatus.Text = "处理中...";
            // Each Invoke marshals back to the UI thread. Any exception only updates lblStatus
            // with its message, and the finally block restores the button and hides the progress
            // bar on both success and failure.
            Task.Run(() => {
                try {
                    AddPageNumbers(src, dst, prefix, suffix, showTotal, start, fontSize, margin, fontName, position, allPages, pagesText);
                    Invoke(new Action(() => { lblStatus.Text = $"✅ 完成：{dst}"; MessageBox.Show("页码添加完成！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information); }));
                } catch (Exception ex) { Invoke(new Action(() => lblStatus.Text = "❌ " + ex.Message)); }
                finally { Invoke(new Action(() => { btnStart.Enabled = true; progressBar.Visible = false; })); }
            });
        }

        private void AddPageNumbers(string src, string dst, string prefix, string suffix, bool showTotal, int start, double fontSize, double margin, string fontName, string position, bool allPages, string pagesText)
        {
            using (var doc = PdfReader.Open(src, PdfDocumentOpenMode.Modify))
            {
                int total = doc.PageCount;
                // A null set means every page is numbered. A range that parses to nothing, such as
                // "abc", gives an empty set, so no page is stamped but the document is still
                // saved.
                var pageSet = (allPages || string.IsNullOrWhiteSpace(pagesText)) ? null : ParsePages(pagesText, total);
                // currNum advances only on stamped pages, so numbering runs on across the
                // selection: with range "3-5" and start 1, pages 3, 4 and 5 show 1, 2 and 3. The
                // total shown is always the document's full page count.
                int currNum = start;
                for (int i = 0; i < total; i++)
                {
                    if (pageSet != null && !pageSet.Contains(i + 1)) continue;
                    var page = doc.Pages[i];
                    string text = showTotal ? $"{prefix}{currNum} / 共 {total}{suffix}" : $"{prefix}{currNum}{suffix}";
                    var options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.TryComputeSubset);
                    XFont font;
                    // The font is built again for every page. If the chosen family throws, SimHei
                    // is tried, and if that also throws, the exception reaches the catch in
                    // BtnStart_Click.
                    try { font = new XFont(fontName, fontSize, XFontStyleEx.Regular, options); } catch { font = new XFont("SimHei", fontSize, XFontStyleEx.Regular, options); }
                    // The graphics object is disposed before the next page is handled.
                    using (var gfx = XGraphics.FromPdfPage(page))
                    {
                        DrawText(gfx, page, font, text, margin, position);
                    }
                    currNum++;
                }
                doc.Save(dst);
            }
        }

        /// <summary>
        /// The text goes into a horizontal band one font height tall, placed margin points from the
        /// top or bottom edge. Left cases start 20 pt in and right cases end 20 pt short, so the
        /// side inset does not depend on margin. Example: on an 842 pt page with margin 24 and a
        /// font height of 12, a bottom band's top edge is 842 - 24 - 12 = 806.
        /// </summary>
        private void DrawText(XGraphics gfx, PdfPage page, XFont font, string text, double margin, string position)
        {
            double pw = page.Width.Point, ph = page.Height.Point;
            XStringFormat fmt = XStringFormats.Default;
            XRect rect;
            switch (position)
            {
                case "左下": rect = new XRect(20, ph - margin - font.Height, pw, font.Height); fmt = XStringFormats.BottomLeft; break;
                case "右下": rect = new XRect(0, ph - margin - font.Height, pw - 20, font.Height); fmt = XStringFormats.BottomRight; break;
                case "中上": rect = new XRect(0, margin, pw, font.Height); fmt = XStringFormats.TopCenter; break;
                case "左上": rect = new XRect(20, margin, pw, font.Height); fmt = XStringFormats.TopLeft; break;
                case "右上": rect = new XRect(0, margin, pw - 20, font.Height); fmt = XStringFormats.TopRight; break;
                // This default covers "中下" and any position text not matched above.
                default: rect = new XRect(0, ph - margin - font.Height, pw, font.Height); fmt = XStringFormats.BottomCenter; break;
            }
            gfx.DrawString(text, font, XBrushes.Black, rect, fmt);
        }

        /// <summary>
        /// Parts are split on commas. "a-b" adds every page from a to b, clamped to 1 through
        /// total; single numbers outside that range are dropped, and parts that do not parse are
        /// skipped silently. Example with total 10: "1,3-5,99" gives {1,3,4,5}. A reversed range
        /// such as "5-3" adds nothing. "-2" splits into an empty first half, so it is ignored.
        /// </summary>
        private HashSet<int> ParsePages(string text, int total)
        {
            var set = new HashSet<int>();
            if (string.IsNullOrWhiteSpace(text)) return set;
            foreach (var part in text.Split(','))
            {
                if (part.Contains("-"))
                {
                    var ab = part.Split('-');
                    if (ab.Length == 2 && int.TryParse(ab[0], out int s) && int.TryParse(ab[1], out int e))
                        for (int i = Math.Max(1, s); i <= Math.Min(total, e); i++) set.Add(i);
                }
                else if (int.TryParse(part, out int p) && p >= 1 && p <= total) set.Add(p);
            }
            // The set may be empty, and duplicates from overlapping parts collapse into one entry.
            return set;
        }
    }
}
