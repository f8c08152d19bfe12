/*
 * Provides a user control that lets the user pick a Word file and, in one click, accepts every
 * tracked revision and deletes every comment, then saves the result over the same file. The browse
 * handler fills the read-only path box. The execute handler checks that the path exists, locks the
 * controls and runs ProcessFile on a thread-pool thread through Word automation. It then reports
 * the revision and comment counts that were read before the clean-up. Any exception from Word ends
 * in the catch branch, and the finally block unlocks the controls again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;

namespace SeldaRen
{
    /// <summary>
    /// Lays itself out in code from the constructor rather than from a designer, and docks to fill
    /// whatever container it is added to.
    /// </summary>
    public class UcWordAcceptRevisions : UserControl
    {
        private Label lblDesc;
        private Panel pnlFile;
        private Label lblFileCaption;
        private TextBox txtPath;
        private Button btnBrowse;
        private GroupBox gbOptions;
        private CheckBox chkAcceptRevisions;
        private CheckBox chkDeleteComments;
        private Button btnExecute;
        private Label lblInfo;
        private Label lblStatus;
        private Label lblLoading;

        public UcWordAcceptRevisions()
        {
            BuildLayout();
        }

        /// <summary>
        /// Places every control at fixed pixel positions: px is the left margin and w the shared
        /// width. Each block's Top is taken from the Bottom of the block above, so inserting or
        /// resizing a block shifts everything below it.
        /// </summary>
        private void BuildLayout()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            int px = 24;
            int w = 700;

            lblDesc = new Label
            {
                Left = px,
                Top = 18,
                Width = w,
                Height = 44,
                Font = new Font("Microsoft YaHei", 9.5f),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "🧹 一键清除 Word 文档中的所有修订痕迹和批注\r\n发给客户或领导前必须清理，避免尴尬和泄密。"
            };
            this.Controls.Add(lblDesc);

            pnlFile = new Panel
            {
                Left = px,
                Top = lblDesc.Bottom + 10,
                Width = w,
                Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };
            // The caption, path box and browse button use coordinates relative to pnlFile, not to
            // the user control, because they are added to the panel's Controls.
            lblFileCaption = new Label
            {
                Left = 12,
                Top = 16,
                Width = 72,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "Word：",
                TextAlign = ContentAlignment.MiddleLeft
            };
            // Read-only, so the user can't type a path; it is filled only by BtnBrowse_Click from
            // the file dialog.
            txtPath = new TextBox
            {
                Left = 86,
                Top = 14,
                Width = 460,
                Height = 26,
                Font = new Font("Microsoft YaHei", 9),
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
                Font = new Font("Microsoft YaHei", 9),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowse.FlatAppearance.BorderSize = 0;
            btnBrowse.Click += BtnBrowse_Click;
            pnlFile.Controls.AddRange(new Control[] { lblFileCaption, txtPath, btnBrowse });
            this.Controls.Add(pnlFile);

            gbOptions = new GroupBox
            {
                Left = px,
                Top = pnlFile.Bottom + 10,
                Width = w,
                Height = 72,
                Text = "  处理选项  ",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };

            // Both options are shown checked and disabled, and ProcessFile performs both steps
            // without reading them.
            chkAcceptRevisions = new CheckBox
            {
                Left = 20,
                Top = 28,
                Width = 180,
                Height = 24,
                Text = "✅ 接受所有修订痕迹",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true,
                Enabled = false
            };
            chkDeleteComments = new CheckBox
            {
                Left = 240,
                Top = 28,
                Width = 180,
                Height = 24,
                Text = "✅ 删除所有批注",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true,
                Enabled = false
            };
            gbOptions.Controls.AddRange(new Control[] { chkAcceptRevisions, chkDeleteComments });
            this.Controls.Add(gbOptions);

            // Centred horizontally: (700 + 2 × 24 − 220) / 2 = 264 puts the 220-pixel button in
            // the middle of the 748-pixel span that includes both margins.
            btnExecute = new Button
            {
                Left = (w + px * 2 - 220) / 2,
                Top = gbOptions.Bottom + 16,
                Width = 220,
                Height = 44,
                Text = "🚀 一键清除修订和批注",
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
                Left = px,
                Top = btnExecute.Bottom + 12,
                Width = w,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(102, 102, 102),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "选择文件后点击按钮，一键清除"
            };
            this.Controls.Add(lblInfo);

            // Hidden until SetLoadingState(true) shows it while the worker runs.
            lblLoading = new Label
            {
                Left = px,
                Top = lblInfo.Bottom + 4,
                Width = w,
                Height = 20,
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "⏳ 正在处理，请稍候...",
                Visible = false
            };
            this.Controls.Add(lblLoading);

            lblStatus = new Label
            {
                Left = px,
                Top = lblLoading.Bottom + 4,
                Width = w,
                Height = 20,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "就绪"
            };
            this.Controls.Add(lblStatus);
        }

        /// <summary>
        /// Cancelling the dialog leaves the previous path and message as they were; the using block
        /// disposes the dialog either way.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog
            {
                Filter = "Word 文件 (*.doc;*.docx)|*.doc;*.docx",
                Title = "选择要清除修订和批注的 Word 文件"
            })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = ofd.FileName;
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始清除";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // Rechecks the file on each click, since it may have been moved or deleted after it
            // was chosen.
            if (string.IsNullOrWhiteSpace(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                MessageBox.Show("请先选择有效的 Word 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Locks the buttons before starting, so a second click can't start another Word
            // instance on the same file while the first is still working.
            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在清除...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // Plain locals, so the lambda below can capture them; they are read only after the
            // await, once the worker has written them.
            int revisionCount = 0;
            int commentCount = 0;

            try
            {
                // Word automation runs on a thread-pool thread so the UI stays responsive. The
                // await resumes on the UI thread, which is why the labels can be set directly
                // afterwards.
                await Task.Run(() =>
                {
                    ProcessFile(txtPath.Text, out revisionCount, out commentCount);
                });

                lblInfo.Text = $"✅ 完成！已接受 {revisionCount} 处修订，删除 {commentCount} 条批注";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"处理完成 → {Path.GetFileName(txtPath.Text)}";

                MessageBox.Show($"🎉 清除完成！\n\n文件：{Path.GetFileName(txtPath.Text)}\n接受修订：{revisionCount} 处\n删除批注：{commentCount} 条\n\n现在可以放心发送了 ✉",
                    "完成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                // Any exception from ProcessFile lands here, for example Word failing to start, to
                // open the file or to save it. Its message is shown both in the status line and in
                // a dialog.
                lblInfo.Text = "❌ 处理失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                MessageBox.Show("处理失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Opens the document writable in a hidden Word instance with alerts off, records the
        /// revision and comment counts, accepts revisions, deletes comments and saves over the
        /// original file. Exceptions propagate to the caller after the finally block has closed
        /// Word.
        /// </summary>
        private void ProcessFile(string filePath, out int revisionCount, out int commentCount)
        {
            revisionCount = 0;
            commentCount = 0;

            Microsoft.Office.Interop.Word.Application wordApp = null;
            Microsoft.Office.Interop.Word.Document doc = null;

            try
            {
                wordApp = new Microsoft.Office.Interop.Word.Application
                {
                    Visible = false,
                    DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone
                };

                doc = wordApp.Documents.Open(
                    FileName: filePath,
                    ConfirmConversions: Type.Missing,
                    ReadOnly: false,
                    AddToRecentFiles: false,
                    PasswordDocument: Type.Missing,
                    PasswordTemplate: Type.Missing,
                    Revert: Type.Missing,
                    WritePasswordDocument: Type.Missing,
                    WritePasswordTemplate: Type.Missing,
                    Format: Type.Missing,
                    Encoding: Type.Missing,
                    Visible: Type.Missing,
                    OpenAndRepair: Type.Missing,
                    DocumentDirection: Type.Missing,
                    NoEncodingDialog: Type.Missing
                );

                // Read before AcceptAllRevisions and the deletions, so the counts report what was
                // removed rather than what is left.
                revisionCount = doc.Revisions.Count;
                commentCount = doc.Comments.Count;

                if (doc.Revisions.Count > 0)
                {
                    doc.AcceptAllRevisions();
                }

                if (doc.Comments.Count > 0)
                {
                    // Word collections are 1-based, and deleting a comment renumbers the ones
                    // after it, so the loop walks from the last index down. With 3 comments it
                    // deletes 3, 2, then 1; a forward loop would skip entries and run past the
                    // end.
                    for (int i = doc.Comments.Count; i >= 1; i--)
                    {
                        doc.Comments[i].Delete();
                    }
                }

                // Writes back to the path the user picked, in the document's current format,
                // replacing that file.
                doc.Save();
            }
            finally
            {
                // Closes the document before quitting Word, and releases each COM reference after
                // use. If Open threw, doc is still null and only the Word application is shut
                // down.
                if (doc != null)
                {
                    doc.Close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                }
                if (wordApp != null)
                {
                    wordApp.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApp);
                }
            }
        }

        /// <summary>
        /// Switches the busy state for the whole control: shows the loading label, disables both
        /// buttons and sets the wait cursor. It is called with true before the work starts and with
        /// false from the finally block.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowse.Enabled = !loading;
            btnExecute.Enabled = !loading;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }
    }
}
