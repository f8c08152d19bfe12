using System;
using System.Drawing;
using System.Windows.Forms;

namespace SeldaRen
{
    /// <summary>
    /// Home page: a welcome title, the tool summary of the main window and what each group of the
    /// tree offers.
    /// </summary>
    public class UcHome : UserControl
    {
        private Label lblSummary;

        public UcHome()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;

            Panel pnlTop = new Panel { Dock = DockStyle.Top, Height = 60, BackColor = Color.FromArgb(16, 124, 65) };
            Label lblTitle = new Label { Text = "🏠 欢迎使用河狸工具箱", Dock = DockStyle.Fill, Font = new Font("Microsoft YaHei", 14F, FontStyle.Bold), ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) };
            pnlTop.Controls.Add(lblTitle);

            lblSummary = new Label { Dock = DockStyle.Top, Height = 50, Font = new Font("Microsoft YaHei", 12F, FontStyle.Bold), ForeColor = Color.FromArgb(16, 124, 65), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) };

            Label lblGroups = new Label
            {
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft YaHei", 10F),
                ForeColor = Color.FromArgb(60, 60, 60),
                Padding = new Padding(16, 0, 16, 0),
                UseMnemonic = false,
                Text =
                    "• Excel处理(19项)：去空白行、去重、空值处理、合并/拆分表格、清除空格与不可见字符、日期格式化、数字与文本互转、\r\n" +
                    "   批量导出工作表、保留删除指定列、两个表对比、Excel格式互转、URL转图片、跨文件批量替换、手机号清洗/脱敏、提取图片\r\n\r\n" +
                    "• Word处理（12项）：删除空段落、提取图片、清除修订批注/超链接/页眉页脚和水印、统一图片大小、合并/拆分文档、\r\n" +
                    "   转干净HTML、表格提取到Excel、批量转Markdown/txt、批量转PDF\r\n\r\n" +
                    "• PDF处理（10项）：合并、拆分、提取图片、加密解密、加水印、加页码页脚、指定页提取、裁剪切边、转TXT、转图片\r\n\r\n" +
                    "• 图片处理（6项）：转白底图、批量加水印、批量裁剪缩放、批量重命名、批量加边框、批量压缩\r\n\r\n" +
                    "• 格式转换（3项）：编码 & 时间戳、批量生成二维码/条形码、文本乱码修复\r\n\r\n" +
                    "• 系统工具（4项）：系统/硬件信息、批量重命名、屏幕取色器、图标提取"
            };

            // Docked controls are laid out in reverse order of adding: the title on top, the
            // summary under it, the groups fill the rest.
            this.Controls.Add(lblGroups);
            this.Controls.Add(lblSummary);
            this.Controls.Add(pnlTop);
        }

        /// <summary>
        /// The summary is read from the main window once the page is placed in it.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (FindForm() is Form1 main) lblSummary.Text = main.ToolSummaryText;
        }
    }
}
