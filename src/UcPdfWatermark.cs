/*
 * A WinForms control that writes a watermarked copy of a PDF, drawing text, an image or both on
 * every page with PDFsharp. The browse handlers store the chosen input and output paths in two
 * fields, and picking an input also proposes an output name next to it. The start handler
 * validates those fields, reads every option from the controls once, then opens the PDF, draws
 * each page through the two drawing helpers and saves to the output path. The work runs
 * synchronously in the click handler, and any exception becomes a status text and a message box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Content.Objects;

namespace SeldaRen
{
    /// <summary>
    /// Holds no document state between runs; each click of the start button reopens the input file
    /// from disk.
    /// </summary>
    public class UcPdfWatermark : UserControl
    {
        private Panel panelHeader;
        private Panel panelConfig;
        private Panel panelFooter;
        private Label lblDesc;
        private Label lblStatus;
        private TextBox txtInput;
        private TextBox txtOutput;
        private TextBox txtText;
        private TextBox txtImage;
        private Button btnBrowseInput;
        private Button btnBrowseOutput;
        private Button btnBrowseImage;
        private Button btnStart;
        /// <summary>
        /// Its item text is compared with literal strings in both drawing helpers, so renaming an
        /// item changes the layout; any text other than 平铺 or 左上角 falls through to the centered
        /// case.
        /// </summary>
        private ComboBox cboPosition;
        private ComboBox cboFont;
        private NumericUpDown numFontSize;
        /// <summary>
        /// A percentage shared by the text brush alpha and the image fade, so both kinds of
        /// watermark always use the same transparency.
        /// </summary>
        private NumericUpDown numOpacity;
        /// <summary>
        /// Degrees passed straight to RotateTransform; the rotation pivots on the watermark's
        /// anchor point, not its center.
        /// </summary>
        private NumericUpDown numAngle;
        private CheckBox chkTextMode;
        private CheckBox chkImageMode;
        private ProgressBar progressBar;

        /// <summary>
        /// These two fields, not the read-only text boxes, are what the start handler checks and
        /// uses; the boxes only mirror them.
        /// </summary>
        private string _inputFile = "";
        private string _outputFile = "";

        public UcPdfWatermark()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WinForms docks the control added last first, so the header (added last) takes the top
        /// edge and the config panel stacks under it; inside the header the title likewise lands
        /// above the description.
        /// </summary>
        private void InitializeComponent()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.White;
            this.Name = "UcPdfWatermark";

            panelHeader = new Panel { Dock = DockStyle.Top, Height = 110, BackColor = Color.FromArgb(16, 124, 65) };
            Label lblTitle = new Label
            {
                Text = "PDF 加水印", Dock = DockStyle.Top, Height = 36,
                Font = new Font("Microsoft YaHei", 15f, FontStyle.Bold),
                ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(18, 0, 0, 0)
            };
            lblDesc = new Label
            {
                Text = "为 PDF 每页添加文字或图片水印。支持透明度、旋转角度、位置设置。\r\n步骤：选择文件 -> 设置水印 -> 开始处理",
                Dock = DockStyle.Top, Height = 46,
                Font = new Font("Microsoft YaHei", 9f),
                ForeColor = Color.FromArgb(225, 255, 225), TextAlign = ContentAlignment.TopLeft,
                Padding = new Padding(18, 4, 18, 2)
            };
            lblStatus = new Label
            {
                Text = "等待操作...", Dock = DockStyle.Bottom, Height = 24,
                Font = new Font("Microsoft YaHei", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(255, 255, 200), TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(18, 0, 0, 0)
            };
            panelHeader.Controls.Add(lblStatus);
            panelHeader.Controls.Add(lblDesc);
            panelHeader.Controls.Add(lblTitle);

            panelConfig = new Panel { Dock = DockStyle.Top, Height = 360, BackColor = Color.FromArgb(248, 248, 248) };

            Label lblInput = new Label { Left = 18, Top = 16, Width = 90, Height = 24, Text = "PDF 文件：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold) };
            txtInput = new TextBox { Left = 110, Top = 14, Width = 340, Height = 24, ReadOnly = true, BackColor = Color.White };
            btnBrowseInput = new Button { Left = 456, Top = 13, Width = 80, Height = 26, Text = "浏览...", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(16, 124, 65), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            panelConfig.Controls.Add(lblInput);
            panelConfig.Controls.Add(txtInput);
            panelConfig.Controls.Add(btnBrowseInput);

            chkTextMode = new CheckBox { Left = 18, Top = 52, Text = "文字水印", Checked = true, AutoSize = true };
            chkImageMode = new CheckBox { Left = 130, Top = 52, Text = "图片水印", AutoSize = true };
            panelConfig.Controls.Add(chkTextMode);
            panelConfig.Controls.Add(chkImageMode);

            Label lblText = new Label { Left = 18, Top = 88, Width = 90, Height = 24, Text = "水印文字：", AutoSize = false };
            txtText = new TextBox { Left = 110, Top = 86, Width = 220, Height = 24, Text = "机密文件" };
            panelConfig.Controls.Add(lblText);
            panelConfig.Controls.Add(txtText);

            Label lblFont = new Label { Left = 18, Top = 122, Width = 90, Height = 24, Text = "字体字号：", AutoSize = false };
            cboFont = new ComboBox { Left = 110, Top = 120, Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            cboFont.Items.Add("SimHei"); cboFont.Items.Add("KaiTi"); cboFont.Items.Add("FangSong"); cboFont.Items.Add("Arial");
            cboFont.SelectedIndex = 0;
            numFontSize = new NumericUpDown { Left = 236, Top = 120, Width = 64, Minimum = 8, Maximum = 200, Value = 48 };
            panelConfig.Controls.Add(lblFont);
            panelConfig.Controls.Add(cboFont);
            panelConfig.Controls.Add(numFontSize);

            Label lblImage = new Label { Left = 18, Top = 156, Width = 90, Height = 24, Text = "水印图片：", AutoSize = false };
            txtImage = new TextBox { Left = 110, Top = 154, Width = 280, Height = 24, ReadOnly = true, BackColor = Color.White };
            btnBrowseImage = new Button { Left = 396, Top = 153, Width = 90, Height = 26, Text = "选择图片...", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 120, 215), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            panelConfig.Controls.Add(lblImage);
            panelConfig.Controls.Add(txtImage);
            panelConfig.Controls.Add(btnBrowseImage);

            Label lblOpacity = new Label { Left = 18, Top = 190, Width = 60, Height = 24, Text = "透明度：", AutoSize = false };
            numOpacity = new NumericUpDown { Left = 78, Top = 188, Width = 60, Minimum = 5, Maximum = 100, Value = 30 };
            Label lblAngle = new Label { Left = 150, Top = 190, Width = 48, Height = 24, Text = "角度：", AutoSize = false };
            numAngle = new NumericUpDown { Left = 200, Top = 188, Width = 64, Minimum = -360, Maximum = 360, Value = -45 };
            panelConfig.Controls.Add(lblOpacity);
            panelConfig.Controls.Add(numOpacity);
            panelConfig.Controls.Add(lblAngle);
            panelConfig.Controls.Add(numAngle);

            Label lblPos = new Label { Left = 18, Top = 224, Width = 60, Height = 24, Text = "位置：", AutoSize = false };
            cboPosition = new ComboBox { Left = 78, Top = 222, Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            cboPosition.Items.Add("居中"); cboPosition.Items.Add("平铺"); cboPosition.Items.Add("左上角");
            cboPosition.SelectedIndex = 0;
            panelConfig.Controls.Add(lblPos);
            panelConfig.Controls.Add(cboPosition);

            Label lblOutput = new Label { Left = 18, Top = 262, Width = 90, Height = 24, Text = "输出文件：", Font = new Font("Microsoft YaHei", 9.5f, FontStyle.Bold) };
            txtOutput = new TextBox { Left = 110, Top = 260, Width = 340, Height = 24, ReadOnly = true, BackColor = Color.White };
            btnBrowseOutput = new Button { Left = 456, Top = 259, Width = 80, Height = 26, Text = "浏览...", FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(100, 100, 100), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            panelConfig.Controls.Add(lblOutput);
            panelConfig.Controls.Add(txtOutput);
            panelConfig.Controls.Add(btnBrowseOutput);

            btnStart = new Button { Left = 18, Top = 304, Width = 160, Height = 40, Text = "开始加水印", Font = new Font("Microsoft YaHei", 11f, FontStyle.Bold), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 80, 60), ForeColor = Color.White, FlatAppearance = { BorderSize = 0 } };
            panelConfig.Controls.Add(btnStart);

            panelFooter = new Panel { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.FromArgb(240, 240, 240) };
            progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 0, Visible = false };
            panelFooter.Controls.Add(progressBar);

            this.Controls.Add(panelConfig);
            this.Controls.Add(panelFooter);
            this.Controls.Add(panelHeader);

            btnBrowseInput.Click += BtnBrowseInput_Click;
            btnBrowseOutput.Click += BtnBrowseOutput_Click;
            btnBrowseImage.Click += BtnBrowseImage_Click;
            btnStart.Click += BtnStart_Click;
        }

        private void BtnBrowseInput_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "PDF 文件|*.pdf";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _inputFile = ofd.FileName;
                    txtInput.Text = _inputFile;
                    // Overwrites any output chosen earlier; for example, picking D:\in\a.pdf
                    // proposes D:\in\a_水印.pdf.
                    _outputFile = Path.Combine(Path.GetDirectoryName(_inputFile), Path.GetFileNameWithoutExtension(_inputFile) + "_水印.pdf");
                    txtOutput.Text = _outputFile;
                }
            }
        }

        private void BtnBrowseOutput_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "PDF 文件|*.pdf";
                // Only the file name is pre-filled, so the dialog opens in its own default folder
                // rather than the proposed one.
                if (!string.IsNullOrEmpty(_outputFile)) sfd.FileName = Path.GetFileName(_outputFile);
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    _outputFile = sfd.FileName;
                    txtOutput.Text = _outputFile;
                }
            }
        }

        private void BtnBrowseImage_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "图片文件|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The image path is kept only in this box and is read again when processing
                    // starts.
                    txtImage.Text = ofd.FileName;
                }
            }
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            // The File.Exists check also catches an input deleted or moved after it was picked.
            if (string.IsNullOrEmpty(_inputFile) || !File.Exists(_inputFile))
            {
                MessageBox.Show("请先选择 PDF 文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrEmpty(_outputFile))
            {
                MessageBox.Show("请指定输出文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            bool addText = chkTextMode.Checked;
            bool addImage = chkImageMode.Checked;
            if (!addText && !addImage)
            {
                MessageBox.Show("请至少选择一种水印模式（文字或图片）！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string watermarkText = txtText.Text;
            string watermarkImage = txtImage.Text;
            // All options are copied into locals here, so the loop below never touches the
            // controls again.
            float fontSize = (float)numFontSize.Value;
            string fontName = cboFont.Text;
            int opacity = (int)numOpacity.Value;
            double angle = (double)numAngle.Value;
            string position = cboPosition.Text;

            // A marquee speed above zero starts the animation that was stopped at creation; the
            // finally block hides the bar and re-enables the button on success or failure.
            progressBar.Visible = true;
            progressBar.MarqueeAnimationSpeed = 30;
            btnStart.Enabled = false;
            lblStatus.Text = "正在处理...";

            try
            {
                // Modify mode is needed so the pages can be drawn on and the document saved to a
                // new path.
                using (PdfDocument doc = PdfSharp.Pdf.IO.PdfReader.Open(_inputFile, PdfDocumentOpenMode.Modify))
                {
                    for (int i = 0; i < doc.PageCount; i++)
                    {
                        PdfPage page = doc.Pages[i];
                        // Append draws over the existing page content, so the watermark sits on
                        // top of it.
                        using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                        {
                            if (addText)
                            {
                                DrawTextWatermark(gfx, page, watermarkText, fontName, fontSize, opacity, angle, position);
                            }
                            // A missing or empty image path is skipped silently, so with only
                            // image mode checked the output is an unchanged copy.
                            if (addImage && !string.IsNullOrEmpty(watermarkImage) && File.Exists(watermarkImage))
                            {
                                DrawImageWatermark(gfx, page, watermarkImage, opacity, angle, position);
                            }
                        }
                    }
                    doc.Save(_outputFile);
                }
                lblStatus.Text = "水印添加完成！";
                MessageBox.Show("水印添加完成！", "完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                lblStatus.Text = "处理失败：" + ex.Message;
                MessageBox.Show("处理失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                progressBar.Visible = false;
                btnStart.Enabled = true;
            }
        }

        /// <summary>
        /// Falls back to Arial when the requested family cannot be built; if Arial also fails, the
        /// exception reaches the start handler's catch.
        /// </summary>
        private static XFont CreateSafeFont(string fontName, float fontSize)
        {
            try
            {
                return new XFont(fontName, fontSize, XFontStyleEx.Bold);
            }
            catch
            {
                return new XFont("Arial", fontSize, XFontStyleEx.Bold);
            }
        }

        private static void DrawTextWatermark(XGraphics gfx, PdfPage page, string text, string fontName, float fontSize, int opacity, double angle, string position)
        {
            // Maps the percentage onto 0–255; 30 gives 30 × 255 / 100 = 76.5, truncated to 76.
            int alpha = (int)(opacity * 255 / 100f);
            XBrush brush = new XSolidBrush(XColor.FromArgb(alpha, 128, 128, 128));
            XFont font = CreateSafeFont(fontName, fontSize);

            XSize size = gfx.MeasureString(text, font);

            switch (position)
            {
                case "平铺":
                    // Tiles step by the measured text plus a gap; on a 595-point wide page with
                    // 200-point text, columns start at x = 50 and 330, and 610 ends the loop.
                    for (double x = 50; x < page.Width.Point; x += size.Width + 80)
                    {
                        for (double y = 50; y < page.Height.Point; y += size.Height + 60)
                        {
                            gfx.Save();
                            gfx.TranslateTransform(x, y);
                            gfx.RotateTransform((float)angle);
                            gfx.DrawString(text, font, brush, 0, 0);
                            gfx.Restore();
                        }
                    }
                    break;
                default:
                    double cx = 0, cy = 0;
                    if (position == "左上角")
                    {
                        cx = 50;
                        cy = 50 + size.Height;
                    }
                    else // 居中
                    {
                        cx = (page.Width.Point - size.Width) / 2;
                        // The height is added, not subtracted as for images; with an 842-point
                        // page and 50-point text, cy = 446, 25 points below the middle.
                        cy = (page.Height.Point + size.Height) / 2;
                    }
                    gfx.Save();
                    gfx.TranslateTransform((float)cx, (float)cy);
                    gfx.RotateTransform((float)angle);
                    gfx.DrawString(text, font, brush, 0, 0);
                    gfx.Restore();
                    break;
            }
        }

        private static void DrawImageWatermark(XGraphics gfx, PdfPage page, string imagePath, int opacity, double angle, string position)
        {
            // PDFsharp draws a picture with the alpha of its own pixels, so the opacity percent is
            // applied to a PNG copy of it, as the text brush's alpha is: 30 keeps 30% of each alpha.
            var faded = new MemoryStream();
            // The file is decoded again on every page, because this helper is called once per
            // page.
            using (var src = new Bitmap(imagePath))
            using (var copy = new Bitmap(src.Width, src.Height))
            using (var g = Graphics.FromImage(copy))
            using (var attributes = new System.Drawing.Imaging.ImageAttributes())
            {
                attributes.SetColorMatrix(new System.Drawing.Imaging.ColorMatrix { Matrix33 = opacity / 100f });
                g.DrawImage(src, new Rectangle(0, 0, src.Width, src.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel, attributes);
                copy.Save(faded, System.Drawing.Imaging.ImageFormat.Png);
            }
            // Saving left the stream at its end, so it is rewound before PDFsharp reads it.
            faded.Position = 0;
            using (faded)
            using (XImage img = XImage.FromStream(faded))
            {
                // Fits the image inside 40% of each page dimension while keeping its aspect ratio.
                double targetW = page.Width.Point * 0.4;
                double targetH = page.Height.Point * 0.4;
                double imgW = img.PixelWidth;
                double imgH = img.PixelHeight;

                // Skips scaling for a zero-sized image, which would otherwise divide by zero.
                if (imgW > 0 && imgH > 0)
                {
                    // For a 1000×500 image on a 595×842 page, the ratios are 0.238 and 0.674, so
                    // it is drawn at 238×119 points.
                    double ratio = Math.Min(targetW / imgW, targetH / imgH);
                    imgW *= ratio;
                    imgH *= ratio;
                }

                switch (position)
                {
                    case "平铺":
                        for (double x = 20; x < page.Width.Point; x += imgW + 40)
                        {
                            for (double y = 20; y < page.Height.Point; y += imgH + 40)
                            {
                                gfx.Save();
                                gfx.TranslateTransform(x, y);
                                gfx.RotateTransform((float)angle);
                                gfx.DrawImage(img, 0, 0, imgW, imgH);
                                gfx.Restore();
                            }
                        }
                        break;
                    default:
                        double cx = 0, cy = 0;
                        if (position == "左上角")
                        {
                            cx = 20;
                            cy = 20;
                        }
                        else
                        {
                            // Unlike text, the image is drawn down and right from its anchor, so
                            // both dimensions are subtracted to center it.
                            cx = (page.Width.Point - imgW) / 2;
                            cy = (page.Height.Point - imgH) / 2;
                        }
                        gfx.Save();
                        gfx.TranslateTransform((float)cx, (float)cy);
                        gfx.RotateTransform((float)angle);
                        gfx.DrawImage(img, 0, 0, imgW, imgH);
                        gfx.Restore();
                        break;
                }
            }
        }
    }
}
