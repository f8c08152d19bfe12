/*
 * Splits one Word document into several .docx files by driving Word through COM automation, behind
 * a Windows Forms panel. The user picks a source file and an output folder, chooses to split by
 * section or by a heading style, and picks one of three naming schemes. BtnExecute_Click copies
 * those choices into locals and runs SplitDocument on a worker task. SplitDocument opens the
 * source in a hidden Word instance, copies each section or heading-delimited range into a new
 * document, names it through GetFileName and CleanFileName, and saves it. SetLoadingState locks
 * the inputs for the length of a run and unlocks them afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// Builds its whole interface in code from the constructor. Every event handler reads the
    /// control fields that BuildLayout assigns, so BuildLayout must run before any handler can
    /// fire.
    /// </summary>
    public class UcWordSplitDocument : UserControl
    {
        public UcWordSplitDocument()
        {
            BuildLayout();
        }

        private void BuildLayout()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;
            // lm is the shared left margin and cw is the shared content width. Each block below
            // sets its Top from the Bottom of the block above it, so resizing one block moves
            // every block under it.
            int lm = 24;
            int cw = 700;

            lblDesc = new Label()
            {
                Left = lm, Top = 18, Width = cw, Height = 44,
                Font = new Font("Microsoft YaHei", 9.5f),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "✂️ 将一个 Word 文档按规则拆分为多个独立文件\r\n" +
                       "原生拆分步骤繁琐且无法批量，本工具一键按分节符或标题级别拆分并自动命名。"
            };
            Controls.Add(lblDesc);

            pnlFile = new Panel()
            {
                Left = lm, Top = lblDesc.Bottom + 10, Width = cw, Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };
            lblFileCaption = new Label()
            {
                Left = 12, Top = 16, Width = 72, Height = 24,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "Word 文件：",
                TextAlign = ContentAlignment.MiddleLeft
            };
            // The path box is read-only, so the source path can only be set by BtnBrowse_Click.
            txtPath = new TextBox()
            {
                Left = 86, Top = 14, Width = 460, Height = 26,
                Font = new Font("Microsoft YaHei", 9),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ReadOnly = true
            };
            btnBrowse = new Button()
            {
                Left = 558, Top = 13, Width = 120, Height = 28,
                Text = "📂 选择文件...",
                Font = new Font("Microsoft YaHei", 9),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowse.FlatAppearance.BorderSize = 0;
            btnBrowse.Click += BtnBrowse_Click;

            pnlFile.Controls.AddRange(new Control[] { lblFileCaption, txtPath, btnBrowse });
            Controls.Add(pnlFile);

            gbMode = new GroupBox()
            {
                Left = lm, Top = pnlFile.Bottom + 10, Width = cw,
                Height = 70,
                Text = "  拆分规则  ",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };
            rbBySection = new RadioButton()
            {
                Left = 15, Top = 26, Width = 160, Height = 24,
                Text = "📐 按分节符拆分",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true, Cursor = Cursors.Hand
            };
            rbByHeading = new RadioButton()
            {
                Left = 190, Top = 26, Width = 140, Height = 24,
                Text = "📑 按标题级别拆分",
                Font = new Font("Microsoft YaHei", 9.5f),
                Cursor = Cursors.Hand
            };
            // The selected text is passed unchanged as headingStyle and matched as a substring of
            // each paragraph's local style name. Because of this, a style such as "Heading 1
            // Custom" would also count as a heading.
            cmbHeadingLevel = new ComboBox()
            {
                Left = 340, Top = 24, Width = 120, Height = 26,
                Font = new Font("Microsoft YaHei", 9),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Enabled = false
            };
            cmbHeadingLevel.Items.AddRange(new object[] { "Heading 1", "Heading 2", "Heading 3" });
            // Selecting the first item up front means the combo's Text is never empty when a split
            // starts.
            cmbHeadingLevel.SelectedIndex = 0;

            // Both radio buttons raise CheckedChanged when the selection moves between them. Each
            // handler recomputes the enabled state from rbByHeading rather than toggling it, so
            // the result does not depend on which event fires first.
            rbBySection.CheckedChanged += (s, e) => cmbHeadingLevel.Enabled = rbByHeading.Checked;
            rbByHeading.CheckedChanged += (s, e) => cmbHeadingLevel.Enabled = rbByHeading.Checked;

            gbMode.Controls.AddRange(new Control[] { rbBySection, rbByHeading, cmbHeadingLevel });
            Controls.Add(gbMode);

            gbNaming = new GroupBox()
            {
                Left = lm, Top = gbMode.Bottom + 8, Width = cw,
                Height = 70,
                Text = "  文件命名规则  ",
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };
            rbNameIndex = new RadioButton()
            {
                Left = 15, Top = 26, Width = 160, Height = 24,
                Text = "001.docx（纯序号）",
                Font = new Font("Microsoft YaHei", 9),
                Cursor = Cursors.Hand
            };
            // Index-plus-title is the checked default, which matches the default branch of
            // GetFileName (namingMode 1).
            rbNameIndexTitle = new RadioButton()
            {
                Left = 200, Top = 26, Width = 220, Height = 24,
                Text = "001_第一章.docx（序号+标题）",
                Font = new Font("Microsoft YaHei", 9),
                Checked = true, Cursor = Cursors.Hand
            };
            rbNameTitle = new RadioButton()
            {
                Left = 440, Top = 26, Width = 220, Height = 24,
                Text = "第一章.docx（纯标题文字）",
                Font = new Font("Microsoft YaHei", 9),
                Cursor = Cursors.Hand
            };
            gbNaming.Controls.AddRange(new Control[] { rbNameIndex, rbNameIndexTitle, rbNameTitle });
            Controls.Add(gbNaming);

            pnlOutput = new Panel()
            {
                Left = lm, Top = gbNaming.Bottom + 8, Width = cw, Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };
            lblOutputCaption = new Label()
            {
                Left = 12, Top = 16, Width = 72, Height = 24,
                Font = new Font("Microsoft YaHei", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "输出位置：",
                TextAlign = ContentAlignment.MiddleLeft
            };
            // Unlike the source path, the output box is editable. A typed folder does not have to
            // exist yet, because SplitDocument creates it.
            txtOutput = new TextBox()
            {
                Left = 86, Top = 14, Width = 460, Height = 26,
                Font = new Font("Microsoft YaHei", 9),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White
            };
            btnBrowseOutput = new Button()
            {
                Left = 558, Top = 13, Width = 120, Height = 28,
                Text = "📁 选择文件夹...",
                Font = new Font("Microsoft YaHei", 9),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowseOutput.FlatAppearance.BorderSize = 0;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;

            pnlOutput.Controls.AddRange(new Control[] { lblOutputCaption, txtOutput, btnBrowseOutput });
            Controls.Add(pnlOutput);

            // This centres the button across the full margin-plus-content span: (700 + 2·24 − 220)
            // / 2 = 264. That puts the button's centre at 264 + 110 = 374, which is half of 748.
            btnExecute = new Button()
            {
                Left = (cw + lm * 2 - 220) / 2,
                Top = pnlOutput.Bottom + 14,
                Width = 220, Height = 44,
                Text = "🚀 开始拆分文档",
                Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnExecute.FlatAppearance.BorderSize = 0;
            btnExecute.Click += BtnExecute_Click;
            Controls.Add(btnExecute);

            lblInfo = new Label()
            {
                Left = lm, Top = btnExecute.Bottom + 10, Width = cw, Height = 24,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(102, 102, 102),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "选择文件后点击按钮开始拆分"
            };
            Controls.Add(lblInfo);

            // Stays hidden until SetLoadingState(true) shows it during a run.
            lblLoading = new Label()
            {
                Left = lm, Top = lblInfo.Bottom + 4, Width = cw, Height = 20,
                Font = new Font("Microsoft YaHei", 9),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "⏳ 正在拆分，请稍候...", Visible = false
            };
            Controls.Add(lblLoading);

            lblStatus = new Label()
            {
                Left = lm, Top = lblLoading.Bottom + 4, Width = cw, Height = 20,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "就绪"
            };
            Controls.Add(lblStatus);
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Word 文件 (*.doc;*.docx)|*.doc;*.docx";
            dlg.Title = "选择要拆分的 Word 文件";
            // The using block disposes the dialog after use. It wraps the same instance that dlg
            // refers to.
            using (var dialog = dlg)
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = dialog.FileName;
                    // Suggests a sibling folder named after the file. For example,
                    // C:\docs\report.docx gives C:\docs\report_拆分. This replaces any output folder
                    // chosen earlier.
                    string defaultOutput = Path.Combine(
                        Path.GetDirectoryName(dialog.FileName),
                        Path.GetFileNameWithoutExtension(dialog.FileName) + "_拆分");
                    txtOutput.Text = defaultOutput;
                    lblInfo.Text = "✅ 已选择文件，点击按钮开始拆分";
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "选择拆分文件的输出文件夹";
            using (var dialog = dlg)
            {
                // The dialog is pre-pointed at the current output folder only when that folder
                // already exists, so an unsaved typed path does not preselect anything.
                if (!string.IsNullOrEmpty(txtOutput.Text) && Directory.Exists(txtOutput.Text))
                    dialog.SelectedPath = txtOutput.Text;
                if (dialog.ShowDialog() == DialogResult.OK)
                    txtOutput.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Runs only on the UI thread. It validates the inputs, runs the split in the background,
        /// and reports the file count or the exception message in the labels and a message box.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            // The source must exist on disk. The output folder only needs to be non-blank, because
            // SplitDocument creates it when it is missing.
            if (string.IsNullOrWhiteSpace(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                MessageBox.Show("请先选择有效的 Word 文件！", "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                MessageBox.Show("请选择输出文件夹！", "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The control values are read here, on the UI thread, before Task.Run. The worker then
            // never touches controls, and txtOutput, which stays editable during a run, cannot
            // change the target folder mid-run.
            string srcPath = txtPath.Text;
            string outDir = txtOutput.Text;
            bool bySection = rbBySection.Checked;
            string headingStyle = cmbHeadingLevel.Text;
            // Maps the naming radios to codes: index only is 0, title only is 2, and anything else
            // (index plus title) is 1.
            int namingMode = rbNameIndex.Checked ? 0 : (rbNameTitle.Checked ? 2 : 1);

            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在拆分文档...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            int fileCount = 0;

            try
            {
                await Task.Run(() =>
                {
                    // fileCount is assigned inside the lambda and is read only after the await
                    // completes, so the UI never sees a partial value.
                    fileCount = SplitDocument(srcPath, outDir, bySection, headingStyle, namingMode);
                });

                // After the await, execution resumes on the UI thread, so updating labels and
                // showing dialogs here is allowed.
                lblInfo.Text = $"✅ 完成！共拆分出 {fileCount} 个文件";
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = $"拆分完成 → {outDir}（{fileCount} 个文件）";
                MessageBox.Show(
                    $"🎉 拆分完成！\n\n" +
                    $"源文件：{Path.GetFileName(txtPath.Text)}\n" +
                    $"拆分出 {fileCount} 个文件\n\n" +
                    $"保存位置：{outDir}",
                    "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any exception thrown inside SplitDocument, including COM errors, comes back
                // through the await and is shown here. Files saved before the failure stay on
                // disk.
                lblInfo.Text = "❌ 拆分失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                MessageBox.Show("拆分失败：" + ex.Message, "错误",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Unlocks the controls whether the split succeeded or failed.
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Runs on a worker thread and returns the number of files saved. All Word objects it
        /// creates are closed and released in finally blocks, whether or not a split step throws.
        /// </summary>
        private int SplitDocument(string srcPath, string outDir,
            bool bySection, string headingStyle, int namingMode)
        {
            int fileCount = 0;
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(outDir))
                Directory.CreateDirectory(outDir);

            Microsoft.Office.Interop.Word.Application wordApp = null;
            Microsoft.Office.Interop.Word.Document doc = null;

            try
            {
                // Starts a separate, hidden Word instance. With alerts off, Word does not pop up
                // dialogs while the document is processed.
                wordApp = new Microsoft.Office.Interop.Word.Application();
                wordApp.Visible = false;
                wordApp.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;

                var docs = wordApp.Documents;
                // Type.Missing fills every optional COM argument, so Open and SaveAs use Word's
                // own defaults.
                object missing = System.Type.Missing;
                doc = docs.Open(srcPath, missing, missing, missing, missing, missing,
                    missing, missing, missing, missing, missing, missing,
                    missing, missing, missing, missing);

                if (bySection)
                {
                    int sectionCount = doc.Sections.Count;
                    // Word's COM collections are 1-based, so the loop runs from 1 to Count
                    // inclusive. The count is read once before the loop starts.
                    for (int s = 1; s <= sectionCount; s++)
                    {
                        Microsoft.Office.Interop.Word.Section section = null;
                        Microsoft.Office.Interop.Word.Document newDoc = null;
                        try
                        {
                            section = doc.Sections[s];
                            Microsoft.Office.Interop.Word.Documents newDocs = wordApp.Documents;
                            missing = System.Type.Missing;
                            // Each section is copied to the clipboard and pasted into the body of
                            // a fresh blank document, which overwrites whatever the clipboard held
                            // before.
                            newDoc = newDocs.Add(missing, missing, missing, missing);
                            Microsoft.Office.Interop.Word.Range range = section.Range;
                            range.Copy();
                            newDoc.Content.Paste();

                            // Sections have no natural title, so the label is built from the
                            // 1-based section number. This keeps title-only names unique within a
                            // run.
                            string title = $"第{s}节";
                            string fileName = GetFileName(namingMode, s, sectionCount, title, outDir);
                            object savePath = Path.Combine(outDir, fileName);
                            newDoc.SaveAs(savePath, missing, missing, missing, missing, missing,
                                missing, missing, missing, missing, missing, missing,
                                missing, missing, missing, missing);
                            // The count goes up only after SaveAs returns, so a section whose save
                            // throws is not counted.
                            fileCount++;
                        }
                        finally
                        {
                            // The copy is closed and its COM reference released for each section.
                            // The section object is released as well, so Word does not hold one
                            // reference per section for the whole run.
                            if (newDoc != null)
                            {
                                object closeNew = System.Type.Missing;
                                newDoc.Close(ref closeNew, ref closeNew, ref closeNew);
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(newDoc);
                            }
                            if (section != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(section);
                        }
                    }
                }
                else
                {
                    // 按标题级别拆分
                    var splitPoints = new System.Collections.Generic.List<SplitPart>();
                    // currentPart is the part still being extended, and partIndex counts the
                    // headings seen so far. Paragraphs that come before the first heading belong
                    // to no part and are left out of the output.
                    SplitPart currentPart = null;
                    int partIndex = 0;

                    foreach (Microsoft.Office.Interop.Word.Paragraph para in doc.Paragraphs)
                    {
                        bool isHeading = false;
                        string styleName = "";
                        // If reading a paragraph's style throws, the empty catch treats that
                        // paragraph as body text rather than stopping the split.
                        try
                        {
                            styleName = para.get_Style().NameLocal;
                            isHeading = styleName.Contains(headingStyle);
                        }
                        catch { }

                        if (isHeading)
                        {
                            // A new heading closes the open part. The open part is added only at
                            // this moment, so each heading produces exactly one entry in
                            // splitPoints.
                            if (currentPart != null)
                                splitPoints.Add(currentPart);
                            partIndex++;
                            // The heading text ends with a paragraph mark, which Trim removes. If
                            // nothing usable remains after cleaning, a numbered placeholder name
                            // is used instead.
                            string title = CleanFileName(para.Range.Text.Trim());
                            if (string.IsNullOrEmpty(title))
                                title = $"未命名{partIndex}";
                            currentPart = new SplitPart
                            {
                                Index = partIndex,
                                Title = title,
                                Start = para.Range.Start
                            };
                        }

                        // Every paragraph from the heading onward, including the heading itself,
                        // pushes End to its own end offset. A part therefore runs from its heading
                        // up to the paragraph just before the next heading.
                        if (currentPart != null)
                        {
                            try { currentPart.End = para.Range.End; } catch { }
                        }

                        // Each paragraph's COM reference is released as soon as it has been read,
                        // so references do not build up on long documents.
                        try { System.Runtime.InteropServices.Marshal.ReleaseComObject(para); } catch { }
                    }

                    // The last open part is never closed by a following heading, so it is added
                    // here.
                    if (currentPart != null) splitPoints.Add(currentPart);

                    if (splitPoints.Count == 0)
                    {
                        // When no heading matches, the whole document is saved as a single part.
                        // End is Content.End − 1, which stops just before the document's final
                        // paragraph mark.
                        splitPoints.Add(new SplitPart
                        {
                            Index = 1, Title = "全文",
                            Start = 0, End = doc.Content.End - 1
                        });
                    }

                    int totalParts = splitPoints.Count;
                    for (int i = 0; i < totalParts; i++)
                    {
                        Microsoft.Office.Interop.Word.Document newDoc = null;
                        try
                        {
                            var part = splitPoints[i];
                            Microsoft.Office.Interop.Word.Documents newDocs = wordApp.Documents;
                            missing = System.Type.Missing;
                            newDoc = newDocs.Add(missing, missing, missing, missing);

                            // Clamps the stored offsets to the source document. An end past
                            // Content.End is pulled back to Content.End − 1, and an end below the
                            // start collapses to an empty range at the start.
                            int startChar = part.Start;
                            int endChar = part.End;
                            if (startChar < 0) startChar = 0;
                            if (endChar > doc.Content.End) endChar = doc.Content.End - 1;
                            if (endChar < startChar) endChar = startChar;

                            object rangeStart = startChar;
                            object rangeEnd = endChar;
                            // The range is taken from the still-open source document using
                            // character offsets, then copied and pasted into a new document the
                            // same way section mode does it.
                            Microsoft.Office.Interop.Word.Range range = doc.Range(ref rangeStart, ref rangeEnd);
                            range.Copy();
                            newDoc.Content.Paste();

                            // i + 1 is used as the number because parts are stored in heading
                            // order, so it matches each part's Index.
                            string fileName = GetFileName(namingMode, i + 1, totalParts, part.Title, outDir);
                            object savePath = Path.Combine(outDir, fileName);
                            newDoc.SaveAs(savePath, missing, missing, missing, missing, missing,
                                missing, missing, missing, missing, missing, missing,
                                missing, missing, missing, missing);
                            fileCount++;
                        }
                        finally
                        {
                            if (newDoc != null)
                            {
                                object closeNew = System.Type.Missing;
                                newDoc.Close(ref closeNew, ref closeNew, ref closeNew);
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(newDoc);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The source is closed and Word is quit here whether or not any split step threw,
                // so the hidden Word instance does not stay running after a failure.
                if (doc != null)
                {
                    object closeDoc = System.Type.Missing;
                    doc.Close(ref closeDoc, ref closeDoc, ref closeDoc);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                }
                if (wordApp != null)
                {
                    object closeApp = System.Type.Missing;
                    wordApp.Quit(ref closeApp, ref closeApp, ref closeApp);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApp);
                }
            }

            return fileCount;
        }

        /// <summary>
        /// Builds a name from the naming code, the 1-based index, the total count and the title.
        /// Any name that already exists in outDir gets a suffix.
        /// </summary>
        private string GetFileName(int namingMode, int index, int total, string title, string outDir)
        {
            // The index is zero-padded to as many digits as the total has. With total 12, index 3
            // becomes "03". With total 9 it stays "3". With total 100 it becomes "003".
            string numStr = index.ToString("D" + total.ToString().Length);
            string safeTitle = CleanFileName(title);
            // Titles are cut to 50 characters to keep file names short.
            if (safeTitle.Length > 50) safeTitle = safeTitle.Substring(0, 50);

            string fileNameBase;
            switch (namingMode)
            {
                case 0:
                    fileNameBase = numStr;
                    break;
                case 2:
                    fileNameBase = safeTitle;
                    break;
                default:
                    fileNameBase = numStr + "_" + safeTitle;
                    break;
            }

            string fullPath = Path.Combine(outDir, fileNameBase + ".docx");
            int dupCount = 1;
            // Only files already on disk are checked. Each file is saved before the next name is
            // chosen, so names produced earlier in the same run are also seen.
            while (File.Exists(fullPath))
            {
                // Suffixes pile up rather than replacing each other. If "01_x" exists, the next
                // try is "01_x_1"; if that also exists, the next is "01_x_1_2".
                fileNameBase = fileNameBase + "_" + dupCount;
                fullPath = Path.Combine(outDir, fileNameBase + ".docx");
                dupCount++;
            }
            return fileNameBase + ".docx";
        }

        /// <summary>
        /// Returns the placeholder only for null or empty input. A name made entirely of invalid
        /// characters comes back as an empty string.
        /// </summary>
        private string CleanFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "未命名";
            string invalidChars = new string(Path.GetInvalidFileNameChars());
            // Builds one regex character class from every character the platform forbids in file
            // names. For example, "第一章: 概述?" becomes "第一章 概述".
            var regex = new Regex("[" + Regex.Escape(invalidChars) + "]");
            return regex.Replace(name, "").Trim();
        }

        /// <summary>
        /// Toggles the busy state. Browse buttons, radios and the execute button are enabled
        /// exactly when no run is in progress.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowse.Enabled = !loading;
            btnBrowseOutput.Enabled = !loading;
            btnExecute.Enabled = !loading;
            rbBySection.Enabled = !loading;
            rbByHeading.Enabled = !loading;
            // After a run, the heading combo is re-enabled only when heading mode is selected,
            // which keeps it consistent with the CheckedChanged handlers.
            cmbHeadingLevel.Enabled = !loading && rbByHeading.Checked;
            rbNameIndex.Enabled = !loading;
            rbNameIndexTitle.Enabled = !loading;
            rbNameTitle.Enabled = !loading;
            this.Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Holds one heading-delimited slice of the source document: its number, its cleaned title,
        /// and its start and end character offsets.
        /// </summary>
        private class SplitPart
        {
            public int Index { get; set; }
            public string Title { get; set; }
            /// <summary>
            /// Offsets default to 0, the lowest start the range clamp allows.
            /// </summary>
            public int Start { get; set; } = 0;
            /// <summary>
            /// End is overwritten by each paragraph that follows the heading, so it ends up at the
            /// end of that part's last paragraph.
            /// </summary>
            public int End { get; set; } = 0;
        }

        /// <summary>
        /// Disposes the components container when it exists, then lets the base class release the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container that Dispose releases, and sets font-based automatic
        /// scaling.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
        }

        private Label lblDesc;
        private Panel pnlFile;
        private Label lblFileCaption;
        private TextBox txtPath;
        private Button btnBrowse;
        private GroupBox gbMode;
        private RadioButton rbBySection;
        private RadioButton rbByHeading;
        private ComboBox cmbHeadingLevel;
        private GroupBox gbNaming;
        private RadioButton rbNameIndex;
        private RadioButton rbNameIndexTitle;
        private RadioButton rbNameTitle;
        private Panel pnlOutput;
        private Label lblOutputCaption;
        private TextBox txtOutput;
        private Button btnBrowseOutput;
        private Button btnExecute;
        private Label lblInfo;
        private Label lblStatus;
        private Label lblLoading;
        /// <summary>
        /// Stays null unless InitializeComponent runs. Dispose checks for null before disposing it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
