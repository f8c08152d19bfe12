/*
 * Provides a Windows Forms panel that lets the user pick a .doc or .docx file and strips blank
 * paragraphs from it in place through Word automation. BuildLayout creates and positions all
 * controls once. The browse button fills the read-only path box, and the execute button checks the
 * path, locks the inputs and runs ProcessFile on a thread-pool task. ProcessFile starts a hidden
 * Word instance, walks the paragraphs from last to first using the selected mode, saves over the
 * original file, then closes and releases Word in a finally block. The deleted count comes back
 * through an out parameter and is shown in the labels and a message box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// User control holding the whole empty-paragraph tool; processing creates a Word Application
    /// object through Office interop, so Word must be installed on the machine.
    /// </summary>
    public class UcWordRemoveEmptyParagraphs : UserControl
    {
        private Label lblDesc;
        private Panel pnlFile;
        private Label lblFileCaption;
        private TextBox txtPath;
        private Button btnBrowse;
        /// <summary>
        /// rbDeleteAll, rbKeepOne and rbKeepN share this group box, so checking one unchecks the
        /// others; ProcessFile reads their Checked state directly to choose how many empty
        /// paragraphs to keep.
        /// </summary>
        private GroupBox gbMode;
        private RadioButton rbDeleteAll;
        private RadioButton rbKeepOne;
        private RadioButton rbKeepN;
        /// <summary>
        /// Limit for the keep-N mode, bounded from 1 to 10; it is enabled only while rbKeepN is
        /// checked and no run is in progress.
        /// </summary>
        private NumericUpDown numKeep;
        private Button btnExecute;
        private Label lblInfo;
        private Label lblStatus;
        /// <summary>
        /// Visible only while a run is in progress; SetLoadingState toggles it.
        /// </summary>
        private Label lblLoading;

        public UcWordRemoveEmptyParagraphs()
        {
            BuildLayout();
        }

        /// <summary>
        /// Builds every child control in code at fixed pixel positions; each block's Top is
        /// computed from the Bottom of the block above, so changing one height moves everything
        /// below it.
        /// </summary>
        private void BuildLayout()
        {
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            // Shared left margin and content width, so the top-level blocks line up in one
            // 700-pixel column.
            int left = 24;
            int width = 700;

            lblDesc = new Label
            {
                Left = left,
                Top = 18,
                Width = width,
                Height = 40,
                Font = new Font("Microsoft YaHei", 9.5F),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "📄 从 Word 文档中删除多余的空段落\r\n支持三种模式：全部清空、连续空行只留一个、或最多保留 N 个。"
            };
            Controls.Add(lblDesc);

            pnlFile = new Panel
            {
                Left = left,
                Top = lblDesc.Bottom + 10,
                Width = width,
                Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblFileCaption = new Label
            {
                Left = 12,
                Top = 16,
                Width = 72,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "Word：",
                TextAlign = ContentAlignment.MiddleLeft
            };

            txtPath = new TextBox
            {
                Left = 86,
                Top = 14,
                Width = 460,
                Height = 26,
                Font = new Font("Microsoft YaHei", 9F),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ReadOnly = true
            };

            btnBrowse = new Button
            {
                Left = 558,
                Top = 13,
                Width = 120,
                Height = 28,
                Text = "📂 选择文件...",
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowse.FlatAppearance.BorderSize = 0;
            btnBrowse.Click += BtnBrowse_Click;

            pnlFile.Controls.AddRange(new Control[] { lblFileCaption, txtPath, btnBrowse });
            Controls.Add(pnlFile);

            gbMode = new GroupBox
            {
                Left = left,
                Top = pnlFile.Bottom + 12,
                Width = width,
                Height = 90,
                Text = "  处理方式  ",
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };

            rbDeleteAll = new RadioButton
            {
                Left = 20,
                Top = 28,
                Width = 200,
                Height = 24,
                Text = "🗑 删除所有空段落",
                Font = new Font("Microsoft YaHei", 9.5F),
                Checked = true,
                Cursor = Cursors.Hand
            };

            rbKeepOne = new RadioButton
            {
                Left = 20,
                Top = 56,
                Width = 220,
                Height = 24,
                Text = "📏 连续空段落只保留一个",
                Font = new Font("Microsoft YaHei", 9.5F),
                Cursor = Cursors.Hand
            };

            rbKeepN = new RadioButton
            {
                Left = 380,
                Top = 28,
                Width = 200,
                Height = 24,
                Text = "📐 连续空段落最多保留",
                Font = new Font("Microsoft YaHei", 9.5F),
                Cursor = Cursors.Hand
            };

            // Placed just right of rbKeepN (380 + 200 + 4 = 584) so it reads as the N in that
            // option's label; it starts disabled because rbDeleteAll is checked by default.
            numKeep = new NumericUpDown
            {
                Left = rbKeepN.Right + 4,
                Top = 27,
                Width = 52,
                Height = 24,
                Minimum = 1,
                Maximum = 10,
                Value = 2,
                Font = new Font("Microsoft YaHei", 9.5F),
                Enabled = false
            };

            // Keeps the spinner enabled only while its mode is selected; SetLoadingState applies
            // the same rule when it re-enables the controls.
            rbKeepN.CheckedChanged += (s, e) => numKeep.Enabled = rbKeepN.Checked;

            gbMode.Controls.AddRange(new Control[] { rbDeleteAll, rbKeepOne, rbKeepN, numKeep });
            Controls.Add(gbMode);

            // Centred in the 748-pixel span of the content width plus both margins: (700 + 48 -
            // 200) / 2 = 274.
            btnExecute = new Button
            {
                Left = (width + left * 2 - 200) / 2,
                Top = gbMode.Bottom + 18,
                Width = 200,
                Height = 42,
                Text = "🚀 开始删除空段落",
                Font = new Font("Microsoft YaHei", 10.5F, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnExecute.FlatAppearance.BorderSize = 0;
            btnExecute.Click += BtnExecute_Click;
            Controls.Add(btnExecute);

            lblInfo = new Label
            {
                Left = left,
                Top = btnExecute.Bottom + 12,
                Width = width,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9.5F, FontStyle.Bold),
                ForeColor = Color.FromArgb(102, 102, 102),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "请先选择 Word 文件"
            };
            Controls.Add(lblInfo);

            lblLoading = new Label
            {
                Left = left,
                Top = lblInfo.Bottom + 4,
                Width = width,
                Height = 20,
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "⏳ 正在处理，请稍候...",
                Visible = false
            };
            Controls.Add(lblLoading);

            lblStatus = new Label
            {
                Left = left,
                Top = lblLoading.Bottom + 4,
                Width = width,
                Height = 20,
                Font = new Font("Microsoft YaHei", 8.5F),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "就绪"
            };
            Controls.Add(lblStatus);
        }

        /// <summary>
        /// Lets the user pick one Word file; cancelling the dialog leaves the previous path and
        /// message unchanged.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Word 文件 (*.doc;*.docx)|*.doc;*.docx";
                ofd.Title = "选择要处理的 Word 文件";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = ofd.FileName;
                    // The message turns green once a file is chosen, but BtnExecute_Click still
                    // checks that the file exists before running.
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始处理";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        /// <summary>
        /// async void because it is an event handler; an exception thrown inside the background
        /// task is rethrown at the await and caught below, so a failure becomes an error message
        /// instead of an unhandled crash.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // Rejects an empty path, or a file removed since it was chosen, before any Word
            // instance is started.
            if (string.IsNullOrWhiteSpace(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                MessageBox.Show("请先选择有效的 Word 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在处理...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // Must start at zero because the lambda assigns it through out, and the compiler
            // cannot prove the lambda ran before the value is read after the await.
            int deleted = 0;

            try
            {
                // Runs the Word automation off the UI thread so the form keeps repainting; the
                // code after the await resumes on the UI thread, where the labels can be updated
                // directly.
                await Task.Run(() =>
                {
                    ProcessFile(txtPath.Text, out deleted);
                });

                lblInfo.Text = $"✅ 完成！共删除 {deleted} 个空段落";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"处理完成 → {Path.GetFileName(txtPath.Text)}（删除 {deleted} 个空段落）";

                MessageBox.Show($"🎉 处理完成！\n\n文件：{Path.GetFileName(txtPath.Text)}\n删除空段落：{deleted} 个",
                    "完成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                lblInfo.Text = "❌ 处理失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                MessageBox.Show("处理失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Runs on both success and failure, so the controls are re-enabled either way.
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Opens the file in a hidden Word instance, deletes empty paragraphs according to the
        /// selected mode and saves the document back to the same path. deletedCount is set to zero
        /// first so it has a value even if Word fails to start.
        /// </summary>
        private void ProcessFile(string filePath, out int deletedCount)
        {
            deletedCount = 0;
            Microsoft.Office.Interop.Word.Application wordApp = null;
            Microsoft.Office.Interop.Word.Document doc = null;

            try
            {
                wordApp = new Microsoft.Office.Interop.Word.Application();
                wordApp.Visible = false;
                // Suppresses Word's dialogs so the invisible instance does not stop and wait for
                // input.
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;

                doc = wordApp.Documents.Open(filePath, ReadOnly: false, AddToRecentFiles: false);

                // Maps the mode to how many consecutive empty paragraphs may stay: keep-N uses the
                // spinner value, keep-one uses 1, and delete-all leaves 0.
                int keepCount = rbKeepN.Checked ? (int)numKeep.Value : (rbKeepOne.Checked ? 1 : 0);
                // Length of the current run of empty paragraphs, counted upward from the bottom of
                // the run.
                int emptyRun = 0;

                // Walks from the last paragraph to the first, so deleting a paragraph never shifts
                // the index of one not yet visited. With keepCount 1 and empty paragraphs at 5, 6
                // and 7: paragraph 7 gives emptyRun 1 and is kept, while 6 and 5 give 2 and 3 and
                // are deleted. The kept ones are therefore those nearest the following text.
                for (int i = doc.Paragraphs.Count; i >= 1; i--)
                {
                    Microsoft.Office.Interop.Word.Paragraph para = null;
                    try
                    {
                        para = doc.Paragraphs[i];
                        if (IsParagraphEmpty(para))
                        {
                            emptyRun++;
                            // Delete-all removes every empty paragraph; the other modes delete
                            // only the paragraphs past the first keepCount of the run.
                            if (rbDeleteAll.Checked || emptyRun > keepCount)
                            {
                                para.Range.Delete();
                                deletedCount++;
                            }
                        }
                        else
                        {
                            // A paragraph with content ends the run, so the next run is counted
                            // from zero.
                            emptyRun = 0;
                        }
                    }
                    finally
                    {
                        // Releases each paragraph proxy at once instead of leaving one COM
                        // reference per paragraph for the garbage collector.
                        if (para != null) Marshal.ReleaseComObject(para);
                    }
                }

                // Writes the changes over the original file; no separate output copy is made.
                doc.Save();
            }
            finally
            {
                // The document is closed before Word quits, and both steps run even if opening or
                // processing threw. The casts to _Document and _Application select the Close and
                // Quit methods, because those names are also events on the main interop
                // interfaces.
                if (doc != null)
                {
                    ((Microsoft.Office.Interop.Word._Document)doc).Close();
                    Marshal.ReleaseComObject(doc);
                }
                if (wordApp != null)
                {
                    ((Microsoft.Office.Interop.Word._Application)wordApp).Quit();
                    Marshal.ReleaseComObject(wordApp);
                }
            }
        }

        /// <summary>
        /// A paragraph counts as empty when its text is empty after removing trailing '\r' and '\a'
        /// characters and then surrounding whitespace. Word ends paragraph text with '\r' and
        /// table-cell text with '\r\a'.
        /// </summary>
        private bool IsParagraphEmpty(Microsoft.Office.Interop.Word.Paragraph p)
        {
            string text = p.Range.Text;
            return string.IsNullOrEmpty(text.TrimEnd('\r', '\a').Trim());
        }

        /// <summary>
        /// Locks or unlocks the inputs around a run, so the path and mode cannot be changed while
        /// ProcessFile reads them.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowse.Enabled = !loading;
            btnExecute.Enabled = !loading;
            rbDeleteAll.Enabled = !loading;
            rbKeepOne.Enabled = !loading;
            rbKeepN.Enabled = !loading;
            // Re-enables the spinner only if its mode is still selected, matching the
            // CheckedChanged rule.
            numKeep.Enabled = !loading && rbKeepN.Checked;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }
    }
}
