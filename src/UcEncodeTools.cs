using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace SeldaRen
{
    public class UcEncodeTools : UserControl
    {
        private ComboBox cmbFunc;
        private Panel pnlParams;
        /// <summary>
        /// These option fields are replaced with new instances by ShowParams on every function
        /// change, so ConvertAction always reads whichever controls were built last; ShowParams
        /// must have run once before any conversion.
        /// </summary>
        private ComboBox cmbUrlEnc;
        private RadioButton rbEnc, rbDec;
        private CheckBox chkBase64File, chkHexSpace;
        private RadioButton rbTsSec, rbTsMs;
        private DateTimePicker dtTs;
        private TextBox txtInput, txtOutput;
        private Button btnConvert, btnClear, btnCopy;
        private Label lblStatus;

        public UcEncodeTools()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.FromArgb(248, 248, 248);

            Panel pnlTitle = new Panel { Dock = DockStyle.Top, Height = 90, BackColor = Color.FromArgb(16, 124, 65) };
            Label lblTitle = new Label { Text = "🧰 编码 & 时间戳工具", Dock = DockStyle.Top, Height = 32, Font = new Font("Microsoft YaHei", 14F, FontStyle.Bold), ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) };
            lblStatus = new Label { Text = "选择子功能并设置参数后，点击【转换】", Dock = DockStyle.Bottom, Height = 24, Font = new Font("Microsoft YaHei", 9F), ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(16, 0, 0, 0) };
            pnlTitle.Controls.Add(lblStatus);
            pnlTitle.Controls.Add(lblTitle);

            pnlParams = new Panel { Dock = DockStyle.Top, Height = 75, BackColor = Color.FromArgb(245, 250, 245), BorderStyle = BorderStyle.None };
            // labelW is used as the width of the function label, and the combo box starts right
            // after it.
            int startX = 20, row1Y = 25, labelW = 60;
            Label lblFunc = new Label { Text = "功能：", Left = startX, Top = row1Y + 4, Width = labelW, Height = 26, TextAlign = ContentAlignment.MiddleLeft, AutoSize = false };
            cmbFunc = new ComboBox { Left = startX + labelW, Top = row1Y, Width = 180, DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Microsoft YaHei", 9F) };
            cmbFunc.Items.AddRange(new string[] { "URL 编码/解码", "Base64 编码/解码", "Unicode 编码/解码", "Hex 编码/解码", "HTML 编码/解码", "时间戳 ↔ 日期" });
            cmbFunc.SelectedIndex = 0;
            pnlParams.Controls.Add(lblFunc);
            pnlParams.Controls.Add(cmbFunc);

            // The left edge is 20 + 60 + 190 = 270, which leaves 10 pixels after the function
            // combo box ends at 260.
            Panel paramsPanel = new Panel { Left = startX + labelW + 190, Top = row1Y, Height = 30, Width = 600, BackColor = Color.Transparent };
            pnlParams.Controls.Add(paramsPanel);
            // The inner panel is kept in Tag so that ShowParams can find it again and replace its
            // contents.
            pnlParams.Tag = paramsPanel;

            Panel main = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(20) };
            Label lblInput = new Label { Text = "输入：", Left = 0, Top = 10, Width = 60, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold) };
            // At this point main still has its default size, so these widths are provisional; the
            // Resize handler below recomputes them, and 40 matches the 20-pixel padding on each
            // side.
            txtInput = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Left = 0, Top = 35, Width = main.Width - 40, Height = 110, Font = new Font("Consolas", 10F), BorderStyle = BorderStyle.FixedSingle };

            btnConvert = new Button { Text = "▶ 转换", Left = 0, Top = 155, Width = 90, Height = 30, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold), BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnConvert.FlatAppearance.BorderSize = 0;
            btnClear = new Button { Text = "清空", Left = 100, Top = 155, Width = 80, Height = 30, FlatStyle = FlatStyle.Flat };
            btnCopy = new Button { Text = "复制结果", Left = 190, Top = 155, Width = 80, Height = 30, FlatStyle = FlatStyle.Flat };

            Label lblOutput = new Label { Text = "输出：", Left = 0, Top = 195, Width = 60, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold) };
            // The height leaves room for the output box's top at 220 plus a 30-pixel bottom
            // margin.
            txtOutput = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Left = 0, Top = 220, Width = main.Width - 40, Height = main.Height - 250, Font = new Font("Consolas", 10F), ReadOnly = true, BackColor = Color.FromArgb(250, 250, 250), BorderStyle = BorderStyle.FixedSingle };

            main.Controls.Add(lblInput);
            main.Controls.Add(txtInput);
            main.Controls.Add(btnConvert);
            main.Controls.Add(btnClear);
            main.Controls.Add(btnCopy);
            main.Controls.Add(lblOutput);
            main.Controls.Add(txtOutput);
            main.Resize += (s, e) =>
            {
                txtInput.Width = main.Width - 40;
                txtOutput.Width = main.Width - 40;
                txtOutput.Height = main.Height - 250;
            };

            // Docking runs in reverse order of addition, so the title docks at the very top, the
            // parameter strip docks under it, and main takes the space that remains.
            this.Controls.Add(main);
            this.Controls.Add(pnlParams);
            this.Controls.Add(pnlTitle);

            // Clearing the output stops a result from one function from staying next to another
            // function's options.
            cmbFunc.SelectedIndexChanged += (s, e) => { ShowParams(); txtOutput.Clear(); };
            btnConvert.Click += (s, e) => ConvertAction();
            btnClear.Click += (s, e) => { txtInput.Clear(); txtOutput.Clear(); };
            // Copying is skipped when the output is empty, so the clipboard is left unchanged.
            btnCopy.Click += (s, e) => { if (!string.IsNullOrEmpty(txtOutput.Text)) { Clipboard.SetText(txtOutput.Text); lblStatus.Text = "已复制到剪贴板"; } };

            ShowParams();
        }

        /// <summary>
        /// ShowParams removes the previous options and builds the ones for the selected function,
        /// choosing by the combo box's display text. The final else branch serves "Unicode 编码/解码",
        /// the only item left, so the strings here must match the items added in the constructor
        /// exactly.
        /// </summary>
        private void ShowParams()
        {
            Panel paramsPanel = (Panel)pnlParams.Tag;
            paramsPanel.Controls.Clear();
            string func = cmbFunc.Text;
            int x = 0;

            if (func == "URL 编码/解码" || func == "HTML 编码/解码")
            {
                cmbUrlEnc = new ComboBox { Left = x, Top = 0, Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
                // HTML gets a single placeholder entry; only the URL branch of ConvertAction reads
                // this combo box.
                cmbUrlEnc.Items.AddRange(func == "URL 编码/解码" ? new[] { "UTF-8", "GB2312" } : new[] { "默认" });
                cmbUrlEnc.SelectedIndex = 0;
                rbEnc = new RadioButton { Text = "编码", Left = x + 100, Top = 3, Checked = true, AutoSize = true };
                rbDec = new RadioButton { Text = "解码", Left = x + 170, Top = 3, AutoSize = true };
                paramsPanel.Controls.Add(cmbUrlEnc);
                paramsPanel.Controls.Add(rbEnc);
                paramsPanel.Controls.Add(rbDec);
                pnlParams.Height = 75;
            }
            else if (func == "Base64 编码/解码")
            {
                chkBase64File = new CheckBox { Text = "文件转Base64(小文件)", Left = x, Top = 3, AutoSize = true };
                rbEnc = new RadioButton { Text = "编码", Left = x + 160, Top = 3, Checked = true, AutoSize = true };
                rbDec = new RadioButton { Text = "解码", Left = x + 230, Top = 3, AutoSize = true };
                paramsPanel.Controls.Add(chkBase64File);
                paramsPanel.Controls.Add(rbEnc);
                paramsPanel.Controls.Add(rbDec);
                pnlParams.Height = 75;
            }
            else if (func == "Hex 编码/解码")
            {
                chkHexSpace = new CheckBox { Text = "带空格(E4 B8 AD)", Left = x, Top = 3, Checked = true, AutoSize = true };
                rbEnc = new RadioButton { Text = "编码", Left = x + 150, Top = 3, Checked = true, AutoSize = true };
                rbDec = new RadioButton { Text = "解码", Left = x + 220, Top = 3, AutoSize = true };
                paramsPanel.Controls.Add(chkHexSpace);
                paramsPanel.Controls.Add(rbEnc);
                paramsPanel.Controls.Add(rbDec);
                pnlParams.Height = 75;
            }
            else if (func == "时间戳 ↔ 日期")
            {
                rbTsSec = new RadioButton { Text = "秒(10位)", Left = x, Top = 3, Checked = true, AutoSize = true };
                rbTsMs = new RadioButton { Text = "毫秒(13位)", Left = x + 90, Top = 3, AutoSize = true };
                dtTs = new DateTimePicker { Left = x + 180, Top = 0, Width = 140, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss" };
                paramsPanel.Controls.Add(rbTsSec);
                paramsPanel.Controls.Add(rbTsMs);
                paramsPanel.Controls.Add(dtTs);
                pnlParams.Height = 75;
            }
            else
            {
                rbEnc = new RadioButton { Text = "编码(\\u4e2d)", Left = x, Top = 3, Checked = true, AutoSize = true };
                rbDec = new RadioButton { Text = "解码", Left = x + 120, Top = 3, AutoSize = true };
                paramsPanel.Controls.Add(rbEnc);
                paramsPanel.Controls.Add(rbDec);
                pnlParams.Height = 75;
            }
        }

        /// <summary>
        /// ConvertAction branches on the same display text as ShowParams and writes one result to
        /// txtOutput. Bad Base64, hex, percent-escapes or file errors throw; the catch shows the
        /// message and empties the output.
        /// </summary>
        private void ConvertAction()
        {
            string func = cmbFunc.Text;
            string input = txtInput.Text;
            try
            {
                if (func == "URL 编码/解码")
                {
                    // Any selection other than GB2312 falls back to UTF-8.
                    Encoding enc = cmbUrlEnc.Text == "GB2312" ? Encoding.GetEncoding("GB2312") : Encoding.UTF8;
                    txtOutput.Text = rbEnc.Checked ? UrlEncode(input, enc) : UrlDecode(input, enc);
                }
                else if (func == "Base64 编码/解码")
                {
                    // The file path is only taken when encoding; with the box ticked and Decode
                    // chosen, the input text is Base64-decoded as usual.
                    if (chkBase64File.Checked && rbEnc.Checked)
                    {
                        using (OpenFileDialog ofd = new OpenFileDialog())
                        {
                            if (ofd.ShowDialog() == DialogResult.OK)
                            {
                                // The chosen path is shown as the input, and the file's raw bytes
                                // are encoded rather than text.
                                txtInput.Text = ofd.FileName;
                                txtOutput.Text = Convert.ToBase64String(File.ReadAllBytes(ofd.FileName));
                            }
                        }
                    }
                    else
                        txtOutput.Text = rbEnc.Checked ? Convert.ToBase64String(Encoding.UTF8.GetBytes(input)) : Encoding.UTF8.GetString(Convert.FromBase64String(input));
                }
                else if (func == "Unicode 编码/解码")
                {
                    txtOutput.Text = rbEnc.Checked ? ToUnicode(input) : FromUnicode(input);
                }
                else if (func == "Hex 编码/解码")
                {
                    txtOutput.Text = rbEnc.Checked ? ToHex(input, chkHexSpace.Checked) : FromHex(input);
                }
                else if (func == "HTML 编码/解码")
                {
                    txtOutput.Text = rbEnc.Checked ? HtmlEncode(input) : HtmlDecode(input);
                }
                else if (func == "时间戳 ↔ 日期")
                {
                    // Numeric input converts a timestamp to a date; any other input takes the else
                    // branch, which produces the current time as a timestamp.
                    if (long.TryParse(input, out long ts))
                    {
                        // The unit is chosen by size, not by the radio buttons: 1700000000 (ten
                        // digits) is read as seconds, while 1700000000000 exceeds 9999999999 and
                        // is read as milliseconds. The radio buttons only choose the label
                        // appended below.
                        DateTime d = ts > 9999999999 ? DateTimeOffset.FromUnixTimeMilliseconds(ts).LocalDateTime : DateTimeOffset.FromUnixTimeSeconds(ts).LocalDateTime;
                        txtOutput.Text = d.ToString("yyyy-MM-dd HH:mm:ss") + (rbTsMs.Checked ? " (毫秒)" : " (秒)");
                    }
                    else
                    {
                        // The picker is reset to now before it is read, so the result is the
                        // current time since the Unix epoch, in seconds or milliseconds depending
                        // on the radio buttons.
                        dtTs.Value = DateTime.Now;
                        long t = rbTsMs.Checked ? (long)(dtTs.Value.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds : (long)(dtTs.Value.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
                        txtOutput.Text = t.ToString();
                    }
                }
                // This is reached without an exception, including when the file dialog was
                // cancelled.
                lblStatus.Text = "转换成功";
            }
            catch (Exception ex)
            {
                lblStatus.Text = "错误：" + ex.Message;
                txtOutput.Text = "";
            }
        }

        // ---------- 辅助方法 ----------
        private string UrlEncode(string s, Encoding enc)
        {
            // Every byte is escaped, including ASCII letters, so "a" becomes "%61" and "中" in
            // UTF-8 becomes "%E4%B8%AD".
            byte[] b = enc.GetBytes(s);
            StringBuilder sb = new StringBuilder();
            foreach (byte x in b) sb.Append('%').Append(x.ToString("X2"));
            return sb.ToString();
        }
        private string UrlDecode(string s, Encoding enc)
        {
            // Raw bytes are collected across the whole string so that a multi-byte character split
            // over several %XX escapes decodes as one unit.
            var list = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                // A '%' consumes the two characters after it as one hex byte; a '%' too near the end
                // for that is kept as itself. Any other character (a surrogate pair as one) is added
                // as its bytes in the chosen encoding, and the bytes are only turned back into text
                // at the end with that encoding.
                if (s[i] == '%' && i + 2 < s.Length) { list.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
                else if (s[i] == '%' && i + 2 < s.Length && s[i + 1] == '2' && s[i + 2] == 'B') { list.Add(43); i += 2; }
                else { int n = char.IsSurrogatePair(s, i) ? 2 : 1; list.AddRange(enc.GetBytes(s.Substring(i, n))); i += n - 1; }
            }
            // For example, "%E4%B8%AD" becomes bytes E4 B8 AD, which turns into "中" under UTF-8. A
            // plain '+' passes through unchanged rather than becoming a space.
            return enc.GetString(list.ToArray());
        }
        private string ToUnicode(string s) { StringBuilder sb = new StringBuilder(); foreach (char c in s) sb.Append(c <= 127 ? c.ToString() : @"\u" + ((int)c).ToString("x4")); return sb.ToString(); }
        private string FromUnicode(string s) { return System.Text.RegularExpressions.Regex.Replace(s, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString()); }
        /// <summary>
        /// The text is turned into UTF-8 bytes and written as uppercase two-digit hex, with single
        /// spaces between bytes when space is set: "中" gives "E4 B8 AD" or "E4B8AD".
        /// </summary>
        private string ToHex(string s, bool space) { byte[] b = Encoding.UTF8.GetBytes(s); StringBuilder sb = new StringBuilder(); for (int i = 0; i < b.Length; i++) { if (space && i > 0) sb.Append(' '); sb.Append(b[i].ToString("X2")); } return sb.ToString(); }
        /// <summary>
        /// Spaces and line breaks are stripped first. Length / 2 uses integer division, so with an
        /// odd digit count the last digit is ignored; a non-hex pair throws.
        /// </summary>
        private string FromHex(string s) { s = s.Replace(" ", "").Replace("\r", "").Replace("\n", ""); byte[] b = new byte[s.Length / 2]; for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(s.Substring(i * 2, 2), 16); return Encoding.UTF8.GetString(b); }
        /// <summary>
        /// &amp; is replaced first so that the &amp; in the entities added afterwards is not
        /// escaped again.
        /// </summary>
        private string HtmlEncode(string s) { return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"); }
        /// <summary>
        /// &amp;amp; is replaced last so that "&amp;amp;lt;" decodes to "&amp;lt;" and not to
        /// "&lt;".
        /// </summary>
        private string HtmlDecode(string s) { return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&amp;", "&"); }
    }
}
