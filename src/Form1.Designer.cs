namespace SeldaRen
{
    partial class Form1
    {
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panelRight;
        private System.Windows.Forms.ImageList imageList1;

        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.LinkLabel linkLabel2;
        private System.Windows.Forms.Label lblUsage;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("一键去掉空白行");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("去重工具");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("空值处理");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("合并Excle表格");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("拆分Excle表格");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("清除首尾空格");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("删除不可见字符");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("日期统一格式化");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("数字与文本互转");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("清除多余空格");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("批量导出工作表");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("保留删除指定列");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("两个表对比");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("数据巡检");
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Excel格式互转");
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("URL转图片");
            System.Windows.Forms.TreeNode treeNode17 = new System.Windows.Forms.TreeNode("批量替换（跨文件）");
            System.Windows.Forms.TreeNode treeNode18 = new System.Windows.Forms.TreeNode("手机号清洗/脱敏");
            System.Windows.Forms.TreeNode treeNode19 = new System.Windows.Forms.TreeNode("提取图片");
            System.Windows.Forms.TreeNode treeNode20 = new System.Windows.Forms.TreeNode("Excel处理(19项)", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11,
            treeNode12,
            treeNode13,
            treeNode14,
            treeNode15,
            treeNode16,
            treeNode17,
            treeNode18,
            treeNode19});
            System.Windows.Forms.TreeNode treeNode21 = new System.Windows.Forms.TreeNode("删除空段落/多余空行");
            System.Windows.Forms.TreeNode treeNode22 = new System.Windows.Forms.TreeNode("批量提取图片");
            System.Windows.Forms.TreeNode treeNode23 = new System.Windows.Forms.TreeNode("清除修订痕迹和批注");
            System.Windows.Forms.TreeNode treeNode24 = new System.Windows.Forms.TreeNode("清除超链接(保留文字)");
            System.Windows.Forms.TreeNode treeNode25 = new System.Windows.Forms.TreeNode("清除页眉页脚和水印");
            System.Windows.Forms.TreeNode treeNode26 = new System.Windows.Forms.TreeNode("批量统一图片大小");
            System.Windows.Forms.TreeNode treeNode27 = new System.Windows.Forms.TreeNode("合并Word文档");
            System.Windows.Forms.TreeNode treeNode28 = new System.Windows.Forms.TreeNode("拆分Word文档");
            System.Windows.Forms.TreeNode treeNode29 = new System.Windows.Forms.TreeNode("Word转干净HTML");
            System.Windows.Forms.TreeNode treeNode30 = new System.Windows.Forms.TreeNode("Word表格提取到Excel");
            System.Windows.Forms.TreeNode treeNode31 = new System.Windows.Forms.TreeNode("Word批量转Markdown/txt");
            System.Windows.Forms.TreeNode treeNode32 = new System.Windows.Forms.TreeNode("Word批量转PDF");
            System.Windows.Forms.TreeNode treeNode33 = new System.Windows.Forms.TreeNode("Word处理（12项）", new System.Windows.Forms.TreeNode[] {
            treeNode21,
            treeNode22,
            treeNode23,
            treeNode24,
            treeNode25,
            treeNode26,
            treeNode27,
            treeNode28,
            treeNode29,
            treeNode30,
            treeNode31,
            treeNode32});
            System.Windows.Forms.TreeNode treeNode34 = new System.Windows.Forms.TreeNode("合并PDF");
            System.Windows.Forms.TreeNode treeNode35 = new System.Windows.Forms.TreeNode("拆分PDF");
            System.Windows.Forms.TreeNode treeNode36 = new System.Windows.Forms.TreeNode("PDF提取图片");
            System.Windows.Forms.TreeNode treeNode37 = new System.Windows.Forms.TreeNode("PDF加密解密");
            System.Windows.Forms.TreeNode treeNode38 = new System.Windows.Forms.TreeNode("PDF加水印");
            System.Windows.Forms.TreeNode treeNode39 = new System.Windows.Forms.TreeNode("PDF加页码页脚");
            System.Windows.Forms.TreeNode treeNode40 = new System.Windows.Forms.TreeNode("PDF指定页提取");
            System.Windows.Forms.TreeNode treeNode41 = new System.Windows.Forms.TreeNode("PDF裁剪切边");
            System.Windows.Forms.TreeNode treeNode42 = new System.Windows.Forms.TreeNode("PDF转TXT");
            System.Windows.Forms.TreeNode treeNode43 = new System.Windows.Forms.TreeNode("PDF转图片");
            System.Windows.Forms.TreeNode treeNode44 = new System.Windows.Forms.TreeNode("PDF处理（10项）", new System.Windows.Forms.TreeNode[] {
            treeNode34,
            treeNode35,
            treeNode36,
            treeNode37,
            treeNode38,
            treeNode39,
            treeNode40,
            treeNode41,
            treeNode42,
            treeNode43});
            System.Windows.Forms.TreeNode treeNode45 = new System.Windows.Forms.TreeNode("图片转白底图");
            System.Windows.Forms.TreeNode treeNode46 = new System.Windows.Forms.TreeNode("图片批量加水印");
            System.Windows.Forms.TreeNode treeNode47 = new System.Windows.Forms.TreeNode("图片批量裁剪缩放");
            System.Windows.Forms.TreeNode treeNode48 = new System.Windows.Forms.TreeNode("图片批量重命名");
            System.Windows.Forms.TreeNode treeNode49 = new System.Windows.Forms.TreeNode("图片批量加边框");
            System.Windows.Forms.TreeNode treeNode50 = new System.Windows.Forms.TreeNode("图片批量压缩");
            System.Windows.Forms.TreeNode treeNode51 = new System.Windows.Forms.TreeNode("图片处理（6项）", new System.Windows.Forms.TreeNode[] {
            treeNode45,
            treeNode46,
            treeNode47,
            treeNode48,
            treeNode49,
            treeNode50});
            System.Windows.Forms.TreeNode treeNode52 = new System.Windows.Forms.TreeNode("编码 & 时间戳");
            System.Windows.Forms.TreeNode treeNode53 = new System.Windows.Forms.TreeNode("批量生成二维码/条形码");
            System.Windows.Forms.TreeNode treeNode54 = new System.Windows.Forms.TreeNode("文本乱码修复");
            System.Windows.Forms.TreeNode treeNode55 = new System.Windows.Forms.TreeNode("格式转换（3项）", new System.Windows.Forms.TreeNode[] {
            treeNode52,
            treeNode53,
            treeNode54});
            System.Windows.Forms.TreeNode treeNode56 = new System.Windows.Forms.TreeNode("系统/硬件信息");
            System.Windows.Forms.TreeNode treeNode57 = new System.Windows.Forms.TreeNode("批量重命名");
            System.Windows.Forms.TreeNode treeNode58 = new System.Windows.Forms.TreeNode("屏幕取色器");
            System.Windows.Forms.TreeNode treeNode59 = new System.Windows.Forms.TreeNode("图标提取");
            System.Windows.Forms.TreeNode treeNode60 = new System.Windows.Forms.TreeNode("系统工具（4项）", new System.Windows.Forms.TreeNode[] {
            treeNode56,
            treeNode57,
            treeNode58,
            treeNode59});
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.panelTop = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.lblUsage = new System.Windows.Forms.Label();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panelRight = new System.Windows.Forms.Panel();
            this.panelTop.SuspendLayout();
            this.panelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.Color.FromArgb(33, 114, 69);
            this.panelTop.Controls.Add(this.lblTitle);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1200, 56);
            this.panelTop.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("微软雅黑", 14F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(20, 12);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(392, 26);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "「一旦拥有，本机永久授权，终身免费升级」";
            // 
            // panelBottom
            // 
            this.panelBottom.BackColor = System.Drawing.Color.FromArgb(243, 243, 243);
            this.panelBottom.Controls.Add(this.lblUsage);
            this.panelBottom.Controls.Add(this.linkLabel2);
            this.panelBottom.Controls.Add(this.linkLabel1);
            this.panelBottom.Controls.Add(this.lblStatus);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 772);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(1200, 28);
            this.panelBottom.TabIndex = 1;
            // 
            // lblUsage
            // 
            this.lblUsage.AutoSize = true;
            this.lblUsage.Location = new System.Drawing.Point(129, 8);
            this.lblUsage.Name = "lblUsage";
            this.lblUsage.Size = new System.Drawing.Size(11, 12);
            this.lblUsage.TabIndex = 16;
            this.lblUsage.Text = " ";
            // 
            // linkLabel2
            // 
            this.linkLabel2.ActiveLinkColor = System.Drawing.Color.FromArgb(46, 125, 50);
            this.linkLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.linkLabel2.LinkColor = System.Drawing.Color.FromArgb(46, 125, 50);
            this.linkLabel2.Location = new System.Drawing.Point(1143, 7);
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.Size = new System.Drawing.Size(32, 17);
            this.linkLabel2.TabIndex = 15;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.Text = "关于";
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // linkLabel1
            // 
            this.linkLabel1.ActiveLinkColor = System.Drawing.Color.FromArgb(46, 125, 50);
            this.linkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.linkLabel1.LinkColor = System.Drawing.Color.FromArgb(46, 125, 50);
            this.linkLabel1.Location = new System.Drawing.Point(1061, 7);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(56, 17);
            this.linkLabel1.TabIndex = 14;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "授权信息";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.lblStatus.ForeColor = System.Drawing.Color.FromArgb(100, 100, 100);
            this.lblStatus.Location = new System.Drawing.Point(12, 6);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(82, 17);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "共有54个工具";
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 56);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.Color.FromArgb(217, 242, 230);
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Panel2.Controls.Add(this.panelRight);
            this.splitContainer1.Size = new System.Drawing.Size(1200, 716);
            this.splitContainer1.SplitterDistance = 240;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 2;
            // 
            // treeView1
            // 
            this.treeView1.BackColor = System.Drawing.Color.FromArgb(217, 242, 230);
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.treeView1.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.treeView1.FullRowSelect = true;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageIndex = 6;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Indent = 24;
            this.treeView1.ItemHeight = 28;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Margin = new System.Windows.Forms.Padding(20, 20, 5, 5);
            this.treeView1.Name = "treeView1";
            treeNode1.Name = "";
            treeNode1.Text = "一键去掉空白行";
            treeNode2.Name = "";
            treeNode2.Text = "去重工具";
            treeNode3.Name = "";
            treeNode3.Text = "空值处理";
            treeNode4.Name = "节点0";
            treeNode4.Text = "合并Excle表格";
            treeNode5.Name = "节点0";
            treeNode5.Text = "拆分Excle表格";
            treeNode6.Name = "节点2";
            treeNode6.Text = "清除首尾空格";
            treeNode7.Name = "节点0";
            treeNode7.Text = "删除不可见字符";
            treeNode8.Name = "节点0";
            treeNode8.Text = "日期统一格式化";
            treeNode9.Name = "节点1";
            treeNode9.Text = "数字与文本互转";
            treeNode10.Name = "节点2";
            treeNode10.Text = "清除多余空格";
            treeNode11.Name = "节点0";
            treeNode11.Text = "批量导出工作表";
            treeNode12.Name = "";
            treeNode12.Text = "保留删除指定列";
            treeNode13.Name = "节点0";
            treeNode13.Text = "两个表对比";
            treeNode14.Name = "";
            treeNode14.Text = "数据巡检";
            treeNode15.Name = "节点0";
            treeNode15.Text = "Excel格式互转";
            treeNode16.Name = "节点0";
            treeNode16.Text = "URL转图片";
            treeNode17.Name = "节点1";
            treeNode17.Text = "批量替换（跨文件）";
            treeNode18.Name = "节点3";
            treeNode18.Text = "手机号清洗/脱敏";
            treeNode19.Name = "";
            treeNode19.Text = "提取图片";
            treeNode20.ImageIndex = 0;
            treeNode20.Name = "";
            treeNode20.SelectedImageKey = "EXCEL (1).png";
            treeNode20.Text = "Excel处理(19项)";
            treeNode21.Name = "节点1";
            treeNode21.Text = "删除空段落/多余空行";
            treeNode22.Name = "节点0";
            treeNode22.Text = "批量提取图片";
            treeNode23.Name = "节点1";
            treeNode23.Text = "清除修订痕迹和批注";
            treeNode24.Name = "节点0";
            treeNode24.Text = "清除超链接(保留文字)";
            treeNode25.Name = "节点0";
            treeNode25.Text = "清除页眉页脚和水印";
            treeNode26.Name = "节点1";
            treeNode26.Text = "批量统一图片大小";
            treeNode27.Name = "节点0";
            treeNode27.Text = "合并Word文档";
            treeNode28.Name = "节点1";
            treeNode28.Text = "拆分Word文档";
            treeNode29.Name = "节点3";
            treeNode29.Text = "Word转干净HTML";
            treeNode30.Name = "节点0";
            treeNode30.Text = "Word表格提取到Excel";
            treeNode31.Name = "节点1";
            treeNode31.Text = "Word批量转Markdown/txt";
            treeNode32.Name = "节点2";
            treeNode32.Text = "Word批量转PDF";
            treeNode33.ImageIndex = 1;
            treeNode33.Name = "节点0";
            treeNode33.SelectedImageKey = "WORD (1).png";
            treeNode33.Text = "Word处理（12项）";
            treeNode34.Name = "节点1";
            treeNode34.Text = "合并PDF";
            treeNode35.Name = "节点2";
            treeNode35.Text = "拆分PDF";
            treeNode36.Name = "节点7";
            treeNode36.Text = "PDF提取图片";
            treeNode37.Name = "节点5";
            treeNode37.Text = "PDF加密解密";
            treeNode38.Name = "节点4";
            treeNode38.Text = "PDF加水印";
            treeNode39.Name = "节点9";
            treeNode39.Text = "PDF加页码页脚";
            treeNode40.Name = "节点0";
            treeNode40.Text = "PDF指定页提取";
            treeNode41.Name = "节点8";
            treeNode41.Text = "PDF裁剪切边";
            treeNode42.Name = "节点6";
            treeNode42.Text = "PDF转TXT";
            treeNode43.Name = "节点3";
            treeNode43.Text = "PDF转图片";
            treeNode44.ImageIndex = 2;
            treeNode44.Name = "";
            treeNode44.SelectedImageKey = "PDF (1).png";
            treeNode44.Text = "PDF处理（10项）";
            treeNode45.Name = "节点0";
            treeNode45.Text = "图片转白底图";
            treeNode46.Name = "节点1";
            treeNode46.Text = "图片批量加水印";
            treeNode47.Name = "节点2";
            treeNode47.Text = "图片批量裁剪缩放";
            treeNode48.Name = "节点0";
            treeNode48.Text = "图片批量重命名";
            treeNode49.Name = "节点1";
            treeNode49.Text = "图片批量加边框";
            treeNode50.Name = "节点2";
            treeNode50.Text = "图片批量压缩";
            treeNode51.ImageIndex = 3;
            treeNode51.Name = "";
            treeNode51.SelectedImageKey = "JPG1.png";
            treeNode51.Text = "图片处理（6项）";
            treeNode52.Name = "节点0";
            treeNode52.Text = "编码 & 时间戳";
            treeNode53.Name = "节点4";
            treeNode53.Text = "批量生成二维码/条形码";
            treeNode54.Name = "节点1";
            treeNode54.Text = "文本乱码修复";
            treeNode55.ImageIndex = 4;
            treeNode55.Name = "节点0";
            treeNode55.SelectedImageKey = "压缩包.png";
            treeNode55.Text = "格式转换（3项）";
            treeNode56.Name = "节点1";
            treeNode56.Text = "系统/硬件信息";
            treeNode57.Name = "节点1";
            treeNode57.Text = "批量重命名";
            treeNode58.Name = "节点2";
            treeNode58.Text = "屏幕取色器";
            treeNode59.Name = "节点3";
            treeNode59.Text = "图标提取";
            treeNode60.ImageIndex = 5;
            treeNode60.Name = "节点1";
            treeNode60.SelectedImageKey = "链接.png";
            treeNode60.Text = "系统工具（4项）";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode20,
            treeNode33,
            treeNode44,
            treeNode51,
            treeNode55,
            treeNode60});
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new System.Drawing.Size(240, 716);
            this.treeView1.TabIndex = 0;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "EXCEL (1).png");
            this.imageList1.Images.SetKeyName(1, "WORD (1).png");
            this.imageList1.Images.SetKeyName(2, "PDF (1).png");
            this.imageList1.Images.SetKeyName(3, "JPG1.png");
            this.imageList1.Images.SetKeyName(4, "压缩包.png");
            this.imageList1.Images.SetKeyName(5, "链接.png");
            this.imageList1.Images.SetKeyName(6, "file.png");
            // 
            // panelRight
            // 
            this.panelRight.BackColor = System.Drawing.Color.White;
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRight.Location = new System.Drawing.Point(0, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(959, 716);
            this.panelRight.TabIndex = 0;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(1200, 800);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panelTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(1000, 650);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "河狸工具箱";
            this.TopMost = true;
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
