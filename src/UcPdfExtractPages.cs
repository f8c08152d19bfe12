/*
 * Copies chosen pages of a PDF into a new file saved beside the source, named after it with a
 * fixed suffix. InitUI builds a fixed-position form and wires both buttons; BtnStart_Click reads
 * the file and page settings on the UI thread and runs ExtractPages on a worker task. ExtractPages
 * opens the source with PdfSharp in import mode, asks ParsePages for page numbers unless every
 * page is wanted, and copies the matching pages in document order before saving. Results and
 * errors come back to the UI through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace SeldaRen
{
    public class UcPdfExtractPages : UserControl
    {
        private TextBox txtInput;
        private Button btnSelectInput;
        private TextBox txtPages;
        private CheckBox chkAllPages;
        private Button btnStart;
        private Label lblStatus;
        private ProgressBar progressBar;

        public UcPdfExtractPages()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            InitUI();
        }

        private void InitUI()
        {
            // y moves down one row at a time; gapX is the label column and boxX the column where
            // inputs start.
            int y = 30, gapX = 20, boxX = 140;

            Controls.Add(new Label { Text = "PDF 指定页提取", Font = new Font("Microsoft YaHei", 14, FontStyle.Bold), Location = new Point(gapX, y), AutoSize = true });

            y += 50;
            Controls.Add(new Label { Text = "PDF 文件：", Location = new Point(gapX, y + 5), AutoSize = true });
            // Read-only, so the path can only come from the dialog in BtnSelectInput_Click.
            txtInput = new TextBox { Location = new Point(boxX, y), Width = 280, ReadOnly = true };
            btnSelectInput = new Button { Text = "选择...", Location = new Point(boxX + 290, y), Width = 75 };
            btnSelectInput.Click += BtnSelectInput_Click;
            Controls.Add(txtInput); Controls.Add(btnSelectInput);

            y += 42;
            Controls.Add(new Label { Text = "页码范围：", Location = new Point(gapX, y + 5), AutoSize = true });
            txtPages = new TextBox { Location = new Point(boxX, y), Width = 220, Text = "", Enabled = false };
            chkAllPages = new CheckBox { Text = "所有页（空即全选）", Location = new Point(boxX + 230, y + 3), AutoSize = true, Checked = true };
            // The range box is usable only while the all-pages box is unchecked; it starts
            // disabled because that box starts checked.
            chkAllPages.CheckedChanged += (s, e) => txtPages.Enabled = !chkAllPages.Checked;
            Controls.Add(txtPages); Controls.Add(chkAllPages);

            y += 22;
            Controls.Add(new Label { Text = "示例：3, 5-8, 12", Location = new Point(boxX, y), AutoSize = true, ForeColor = Color.Gray, Font = new Font("Microsoft YaHei", 8) });

            y += 50;
            btnStart = new Button { Text = "开始提取", Location = new Point(boxX, y), Width = 160, Height = 36, BackColor = Color.FromArgb(0, 122, 204), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnStart.Click += BtnStart_Click;
            Controls.Add(btnStart);

            y += 55;
            lblStatus = new Label { Location = new Point(gapX, y), AutoSize = true, Text = "就绪" };
            progressBar = new ProgressBar { Location = new Point(boxX, y), Width = 300, Visible = false, Style = ProgressBarStyle.Marquee };
            Controls.Add(lblStatus); Controls.Add(progressBar);
        }

        private void BtnSelectInput_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "PDF|*.pdf", Title = "选择 PDF 文件" })
            {
                if (dlg.ShowDialog() == DialogResult.OK) txtInput.Text = dlg.FileName;
            }
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            if (!File.Exists(txtInput.Text)) { MessageBox.Show("请先选择 PDF 文件"); return; }

            string src = txtInput.Text;
            bool allPages = chkAllPages.Checked;
            string pagesText = txtPages.Text;

            string dir = Path.GetDirectoryName(src);
            string name = Path.GetFileNameWithoutExtension(src);
            // The output always goes into the source's folder with a fixed suffix on its name;
            // there is no dialog to choose another place.
            string dst = Path.Combine(dir, name + "_提取.pdf");

            btnStart.Enabled = false; progressBar.Visible = true; progressBar.MarqueeAnimationSpeed = 30;
            lblStatus.Text = "处理中...";

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    ExtractPages(src, dst, allPages, pagesText);
                    this.Invoke(new Action(() => { lblStatus.Text = "✅ 完成：" + dst; MessageBox.Show("提取完成！\n" + dst, "完成", MessageBoxButtons.OK, MessageBoxIcon.Information); }));
                }
                catch (Exception ex) 
                { 
                    // Errors appear only in the status label, without the message box that success
                    // shows.
                    this.Invoke(new Action(() => lblStatus.Text = "❌ " + ex.Message)); 
                }
                finally 
                { 
                    this.Invoke(new Action(() => { btnStart.Enabled = true; progressBar.Visible = false; })); 
                }
            });
        }

        private void ExtractPages(string src, string dst, bool allPages, string pagesText)
        {
            // PdfSharp needs Import mode before pages of this document can be added to another
            // one.
            using (PdfDocument input = PdfReader.Open(src, PdfDocumentOpenMode.Import))
            {
                using (PdfDocument output = new PdfDocument())
                {
                    int total = input.PageCount;
                    // null stands for all pages; a blank range box also means all pages even with
                    // the check box off, matching its caption.
                    HashSet<int> pageSet = (allPages || string.IsNullOrWhiteSpace(pagesText)) ? null : ParsePages(pagesText, total);

                    for (int i = 0; i < total; i++)
                    {
                        int pageNum = i + 1;
                        // Pages are copied in source order, so "8, 3" still puts page 3 before
                        // page 8, and a page listed twice is copied once.
                        if (pageSet != null && !pageSet.Contains(pageNum)) continue;
                        output.Pages.Add(input.Pages[i]);
                    }
                    // Thrown when the range matched nothing, e.g. "0" or "20-30" on a 10-page
                    // file; the worker's catch shows this message in the status label.
                    if (output.PageCount == 0) throw new Exception("没有可提取的页码，请检查页码范围");
                    output.Save(dst);
                }
            }
        }

        /// <summary>
        /// Turns text like "3, 5-8, 12" into page numbers within 1..total; with total 10 it gives
        /// {3, 5, 6, 7, 8}, since 12 is out of range. Tokens that do not parse are skipped, not
        /// reported.
        /// </summary>
        private HashSet<int> ParsePages(string text, int total)
        {
            var set = new HashSet<int>();
            if (string.IsNullOrWhiteSpace(text)) return set;
            foreach (string token in text.Split(','))
            {
                string t = token.Trim();
                if (t.Contains("-"))
                {
                    // A range needs exactly two numeric parts and is clipped to the document:
                    // "0-3" gives 1..3, "8-5" gives nothing, and "-3" fails because its first part
                    // is empty.
                    string[] parts = t.Split('-');
                    if (parts.Length == 2 && int.TryParse(parts[0], out int a) && int.TryParse(parts[1], out int b))
                        for (int i = Math.Max(1, a); i <= Math.Min(total, b); i++) set.Add(i);
                }
                else if (int.TryParse(t, out int p) && p >= 1 && p <= total)
                {
                    set.Add(p);
                }
            }
            return set;
        }
    }
}
