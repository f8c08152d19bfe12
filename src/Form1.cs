/*
 * Builds the main tool window: a tree of tools on the left, a host panel on the right, and a
 * status bar at the bottom showing the current tool and the trial or licence state. Selecting a
 * tree node runs the licence gate in treeView1_AfterSelect. It may charge one trial use through
 * LicenseHelper, then hands the node's text to LoadTool. LoadTool clears the right panel and adds
 * a fresh user control chosen by that text. The constructor also owner-draws the tree, and
 * OnHandleCreated colours the title bar through DWM. The constructor must call InitializeComponent
 * before anything else, since every later step reads or overwrites designer-created controls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SeldaRen
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// PreserveSig keeps failures as a returned HRESULT instead of an exception, and no caller
        /// checks it. On a Windows build that rejects these attributes, the title bar simply keeps
        /// its default look.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// Attribute IDs passed as the second argument of DwmSetWindowAttribute. The value for each
        /// is an int in COLORREF layout, built by SetCaptionColor and SetCaptionTextColor.
        /// </summary>
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        /// <summary>
        /// Runs once per window, in this order: designer setup, window style, title text, tree
        /// drawing, the initial selection, then the home panel and usage label.
        /// </summary>
        public Form1()
        {
            // Must come first. The next lines overwrite designer values, such as the FixedSingle
            // border being replaced by a resizable one, and everything below dereferences
            // designer-created controls.
            InitializeComponent();

            // 样式：可调整大小窗口
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new System.Drawing.Size(1000, 650);
            this.ControlBox = true;
            this.ShowIcon = true;

            // 显示版本号
            var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.Text = $"河狸工具箱 v{v.Major}.{v.Minor}.{v.Build}";

            // 设置TreeView自定义绘制
            treeView1.DrawMode = TreeViewDrawMode.OwnerDrawText;
            // With OwnerDrawText the tree still draws its lines, expanders and icons, and this
            // handler only draws the text area given by e.Bounds. Nodes that are neither selected
            // nor hot fall back to the system text drawing.
            treeView1.DrawNode += (s, e) =>
            {
                // Selected wins over Hot because it is tested first. A node that is both selected
                // and under the mouse keeps the green selected look.
                if (e.State.HasFlag(TreeNodeStates.Selected))
                {
                    e.Graphics.FillRectangle(new System.Drawing.SolidBrush(
                        System.Drawing.Color.FromArgb(214, 240, 225)), e.Bounds);
                    TextRenderer.DrawText(e.Graphics, e.Node.Text,
                        e.Node.TreeView.Font, e.Bounds, System.Drawing.Color.FromArgb(16, 124, 65),
                        TextFormatFlags.VerticalCenter);
                }
                else if (e.State.HasFlag(TreeNodeStates.Hot))
                {
                    e.Graphics.FillRectangle(new System.Drawing.SolidBrush(
                        System.Drawing.Color.FromArgb(240, 248, 243)), e.Bounds);
                    TextRenderer.DrawText(e.Graphics, e.Node.Text,
                        e.Node.TreeView.Font, e.Bounds, System.Drawing.Color.FromArgb(50, 50, 50),
                        TextFormatFlags.VerticalCenter);
                }
                else
                {
                    // Lets the TreeView draw this node's text itself, so only the two highlighted
                    // states use custom colours.
                    e.DrawDefault = true;
                }
            };

            // Guards against an empty tree before indexing Nodes[0]. LoadHome runs afterwards and
            // clears panelRight, so the home page is what ends up shown at start.
            if (treeView1.Nodes.Count > 0)
                treeView1.SelectedNode = treeView1.Nodes[0];
            LoadHome();
            // Fills the bottom-left label before any click, so the trial count or licensed state
            // is visible right away.
            UpdateUsageLabel();
        }

        /// <summary>
        /// Runs after the window is first displayed. It forces a normal 1200×800 window centred on
        /// the screen, whatever state or size was applied earlier.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.WindowState = FormWindowState.Normal;
            this.Size = new System.Drawing.Size(1200, 800);
            this.CenterToScreen();
        }

        // 标题栏颜色
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // -1 is 0xFFFFFFFF, which DWM reads as the system default colour. Both attributes are
            // reset this way before the two setters below apply the custom green caption and white
            // caption text.
            int color = -1;
            DwmSetWindowAttribute(this.Handle, DWMWA_CAPTION_COLOR, ref color, sizeof(int));
            DwmSetWindowAttribute(this.Handle, DWMWA_TEXT_COLOR, ref color, sizeof(int));
            SetCaptionColor(System.Drawing.Color.FromArgb(33, 114, 69));
            SetCaptionTextColor(System.Drawing.Color.White);
        }

        private void SetCaptionColor(System.Drawing.Color color)
        {
            // Packs the colour as 0x00BBGGRR and drops alpha. For the caption green (R=33, G=114,
            // B=69) this gives 0x00457221 (4551201). The shifts bind tighter than |, so no extra
            // parentheses are needed.
            int c = (color.B << 16 | color.G << 8 | color.R);
            DwmSetWindowAttribute(this.Handle, DWMWA_CAPTION_COLOR, ref c, sizeof(int));
        }

        private void SetCaptionTextColor(System.Drawing.Color color)
        {
            // Same byte layout as SetCaptionColor. White (255,255,255) packs to 0x00FFFFFF.
            int c = (color.B << 16 | color.G << 8 | color.R);
            DwmSetWindowAttribute(this.Handle, DWMWA_TEXT_COLOR, ref c, sizeof(int));
        }

        /// <summary>
        /// Counts only two levels. A group is a root node that has children, and a tool is a child
        /// with no children of its own. With the designer tree this gives 6 groups and 54 tools.
        /// </summary>
        public string ToolSummaryText
        {
            get
            {
                int group = 0, tool = 0;
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // A root with no children is neither counted as a group nor as a tool, because
                    // the inner loop has nothing to visit.
                    if (node.Nodes.Count > 0) group++;
                    foreach (TreeNode child in node.Nodes)
                    {
                        if (child.Nodes.Count == 0) tool++;
                    }
                }
                return $"河狸工具箱，共 {tool} 个工具，覆盖 {group} 大模块";
            }
        }

        /// <summary>
        /// Replaces whatever tool is showing with a new UcHome filling the right panel, then resets
        /// the status text through CountTools.
        /// </summary>
        private void LoadHome()
        {
            panelRight.Controls.Clear();
            UcHome home = new UcHome();
            home.Dock = DockStyle.Fill;
            panelRight.Controls.Add(home);
            CountTools();
        }

        /// <summary>
        /// Licensed users go straight to the tool. Otherwise the remaining count decides the
        /// outcome: zero shows a red block instead of the tool, and anything else charges at most
        /// one use per distinct node text during this run and then loads the tool.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (LicenseHelper.IsLicensed())
            {
                UpdateUsageLabel();
                LoadTool(e.Node.Text);
                return;
            }

            // The check is for exactly 0. A licensed install is caught by IsLicensed above, and
            // UpdateUsageLabel treats a negative count as licensed.
            int remaining = LicenseHelper.GetRemainingCount();
            if (remaining == 0)
            {
                lblUsage.Text = "⚠ 试用已结束，请点击「授权信息」激活";
                lblUsage.ForeColor = System.Drawing.Color.Red;
                lblUsage.Font = new System.Drawing.Font(lblUsage.Font, System.Drawing.FontStyle.Bold);
                // The panel is emptied and a full-size label is put in its place, so no tool
                // control stays usable once the trial count reaches zero.
                panelRight.Controls.Clear();
                var block = new Label
                {
                    Text = "试用次数已用完 \n\n请点击右下角「授权信息」激活软件",
                    Font = new System.Drawing.Font("微软雅黑", 14, System.Drawing.FontStyle.Bold),
                    ForeColor = System.Drawing.Color.Red,
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                    Dock = DockStyle.Fill
                };
                panelRight.Controls.Add(block);
            }
            else
            {
                // 记录这次点击，只记录第一次（同一工具名已存在则跳过）
                if (!_usedTools.Contains(e.Node.Text))
                {
                    // Charged only the first time a given node text is clicked in this run,
                    // because _usedTools lives on the form instance. Reselecting the same tool is
                    // free, and a restart charges again. Group nodes go through the same check, so
                    // the first click on a group also calls TryUse.
                    LicenseHelper.TryUse(); // 增加计数
                    _usedTools.Add(e.Node.Text);
                }
                UpdateUsageLabel();
                LoadTool(e.Node.Text);
            }
        }

        // 记录本次运行中已计过次数的工具
        private HashSet<string> _usedTools = new HashSet<string>();

        /// <summary>
        /// Dispatches purely on the node's display text. Each call clears panelRight and creates a
        /// new instance of the chosen control, so a tool's state is not kept when the user switches
        /// away and back.
        /// </summary>
        private void LoadTool(string toolName)
        {
            panelRight.Controls.Clear();
            // Case labels must match the tree node Text exactly, including the "Excle" spelling,
            // full-width brackets and the "编码 & 时间戳" spacing. A renamed node no longer matches,
            // falls through to default, and shows the home page.
            switch (toolName)
            {
                // No tree node has this text, so the home page is reached here only when a caller
                // passes "主页"; tree clicks on group nodes reach it through default.
                case "主页":
                    LoadHome(); break;
                case "一键去掉空白行":
                    var rb = new UcRemoveBlankRows();
                    rb.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(rb);
                    lblStatus.Text = "一键去掉空白行"; break;
                case "去重工具":
                    var ur = new UcRemoveDuplicates();
                    ur.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ur);
                    lblStatus.Text = "去重工具"; break;
                case "空值处理":
                    var uc = new UcHandleEmptyValues();
                    uc.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(uc);
                    lblStatus.Text = "空值处理"; break;
                case "合并Excle表格":
                    var ucMerge = new UcMergeFiles();
                    ucMerge.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucMerge);
                    lblStatus.Text = "合并Excle表格"; break;
                case "拆分Excle表格":
                    var ucSplit = new UcSplitFile();
                    ucSplit.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucSplit);
                    lblStatus.Text = "拆分Excle表格"; break;
                case "清除首尾空格":
                    var ucTrim = new UcTrimSpaces();
                    ucTrim.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucTrim);
                    lblStatus.Text = "清除首尾空格"; break;
                case "删除不可见字符":
                    var ucClean = new UcRemoveInvisibleChars();
                    ucClean.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucClean);
                    lblStatus.Text = "删除不可见字符"; break;
                case "日期统一格式化":
                    var ucDate = new UcNormalizeDate();
                    ucDate.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucDate);
                    lblStatus.Text = "日期统一格式化"; break;
                // This case leaves lblStatus unchanged, so the status bar keeps the text from the
                // previously shown tool or the home page.
                case "数字与文本互转":
                    var ucConvert = new UcConvertNumberText();
                    ucConvert.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucConvert);
                    break;
                case "清除多余空格":
                    var ucSpaces = new UcCleanExtraSpaces();
                    ucSpaces.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucSpaces);
                    lblStatus.Text = "清除多余空格"; break;
                case "批量导出工作表":
                    var ucExport = new UcExportSheets();
                    ucExport.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucExport);
                    lblStatus.Text = "批量导出工作表"; break;
                case "保留删除指定列":
                    var ucCols = new UcSelectColumns();
                    ucCols.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucCols);
                    lblStatus.Text = "保留删除指定列"; break;
                case "数据巡检":
                    var ucInsp = new UcDataInspection();
                    ucInsp.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucInsp);
                    lblStatus.Text = "数据巡检"; break;
                case "提取图片":
                    var ucEi = new UcExtractImages();
                    ucEi.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucEi);
                    lblStatus.Text = "提取图片"; break;
                case "URL转图片":
                    var ucUrl = new UcUrlToImages();
                    ucUrl.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucUrl);
                    lblStatus.Text = "URL转图片"; break;
                case "两个表对比":
                    var ucCompare = new UcCompareTables();
                    ucCompare.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucCompare);
                    lblStatus.Text = "两个表对比"; break;
                case "批量替换（跨文件）":
                    var ucReplace = new UcBatchReplace();
                    ucReplace.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucReplace);
                    lblStatus.Text = "批量替换（跨文件）"; break;
                case "删除空段落/多余空行":
                    var ucWR = new UcWordRemoveEmptyParagraphs();
                    ucWR.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWR);
                    lblStatus.Text = "删除空段落/多余空行"; break;
                case "批量提取图片":
                    var ucWI = new UcWordExtractImages();
                    ucWI.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWI);
                    lblStatus.Text = "批量提取图片"; break;
                case "清除修订痕迹和批注":
                    var ucWA = new UcWordAcceptRevisions();
                    ucWA.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWA);
                    lblStatus.Text = "清除修订痕迹和批注"; break;
                case "清除超链接(保留文字)":
                    var ucWH = new UcWordRemoveHyperlinks();
                    ucWH.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWH);
                    lblStatus.Text = "清除超链接(保留文字)"; break;
                case "清除页眉页脚和水印":
                    var ucWHF = new UcWordRemoveHeadersFooters();
                    ucWHF.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWHF);
                    lblStatus.Text = "清除页眉页脚和水印"; break;
                case "批量统一图片大小":
                    var ucWImg = new UcWordResizeImages();
                    ucWImg.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWImg);
                    lblStatus.Text = "批量统一图片大小"; break;
                case "合并Word文档":
                    var ucWM = new UcWordMergeDocuments();
                    ucWM.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWM);
                    lblStatus.Text = "合并Word文档"; break;
                case "拆分Word文档":
                    var ucWSp = new UcWordSplitDocument();
                    ucWSp.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWSp);
                    lblStatus.Text = "拆分Word文档"; break;
                case "Word转干净HTML":
                    var ucWH2 = new UcWordToHtml();
                    ucWH2.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWH2);
                    lblStatus.Text = "Word转干净HTML"; break;
                case "Word表格提取到Excel":
                    var ucWT = new UcWordExtractTablesToExcel();
                    ucWT.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWT);
                    lblStatus.Text = "Word表格提取到Excel"; break;
                case "Word批量转Markdown/txt":
                    var ucWMd = new UcWordToMarkdown();
                    ucWMd.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWMd);
                    lblStatus.Text = "Word批量转Markdown/txt"; break;
                case "Word批量转PDF":
                    var ucWPdf = new UcWordToPdf();
                    ucWPdf.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucWPdf);
                    lblStatus.Text = "Word批量转PDF"; break;
                case "合并PDF":
                    var ucPdfMerge = new UcPdfMerge();
                    ucPdfMerge.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucPdfMerge);
                    lblStatus.Text = "合并PDF"; break;
                // This and several later cases add the control without setting Dock. Their
                // position and size come from the control's own settings rather than from filling
                // panelRight.
                case "拆分PDF":
                    var ucPdfSplit = new UcPdfSplit();
                    panelRight.Controls.Add(ucPdfSplit);
                    lblStatus.Text = "拆分PDF"; break;
                case "PDF转图片":
                    var ucPdfToImg = new UcPdfToImage();
                    panelRight.Controls.Add(ucPdfToImg);
                    lblStatus.Text = "PDF转图片"; break;
                case "PDF加水印":
                    var ucPdfWm = new UcPdfWatermark();
                    panelRight.Controls.Add(ucPdfWm);
                    lblStatus.Text = "PDF加水印"; break;
                case "PDF加密解密":
                    var ucPdfEnc = new UcPdfEncrypt();
                    panelRight.Controls.Add(ucPdfEnc);
                    lblStatus.Text = "PDF加密解密"; break;
                case "PDF转TXT":
                    var ucPdfTxt = new UcPdfToTxt();
                    panelRight.Controls.Add(ucPdfTxt);
                    lblStatus.Text = "PDF转TXT"; break;
                case "PDF提取图片":
                    var ucPdfImg = new UcPdfExtractImages();
                    panelRight.Controls.Add(ucPdfImg);
                    lblStatus.Text = "PDF提取图片"; break;
                case "PDF裁剪切边":
                    var ucPdfCrop = new UcPdfCrop();
                    panelRight.Controls.Add(ucPdfCrop);
                    lblStatus.Text = "PDF裁剪切边"; break;
                case "PDF加页码页脚":
                    var ucPdfPg = new UcPdfPageNumbers();
                    panelRight.Controls.Add(ucPdfPg);
                    lblStatus.Text = "PDF加页码页脚"; break;
                case "PDF指定页提取":
                    var ucPdfExp = new UcPdfExtractPages();
                    panelRight.Controls.Add(ucPdfExp);
                    lblStatus.Text = "PDF指定页提取"; break;
                case "批量重命名":
                    var ucRename = new UcBatchRename();
                    ucRename.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucRename);
                    lblStatus.Text = "批量重命名"; break;
                case "编码 & 时间戳":
                    var ucEnc = new UcEncodeTools();
                    ucEnc.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucEnc);
                    lblStatus.Text = "编码 & 时间戳"; break;
                case "文本乱码修复":
                    var ucTextEnc = new UcTextEncodingFix();
                    ucTextEnc.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucTextEnc);
                    lblStatus.Text = "文本乱码修复"; break;
                case "Excel格式互转":
                    var ucExcelConvert = new UcExcelConvert();
                    ucExcelConvert.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucExcelConvert);
                    lblStatus.Text = "Excel格式互转"; break;
                case "系统/硬件信息":
                    var ucSys = new UcSystemInfo();
                    ucSys.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucSys);
                    lblStatus.Text = "系统/硬件信息"; break;
                case "屏幕取色器":
                    var ucColor = new UcColorPicker();
                    ucColor.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucColor);
                    lblStatus.Text = "屏幕取色器"; break;
                case "图标提取":
                    var ucIcon = new UcIconExtractor();
                    ucIcon.Dock = DockStyle.Fill;
                    panelRight.Controls.Add(ucIcon);
                    lblStatus.Text = "图标提取"; break;
                case "图片转白底图":
                    var ucImgWb = new UcImageWhiteBg(); ucImgWb.Dock = DockStyle.Fill; panelRight.Controls.Add(ucImgWb);
                    lblStatus.Text = "图片转白底图"; break;
                case "图片批量加水印":
                    var ucImgWm = new UcImageWatermark(); panelRight.Controls.Add(ucImgWm);
                    lblStatus.Text = "图片批量加水印"; break;
                case "图片批量裁剪缩放":
                    var ucImgRc = new UcImageResizeCrop(); panelRight.Controls.Add(ucImgRc);
                    lblStatus.Text = "图片批量裁剪缩放"; break;
                case "图片批量重命名":
                    var ucImgRn = new UcImageBatchRename(); ucImgRn.Dock = DockStyle.Fill; panelRight.Controls.Add(ucImgRn);
                    lblStatus.Text = "图片批量重命名"; break;
                case "图片批量加边框":
                    var ucImgBd = new UcImageAddBorder(); ucImgBd.Dock = DockStyle.Fill; panelRight.Controls.Add(ucImgBd);
                    lblStatus.Text = "图片批量加边框"; break;
                case "图片批量压缩":
                    var ucImgCp = new UcImageCompress(); ucImgCp.Dock = DockStyle.Fill; panelRight.Controls.Add(ucImgCp);
                    lblStatus.Text = "图片批量压缩"; break;
                case "手机号清洗/脱敏":
                    var ucPhoneClean = new UcPhoneClean(); ucPhoneClean.Dock = DockStyle.Fill; panelRight.Controls.Add(ucPhoneClean);
                    lblStatus.Text = "手机号清洗/脱敏"; break;
                case "批量生成二维码/条形码":
                    var ucBatchQr = new UcBatchQrBarCode(); ucBatchQr.Dock = DockStyle.Fill; panelRight.Controls.Add(ucBatchQr);
                    lblStatus.Text = "批量生成二维码/条形码"; break;
                // Group nodes such as "PDF处理（10项）" and any unmatched text land here and show the
                // home page.
                default:
                    LoadHome(); break;
            }
        }

        /// <summary>
        /// A negative remaining count is read as "licensed forever". Zero or more is shown against
        /// a fixed total of 100 uses. A new Font is built from the current one on each call, so
        /// only the style changes and the family and size carry over.
        /// </summary>
        private void UpdateUsageLabel()
        {
            int rem = LicenseHelper.GetRemainingCount();
            if (rem < 0)
            {
                lblUsage.Text = "● 已授权 · 永久使用";
                lblUsage.ForeColor = System.Drawing.Color.FromArgb(16, 124, 65);
                lblUsage.Font = new System.Drawing.Font(lblUsage.Font, System.Drawing.FontStyle.Regular);
            }
            else
            {
                // The warning style starts at 5: with rem=5 the label reads "○ 试用剩余：5 / 100 次" in
                // bold red, while rem=6 shows the same format in regular grey.
                lblUsage.Text = $"○ 试用剩余：{rem} / 100 次";
                lblUsage.ForeColor = rem <= 5 ? System.Drawing.Color.Red : System.Drawing.Color.Gray;
                lblUsage.Font = new System.Drawing.Font(lblUsage.Font, rem <= 5 ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
            }
        }

        /// <summary>
        /// Called at the end of LoadHome. It walks the same two tree levels as ToolSummaryText, but
        /// what reaches the screen is only the status text set below.
        /// </summary>
        private void CountTools()
        {
            int group = 0, tool = 0;
            foreach (TreeNode node in treeView1.Nodes)
            {
                if (node.Nodes.Count > 0) group++;
                foreach (TreeNode child in node.Nodes)
                {
                    if (child.Nodes.Count == 0) tool++;
                }
            }
            // Overwrites the designer's "共有54个工具" text whenever the home page loads, including the
            // constructor's first LoadHome.
            lblStatus.Text = "主页";
        }

        /// <summary>
        /// Opens the about dialog modally, owned by this window; the using block disposes it once
        /// it closes.
        /// </summary>
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var dlg = new FormAbout())
            {
                dlg.ShowDialog(this.FindForm());
            }
        }

        /// <summary>
        /// Opens the licence dialog modally; the using block disposes it on close. The usage label
        /// is not refreshed here, so a new licence state appears only at the next tree selection,
        /// where UpdateUsageLabel runs again.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var dlg = new FormLicense())
            {
                dlg.ShowDialog(this.FindForm());
            }
        }
    }
}
