/*
 * Drives the watermark, page-number, encryption and PDF-to-image tool pages, then inspects what
 * they write. Each test builds its input with Pdf inside the first step and opens the tool by its
 * title. Before each browse or start press that needs a path, it enqueues that path into H.Paths,
 * then presses the page's buttons in order. Afterwards the output is read back as PdfPig text,
 * checked for encryption with PdfPig, rendered with PdfiumViewer or loaded as GDI+ bitmaps. The
 * outcome is also compared with the expected message texts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Drawing;
using Xunit;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;

public class PdfStampTests
{
    // Writes a PDF with one page per size (in points), each holding a black square at (100, 100)-(200, 200).
    // Call it inside a step: the program sets PDFsharp's font resolver at start.
    static string Pdf(string path, params (double width, double height)[] sizes)
    {
        var document = new PdfSharp.Pdf.PdfDocument();
        foreach (var size in sizes)
        {
            var page = document.AddPage();
            // Sizes are in points: (612, 792) is 8.5 × 11 in at 72 pt per inch, and (595, 842) is
            // A4.
            page.Width = XUnit.FromPoint(size.width); page.Height = XUnit.FromPoint(size.height);
            // XGraphics measures from the page's top-left corner, so on every page size the square
            // covers 100–200 pt down from the top.
            using (var graphics = XGraphics.FromPdfPage(page)) graphics.DrawRectangle(XBrushes.Black, 100, 100, 100, 100);
        }
        document.Save(path);
        return path;
    }

    static void Press(Control page, string buttonField) => ((Button)H.Get(page, buttonField)).PerformClick();

    [Fact]
    public void Watermark_TextIsOnEveryPage()
    {
        var d = H.Data();
        string inp = Path.Combine(d, "in.pdf"), outp = Path.Combine(d, "in_水印.pdf");
        Control tool = null;
        H.App(90000,
            (() => { Pdf(inp, (612, 792), (612, 792), (792, 612)); tool = H.Open("PDF加水印"); }, () => tool != null),
            (() => { H.Paths.Enqueue(inp); Press(tool, "btnBrowseInput"); }, () => true),
            (() => Press(tool, "btnStart"), () => File.Exists(outp)));
        Assert.True(H.Any("水印添加完成"), H.Messages);
        var texts = PdfTests.PageTexts(outp);
        Assert.Equal(3, texts.Length);
        // All three pages must carry the watermark text that is in the box when the tool opens,
        // including the landscape 792 × 612 page.
        Assert.All(texts, t => Assert.Contains("机密文件", t));
    }

    [Fact]
    public void Watermark_ImageIsDrawnAtTheChosenOpacity()
    {
        var d = H.Data();
        string inp = Path.Combine(d, "in.pdf"), outp = Path.Combine(d, "in_水印.pdf"), png = Path.Combine(d, "mark.png");
        // A solid black 100 × 100 PNG, so any darkening in the render comes only from its opacity.
        using (var black = new Bitmap(100, 100)) { using (var g = Graphics.FromImage(black)) g.Clear(Color.Black); black.Save(png, System.Drawing.Imaging.ImageFormat.Png); }
        Control tool = null;
        H.App(90000,
            (() => { Pdf(inp, (612, 792)); tool = H.Open("PDF加水印"); }, () => tool != null),
            (() => { H.Paths.Enqueue(inp); Press(tool, "btnBrowseInput"); }, () => true),
            (() => { H.Paths.Enqueue(png); Press(tool, "btnBrowseImage"); }, () => true),
            (() =>
            {
                ((CheckBox)H.Get(tool, "chkTextMode")).Checked = false; ((CheckBox)H.Get(tool, "chkImageMode")).Checked = true;
                ((NumericUpDown)H.Get(tool, "numOpacity")).Value = 30; ((NumericUpDown)H.Get(tool, "numAngle")).Value = 0;
                Press(tool, "btnStart");
            }, () => File.Exists(outp)));
        Assert.True(H.Any("水印添加完成"), H.Messages);
        // Rendering at 72 dpi gives one pixel per point, so (306, 396) is the centre of the 612 ×
        // 792 page, outside the drawn square. Black at 30 % opacity over white leaves a brightness
        // near 0.7, hence the 0.65–0.75 band.
        using (var pdf = PdfiumViewer.PdfDocument.Load(outp))
        using (var page = (Bitmap)pdf.Render(0, 72, 72, true))
            Assert.InRange(page.GetPixel(306, 396).GetBrightness(), 0.65f, 0.75f);
    }

    [Fact]
    public void PageNumbers_EachPageShowsItsNumberAndTheTotal_WithTheFontSubsetted()
    {
        var d = H.Data();
        string inp = Path.Combine(d, "in.pdf"), outp = Path.Combine(d, "numbered.pdf");
        Control tool = null;
        H.App(90000,
            (() => { Pdf(inp, (612, 792), (612, 792), (612, 792)); tool = H.Open("PDF加页码页脚"); }, () => tool != null),
            (() => { H.Paths.Enqueue(inp); Press(tool, "btnSelectInput"); }, () => true),
            (() => { H.Paths.Enqueue(outp); Press(tool, "btnStart"); }, () => H.Any("页码添加完成")));
        var texts = PdfTests.PageTexts(outp);
        // Page i of the three-page input must read exactly 第i / 共 3, with no other text.
        Assert.Equal(new[] { "第1 / 共 3", "第2 / 共 3", "第3 / 共 3" }, texts);
        // The output must stay under 1 MiB, which the test takes as the font being subsetted
        // rather than embedded whole.
        Assert.True(new FileInfo(outp).Length < 1024 * 1024, "page-numbered PDF is " + new FileInfo(outp).Length + " bytes");
    }

    [Fact]
    public void Encrypt_ThenDecryptWithTheOwnerPassword_AndAWrongPasswordShowsTheError()
    {
        var d = H.Data();
        // The encrypt output adds 加密 to the input name, and the decrypt output adds 解密 to that,
        // giving in_加密_解密.pdf.
        string inp = Path.Combine(d, "in.pdf"), encrypted = Path.Combine(d, "in_加密.pdf"), decrypted = Path.Combine(d, "in_加密_解密.pdf");
        Control tool = null; bool decryptedBeforeWrongPassword = false;
        H.App(90000,
            (() => { Pdf(inp, (612, 792), (612, 792), (612, 792)); tool = H.Open("PDF加密解密"); }, () => tool != null),
            (() => { H.Paths.Enqueue(inp); Press(tool, "btnBrowseInput"); }, () => true),
            (() => { ((TextBox)H.Get(tool, "txtOpenPwd")).Text = "open123"; ((TextBox)H.Get(tool, "txtOwnerPwd")).Text = "owner456"; Press(tool, "btnStart"); }, () => File.Exists(encrypted)),
            (() => { ((RadioButton)H.Get(tool, "rbDecrypt")).Checked = true; H.Paths.Enqueue(encrypted); Press(tool, "btnBrowseInput"); }, () => true),
            (() => { ((TextBox)H.Get(tool, "txtOldPwd")).Text = "owner456"; Press(tool, "btnStart"); }, () => File.Exists(decrypted)),
            (() => { using (var opened = PdfPigDocument.Open(decrypted)) decryptedBeforeWrongPassword = opened.NumberOfPages == 3 && !opened.IsEncrypted; File.Delete(decrypted); ((TextBox)H.Get(tool, "txtOldPwd")).Text = "wrong"; Press(tool, "btnStart"); }, () => true));
        // Without a password PdfPig refuses the encrypted file; with the open password it reads
        // all three pages.
        Assert.Throws<UglyToad.PdfPig.Exceptions.PdfDocumentEncryptedException>(() => PdfPigDocument.Open(encrypted));
        using (var opened = PdfPigDocument.Open(encrypted, new UglyToad.PdfPig.ParsingOptions { Password = "open123" })) Assert.Equal(3, opened.NumberOfPages);
        // This value was recorded in the last step, before the decrypted file was deleted and
        // before the wrong-password run.
        Assert.True(decryptedBeforeWrongPassword, H.Messages);
        // There must be exactly two completions, for the encryption and the owner-password
        // decryption; the third, wrong-password run must show an error box instead.
        Assert.Equal(2, H.Log.Count(l => l.Contains("[MessageBox 完成] 处理完成")));
        Assert.True(H.Any("[MessageBox 错误]"), H.Messages);
        // The decrypted file was deleted before the wrong-password run, so its absence shows that
        // run wrote nothing.
        Assert.False(File.Exists(decrypted));
    }

    [Fact]
    public void PdfToImage_RendersEachPageAt150Dpi_AndAsksForAFileFirst()
    {
        var d = H.Data();
        string inp = Path.Combine(d, "in.pdf"), folder = Path.Combine(d, "in_图片");
        Control tool = null;
        H.App(90000,
            (() => { Pdf(inp, (612, 792), (792, 612), (595, 842)); tool = H.Open("PDF转图片"); }, () => tool != null),
            (() => Press(tool, "btnStart"), () => true),
            (() => { H.Paths.Enqueue(inp); Press(tool, "btnBrowseInput"); }, () => true),
            (() => { ((ComboBox)H.Get(tool, "cboDpi")).SelectedItem = "150"; ((RadioButton)H.Get(tool, "rbPng")).Checked = true; Press(tool, "btnStart"); }, () => H.Any("转换完成")));
        // The first start press came before any file was chosen.
        Assert.True(H.Any("请先选择 PDF 文件！"), H.Messages);
        // At 150 dpi the size in pixels is points × 150 / 72, cut to whole pixels. So 612 × 792
        // gives 1275 × 1650, and the landscape page gives 1650 × 1275. The page 595 × 842 gives
        // 1239.58 × 1754.17, hence 1239 × 1754.
        var expected = new[] { (1275, 1650), (1650, 1275), (1239, 1754) };
        for (int i = 0; i < 3; i++)
            using (var image = new Bitmap(Path.Combine(folder, "in_第" + (i + 1) + "页.png")))
            {
                Assert.Equal(expected[i], (image.Width, image.Height));
                // The square spans 100–200 pt, about 208–417 px at 150 dpi. So (312, 312) lies
                // inside it and (100, 100) lies above and to the left of it.
                Assert.True(image.GetPixel(312, 312).GetBrightness() < 0.2f, "page " + (i + 1) + " square not drawn");
                Assert.True(image.GetPixel(100, 100).GetBrightness() > 0.9f, "page " + (i + 1) + " background not white");
            }
        // The folder must hold the three page images and nothing else.
        Assert.Equal(3, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void PdfToImage_IntoADefaultFolderThatIsAFile_ShowsTheError()
    {
        var d = H.Data();
        string inp = Path.Combine(d, "in.pdf");
        // A file named like the default output folder in_图片 stands where that folder would be
        // created.
        File.WriteAllText(Path.Combine(d, "in_图片"), "");
        Control tool = null;
        H.App(90000,
            (() => { Pdf(inp, (612, 792)); tool = H.Open("PDF转图片"); }, () => tool != null),
            (() => { H.Paths.Enqueue(inp); Press(tool, "btnBrowseInput"); }, () => true),
            (() => Press(tool, "btnStart"), () => H.Any("[MessageBox") && ((Button)H.Get(tool, "btnStart")).Enabled));
        // The run had to end with a message box and the start button enabled again; here that box
        // must be the error one.
        Assert.True(H.Any("[MessageBox 错误]"), H.Messages);
    }
}
