/*
 * Provides a Windows Forms panel that removes header and footer text and header shapes from a
 * chosen .doc or .docx file through Word automation. BuildLayout creates a fixed-position column
 * of controls. The browse button fills the read-only path box, and the execute button checks the
 * path, locks the buttons and runs ProcessFile on a thread-pool task. ProcessFile opens the
 * document in a hidden Word instance, visits every header and footer of every section, saves over
 * the original file and closes Word in a finally block. Four counts come back through out
 * parameters and are shown in the labels and a completion message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// User control for the header and footer tool; like the empty-paragraph tool, it drives a
    /// local Word installation through Office interop.
    /// </summary>
    public class UcWordRemoveHeadersFooters : UserControl
    {
        private Label lblDesc;
        private Panel pnlFile;
        private Label lblFileCaption;
        private TextBox txtPath;
        private Button btnBrowse;
        private Button btnExecute;
        private Label lblInfo;
        private Label lblStatus;
        private Label lblLoading;
        /// <summary>
        /// Component container released by Dispose; it is assigned in InitializeComponent.
        /// </summary>
        private IContainer components = null;

        public UcWordRemoveHeadersFooters()
        {
            BuildLayout();
        }

        /// <summary>
        /// Builds every control in code at fixed pixel positions; each block's Top follows the
        /// Bottom of the block above, so resizing one block moves the rest.
        /// </summary>
        private void BuildLayout()
        {
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            int left = 24;
            int width = 700;

            lblDesc = new Label
            {
                Left = left,
                Top = 18,
                Width = width,
                Height = 44,
                Font = new Font("Microsoft YaHei", 9.5F),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "📄 一键清除 Word 文档中所有页眉、页脚和水印\r\n下载的文档带别人公司信息？一键清干净，打印发送不再尴尬。"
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
                Text = "Word 文件：",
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

            // Centred in the 748-pixel span of content plus margins: (700 + 48 - 220) / 2 = 264.
            btnExecute = new Button
            {
                Left = (width + left * 2 - 220) / 2,
                Top = pnlFile.Bottom + 20,
                Width = 220,
                Height = 44,
                Text = "🚀 一键清除页眉页脚",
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
                Text = "选择文件后点击按钮，一键清除"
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
        /// Lets the user pick one Word file; cancelling leaves the previous path and message as
        /// they were.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Word 文件 (*.doc;*.docx)|*.doc;*.docx";
                ofd.Title = "选择要清除页眉页脚的 Word 文件";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = ofd.FileName;
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始清除";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        /// <summary>
        /// async void because it is an event handler; exceptions from the background task surface
        /// at the await and are turned into an error message by the catch below.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // Stops before Word is started if the path is blank or the file no longer exists.
            if (string.IsNullOrWhiteSpace(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                MessageBox.Show("请先选择有效的 Word 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在清除...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // The four counters start at zero because the lambda assigns them through out, and the
            // compiler cannot see that it ran before they are read after the await.
            int sectionCount = 0;
            int headerCount = 0;
            int footerCount = 0;
            int watermarkCount = 0;

            try
            {
                // Runs the Word work on a thread-pool thread so the form stays responsive; the
                // code after the await resumes on the UI thread.
                await Task.Run(() =>
                {
                    ProcessFile(txtPath.Text, out sectionCount, out headerCount, out footerCount, out watermarkCount);
                });

                lblInfo.Text = $"✅ 完成！清除了 {headerCount} 个页眉、{footerCount} 个页脚、{watermarkCount} 个水印";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"处理完成 → {Path.GetFileName(txtPath.Text)}（{sectionCount} 个节）";

                MessageBox.Show(
                    $"🎉 清除完成！\n\n文件：{Path.GetFileName(txtPath.Text)}\n" +
                    $"处理节数：{sectionCount}\n清除页眉：{headerCount}\n清除页脚：{footerCount}\n清除水印：{watermarkCount}\n\n" +
                    $"现在可以放心使用了 📄",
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
                // Runs whether the task succeeded or threw, so the buttons are always unlocked
                // again.
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Opens the file in a hidden Word instance, clears each section's header and footer text
        /// and header shapes, and saves the result over the same path. All counters are zeroed
        /// first so they hold values even if Word throws before the loop.
        /// </summary>
        private void ProcessFile(string filePath, out int sectionCount, out int headerCount, out int footerCount, out int watermarkCount)
        {
            sectionCount = 0;
            headerCount = 0;
            footerCount = 0;
            watermarkCount = 0;

            Microsoft.Office.Interop.Word.Application wordApp = null;
            Microsoft.Office.Interop.Word.Document doc = null;

            try
            {
                wordApp = new Microsoft.Office.Interop.Word.Application();
                wordApp.Visible = false;
                // Turns off Word's alerts so the hidden instance does not block on a dialog.
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;

                // Opened with Word's defaults for every optional argument.
                doc = wordApp.Documents.Open(filePath);
                // Taken before the loop, so the reported figure is the total number of sections,
                // not how many had content removed.
                sectionCount = doc.Sections.Count;

                // Each section is released once its headers and footers are done, so COM
                // references do not pile up across a long document.
                foreach (Microsoft.Office.Interop.Word.Section section in doc.Sections)
                {
                    // A header is cleared only when it exists and holds non-whitespace text, so
                    // blank headers add nothing to headerCount.
                    foreach (Microsoft.Office.Interop.Word.HeaderFooter header in section.Headers)
                    {
                        try
                        {
                            if (header.Exists && header.Range.Text.Trim().Length > 0)
                            {
                                header.Range.Delete();
                                headerCount++;
                            }
                            // Every shape in the header is deleted and counted as a watermark,
                            // whatever kind of shape it is; a shape that fails to delete is
                            // skipped and not counted.
                            foreach (Microsoft.Office.Interop.Word.Shape shape in header.Shapes)
                            {
                                try
                                {
                                    shape.Delete();
                                    watermarkCount++;
                                }
                                catch { }
                                finally
                                {
                                    Marshal.ReleaseComObject(shape);
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            // An error on one header is swallowed so the remaining headers and
                            // sections are still processed; the proxy is released either way.
                            Marshal.ReleaseComObject(header);
                        }
                    }
                    // Footers get the same text check and delete as headers, but their shapes are
                    // not touched.
                    foreach (Microsoft.Office.Interop.Word.HeaderFooter footer in section.Footers)
                    {
                        try
                        {
                            if (footer.Exists && footer.Range.Text.Trim().Length > 0)
                            {
                                footer.Range.Delete();
                                footerCount++;
                            }
                        }
                        catch { }
                        finally
                        {
                            Marshal.ReleaseComObject(footer);
                        }
                    }
                    Marshal.ReleaseComObject(section);
                }

                // Saves over the original file; no copy is kept.
                doc.Save();
            }
            finally
            {
                // The document is closed before Word quits, even when processing threw. The casts
                // to _Document and _Application pick the Close and Quit methods over the events of
                // the same names.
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
        /// Only the two buttons need locking, since the path box is already read-only.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowse.Enabled = !loading;
            btnExecute.Enabled = !loading;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Disposes the component container when one exists, then lets the base control release its
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and switches to font-based autoscaling.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
