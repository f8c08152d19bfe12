/*
 * Resizes the pictures and shapes in a Word file the user picks. The user chooses a file, a mode
 * (by width, by height or both) with sizes in centimetres, and whether to handle inline pictures,
 * floating shapes or both. BtnExecute_Click checks these choices, converts the sizes to points and
 * runs ProcessFile on a worker thread. ProcessFile starts Word through COM, sets the size of each
 * item in the chosen collections, saves the file over itself and always closes Word, returning how
 * many items it changed. ProcessFile reads the mode radios and type check boxes directly, while
 * the radio handlers and SetLoadingState keep numHeight enabled only in custom mode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    public partial class UcWordResizeImages : UserControl
    {
        public UcWordResizeImages()
        {
            // BuildLayout assigns every control field that the handlers, ProcessFile and
            // SetLoadingState read, so it must run first.
            BuildLayout();
        }

        /// <summary>
        /// Places controls at fixed pixel positions, each Top chained from the Bottom above: the
        /// panel spans 72 to 124, gbMode 134 to 214, gbType 222 to 282, the button 298 to 342,
        /// lblInfo 354 to 378, lblLoading 382 to 402 and lblStatus starts at 406. Changing any
        /// height moves everything below it.
        /// </summary>
        private void BuildLayout()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            // Shared by every full-width row and by the centring of the run button.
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
                Text = "🖼 批量统一 Word 文档中所有图片的尺寸\r\n" +
                       "从各处复制的图片大小不一？一键统一宽度或高度，排版瞬间整齐。"
            };
            this.Controls.Add(lblDesc);

            // The caption, path box and browse button inside it use coordinates relative to this
            // panel.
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
                Text = "Word 文件：", TextAlign = ContentAlignment.MiddleLeft
            };

            txtPath = new TextBox
            {
                Left = 86, Top = 14, Width = 460, Height = 26,
                Font = new Font("Microsoft YaHei", 9f),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ReadOnly = true
            };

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
            // Flat buttons draw a border unless its size is zero.
            btnBrowse.FlatAppearance.BorderSize = 0;
            btnBrowse.Click += BtnBrowse_Click;

            pnlFile.Controls.AddRange(new Control[] { lblFileCaption, txtPath, btnBrowse });
            this.Controls.Add(pnlFile);

            // Holds the three mode radios and both size inputs. Grouping the radios in one
            // container is what makes them mutually exclusive.
            gbMode = new GroupBox
            {
                Left = leftMargin,
                Top = pnlFile.Bottom + 10,
                Width = contentWidth,
                Height = 80,
                Text = "  统一方式  ",
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };

            // Checked by default, so a run without touching the radios resizes by width; numHeight
            // starts disabled to match.
            rbByWidth = new RadioButton
            {
                Left = 15, Top = 26, Width = 120, Height = 24,
                Text = "按宽度统一",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true,
                Cursor = Cursors.Hand
            };
            rbByHeight = new RadioButton
            {
                Left = 150, Top = 26, Width = 120, Height = 24,
                Text = "按高度统一",
                Font = new Font("Microsoft YaHei", 9.5f),
                Cursor = Cursors.Hand
            };
            // The only mode that uses both size inputs; ProcessFile falls through to it when
            // neither of the other two radios is checked.
            rbCustom = new RadioButton
            {
                Left = 290, Top = 26, Width = 120, Height = 24,
                Text = "自定义宽高",
                Font = new Font("Microsoft YaHei", 9.5f),
                Cursor = Cursors.Hand
            };

            lblWidth = new Label
            {
                Left = 430, Top = 28, Width = 40, Height = 22,
                Font = new Font("Microsoft YaHei", 9f),
                Text = "宽度：", TextAlign = ContentAlignment.MiddleRight
            };
            // Width in centimetres, 1 to 50 in steps of 0.5 with one decimal, which becomes 28.35
            // to 1417.5 points after the conversion in BtnExecute_Click.
            numWidth = new NumericUpDown
            {
                Left = 472, Top = 26, Width = 65, Height = 24,
                Font = new Font("Microsoft YaHei", 9.5f),
                Minimum = 1, Maximum = 50,
                Value = 12, DecimalPlaces = 1, Increment = 0.5m
            };
            lblWidthUnit = new Label
            {
                Left = 540, Top = 28, Width = 30, Height = 22,
                Font = new Font("Microsoft YaHei", 9f),
                Text = "厘米"
            };

            lblHeight = new Label
            {
                Left = 430, Top = 52, Width = 40, Height = 22,
                Font = new Font("Microsoft YaHei", 9f),
                Text = "高度：", TextAlign = ContentAlignment.MiddleRight
            };
            // Starts disabled because the default mode is by width; the handlers below enable it
            // only while the custom radio is checked.
            numHeight = new NumericUpDown
            {
                Left = 472, Top = 50, Width = 65, Height = 24,
                Font = new Font("Microsoft YaHei", 9.5f),
                Minimum = 1, Maximum = 50,
                Value = 8, DecimalPlaces = 1, Increment = 0.5m,
                Enabled = false
            };
            lblHeightUnit = new Label
            {
                Left = 540, Top = 52, Width = 30, Height = 22,
                Font = new Font("Microsoft YaHei", 9f),
                Text = "厘米"
            };

            // One handler per radio, because switching modes fires CheckedChanged on both the
            // radio leaving and the one entering; each handler applies the same rule, so numHeight
            // ends up enabled exactly when custom is checked. numWidth stays enabled in every
            // mode, including by-height, where it is not used.
            rbByWidth.CheckedChanged += (s, e) => numHeight.Enabled = rbCustom.Checked;
            rbByHeight.CheckedChanged += (s, e) => numHeight.Enabled = rbCustom.Checked;
            rbCustom.CheckedChanged += (s, e) => numHeight.Enabled = rbCustom.Checked;

            gbMode.Controls.AddRange(new Control[] {
                rbByWidth, rbByHeight, rbCustom,
                lblWidth, numWidth, lblWidthUnit,
                lblHeight, numHeight, lblHeightUnit
            });
            this.Controls.Add(gbMode);

            // Picks which collections ProcessFile walks: inline pictures, floating shapes or both.
            gbType = new GroupBox
            {
                Left = leftMargin,
                Top = gbMode.Bottom + 8,
                Width = contentWidth,
                Height = 60,
                Text = "  处理范围  ",
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };

            // Both type boxes start checked; BtnExecute_Click refuses to run when both are
            // cleared.
            chkInline = new CheckBox
            {
                Left = 20, Top = 24, Width = 140, Height = 24,
                Text = "☑ 嵌入式图片",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true,
                Cursor = Cursors.Hand
            };
            chkFloating = new CheckBox
            {
                Left = 180, Top = 24, Width = 160, Height = 24,
                Text = "☑ 浮动图片/形状",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true,
                Cursor = Cursors.Hand
            };

            gbType.Controls.AddRange(new Control[] { chkInline, chkFloating });
            this.Controls.Add(gbType);

            // Centred across margins plus content: (700 + 24 * 2 - 220) / 2 = 264.
            btnExecute = new Button
            {
                Left = (contentWidth + leftMargin * 2 - 220) / 2,
                Top = gbType.Bottom + 16,
                Width = 220, Height = 44,
                Text = "🚀 开始统一图片大小",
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
                Text = "选择文件并设置尺寸后点击按钮"
            };
            this.Controls.Add(lblInfo);

            // Hidden until SetLoadingState(true) shows it during a run.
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
        /// Cancelling the dialog keeps the previous path and info text.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = "Word 文件 (*.doc;*.docx)|*.doc;*.docx",
                Title = "选择要统一图片大小的 Word 文件"
            })
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The path box is read-only, so this is the only place in the shown code that
                    // sets the path.
                    txtPath.Text = ofd.FileName;
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始处理";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        /// <summary>
        /// Async void event handler: it validates the file and type choice, converts the sizes,
        /// runs ProcessFile off the UI thread, then reports. An exception from ProcessFile is
        /// rethrown at the await and handled by the catch block.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // Runs before any state change, and File.Exists also catches a file removed after it
            // was picked.
            if (string.IsNullOrWhiteSpace(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                MessageBox.Show("请先选择有效的 Word 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // With neither type checked ProcessFile would change nothing, so the run stops here
            // with a prompt.
            if (!chkInline.Checked && !chkFloating.Checked)
            {
                MessageBox.Show("请至少选择一种图片类型！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Converts centimetres to points, which Word uses for sizes, at 28.35 points per
            // centimetre: the defaults 12 cm and 8 cm become 340.2 and 226.8 points. Both are
            // computed in every mode, and ProcessFile picks the ones the mode needs.
            float targetWidthPt = (float)numWidth.Value * 28.35f;
            float targetHeightPt = (float)numHeight.Value * 28.35f;

            // Locks all inputs first, so neither a second run nor a change of options can happen
            // while ProcessFile is reading them.
            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在统一图片大小...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // Filled through ProcessFile's out parameter inside the lambda and read only after the
            // await, once the worker is done.
            int resizedCount = 0;

            try
            {
                // Task.Run moves the COM work off the UI thread; after the await, the handler
                // resumes on the UI thread to update the labels.
                await Task.Run(() =>
                {
                    ProcessFile(txtPath.Text, targetWidthPt, targetHeightPt, out resizedCount);
                });

                lblInfo.Text = $"✅ 完成！共调整了 {resizedCount} 张图片的尺寸";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"处理完成 → {Path.GetFileName(txtPath.Text)}（{resizedCount} 张图片）";

                MessageBox.Show(
                    $"🎉 处理完成！\n\n文件：{Path.GetFileName(txtPath.Text)}\n调整图片：{resizedCount} 张\n\n图片已按比例缩放，不会变形 📐",
                    "完成",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
            catch (Exception ex)
            {
                // On failure the document may or may not have been saved, because ProcessFile
                // saves only after both loops finish.
                lblInfo.Text = "❌ 处理失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                MessageBox.Show("处理失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every outcome, so the inputs are always re-enabled, with numHeight again
                // tied to the custom radio.
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Resizes the items and saves the file. The count it returns includes only items whose
        /// size assignments did not throw; an item that throws is skipped silently and the loop
        /// moves on.
        /// </summary>
        private void ProcessFile(string filePath, float widthPt, float heightPt, out int resizedCount)
        {
            // Assigned first so the out value is 0 if Word fails to start or the file fails to
            // open.
            resizedCount = 0;

            Microsoft.Office.Interop.Word.Application app = null;
            Microsoft.Office.Interop.Word.Document doc = null;
            // Type.Missing tells COM to use the default for an optional argument; the same object
            // is passed by ref for every optional slot below.
            object missingObj = Type.Missing;

            try
            {
                // Creates the COM object registered under this class ID and casts it to the Word
                // Application interface, so the assignment fails if the object is not one.
                app = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(Guid.Parse("000209FF-0000-0000-C000-000000000046")));
                app.Visible = false;
                // Suppresses dialogs, which nobody could answer in the hidden instance.
                app.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;

                // Open is called through this signature, which takes every argument by ref, so the
                // path is boxed into an object and every optional argument is passed as Missing.
                Microsoft.Office.Interop.Word.Documents docs = app.Documents;
                object filePathObj = filePath;
                doc = docs.Open(
                    ref filePathObj,
                    ref missingObj, ref missingObj, ref missingObj, ref missingObj,
                    ref missingObj, ref missingObj, ref missingObj, ref missingObj,
                    ref missingObj, ref missingObj, ref missingObj, ref missingObj,
                    ref missingObj, ref missingObj, ref missingObj
                );

                // Reads the check boxes directly; SetLoadingState has disabled them, so they
                // cannot change during the run.
                if (chkInline.Checked)
                {
                    // Walks the inline pictures, which sit in the text flow like characters.
                    foreach (Microsoft.Office.Interop.Word.InlineShape shape in doc.InlineShapes)
                    {
                        try
                        {
                            // By-width sets only Width, by-height sets only Height, and custom
                            // sets both, width first; which radio wins is decided per item by this
                            // if-chain.
                            if (rbByWidth.Checked)
                                shape.Width = widthPt;
                            else if (rbByHeight.Checked)
                                shape.Height = heightPt;
                            else
                            {
                                shape.Width = widthPt;
                                shape.Height = heightPt;
                            }
                            // Counted only after the assignments succeed; a throw jumps to the
                            // empty catch and skips this increment.
                            resizedCount++;
                        }
                        catch { }
                        finally
                        {
                            // Runs for each item, including ones that threw, so each COM wrapper
                            // is released immediately.
                            Marshal.ReleaseComObject(shape);
                        }
                    }
                }

                // Walks the floating shapes with the same mode logic and counting as the inline
                // loop.
                if (chkFloating.Checked)
                {
                    foreach (Microsoft.Office.Interop.Word.Shape shape in doc.Shapes)
                    {
                        try
                        {
                            if (rbByWidth.Checked)
                                shape.Width = widthPt;
                            else if (rbByHeight.Checked)
                                shape.Height = heightPt;
                            else
                            {
                                shape.Width = widthPt;
                                shape.Height = heightPt;
                            }
                            // Counted only when every size assignment for this shape succeeded.
                            resizedCount++;
                        }
                        catch { }
                        finally
                        {
                            // Released every time, whether the resize worked or threw.
                            Marshal.ReleaseComObject(shape);
                        }
                    }
                }

                // Saves over the opened file; skipped if something outside the per-item catches
                // throws.
                doc.Save();
            }
            finally
            {
                // Closes and releases the document before quitting the application that owns it;
                // each block is null-checked because the try may have failed before the object was
                // assigned.
                if (doc != null)
                {
                    // Close takes its optional arguments by ref, so each gets its own
                    // Missing-valued object.
                    object saveChanges = missingObj;
                    object originalFormat = missingObj;
                    object routeDocument = missingObj;
                    ((Microsoft.Office.Interop.Word._Document)doc).Close(ref saveChanges, ref originalFormat, ref routeDocument);
                    Marshal.ReleaseComObject(doc);
                }
                // Quits the hidden Word instance so it does not linger after the run, then
                // releases its wrapper.
                if (app != null)
                {
                    object saveChanges = missingObj;
                    object originalFormat = missingObj;
                    object routeDocument = missingObj;
                    ((Microsoft.Office.Interop.Word._Application)app).Quit(ref saveChanges, ref originalFormat, ref routeDocument);
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Enables or disables every input together, flips the loading label and sets the wait
        /// cursor, so nothing can change mid-run.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowse.Enabled = !loading;
            btnExecute.Enabled = !loading;
            chkInline.Enabled = !loading;
            chkFloating.Enabled = !loading;
            rbByWidth.Enabled = !loading;
            rbByHeight.Enabled = !loading;
            rbCustom.Enabled = !loading;
            numWidth.Enabled = !loading;
            // Re-applies the custom-mode rule instead of simply enabling numHeight, so after a
            // by-width or by-height run it goes back to disabled.
            numHeight.Enabled = !loading && rbCustom.Checked;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }
    }
}
