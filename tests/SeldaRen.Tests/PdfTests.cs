/*
 * Runs the merge, split, image-extraction, page-extraction, crop and PDF-to-TXT tool pages end to
 * end. It then tests their page-list parsers directly. The end-to-end tests write small PDFs with
 * Pdf, open a tool by title and enqueue paths into H.Paths and H.Folders before the presses that
 * use them. Their output is verified through PageTexts and Read. Several tests change a box or
 * option right after pressing start, to show that a run uses the values present at the press. The
 * last two tests call ParseRanges and ParsePages with 10 and compare the pages returned.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PdfSharp.Drawing;
using UglyToad.PdfPig;
using Xunit;

public class PdfTests
{
    // Writes a PDF of 200 × 300 pt pages, each showing its text (an empty text leaves the page blank).
    // Text needs the program's font resolver: call this from a step.
    static string Pdf(string dir, string name, params string[] pages)
    {
        // using var disposes the document when the method ends, after Save.
        using var doc = new PdfSharp.Pdf.PdfDocument();
        foreach (var text in pages)
        {
            var page = doc.AddPage(); page.Width = XUnit.FromPoint(200); page.Height = XUnit.FromPoint(300);
            // An empty text draws nothing, so that page has no text layer; the PDF-to-TXT test
            // uses this to get a blank page.
            if (text != "") using (var g = XGraphics.FromPdfPage(page)) g.DrawString(text, new XFont("Arial", 20), XBrushes.Black, 20, 50);
        }
        var path = Path.Combine(dir, name); doc.Save(path); return path;
    }

    // The text of each page of a PDF, as "a|b".
    static string Read(string path) => string.Join("|", PageTexts(path));

    /// <summary>
    /// PageTexts is public so that PdfStampTests can reuse it; it returns one entry per page, in
    /// page order, holding the text PdfPig reads.
    /// </summary>
    public static string[] PageTexts(string path) { using var doc = PdfDocument.Open(path); return doc.GetPages().Select(p => p.Text).ToArray(); }

    [Fact]
    public void Merge_JoinsTheFilesInTheListOrder()
    {
        var d = H.Data(); string a = null, b = null; Control tool = null;
        H.App(90000,
            (() => { a = Pdf(d, "a.pdf", "A1", "A2"); b = Pdf(d, "b.pdf", "B1"); tool = H.Open("合并PDF"); }, () => tool != null),
            (() => { H.Paths.Enqueue(b); H.Btn(tool, "添加").PerformClick(); }, () => true),
            (() => { H.Paths.Enqueue(a); H.Btn(tool, "添加").PerformClick(); }, () => true),
            (() => { ((ListBox)H.Get(tool, "lstFiles")).SelectedIndex = 1; H.Btn(tool, "上移").PerformClick(); }, () => true),
            (() => H.Btn(tool, "开始合并").PerformClick(), () => H.Any("合并完成")));
        Assert.True(H.Any("合并完成"), H.Messages);
        // b was added first and a second; moving the selected second entry (a) up reorders the
        // list to a, b, so the result reads A1|A2|B1. With no folder picked, the result is
        // expected next to the inputs.
        Assert.Equal("A1|A2|B1", Read(Path.Combine(d, "合并结果.pdf")));
    }

    [Fact]
    public void Merge_SavesIntoThePickedFolder_WhenFilesAreAddedAfterPickingIt()
    {
        // The folder is picked before any file is added, so adding the file must leave the chosen
        // output folder in place.
        var d = H.Data(); string outDir = Path.Combine(d, "out"), a = null; Control tool = null;
        Directory.CreateDirectory(outDir);
        H.App(90000,
            (() => { a = Pdf(d, "a.pdf", "A1"); tool = H.Open("合并PDF"); }, () => tool != null),
            (() => { H.Folders.Enqueue(outDir); H.Btn(tool, "选择文件夹").PerformClick(); }, () => true),
            (() => { H.Paths.Enqueue(a); H.Btn(tool, "添加").PerformClick(); }, () => true),
            (() => H.Btn(tool, "开始合并").PerformClick(), () => H.Any("合并完成")));
        Assert.True(H.Any("合并完成"), H.Messages);
        Assert.Equal(outDir, ((TextBox)H.Get(tool, "txtOutputPath")).Text);
        Assert.Equal("A1", Read(Path.Combine(outDir, "合并结果.pdf")));
        // Nothing may be written to the inputs' folder.
        Assert.False(File.Exists(Path.Combine(d, "合并结果.pdf")));
    }

    [Fact]
    public void Split_PerPage_ByRange_AndByCount()
    {
        var d = H.Data(); Control tool = null;
        string each = Path.Combine(d, "each"), range = Path.Combine(d, "range"), count = Path.Combine(d, "count");
        foreach (var f in new[] { each, range, count }) Directory.CreateDirectory(f);
        // A run counts as finished once its completion message has appeared runs times and the
        // start button is enabled again, so each run waits for the one before it.
        Func<bool> Finished(int runs) => () => H.Log.Count(l => l.Contains("拆分完成")) == runs && ((Button)H.Get(tool, "btnStart")).Enabled;
        void Run(string folder, string mode, string box, string value)
        {
            // Each run picks its own folder so that the three outputs can be told apart.
            H.Folders.Enqueue(folder); H.Btn(tool, "选择文件夹").PerformClick();
            ((RadioButton)H.Get(tool, mode)).PerformClick();
            if (box != null) ((TextBox)H.Get(tool, box)).Text = value;
            H.Btn(tool, "开始拆分").PerformClick();
        }
        H.App(90000,
            (() => { var pdf = Pdf(d, "doc.pdf", "P1", "P2", "P3", "P4", "P5"); tool = H.Open("拆分PDF"); H.Paths.Enqueue(pdf); H.Btn(tool, "选择文件...").PerformClick(); }, () => true),
            (() => Run(each, "rbPerPage", null, null), Finished(1)),
            (() => Run(range, "rbByRange", "txtRange", "4-5,2"), Finished(2)),
            (() => Run(count, "rbByCount", "txtPagesPerFile", "2"), Finished(3)));
        Assert.True(Finished(3)(), H.Messages);
        // Lists a folder's files, sorted by name, as name=text pairs.
        string Files(string folder) => string.Join(" ", Directory.GetFiles(folder).OrderBy(f => f).Select(f => Path.GetFileNameWithoutExtension(f) + "=" + Read(f)));
        Assert.Equal("doc_第1页=P1 doc_第2页=P2 doc_第3页=P3 doc_第4页=P4 doc_第5页=P5", Files(each));
        // Ranges keep the typed order, not the page order: 4-5 becomes the first part and 2 the
        // second.
        Assert.Equal("doc_第1份=P4|P5 doc_第2份=P2", Files(range));
        // Two pages per file over five pages leaves a last part of one page.
        Assert.Equal("doc_第1份=P1|P2 doc_第2份=P3|P4 doc_第3份=P5", Files(count));
    }

    [Fact]
    public void Split_IntoADefaultFolderThatIsAFile_ShowsTheError()
    {
        var d = H.Data(); Control tool = null;
        // A file takes the name of the default output folder doc_拆分, so the split cannot create
        // that folder.
        File.WriteAllText(Path.Combine(d, "doc_拆分"), "");
        H.App(90000,
            (() => { var pdf = Pdf(d, "doc.pdf", "P1"); tool = H.Open("拆分PDF"); H.Paths.Enqueue(pdf); H.Btn(tool, "选择文件...").PerformClick(); }, () => true),
            (() => H.Btn(tool, "开始拆分").PerformClick(), () => H.Any("[MessageBox") && ((Button)H.Get(tool, "btnStart")).Enabled));
        Assert.True(H.Any("[MessageBox 错误]"), H.Messages);
    }

    [Fact]
    public void ExtractImages_SavesTheEmbeddedPicture_AndSkipsTheIcon()
    {
        var d = H.Data(); Control tool = null;
        // Random(1) gives the same noisy 64 × 64 picture on every run; the noise makes any lossy
        // re-encoding show up in the pixel check below.
        var picture = new Bitmap(64, 64, PixelFormat.Format24bppRgb); var random = new Random(1);
        for (int i = 0; i < 64 * 64; i++) picture.SetPixel(i % 64, i / 64, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
        picture.Save(Path.Combine(d, "picture.png"), ImageFormat.Png);
        // An 8 × 8 red icon is drawn at 16 × 16 pt; the result expects only one saved image, so
        // this small one must be skipped.
        using (var icon = new Bitmap(8, 8, PixelFormat.Format24bppRgb)) { using (var g = Graphics.FromImage(icon)) g.Clear(Color.Red); icon.Save(Path.Combine(d, "icon.png"), ImageFormat.Png); }
        string src = Path.Combine(d, "doc.pdf");
        using (var doc = new PdfSharp.Pdf.PdfDocument())
        {
            using (var g = XGraphics.FromPdfPage(doc.AddPage()))
            {
                g.DrawImage(XImage.FromFile(Path.Combine(d, "picture.png")), 20, 20, 100, 100);
                g.DrawImage(XImage.FromFile(Path.Combine(d, "icon.png")), 20, 150, 16, 16);
            }
            doc.Save(src);
        }
        H.App(90000,
            (() => { tool = H.Open("PDF提取图片"); H.Paths.Enqueue(src); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() => H.Btn(tool, "开始提取").PerformClick(), () => H.Any("提取完成")));
        Assert.True(H.Any("提取完成！共 1 张"), H.Messages);
        var saved = Directory.GetFiles(Path.Combine(d, "doc_images"));
        // Names combine the three-digit page number and image number.
        Assert.Equal(new[] { "page001_img001.png" }, saved.Select(Path.GetFileName));
        using var back = new Bitmap(saved[0]);
        Assert.Equal(picture.Size, back.Size);
        // All 4096 pixels must match exactly.
        Assert.True(Enumerable.Range(0, 64 * 64).All(i => back.GetPixel(i % 64, i / 64).ToArgb() == picture.GetPixel(i % 64, i / 64).ToArgb()));
    }

    [Fact]
    public void ExtractImages_ReportsAnOutputPathThatIsAFile_AndUsesTheBoxesSetWhenStartIsPressed()
    {
        var d = H.Data(); Control tool = null; string src = Path.Combine(d, "doc.pdf"), icon = Path.Combine(d, "icon.png"), plain = Path.Combine(d, "plain.txt");
        File.WriteAllText(plain, "x");
        // An 8 × 8 bitmap, drawn at 16 × 16 pt below, is the only image in the file.
        using (var bitmap = new Bitmap(8, 8)) bitmap.Save(icon, ImageFormat.Png);
        using (var doc = new PdfSharp.Pdf.PdfDocument())
        {
            using (var g = XGraphics.FromPdfPage(doc.AddPage())) g.DrawImage(XImage.FromFile(icon), 20, 20, 16, 16);
            doc.Save(src);
        }
        H.App(90000,
            (() => { tool = H.Open("PDF提取图片"); H.Paths.Enqueue(src); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() => { ((TextBox)H.Get(tool, "txtOutput")).Text = plain; H.Btn(tool, "开始提取").PerformClick(); }, () => ((Button)H.Get(tool, "btnStart")).Enabled),
            (() =>
            {
                ((TextBox)H.Get(tool, "txtOutput")).Text = Path.Combine(d, "out");
                // chkSkip is unticked only after start is pressed; a result of 0 images shows that
                // the run used the ticked state present at the press.
                H.Btn(tool, "开始提取").PerformClick(); ((CheckBox)H.Get(tool, "chkSkip")).Checked = false;
            }, () => H.Any("提取完成")));
        // Neither press may escape as an exception, and the plain-file output path must be
        // reported in an error box.
        Assert.False(H.Any("[step threw]"), H.Messages);
        Assert.True(H.Any("[MessageBox 错误]"), H.Messages);
        Assert.True(H.Any("提取完成！共 0 张"), H.Messages);
        // The out folder must exist yet hold no file.
        Assert.Empty(Directory.GetFiles(Path.Combine(d, "out")));
    }

    [Fact]
    public void ExtractPages_SavesTheTypedPagesInDocumentOrder()
    {
        var d = H.Data(); Control tool = null;
        H.App(90000,
            (() => { var src = Pdf(d, "doc.pdf", "P1", "P2", "P3", "P4"); tool = H.Open("PDF指定页提取"); H.Paths.Enqueue(src); H.Btn(tool, "选择").PerformClick(); }, () => true),
            (() => { ((CheckBox)H.Get(tool, "chkAllPages")).Checked = false; ((TextBox)H.Get(tool, "txtPages")).Text = "4, 1-2"; H.Btn(tool, "开始提取").PerformClick(); }, () => H.Any("提取完成")));
        Assert.True(H.Any("提取完成"), H.Messages);
        // The typed list 4, 1-2 is saved in document order, not typed order, unlike the split
        // ranges.
        Assert.Equal("P1|P2|P4", Read(Path.Combine(d, "doc_提取.pdf")));
    }

    [Fact]
    public void ExtractPages_RangeBoxIsDisabledUntilAllPagesIsUnticked()
    {
        Control tool = null; bool atOpen = true, unticked = false;
        H.App(90000, (() =>
        {
            // The box's Enabled state is read right after opening and again right after unticking.
            tool = H.Open("PDF指定页提取"); var box = (TextBox)H.Get(tool, "txtPages"); atOpen = box.Enabled;
            ((CheckBox)H.Get(tool, "chkAllPages")).Checked = false; unticked = box.Enabled;
        }, () => true));
        Assert.False(atOpen);
        Assert.True(unticked);
    }

    [Fact]
    public void Crop_MovesTheFourEdgesOfTheChosenPage()
    {
        var d = H.Data(); Control tool = null; string outDir = Path.Combine(d, "out");
        Directory.CreateDirectory(outDir);
        H.App(90000,
            (() => { var src = Pdf(d, "doc.pdf", "P1", "P2"); tool = H.Open("PDF裁剪切边"); H.Paths.Enqueue(src); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() => { H.Folders.Enqueue(outDir); ((Button)H.Get(tool, "btnBrowseOutput")).PerformClick(); }, () => true),
            (() =>
            {
                ((NumericUpDown)H.Get(tool, "numLeft")).Value = 10; ((NumericUpDown)H.Get(tool, "numRight")).Value = 20;
                ((NumericUpDown)H.Get(tool, "numTop")).Value = 30; ((NumericUpDown)H.Get(tool, "numBottom")).Value = 40;
                ((CheckBox)H.Get(tool, "chkAllPages")).Checked = false; ((TextBox)H.Get(tool, "txtPages")).Text = "2";
                H.Btn(tool, "开始裁剪").PerformClick();
            }, () => H.Any("裁剪完成")));
        Assert.True(H.Any("裁剪完成"), H.Messages);
        using var doc = PdfDocument.Open(Path.Combine(outDir, "doc.pdf"));
        // Page 1 is left as it is. Page 2's 200 × 300 box loses 10 on the left, 40 at the bottom,
        // 20 on the right and 30 at the top. That gives 10,40,180,270 for both MediaBox and
        // CropBox.
        Assert.Equal("0,0,200,300 0,0,200,300|10,40,180,270 10,40,180,270", string.Join("|", doc.GetPages().Select(p =>
            $"{p.MediaBox.Bounds.Left},{p.MediaBox.Bounds.Bottom},{p.MediaBox.Bounds.Right},{p.MediaBox.Bounds.Top} {p.CropBox.Bounds.Left},{p.CropBox.Bounds.Bottom},{p.CropBox.Bounds.Right},{p.CropBox.Bounds.Top}")));
    }

    [Fact]
    public void Crop_MovesTheEdgesWithinEachPagesOwnBox_WhenMovedFromTheOriginOrTurned()
    {
        var d = H.Data(); Control tool = null; string outDir = Path.Combine(d, "out"), src = Path.Combine(d, "doc.pdf");
        using (var doc = new PdfSharp.Pdf.PdfDocument())
        {
            // This page's box starts at (100, 50) rather than at the origin.
            doc.AddPage().MediaBox = new PdfSharp.Pdf.PdfRectangle(new XPoint(100, 50), new XPoint(300, 350));
            // This page is turned by 90 degrees.
            var turned = doc.AddPage(); turned.MediaBox = new PdfSharp.Pdf.PdfRectangle(new XPoint(0, 0), new XPoint(200, 300)); turned.Rotate = 90;
            doc.Save(src);
        }
        H.App(90000,
            (() => { tool = H.Open("PDF裁剪切边"); H.Paths.Enqueue(src); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() => { H.Folders.Enqueue(outDir); ((Button)H.Get(tool, "btnBrowseOutput")).PerformClick(); }, () => true),
            (() =>
            {
                ((NumericUpDown)H.Get(tool, "numLeft")).Value = 10; ((NumericUpDown)H.Get(tool, "numRight")).Value = 20;
                ((NumericUpDown)H.Get(tool, "numTop")).Value = 30; ((NumericUpDown)H.Get(tool, "numBottom")).Value = 40;
                H.Btn(tool, "开始裁剪").PerformClick();
            }, () => H.Any("裁剪完成")));
        Assert.True(H.Any("裁剪完成"), H.Messages);
        using var result = PdfDocument.Open(Path.Combine(outDir, "doc.pdf"));
        // The moved page gives 100+10, 50+40, 300−20 and 350−30, that is 110,90,280,320. The
        // turned page gets the same edges as an unturned 200 × 300 page, so the margins are
        // measured on its unrotated box.
        Assert.Equal("110,90,280,320|10,40,180,270", string.Join("|", result.GetPages().Select(p =>
            $"{p.MediaBox.Bounds.Left},{p.MediaBox.Bounds.Bottom},{p.MediaBox.Bounds.Right},{p.MediaBox.Bounds.Top}")));
    }

    [Fact]
    public void Crop_UsesTheMarginsSetWhenStartIsPressed_AndReportsAnOutputPathThatIsAFile()
    {
        var d = H.Data(); Control tool = null; string outDir = Path.Combine(d, "out"), plain = Path.Combine(d, "plain.txt"), failed = null;
        File.WriteAllText(plain, "x");
        NumericUpDown Num(string n) => (NumericUpDown)H.Get(tool, n);
        H.App(90000,
            (() => { var src = Pdf(d, "doc.pdf", "P1"); tool = H.Open("PDF裁剪切边"); H.Paths.Enqueue(src); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() => { ((TextBox)H.Get(tool, "txtOutput")).Text = plain; H.Btn(tool, "开始裁剪").PerformClick(); }, () => ((Button)H.Get(tool, "btnStart")).Enabled),
            (() =>
            {
                // The failed first run left a status that starts with ❌; it is saved before the
                // next run changes it.
                failed = ((Label)H.Get(tool, "lblStatus")).Text; ((TextBox)H.Get(tool, "txtOutput")).Text = outDir;
                Num("numLeft").Value = 10; Num("numRight").Value = 20; Num("numTop").Value = 30; Num("numBottom").Value = 40;
                H.Btn(tool, "开始裁剪").PerformClick();
                // Margins of 50 set after the press must not reach the running crop.
                Num("numLeft").Value = 50; Num("numRight").Value = 50; Num("numTop").Value = 50; Num("numBottom").Value = 50;
            }, () => H.Any("裁剪完成")));
        Assert.False(H.Any("[step threw]"), H.Messages);
        Assert.StartsWith("❌", failed);
        Assert.True(H.Any("裁剪完成"), H.Messages);
        using var result = PdfDocument.Open(Path.Combine(outDir, "doc.pdf"));
        var box = result.GetPage(1).MediaBox.Bounds;
        // Only the 10/20/30/40 margins present at the press may appear in the result.
        Assert.Equal("10,40,180,270", $"{box.Left},{box.Bottom},{box.Right},{box.Top}");
    }

    [Fact]
    public void PdfToTxt_SavesEachPagesText_AndNamesTheBlankPage()
    {
        var d = H.Data(); Control tool = null;
        H.App(90000,
            (() => { var src = Pdf(d, "doc.pdf", "你好Page1", "Page2", ""); tool = H.Open("PDF转TXT"); H.Paths.Enqueue(src); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() => H.Btn(tool, "开始提取").PerformClick(), () => H.Any("提取完成")));
        Assert.True(H.Any("提取完成"), H.Messages);
        // Lines are joined with |, so || marks an empty line. Each page's text follows a 第 n / 3
        // header, and the blank third page is listed under the notice for pages without a text
        // layer.
        Assert.Equal("--- 第 1 / 3 页 ---|你好Page1||--- 第 2 / 3 页 ---|Page2||⚠ 检测到扫描件 / 图片型 PDF，以下页面无文字层，无法提取：|  第 3 页||"
            + "💡 建议：扫描件请使用 OCR 工具（Tesseract / PaddleOCR）识别后再提取。", string.Join("|", File.ReadAllLines(Path.Combine(d, "doc_提取.txt"))));
    }

    [Fact]
    public void PdfToTxt_UsesThePathsTypedIntoTheBoxes()
    {
        // typed is a non-default output path: it is typed into the box before any browse, and set
        // again after browsing.
        var d = H.Data(); Control tool = null; string src = null, typed = Path.Combine(d, "typed.txt");
        H.App(90000,
            (() => { src = Pdf(d, "doc.pdf", "Page1"); tool = H.Open("PDF转TXT"); ((TextBox)H.Get(tool, "txtInput")).Text = src; ((TextBox)H.Get(tool, "txtOutput")).Text = typed; }, () => true),
            (() => H.Btn(tool, "开始提取").PerformClick(), () => H.Any("[MessageBox")),
            (() => { H.Paths.Enqueue(src); H.Btn(tool, "浏览").PerformClick(); ((TextBox)H.Get(tool, "txtOutput")).Text = typed; File.Delete(typed); }, () => true),
            (() => H.Btn(tool, "开始提取").PerformClick(), () => H.Log.Count(l => l.Contains("[MessageBox")) == 2));
        // Both runs must complete: the first from paths only typed into the boxes, the second
        // after a browse. Before the second run the output box was set back to typed and the
        // earlier file deleted, so the second write shows.
        Assert.Equal(2, H.Log.Count(l => l.Contains("提取完成")));
        Assert.Contains("Page1", File.ReadAllText(typed));
        // No file may appear under the default name next to the input.
        Assert.False(File.Exists(Path.Combine(d, "doc_提取.txt")));
    }

    [Fact]
    public void SplitRanges_AreClampedIntoTheDocument_AndMalformedOnesRefused()
    {
        string Ranges(string text)
        {
            string result = null;
            Ui.Invoke(() =>
            {
                // The parser runs on a new UcPdfSplit with 10. Start and End are zero-based, so 1
                // is added to print page numbers. A parse error arrives wrapped in
                // TargetInvocationException, and its message becomes the result.
                try { result = string.Join(",", ((IEnumerable)H.Call(new SeldaRen.UcPdfSplit(), "ParseRanges", text, 10)).Cast<object>().Select(r => $"{(int)H.Get(r, "Start") + 1}-{(int)H.Get(r, "End") + 1}")); }
                catch (TargetInvocationException e) { result = e.InnerException.Message; }
            });
            return result;
        }
        Assert.Equal("1-3,5-5,7-10", Ranges("1-3, 5 ,7-10"));
        // Ranges outside the document are clamped, not dropped: 0-99 becomes 1-10, and both 12 and
        // 15-20 shrink to 10-10.
        Assert.Equal("1-10,10-10,10-10", Ranges("0-99,12,15-20"));
        // Reversed, double-dashed, negative and non-numeric entries throw, with a message naming
        // the bad entry.
        Assert.Equal("起始页不能大于结束页：5-2", Ranges("5-2"));
        Assert.Equal("无效的页码范围：1-2-3", Ranges("1-2-3"));
        Assert.Equal("无效的页码：-3", Ranges("-3"));
        Assert.Equal("无效的页码：x", Ranges("x"));
    }

    [Fact]
    public void PageLists_OfExtractAndCrop_KeepOnlyPagesInTheDocument()
    {
        // Both tool pages are created by type name from the program's assembly and checked against
        // the same expectations. Each result is prefixed with the tool name so a failure shows
        // which tool it came from.
        foreach (var tool in new[] { "UcPdfExtractPages", "UcPdfCrop" })
        {
            string Pages(string text)
            {
                string result = null;
                Ui.Invoke(() => result = string.Join(",", ((System.Collections.Generic.HashSet<int>)H.Call(Activator.CreateInstance(typeof(SeldaRen.Form1).Assembly.GetType("SeldaRen." + tool)), "ParsePages", text, 10)).OrderBy(p => p)));
                return tool + ": " + result;
            }
            // Unlike split ranges, pages beyond 10 are dropped: 12 is left out, while 5-8 expands
            // to four pages.
            Assert.Equal(tool + ": 3,5,6,7,8", Pages("3, 5-8, 12"));
            // 11 and the 0 of 0-2 fall outside the document, and 9-20 is cut to 9 and 10.
            // Meanwhile x, 1-2-3 and -3 raise no error, and the result is 1,2,9,10.
            Assert.Equal(tool + ": 1,2,9,10", Pages("0-2, x, 1-2-3, 11, -3, 9-20"));
            // Blank input yields an empty set.
            Assert.Equal(tool + ": ", Pages(" "));
        }
    }
}
