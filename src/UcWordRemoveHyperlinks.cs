/*
 * Strips the hyperlinks from a Word file the user picks, keeping their text. The browse button
 * fills the read-only path box. The run button checks that path, locks the controls and hands the
 * path to ProcessFile on a worker thread. ProcessFile drives Word through COM and returns the
 * number of removed links through an out parameter. When the worker finishes or throws, the
 * handler writes the count or the error into the info and status labels, shows a message box and
 * unlocks the controls. The constructor calls only BuildLayout, so every child control is created
 * in code rather than by the designer's InitializeComponent.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    public partial class UcWordRemoveHyperlinks : UserControl
    {
        public UcWordRemoveHyperlinks()
        {
            // BuildLayout assigns all the control fields that the click handlers and
            // SetLoadingState use, so it has to run before any of them can be reached.
            BuildLayout();
        }

        /// <summary>
        /// Places controls at fixed pixel positions, each row's Top taken from the Bottom of the
        /// row above: lblDesc ends at 18 + 44 = 62, the panel spans 72 to 124, the button 144 to
        /// 188, lblInfo 200 to 224, lblLoading 228 to 248 and lblStatus starts at 252, so changing
        /// one height shifts every row below it.
        /// </summary>
        private void BuildLayout()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            // Every full-width row uses these two values, and the run button's centring below is
            // derived from them, so changing either keeps the rows aligned.
            int leftMargin = 24;
            int contentWidth = 700;

            lblDesc = new Label
            {
                Left = leftMargin,
                Top = 18,
                Width = contentWidth,
                Height = 44,
                Font = new Font("Microsoft YaHei", 9.5f),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "🔗 清除 Word 文档中所有超链接，保留文字内容\r\n" +
                       "从网页或别人文档复制内容后，一键去掉蓝字下划线，不影响目录和页码。"
            };
            this.Controls.Add(lblDesc);

            // Groups the caption, path box and browse button on a light strip; the Left and Top
            // values of those three are relative to this panel, not to the user control.
            pnlFile = new Panel
            {
                Left = leftMargin,
                Top = lblDesc.Bottom + 10,
                Width = contentWidth,
                Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblFileCaption = new Label
            {
                Left = 12, Top = 16, Width = 72, Height = 24,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "Word：", TextAlign = ContentAlignment.MiddleLeft
            };

            txtPath = new TextBox
            {
                Left = 86, Top = 14, Width = 460, Height = 26,
                Font = new Font("Microsoft YaHei", 9f),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ReadOnly = true
            };

            // Left 558 leaves a 12-pixel gap after the path box, which ends at 86 + 460 = 546.
            btnBrowse = new Button
            {
                Left = 558, Top = 13, Width = 120, Height = 28,
                Text = "📂 选择文件...",
                Font = new Font("Microsoft YaHei", 9f),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            // With FlatStyle.Flat a border is drawn unless its size is set to zero, so this leaves
            // only the blue fill.
            btnBrowse.FlatAppearance.BorderSize = 0;
            btnBrowse.Click += BtnBrowse_Click;

            pnlFile.Controls.AddRange(new Control[] { lblFileCaption, txtPath, btnBrowse });
            this.Controls.Add(pnlFile);

            // Centres the button across the margins plus content: (700 + 24 * 2 - 220) / 2 = 264.
            btnExecute = new Button
            {
                Left = (contentWidth + leftMargin * 2 - 220) / 2,
                Top = pnlFile.Bottom + 20,
                Width = 220, Height = 44,
                Text = "🚀 一键清除超链接",
                Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnExecute.FlatAppearance.BorderSize = 0;
            btnExecute.Click += BtnExecute_Click;
            this.Controls.Add(btnExecute);

            lblInfo = new Label
            {
                Left = leftMargin,
                Top = btnExecute.Bottom + 12,
                Width = contentWidth,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(102, 102, 102),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "选择文件后点击按钮，一键清除"
            };
            this.Controls.Add(lblInfo);

            // Stays hidden until SetLoadingState(true) shows it for the length of a run.
            lblLoading = new Label
            {
                Left = leftMargin,
                Top = lblInfo.Bottom + 4,
                Width = contentWidth,
                Height = 20,
                Font = new Font("Microsoft YaHei", 9f),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "⏳ 正在处理，请稍候...",
                Visible = false
            };
            this.Controls.Add(lblLoading);

            lblStatus = new Label
            {
                Left = leftMargin,
                Top = lblLoading.Bottom + 4,
                Width = contentWidth,
                Height = 20,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "就绪"
            };
            this.Controls.Add(lblStatus);
        }

        /// <summary>
        /// Cancelling the dialog leaves the previous path and info text untouched; the filter
        /// offers only .doc and .docx files.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = "Word 文件 (*.doc;*.docx)|*.doc;*.docx",
                Title = "选择要清除超链接的 Word 文件"
            })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The path box is read-only, so this is the only place in the shown code where
                    // the path is set.
                    txtPath.Text = ofd.FileName;
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始清除";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        /// <summary>
        /// Async void event handler: validation, locking the controls, off-thread processing, then
        /// reporting. Any exception from ProcessFile is rethrown at the await and lands in the
        /// catch block rather than escaping the handler.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // Runs before any state changes, so a bad path leaves the controls unlocked.
            // File.Exists also catches a file moved or deleted after it was picked.
            if (string.IsNullOrWhiteSpace(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                MessageBox.Show("请先选择有效的 Word 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Locks the buttons before the worker starts, so a second click cannot open another
            // Word run on the same file.
            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在清除超链接...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // ProcessFile writes this through its out parameter inside the lambda; it is read only
            // after the await, when the worker has finished.
            int linkCount = 0;

            try
            {
                // Task.Run keeps the window responsive while Word works. After the await, the
                // handler continues on the UI thread, where the labels below are updated.
                await Task.Run(() =>
                {
                    ProcessFile(txtPath.Text, out linkCount);
                });

                lblInfo.Text = $"✅ 完成！共清除 {linkCount} 个超链接，文字已保留";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"处理完成 → {Path.GetFileName(txtPath.Text)}（清除 {linkCount} 个超链接）";

                MessageBox.Show(
                    $"🎉 清除完成！\n\n文件：{Path.GetFileName(txtPath.Text)}\n清除超链接：{linkCount} 个\n\n文字内容已完整保留，目录和页码不受影响 ✅",
                    "完成",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
            catch (Exception ex)
            {
                // On failure the file may or may not have been saved, because ProcessFile saves
                // only after its loop completes; the exception text is shown both in the status
                // line and in the dialog.
                lblInfo.Text = "❌ 处理失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                MessageBox.Show("处理失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success and on failure, so the buttons are always re-enabled and the
                // wait cursor cleared.
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Opens the file in a hidden Word instance, removes every hyperlink but keeps its text, and
        /// saves over the original. Links inside the document's table of contents are left as they
        /// are, so the contents still jump to their headings. Close and Quit run even if the work
        /// throws, so no Word process is left behind.
        /// </summary>
        private void ProcessFile(string filePath, out int linkCount)
        {
            // The out value has to be assigned before anything can throw; it stays 0 if Word
            // cannot start or the file cannot open.
            linkCount = 0;
            Microsoft.Office.Interop.Word.Application wordApp = null;
            Microsoft.Office.Interop.Word.Document doc = null;

            try
            {
                wordApp = new Microsoft.Office.Interop.Word.Application();
                wordApp.Visible = false;
                // Suppresses Word's dialogs, which could not be answered in the hidden instance
                // and would leave the call waiting.
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;

                // Opens the file writable so the later Save can write back over it, and keeps it
                // out of Word's recent-files list.
                doc = wordApp.Documents.Open(filePath, ReadOnly: false, AddToRecentFiles: false);

                // Walks from the last hyperlink to the first, so removing one never shifts the
                // indexes still to be visited.
                for (int i = doc.Hyperlinks.Count; i >= 1; i--)
                {
                    // Declared outside the try so the finally can release the wrapper even when
                    // the TOC check or Delete throws.
                    Microsoft.Office.Interop.Word.Hyperlink link = null;
                    try
                    {
                        link = doc.Hyperlinks[i];
                        if (!IsInTableOfContents(doc, link))
                        {
                            // Delete removes the link itself; its display text stays in the
                            // document.
                            link.Delete();
                            linkCount++;
                        }
                    }
                    finally
                    {
                        // Drops the interop wrapper's COM reference now rather than waiting for
                        // garbage collection, one link at a time inside the loop.
                        if (link != null) Marshal.ReleaseComObject(link);
                    }
                }

                // Reached only when the loop completed, so a failure part-way never saves a
                // half-processed document.
                doc.Save();
            }
            finally
            {
                // The document is closed and released before the application quits, because it
                // belongs to that Word instance; each step is guarded by a null check because the
                // try may have failed before the object was assigned.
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
        /// Tells whether the hyperlink lies inside one of the document's tables of contents.
        /// </summary>
        private bool IsInTableOfContents(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Hyperlink link)
        {
            // With no tables of contents the loop body never runs and the result is false, so
            // every link is removed. InRange is true when the link's range lies inside the table's
            // range.
            foreach (Microsoft.Office.Interop.Word.TableOfContents toc in doc.TablesOfContents)
            {
                if (link.Range.InRange(toc.Range)) return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles the busy indicators as a pair: true shows the loading label, disables both
        /// buttons and sets the wait cursor; false undoes all three.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowse.Enabled = !loading;
            btnExecute.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }
    }
}
