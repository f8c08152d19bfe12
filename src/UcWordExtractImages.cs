/*
 * Provides a user control that copies the pictures out of a Word file into a folder as numbered
 * PNG files. Picking a document also proposes an output folder beside it; the user may choose
 * another folder and decide whether inline pictures, floating shapes or both are taken. The
 * execute handler validates those inputs, creates the folder and runs ExtractImages on a
 * thread-pool thread. That method opens the document read-only in hidden Word, copies each shape
 * to the clipboard and has the UI thread save the clipboard image. The controls stay locked until
 * the worker finishes or fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using NPOI.Util;

namespace SeldaRen
{
    /// <summary>
    /// Built in code by BuildLayout, called from the constructor, and docked to fill its parent.
    /// </summary>
    public class UcWordExtractImages : UserControl
    {
        private Label lblDesc;
        private Panel pnlFile;
        private Label lblFileCaption;
        private TextBox txtPath;
        private Button btnBrowse;
        private Panel pnlOutput;
        private Label lblOutputCaption;
        private TextBox txtOutput;
        private Button btnOutputBrowse;
        private GroupBox gbNaming;
        private RadioButton rbSeqName;
        private RadioButton rbPageName;
        private GroupBox gbType;
        private CheckBox chkInline;
        private CheckBox chkFloating;
        private Button btnExecute;
        private Label lblInfo;
        private Label lblStatus;
        private Label lblLoading;
        /// <summary>
        /// Released by Dispose when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public UcWordExtractImages()
        {
            BuildLayout();
        }

        /// <summary>
        /// Uses the same fixed-pixel scheme as UcWordAcceptRevisions: px is the margin and w the
        /// full width, and each row's Top follows the Bottom of the row above.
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
                Height = 40,
                Font = new Font("Microsoft YaHei", 9.5f),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "🖼 从 Word 文档中批量提取所有图片到文件夹\r\n支持嵌入式图片和浮动图片，可自定义命名规则。"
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

            pnlOutput = new Panel
            {
                Left = px,
                Top = pnlFile.Bottom + 8,
                Width = w,
                Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };
            // Children of pnlOutput, so their positions are relative to that panel; they mirror
            // the Word file row above.
            lblOutputCaption = new Label
            {
                Left = 12,
                Top = 16,
                Width = 72,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "保存位置：",
                TextAlign = ContentAlignment.MiddleLeft
            };
            txtOutput = new TextBox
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
            btnOutputBrowse = new Button
            {
                Left = 558,
                Top = 13,
                Width = 120,
                Height = 28,
                Text = "📁 选择文件夹...",
                Font = new Font("Microsoft YaHei", 9),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnOutputBrowse.FlatAppearance.BorderSize = 0;
            btnOutputBrowse.Click += BtnOutputBrowse_Click;
            pnlOutput.Controls.AddRange(new Control[] { lblOutputCaption, txtOutput, btnOutputBrowse });
            this.Controls.Add(pnlOutput);

            // The two group boxes share one row. gbNaming spans 24 to 354, and gbType starts at 24
            // + 346 = 370, leaving a 16-pixel gap. gbType ends at 370 + 354 = 724, the same right
            // edge as the full-width rows (24 + 700).
            gbNaming = new GroupBox
            {
                Left = px,
                Top = pnlOutput.Bottom + 8,
                Width = 330,
                Height = 80,
                Text = "  命名规则  ",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };

            rbSeqName = new RadioButton
            {
                Left = 15,
                Top = 28,
                Width = 140,
                Height = 24,
                Text = "顺序编号 (img_001.png)",
                Font = new Font("Microsoft YaHei", 9),
                Checked = true,
                Cursor = Cursors.Hand
            };
            rbPageName = new RadioButton
            {
                Left = 15,
                Top = 52,
                Width = 200,
                Height = 24,
                Text = "页码_序号 (page3_img2.png)",
                Font = new Font("Microsoft YaHei", 9),
                Cursor = Cursors.Hand
            };
            gbNaming.Controls.AddRange(new Control[] { rbSeqName, rbPageName });
            this.Controls.Add(gbNaming);

            gbType = new GroupBox
            {
                Left = px + 346,
                Top = pnlOutput.Bottom + 8,
                Width = 354,
                Height = 80,
                Text = "  提取类型  ",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };

            // Both kinds start checked; BtnExecute_Click refuses to run if the user clears both.
            chkInline = new CheckBox
            {
                Left = 15,
                Top = 30,
                Width = 140,
                Height = 24,
                Text = "☑ 嵌入式图片",
                Font = new Font("Microsoft YaHei", 9),
                Checked = true,
                Cursor = Cursors.Hand
            };
            chkFloating = new CheckBox
            {
                Left = 170,
                Top = 30,
                Width = 140,
                Height = 24,
                Text = "☑ 浮动图片/形状",
                Font = new Font("Microsoft YaHei", 9),
                Checked = true,
                Cursor = Cursors.Hand
            };
            gbType.Controls.AddRange(new Control[] { chkInline, chkFloating });
            this.Controls.Add(gbType);

            // Centred: (700 + 48 − 200) / 2 = 274.
            btnExecute = new Button
            {
                Left = (w + px * 2 - 200) / 2,
                Top = gbType.Bottom + 14,
                Width = 200,
                Height = 42,
                Text = "🚀 开始提取图片",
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
                Text = "请先选择 Word 文件和保存位置"
            };
            this.Controls.Add(lblInfo);

            lblLoading = new Label
            {
                Left = px,
                Top = lblInfo.Bottom + 4,
                Width = w,
                Height = 20,
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "⏳ 正在提取，请稍候...",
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
        /// Choosing a file also proposes an output folder next to it, named after the file plus a
        /// fixed suffix. For D:\work\plan.docx the box gets D:\work\plan followed by that suffix.
        /// The folder is not created here; BtnExecute_Click does that.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog
            {
                Filter = "Word 文件 (*.doc;*.docx)|*.doc;*.docx",
                Title = "选择要提取图片的 Word 文件"
            })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = ofd.FileName;
                    var dir = Path.GetDirectoryName(ofd.FileName);
                    var name = Path.GetFileNameWithoutExtension(ofd.FileName);
                    var defaultOutput = Path.Combine(dir, name + "_图片");
                    txtOutput.Text = defaultOutput;
                    lblInfo.Text = "✅ 已选择文件，可修改保存位置后点击开始";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        /// <summary>
        /// Opens the dialog at the current output folder only if that folder already exists, so a
        /// proposed but not yet created folder leaves the dialog at its default start. Cancelling
        /// keeps the old value.
        /// </summary>
        private void BtnOutputBrowse_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog
            {
                Description = "选择图片保存位置"
            })
            {
                if (!string.IsNullOrEmpty(txtOutput.Text) && Directory.Exists(txtOutput.Text))
                {
                    fbd.SelectedPath = txtOutput.Text;
                }
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    txtOutput.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Validates in order: an existing Word file, a non-blank output path and at least one
        /// picture type. Each failure shows a prompt and returns before anything is locked.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                MessageBox.Show("请先选择有效的 Word 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                MessageBox.Show("请选择图片保存位置！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (!chkInline.Checked && !chkFloating.Checked)
            {
                MessageBox.Show("请至少选择一种图片类型！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在提取图片...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // Captured by the lambda and read only after the await; if ExtractImages throws, the
            // catch shows an error instead of a count.
            int extracted = 0;

            try
            {
                // The folder is created here, on the UI thread, before the worker starts, so every
                // save has a target directory. A folder that can't be created is reported below.
                if (!Directory.Exists(txtOutput.Text))
                {
                    Directory.CreateDirectory(txtOutput.Text);
                }

                // The handler awaits rather than blocks, which leaves the UI thread free to run
                // the worker's Invoke calls. Waiting synchronously here would stall both threads.
                // The await then resumes on the UI thread for the label updates below.
                await Task.Run(() =>
                {
                    ExtractImages(txtPath.Text, txtOutput.Text, out extracted);
                });

                lblInfo.Text = $"✅ 完成！共提取 {extracted} 张图片";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"图片已保存到：{txtOutput.Text}";

                MessageBox.Show($"🎉 提取完成！\n\n共提取 {extracted} 张图片\n保存位置：{txtOutput.Text}",
                    "完成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                // Catches a folder that can't be created as well as any failure from ExtractImages
                // outside the per-shape catches, such as Word failing to start or to open the
                // file.
                lblInfo.Text = "❌ 提取失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                MessageBox.Show("提取失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Opens the document read-only in hidden Word so the source file is not changed. It then
        /// walks the inline pictures, followed by the floating shapes, each pass only if its check
        /// box is ticked. Each shape is copied to the clipboard and saved as PNG by the UI thread.
        /// Word is closed and released in the finally block whether or not an exception occurred.
        /// </summary>
        private void ExtractImages(string filePath, string outputFolder, out int extractedCount)
        {
            extractedCount = 0;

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
                    ReadOnly: true,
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

                // Shared by both loops and incremented before the copy, so a shape that fails
                // still uses up its number. D3 pads to three digits: 7 gives img_007.png, and
                // numbers past 999 simply grow, as in img_1234.png. With 3 inline pictures, the
                // first floating shape becomes img_004.png.
                int seq = 0;

                if (chkInline.Checked)
                {
                    foreach (Microsoft.Office.Interop.Word.InlineShape shape in doc.InlineShapes)
                    {
                        try
                        {
                            seq++;
                            var fileName = "img_" + seq.ToString("D3") + ".png";
                            var fullPath = Path.Combine(outputFolder, fileName);
                            // Puts the shape's range on the clipboard as a picture, replacing
                            // whatever the clipboard held before.
                            shape.Range.CopyAsPicture();
                            // Clipboard access needs an STA thread, which a thread-pool thread is
                            // not, so reading it is marshalled to the UI thread. Invoke waits
                            // until the save is done, so the next copy can't replace the clipboard
                            // before this image is written.
                            this.Invoke(new Action(() =>
                            {
                                if (Clipboard.ContainsImage())
                                {
                                    using (var img = Clipboard.GetImage())
                                    {
                                        if (img != null)
                                            img.Save(fullPath, System.Drawing.Imaging.ImageFormat.Png);
                                    }
                                }
                            }));
                            extractedCount++;
                        }
                        catch
                        {
                            // A shape whose copy, clipboard read or save throws is skipped without
                            // any report, and the loop moves on to the next one.
                            continue;
                        }
                    }
                }

                // Floating shapes are copied with Shape.Copy and saved through the same clipboard
                // route; numbering continues from the inline pass.
                if (chkFloating.Checked)
                {
                    foreach (Microsoft.Office.Interop.Word.Shape shape in doc.Shapes)
                    {
                        try
                        {
                            seq++;
                            var fileName = "img_" + seq.ToString("D3") + ".png";
                            var fullPath = Path.Combine(outputFolder, fileName);
                            shape.Copy();
                            this.Invoke(new Action(() =>
                            {
                                if (Clipboard.ContainsImage())
                                {
                                    using (var img = Clipboard.GetImage())
                                    {
                                        if (img != null)
                                            img.Save(fullPath, System.Drawing.Imaging.ImageFormat.Png);
                                    }
                                }
                            }));
                            extractedCount++;
                        }
                        catch
                        {
                            // Same handling as the inline pass: a failing shape is skipped and its
                            // number stays unused.
                            continue;
                        }
                    }
                }
            }
            finally
            {
                // Closes the document before quitting Word and releases each COM reference. If
                // Open threw, doc is null and only the application is shut down.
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
        /// Disables every input while the worker runs, including the naming and type options, so
        /// the check boxes that ExtractImages reads can't change mid-run. The finally block in
        /// BtnExecute_Click re-enables them.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowse.Enabled = !loading;
            btnOutputBrowse.Enabled = !loading;
            btnExecute.Enabled = !loading;
            chkInline.Enabled = !loading;
            chkFloating.Enabled = !loading;
            rbSeqName.Enabled = !loading;
            rbPageName.Enabled = !loading;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Disposes the container when present, then lets the base control dispose itself and its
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
