/*
 * Provides a Windows Forms panel that merges chosen .doc and .docx files from one folder into a
 * single Word document by driving Word through COM. Choosing a folder fills a checked list with
 * the folder's Word files and sets a default output path. The user then checks files, reorders
 * them and picks a mode. On execute, the checked paths, the output path and two options are read
 * on the UI thread. MergeDocuments then runs on a worker task, inserting each file in list order
 * into a new document and saving it. In keep-format mode each file is first copied to a temporary
 * folder and wrapped in continuous section breaks, so the code writes only to those copies and to
 * the output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace SeldaRen
{
    /// <summary>
    /// User control that builds its whole UI in code and keeps no state beyond its child controls.
    /// The checked list's items and check marks, the option controls and the output text box are
    /// read directly when a merge starts.
    /// </summary>
    public class UcWordMergeDocuments : UserControl
    {
        private Label lblDesc;
        private Panel pnlSource;
        private Label lblSourceCaption;
        private TextBox txtSource;
        private Button btnBrowseSource;
        private Label lblFileList;
        /// <summary>
        /// Items are full file paths stored as strings, in merge order, and a check mark means the
        /// file is included. The path string is both the display text and the value later passed to
        /// Word.
        /// </summary>
        private CheckedListBox chkListFiles;
        private Button btnSelectAll;
        private Button btnSelectNone;
        private Button btnMoveUp;
        private Button btnMoveDown;
        private GroupBox gbMode;
        /// <summary>
        /// When checked, each file goes through a temporary copy wrapped in section breaks. The
        /// code never reads rbUnifyStyle.Checked, so unify mode simply means this button is
        /// unchecked.
        /// </summary>
        private RadioButton rbKeepFormat;
        private RadioButton rbUnifyStyle;
        /// <summary>
        /// When checked, a page break goes between documents, never after the last one.
        /// </summary>
        private CheckBox chkPageBreak;
        private Panel pnlOutput;
        private Label lblOutputCaption;
        private TextBox txtOutput;
        private Button btnBrowseOutput;
        private Button btnExecute;
        private Label lblInfo;
        private Label lblStatus;
        /// <summary>
        /// Visible only while a merge runs; SetLoadingState toggles it.
        /// </summary>
        private Label lblLoading;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// All controls are created and wired in BuildLayout, so nothing else has to run before the
        /// control is shown.
        /// </summary>
        public UcWordMergeDocuments()
        {
            BuildLayout();
        }

        /// <summary>
        /// Creates controls top to bottom, each Top derived from the Bottom of the control above,
        /// so moving or resizing one shifts everything after it. For example, lblDesc ends at 18 +
        /// 44 = 62, so pnlSource starts at 72. Children of pnlSource and pnlOutput use coordinates
        /// relative to their panel, which is why both panels repeat the same Left and Top values.
        /// </summary>
        private void BuildLayout()
        {
            this.BackColor = Color.White;
            this.Dock = DockStyle.Fill;

            int leftMargin = 24;
            int panelWidth = 700;

            lblDesc = new Label
            {
                Left = leftMargin,
                Top = 18,
                Width = panelWidth,
                Height = 44,
                Font = new Font("Microsoft YaHei", 9.5f),
                ForeColor = Color.FromArgb(90, 90, 90),
                Text = "📄 将文件夹中的多个 Word 文档按顺序排列合并为一个文件\r\n" +
                       "原生合并格式会乱，本工具通过分节符隔离保留各文档页面设置。"
            };
            Controls.Add(lblDesc);

            // ---- Source folder ----
            pnlSource = new Panel
            {
                Left = leftMargin,
                Top = lblDesc.Bottom + 10,
                Width = panelWidth,
                Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblSourceCaption = new Label
            {
                Left = 12,
                Top = 16,
                Width = 72,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "源文件夹：",
                TextAlign = ContentAlignment.MiddleLeft
            };

            txtSource = new TextBox
            {
                Left = 86,
                Top = 14,
                Width = 460,
                Height = 26,
                Font = new Font("Microsoft YaHei", 9f),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                ReadOnly = true
            };

            btnBrowseSource = new Button
            {
                Left = 558,
                Top = 13,
                Width = 120,
                Height = 28,
                Text = "📂 选择文件夹...",
                Font = new Font("Microsoft YaHei", 9f),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowseSource.FlatAppearance.BorderSize = 0;
            btnBrowseSource.Click += BtnBrowseSource_Click;

            pnlSource.Controls.AddRange(new Control[] { lblSourceCaption, txtSource, btnBrowseSource });
            Controls.Add(pnlSource);

            // ---- File list ----
            lblFileList = new Label
            {
                Left = leftMargin,
                Top = pnlSource.Bottom + 8,
                Width = panelWidth,
                Height = 22,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = "合并顺序（勾选要合并的文件，可上下调整顺序）："
            };
            Controls.Add(lblFileList);

            chkListFiles = new CheckedListBox
            {
                Left = leftMargin,
                Top = lblFileList.Bottom + 2,
                Width = panelWidth,
                Height = 130,
                Font = new Font("Microsoft YaHei", 9f),
                CheckOnClick = true,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            Controls.Add(chkListFiles);

            btnSelectAll = new Button
            {
                Left = leftMargin,
                Top = chkListFiles.Bottom + 4,
                Width = 80,
                Height = 26,
                Text = "全选",
                Font = new Font("Microsoft YaHei", 9f),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(240, 240, 240),
                Cursor = Cursors.Hand
            };
            // Select-all and select-none change only the check marks; the order and the current
            // selection stay as they are.
            btnSelectAll.Click += (s, e) => {
                for (int i = 0; i < chkListFiles.Items.Count; i++) chkListFiles.SetItemChecked(i, true);
            };

            btnSelectNone = new Button
            {
                Left = leftMargin + 90,
                Top = chkListFiles.Bottom + 4,
                Width = 80,
                Height = 26,
                Text = "全不选",
                Font = new Font("Microsoft YaHei", 9f),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(240, 240, 240),
                Cursor = Cursors.Hand
            };
            btnSelectNone.Click += (s, e) => {
                for (int i = 0; i < chkListFiles.Items.Count; i++) chkListFiles.SetItemChecked(i, false);
            };

            btnMoveUp = new Button
            {
                Left = leftMargin + 190,
                Top = chkListFiles.Bottom + 4,
                Width = 80,
                Height = 26,
                Text = "↑ 上移",
                Font = new Font("Microsoft YaHei", 9f),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(240, 240, 240),
                Cursor = Cursors.Hand
            };
            btnMoveUp.Click += BtnMoveUp_Click;

            btnMoveDown = new Button
            {
                Left = leftMargin + 280,
                Top = chkListFiles.Bottom + 4,
                Width = 80,
                Height = 26,
                Text = "↓ 下移",
                Font = new Font("Microsoft YaHei", 9f),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(240, 240, 240),
                Cursor = Cursors.Hand
            };
            btnMoveDown.Click += BtnMoveDown_Click;

            Controls.AddRange(new Control[] { btnSelectAll, btnSelectNone, btnMoveUp, btnMoveDown });

            // ---- Merge mode ----
            int modeY = btnMoveDown.Bottom + 8;

            // Both radio buttons sit in one group box, which makes them mutually exclusive.
            // rbKeepFormat starts checked, so keep-format mode is the default.
            gbMode = new GroupBox
            {
                Left = leftMargin,
                Top = modeY,
                Width = panelWidth,
                Height = 90,
                Text = "  合并模式  ",
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(50, 50, 50)
            };

            rbKeepFormat = new RadioButton
            {
                Left = 15,
                Top = 26,
                Width = 280,
                Height = 24,
                Text = "📐 尽量保留各文档页面设置（推荐）",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true,
                Cursor = Cursors.Hand
            };

            rbUnifyStyle = new RadioButton
            {
                Left = 15,
                Top = 54,
                Width = 400,
                Height = 24,
                Text = "📄 统一为目标文档样式（简单拼接，格式统一）",
                Font = new Font("Microsoft YaHei", 9.5f),
                Cursor = Cursors.Hand
            };

            gbMode.Controls.AddRange(new Control[] { rbKeepFormat, rbUnifyStyle });
            Controls.Add(gbMode);

            // ---- Page break option ----
            chkPageBreak = new CheckBox
            {
                Left = leftMargin,
                Top = gbMode.Bottom + 8,
                Width = 300,
                Height = 24,
                Text = "☑ 每个文档之间插入分页符",
                Font = new Font("Microsoft YaHei", 9.5f),
                Checked = true,
                Cursor = Cursors.Hand
            };
            Controls.Add(chkPageBreak);

            // ---- Output save ----
            pnlOutput = new Panel
            {
                Left = leftMargin,
                Top = chkPageBreak.Bottom + 8,
                Width = panelWidth,
                Height = 52,
                BackColor = Color.FromArgb(248, 248, 248)
            };

            lblOutputCaption = new Label
            {
                Left = 12,
                Top = 16,
                Width = 72,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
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
                Font = new Font("Microsoft YaHei", 9f),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White
            };

            btnBrowseOutput = new Button
            {
                Left = 558,
                Top = 13,
                Width = 120,
                Height = 28,
                Text = "📁 选择位置...",
                Font = new Font("Microsoft YaHei", 9f),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            btnBrowseOutput.FlatAppearance.BorderSize = 0;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;

            pnlOutput.Controls.AddRange(new Control[] { lblOutputCaption, txtOutput, btnBrowseOutput });
            Controls.Add(pnlOutput);

            // ---- Execute ----
            btnExecute = new Button
            {
                Left = (panelWidth + leftMargin * 2 - 220) / 2,
                Top = pnlOutput.Bottom + 14,
                Width = 220,
                Height = 44,
                Text = "🚀 开始合并文档",
                Font = new Font("Microsoft YaHei", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 124, 65),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            // The Left set above centres the button in the content width: (700 + 2 × 24 − 220) / 2
            // = 264.
            btnExecute.FlatAppearance.BorderSize = 0;
            btnExecute.Click += BtnExecute_Click;
            Controls.Add(btnExecute);

            // ---- Info ----
            lblInfo = new Label
            {
                Left = leftMargin,
                Top = btnExecute.Bottom + 10,
                Width = panelWidth,
                Height = 24,
                Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(102, 102, 102),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "选择文件夹后，勾选要合并的文件"
            };
            Controls.Add(lblInfo);

            lblLoading = new Label
            {
                Left = leftMargin,
                Top = lblInfo.Bottom + 4,
                Width = panelWidth,
                Height = 20,
                Font = new Font("Microsoft YaHei", 9f),
                ForeColor = Color.FromArgb(220, 80, 60),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "⏳ 正在合并，请稍候...",
                Visible = false
            };
            Controls.Add(lblLoading);

            // Holds the last result path or error message after a merge; it starts as the idle
            // text.
            lblStatus = new Label
            {
                Left = leftMargin,
                Top = lblLoading.Bottom + 4,
                Width = panelWidth,
                Height = 20,
                Font = new Font("Microsoft YaHei", 8.5f),
                ForeColor = Color.FromArgb(150, 150, 150),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "就绪"
            };
            Controls.Add(lblStatus);
        }

        /// <summary>
        /// Opens the folder picker at the current source folder if it still exists, otherwise at
        /// the dialog's default. Cancel changes nothing. On OK the list is rebuilt from scratch, so
        /// earlier check marks and custom ordering are lost.
        /// </summary>
        private void BtnBrowseSource_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = "选择包含 Word 文件的文件夹";
                if (!string.IsNullOrEmpty(txtSource.Text) && Directory.Exists(txtSource.Text))
                    dlg.SelectedPath = txtSource.Text;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    txtSource.Text = dlg.SelectedPath;
                    LoadFileList(dlg.SelectedPath);
                    // Picking a source folder always resets the output path into that folder,
                    // replacing any output chosen before. A result of an earlier merge there is
                    // the output, not a source, so it leaves the list.
                    txtOutput.Text = Path.Combine(dlg.SelectedPath, "合并结果.docx");
                    chkListFiles.Items.Remove(txtOutput.Text);
                    // The count is taken after the output file was removed from the list, so it
                    // reports only files that are candidates to merge.
                    lblInfo.Text = string.Format("✅ 已加载 {0} 个 Word 文件，请勾选要合并的", chkListFiles.Items.Count);
                    lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                }
            }
        }

        /// <summary>
        /// Clears and refills the list, discarding previous checks and ordering. Directory.GetFiles
        /// without a search option looks only at the folder itself, not its subfolders.
        /// </summary>
        private void LoadFileList(string folder)
        {
            chkListFiles.Items.Clear();
            List<string> files = new List<string>();
            // The "*.doc*" pattern also matches other extensions that start with .doc, and the
            // extension check keeps only .doc and .docx. ToLower makes that check
            // case-insensitive. Word's hidden owner file of an open document ("~$" name) is
            // no document and is left out.
            foreach (string f in Directory.GetFiles(folder, "*.doc*"))
            {
                string ext = Path.GetExtension(f).ToLower();
                if ((ext == ".doc" || ext == ".docx") && !Path.GetFileName(f).StartsWith("~$")) files.Add(f);
            }
            // Sorts full paths as strings. Since they share one folder, this orders by file name,
            // not by number: "10.docx" comes before "2.docx". Every file starts checked.
            files.Sort();
            foreach (string f in files) chkListFiles.Items.Add(f, true);
        }

        /// <summary>
        /// Suggests the default output name and offers only .docx. Cancel keeps the current path,
        /// and the source list is not touched.
        /// </summary>
        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Word 文档 (*.docx)|*.docx";
                dlg.Title = "选择合并后的保存位置";
                dlg.FileName = "合并结果.docx";
                if (dlg.ShowDialog() == DialogResult.OK) txtOutput.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Moves the selected item one place up and keeps its check mark, because an item
        /// reinserted into a CheckedListBox starts unchecked. The selection follows the item, so
        /// repeated clicks keep moving it. For example, A, B, C with B selected becomes B, A, C
        /// with index 0 selected. Nothing happens for the top item or when there is no selection
        /// (index -1).
        /// </summary>
        private void BtnMoveUp_Click(object sender, EventArgs e)
        {
            int idx = chkListFiles.SelectedIndex;
            if (idx > 0)
            {
                object item = chkListFiles.Items[idx];
                bool check = chkListFiles.GetItemChecked(idx);
                chkListFiles.Items.RemoveAt(idx);
                chkListFiles.Items.Insert(idx - 1, item);
                chkListFiles.SetItemChecked(idx - 1, check);
                chkListFiles.SelectedIndex = idx - 1;
            }
        }

        /// <summary>
        /// Mirror of BtnMoveUp_Click. The bound Count - 1 leaves the last item in place, and idx
        /// &gt;= 0 ignores the no-selection case.
        /// </summary>
        private void BtnMoveDown_Click(object sender, EventArgs e)
        {
            int idx = chkListFiles.SelectedIndex;
            if (idx >= 0 && idx < chkListFiles.Items.Count - 1)
            {
                object item = chkListFiles.Items[idx];
                bool check = chkListFiles.GetItemChecked(idx);
                chkListFiles.Items.RemoveAt(idx);
                chkListFiles.Items.Insert(idx + 1, item);
                chkListFiles.SetItemChecked(idx + 1, check);
                chkListFiles.SelectedIndex = idx + 1;
            }
        }

        /// <summary>
        /// Declared async void so the UI stays responsive while Word works. An exception thrown
        /// inside the task is rethrown at the await and handled by the catch below. Both checks
        /// return early, before any UI state changes.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            if (chkListFiles.CheckedItems.Count == 0)
            {
                MessageBox.Show("请至少勾选一个 Word 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                MessageBox.Show("请选择合并后的保存位置！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // CheckedItems yields items in list order, so the order the user sees is the merge
            // order.
            List<string> selectedFiles = new List<string>();
            foreach (object item in chkListFiles.CheckedItems)
                selectedFiles.Add(item.ToString());

            // All inputs are read here on the UI thread, and the worker gets only these copies,
            // because WinForms controls must not be touched from another thread.
            string outputPath = txtOutput.Text;
            bool keepFormat = rbKeepFormat.Checked;
            bool insertPageBreak = chkPageBreak.Checked;

            // Locks the inputs before the task starts so the list and options can't change
            // mid-merge. The finally block unlocks them on both success and failure.
            SetLoadingState(true);
            lblInfo.Text = "⏳ 正在合并文档...";
            lblInfo.ForeColor = Color.FromArgb(220, 80, 60);

            // Assigned inside the task and read after the await, which resumes on the UI thread
            // once the task has finished, so the value is set by then.
            int mergedCount = 0;
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    mergedCount = MergeDocuments(selectedFiles, outputPath, keepFormat, insertPageBreak);
                });

                lblInfo.Text = string.Format("✅ 完成！共合并了 {0} 个文档", mergedCount);
                lblInfo.ForeColor = Color.FromArgb(16, 124, 65);
                lblStatus.Text = "合并完成 → " + outputPath;

                MessageBox.Show(string.Format("🎉 合并完成！\n\n共合并 {0} 个文档\n保存位置：{1}",
                    mergedCount, outputPath), "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                lblInfo.Text = "❌ 合并失败";
                lblInfo.ForeColor = Color.FromArgb(220, 80, 60);
                lblStatus.Text = "错误：" + ex.Message;
                MessageBox.Show("合并失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SetLoadingState(false);
            }
        }

        /// <summary>
        /// Returns the number of files inserted. When it returns at all this equals files.Count,
        /// since any failure throws instead. The temporary folder gets a random 8-hex-digit suffix
        /// so repeated runs don't share it, and the outer finally removes it whatever happens.
        /// </summary>
        private int MergeDocuments(List<string> files, string outputPath, bool keepFormat, bool insertPageBreak)
        {
            int count = 0;
            string tempDir = Path.Combine(Path.GetTempPath(), "ExcleTools_Merge_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(tempDir);

            try
            {
                Word.Application wordApp = null;
                Word.Document masterDoc = null;
                // The COM type from this CLSID is created and cast to Word.Application. If
                // creation fails, the exception reaches the catch in BtnExecute_Click.
                Type wordType = Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046"));

                try
                {
                    wordApp = (Word.Application)Activator.CreateInstance(wordType);
                    // Word runs hidden with alerts turned off so that no dialog waits for input
                    // during the merge.
                    wordApp.Visible = false;
                    wordApp.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;

                    Word.Documents docs = wordApp.Documents;
                    // This blank document receives every inserted file and is saved to outputPath
                    // only at the end.
                    masterDoc = docs.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    for (int i = 0; i < files.Count; i++)
                    {
                        string filePath = files[i];
                        string docToInsert = filePath;

                        // Only the copy is opened and edited, so the original file is left as it
                        // was. The copy keeps the original file name, which is unique within one
                        // source folder.
                        if (keepFormat)
                        {
                            string tempCopy = Path.Combine(tempDir, Path.GetFileName(filePath));
                            File.Copy(filePath, tempCopy);

                            Word.Document tempDoc = null;
                            try
                            {
                                Word.Documents dcs = wordApp.Documents;
                                object tempPath = tempCopy;
                                tempDoc = dcs.Open(ref tempPath,
                                    Type.Missing, Type.Missing, Type.Missing,
                                    Type.Missing, Type.Missing, Type.Missing,
                                    Type.Missing, Type.Missing, Type.Missing,
                                    Type.Missing, Type.Missing, Type.Missing,
                                    Type.Missing, Type.Missing, Type.Missing);

                                // A continuous section break at position 0 gives the inserted
                                // content its own section from its first character.
                                Word.Range tempRange = tempDoc.Range(0, 0);
                                tempRange.InsertBreak(Word.WdBreakType.wdSectionBreakContinuous);
                                Marshal.ReleaseComObject(tempRange);

                                // Content ends with the final paragraph mark, so End - 1 places
                                // the second break just before it; for example, End 120 gives
                                // position 119. The clamp keeps the position at 0 when End is 0.
                                int endPos = tempDoc.Content.End - 1;
                                if (endPos < 0) endPos = 0;
                                Word.Range endRange = tempDoc.Range(endPos, endPos);
                                endRange.InsertBreak(Word.WdBreakType.wdSectionBreakContinuous);
                                Marshal.ReleaseComObject(endRange);

                                // Saves the breaks into the copy. The finally block closes the
                                // copy before InsertFile reads that file.
                                tempDoc.Save();
                            }
                            finally
                            {
                                if (tempDoc != null)
                                {
                                    ((Word._Document)tempDoc).Close(Type.Missing, Type.Missing, Type.Missing);
                                    Marshal.ReleaseComObject(tempDoc);
                                }
                            }
                            docToInsert = tempCopy;
                        }

                        // Inserts the whole chosen file, either the prepared copy or the original,
                        // at the application's current selection.
                        wordApp.Selection.InsertFile(docToInsert, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                        // The test i < files.Count - 1 skips the break after the last file; with 3
                        // files, breaks follow files 0 and 1 only.
                        if (insertPageBreak && i < files.Count - 1)
                        {
                            wordApp.Selection.InsertBreak(Word.WdBreakType.wdPageBreak);
                        }

                        // Counted only after the insert succeeded.
                        count++;
                    }

                    // Saved only after every file is in, so a failure earlier in the loop writes
                    // no output file.
                    object outPath = outputPath;
                    ((Word._Document)masterDoc).SaveAs(ref outPath,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing);
                }
                finally
                {
                    // Closes the master document before quitting Word, releasing each COM object
                    // after use, whether the merge succeeded or threw.
                    if (masterDoc != null)
                    {
                        ((Word._Document)masterDoc).Close(Type.Missing, Type.Missing, Type.Missing);
                        Marshal.ReleaseComObject(masterDoc);
                    }
                    if (wordApp != null)
                    {
                        ((Word._Application)wordApp).Quit(Type.Missing, Type.Missing, Type.Missing);
                        Marshal.ReleaseComObject(wordApp);
                    }
                }
            }
            finally
            {
                // A failure to delete the temporary folder is swallowed, so it can neither replace
                // the merge's own exception nor turn a finished merge into an error.
                try { Directory.Delete(tempDir, true); } catch { }
            }

            return count;
        }

        /// <summary>
        /// Switches between busy and idle UI. True shows the loading label, disables the buttons,
        /// the list and the option controls, and sets the wait cursor; false reverses each of
        /// these.
        /// </summary>
        private void SetLoadingState(bool loading)
        {
            lblLoading.Visible = loading;
            btnBrowseSource.Enabled = !loading;
            btnBrowseOutput.Enabled = !loading;
            btnExecute.Enabled = !loading;
            btnSelectAll.Enabled = !loading;
            btnSelectNone.Enabled = !loading;
            btnMoveUp.Enabled = !loading;
            btnMoveDown.Enabled = !loading;
            chkListFiles.Enabled = !loading;
            rbKeepFormat.Enabled = !loading;
            rbUnifyStyle.Enabled = !loading;
            chkPageBreak.Enabled = !loading;
            Cursor = loading ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Disposes components when it is set, then lets the base class dispose the control and its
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
    }
}
