/*
 * Re-encodes a chosen text file. After a file is picked, its encoding is guessed from a byte-order
 * mark or a strict UTF-8 trial decode, and up to 5000 characters are shown as a preview.
 * Converting decodes the whole file with the detected encoding or the chosen source, then writes
 * it with the target encoding to a new file with a _fixed suffix beside the original. The browse,
 * preview and convert handlers share the path box, encoding lists, preview and status label.
 * Failures are shown in the status label instead of being thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace SeldaRen
{
    public class UcTextEncodingFix : UserControl
    {
        private TextBox txtPath;
        private ComboBox cmbSourceEnc;
        private ComboBox cmbTargetEnc;
        private Button btnBrowse;
        private Button btnConvert;
        private Button btnCopy;
        private TextBox txtPreview;
        private Label lblStatus;

        public UcTextEncodingFix()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.FromArgb(248, 248, 248);

            Panel pnlTitle = new Panel { Dock = DockStyle.Top, Height = 60, BackColor = Color.FromArgb(16, 124, 65) };
            Label lblTitle = new Label { Text = "📝 文本乱码修复", Dock = DockStyle.Fill, Font = new Font("Microsoft YaHei", 14F, FontStyle.Bold), ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) };
            // Status line that every handler uses for progress and error messages.
            lblStatus = new Label { Text = "选择文本文件，自动检测编码并转换为 UTF-8", Dock = DockStyle.Bottom, Height = 22, Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) };
            pnlTitle.Controls.Add(lblStatus);
            pnlTitle.Controls.Add(lblTitle);

            Panel pnlTop = new Panel { Dock = DockStyle.Top, Height = 70, BackColor = Color.FromArgb(245, 250, 245), Padding = new Padding(10, 10, 10, 10) };
            txtPath = new TextBox { Width = 300, ReadOnly = true, Anchor = AnchorStyles.Left | AnchorStyles.Right };
            btnBrowse = new Button { Text = "选择文件", Width = 80, Height = 26, FlatStyle = FlatStyle.Flat };
            btnBrowse.Click += BtnBrowse_Click;
            cmbSourceEnc = new ComboBox { Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
            // Index 0 means auto-detect, and BtnConvert_Click relies on that position. Other
            // entries are passed by name to Encoding.GetEncoding.
            cmbSourceEnc.Items.AddRange(new object[] { "自动检测", "UTF-8", "GB2312", "GBK", "ASCII", "Unicode" });
            cmbSourceEnc.SelectedIndex = 0;
            cmbTargetEnc = new ComboBox { Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbTargetEnc.Items.AddRange(new object[] { "UTF-8", "GB2312", "GBK", "ASCII", "Unicode" });
            cmbTargetEnc.SelectedIndex = 0;
            FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, WrapContents = false, AutoSize = true };
            flow.Controls.Add(new Label { Text = "文件：", AutoSize = true, Padding = new Padding(0, 5, 0, 0) });
            flow.Controls.Add(txtPath);
            flow.Controls.Add(btnBrowse);
            flow.Controls.Add(new Label { Text = "  源编码：", AutoSize = true, Padding = new Padding(0, 5, 0, 0) });
            flow.Controls.Add(cmbSourceEnc);
            flow.Controls.Add(new Label { Text = "  目标：", AutoSize = true, Padding = new Padding(0, 5, 0, 0) });
            flow.Controls.Add(cmbTargetEnc);
            pnlTop.Controls.Add(flow);

            Panel pnlBtn = new Panel { Dock = DockStyle.Top, Height = 45, BackColor = Color.White, Padding = new Padding(10, 5, 10, 5) };
            btnConvert = new Button { Text = "🔧 开始转换并保存", Width = 140, Height = 30, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold) };
            btnConvert.FlatAppearance.BorderSize = 0;
            btnConvert.Click += BtnConvert_Click;
            btnCopy = new Button { Text = "复制预览内容", Width = 100, Height = 30, FlatStyle = FlatStyle.Flat };
            btnCopy.Click += (s, e) => {
                if (txtPreview.TextLength > 0)
                {
                    Clipboard.SetText(txtPreview.Text);
                    lblStatus.Text = "已复制到剪贴板";
                }
            };
            pnlBtn.Controls.Add(btnConvert);
            pnlBtn.Controls.Add(btnCopy);
            // The buttons are placed by hand inside the panel. btnConvert sits at x 0 and ends at
            // 140, so btnCopy starts at 150.
            btnCopy.Left = btnConvert.Right + 10;

            txtPreview = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Consolas", 10F), ReadOnly = true, BackColor = Color.FromArgb(250, 250, 250), BorderStyle = BorderStyle.FixedSingle, Dock = DockStyle.Fill };
            Panel pnlPreview = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10, 0, 10, 10) };
            pnlPreview.Controls.Add(txtPreview);

            // The last-added control docks first. From top to bottom this gives title, file row,
            // button row, then the preview fills what remains.
            this.Controls.Add(pnlPreview);
            this.Controls.Add(pnlBtn);
            this.Controls.Add(pnlTop);
            this.Controls.Add(pnlTitle);
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "文本文件|*.txt;*.csv;*.log;*.sql;*.xml;*.html;*.htm|所有文件|*.*";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = ofd.FileName;
                    LoadPreview(ofd.FileName);
                }
            }
        }

        /// <summary>
        /// Only reads: the file is decoded with the detected encoding and nothing is written.
        /// FindStringExact ignores case, so utf-8 selects UTF-8 and gb2312 selects GB2312. A name
        /// not in the list, such as utf-16 from a BOM, resets the list to auto-detect.
        /// </summary>
        private void LoadPreview(string path)
        {
            try
            {
                Encoding srcEnc = DetectEncoding(path);
                cmbSourceEnc.SelectedIndex = cmbSourceEnc.FindStringExact(srcEnc.BodyName) >= 0 
                    ? cmbSourceEnc.FindStringExact(srcEnc.BodyName) : 0;
                using (StreamReader sr = new StreamReader(path, srcEnc))
                {
                    char[] buffer = new char[5000];
                    // A single Read may return fewer than 5000 characters. count limits the
                    // preview to what was actually read, so a short file is shown whole.
                    int count = sr.Read(buffer, 0, buffer.Length);
                    txtPreview.Text = new string(buffer, 0, count);
                    lblStatus.Text = "已加载，检测到编码：" + srcEnc.BodyName;
                }
            }
            catch (Exception ex)
            {
                lblStatus.Text = "错误：" + ex.Message;
            }
        }

        private void BtnConvert_Click(object sender, EventArgs e)
        {
            // File.Exists covers a path that no longer points at a file.
            if (string.IsNullOrEmpty(txtPath.Text) || !File.Exists(txtPath.Text))
            {
                lblStatus.Text = "请先选择文件";
                return;
            }
            try
            {
                // Auto-detect runs detection again at convert time. Otherwise the list text is
                // resolved by name.
                Encoding srcEnc = cmbSourceEnc.SelectedIndex == 0 
                    ? DetectEncoding(txtPath.Text) 
                    : Encoding.GetEncoding(cmbSourceEnc.Text);
                Encoding tgtEnc = Encoding.GetEncoding(cmbTargetEnc.Text);
                
                string content;
                // The whole file is read into memory and its reader closed before the output file
                // is opened.
                using (StreamReader sr = new StreamReader(txtPath.Text, srcEnc))
                    content = sr.ReadToEnd();
                
                // The output goes in the same folder: log.txt becomes log_fixed.txt. Because
                // append is false, an existing file of that name is overwritten.
                string outPath = Path.Combine(Path.GetDirectoryName(txtPath.Text), 
                    Path.GetFileNameWithoutExtension(txtPath.Text) + "_fixed" + Path.GetExtension(txtPath.Text));
                // StreamWriter writes the target encoding's preamble, if it has one, before the
                // text.
                using (StreamWriter sw = new StreamWriter(outPath, false, tgtEnc))
                    sw.Write(content);
                
                lblStatus.Text = "转换完成，已保存至：" + outPath;
                // The preview is capped at 5000 characters, the same limit used when loading.
                txtPreview.Text = content.Length > 5000 ? content.Substring(0, 5000) : content;
            }
            catch (Exception ex)
            {
                lblStatus.Text = "转换失败：" + ex.Message;
            }
        }

        /// <summary>
        /// Checks the first bytes for a byte-order mark, testing UTF-8 (EF BB BF), then UTF-16
        /// little-endian (FF FE), then UTF-16 big-endian (FE FF). Without a mark, the whole file is
        /// decoded with a UTF8Encoding that throws on invalid bytes. Success means UTF-8, and any
        /// exception falls back to GB2312. Pure ASCII is valid UTF-8 and so reports UTF-8.
        /// </summary>
        private Encoding DetectEncoding(string path)
        {
            // The buffer starts zeroed, so a file shorter than three bytes matches no mark and
            // goes to the trial decode.
            byte[] bom = new byte[4];
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                fs.Read(bom, 0, 4);
            Encoding enc;
            if (bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) enc = Encoding.UTF8;
            else if (bom[0] == 0xFF && bom[1] == 0xFE) enc = Encoding.Unicode;
            else if (bom[0] == 0xFE && bom[1] == 0xFF) enc = Encoding.BigEndianUnicode;
            else
            {
                try { byte[] data = File.ReadAllBytes(path); new UTF8Encoding(false, true).GetString(data); enc = Encoding.UTF8; }
                catch { enc = Encoding.GetEncoding("GB2312"); }
            }
            return enc;
        }
    }
}
