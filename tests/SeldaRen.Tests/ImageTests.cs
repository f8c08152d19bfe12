/*
 * End-to-end tests for the image tool pages: white background, watermark, rename, compress,
 * resize/crop and icon extraction. Picture and Load create the fixtures and read the results back.
 * Near compares colours with a tolerance that absorbs JPEG loss, and ChooseFolder and Run build
 * the shared folder and start steps. Most tests check the page's final status line, whose totals
 * read like 完成：成功 1，跳过 0，失败 0. They also sample the sizes and pixels of the output files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class ImageTests
{
    // Draws a picture of the given size and saves it as JPEG (.jpg) or PNG (any other name).
    public static string Picture(string dir, string name, int width, int height, Action<Graphics> draw)
    {
        var path = Path.Combine(dir, name);
        using (var bmp = new Bitmap(width, height))
        {
            using (var g = Graphics.FromImage(bmp)) draw(g);
            // The extension test is case-sensitive, so "x.JPG" would be saved as PNG. A Bitmap
            // made from a size alone is fully transparent until drawn on, so a PNG keeps the areas
            // left undrawn transparent.
            bmp.Save(path, name.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png);
        }
        return path;
    }

    // A saved image read back into memory, the file left closed.
    public static Bitmap Load(string path) { using (var img = Image.FromFile(path)) return new Bitmap(img); }

    /// <summary>
    /// Alpha is ignored, and each of R, G and B may differ by up to tolerance inclusive. For
    /// example, (205,255,250) is near (200,255,255) at tolerance 5.
    /// </summary>
    static bool Near(Color c, Color want, int tolerance) => Math.Abs(c.R - want.R) <= tolerance && Math.Abs(c.G - want.G) <= tolerance && Math.Abs(c.B - want.B) <= tolerance;
    static string Status(Control page) => ((Control)H.Get(page, "lblStatus")).Text;
    static string Folder(Control page) => ((Control)H.Get(page, "txtInput")).Text;

    // Steps that choose the folder through the page's own button and its folder dialog.
    static (Action, Func<bool>) ChooseFolder(Func<Control> page, string dir) =>
        (() => { H.Folders.Enqueue(dir); H.Btn(page(), "选择文件夹").PerformClick(); }, () => Folder(page()) == dir);

    // Steps that press the page's start button and wait for its worker to report the end of the run.
    static (Action, Func<bool>) Run(Func<Control> page, string button) =>
        (() => H.Btn(page(), button).PerformClick(), () => Status(page()).StartsWith("完成"));

    /// <summary>
    /// The background (245,250,241) is near-white, while the red square and the (200,255,255) patch
    /// are not. Only the inner background may turn white, and the outer 5 pixels keep their colour.
    /// notes.txt counts in no total on the first run, and the second run must write nothing new and
    /// report two skips.
    /// </summary>
    [Fact]
    public void WhiteBackground_WhitensNearWhiteInside_KeepsTheRest_AndSkipsItsOutputsOnARerun()
    {
        var d = H.Data();
        Picture(d, "a.png", 100, 100, g =>
        {
            g.Clear(Color.FromArgb(245, 250, 241));
            g.FillRectangle(Brushes.Red, 40, 40, 20, 20);
            g.FillRectangle(new SolidBrush(Color.FromArgb(200, 255, 255)), 70, 20, 10, 10);
        });
        File.WriteAllText(Path.Combine(d, "notes.txt"), "not an image");
        // first keeps the status of run one, because the second run replaces the label text.
        Control page = null; string first = null;
        H.App(90000,
            (() => page = H.Open("图片转白底图"), () => page != null),
            ChooseFolder(() => page, d),
            Run(() => page, "开始转白底"),
            (() => { first = Status(page); H.Btn(page, "开始转白底").PerformClick(); }, () => Status(page).StartsWith("完成")));
        Assert.Equal("完成：成功 1，跳过 0，失败 0", first);
        Assert.Equal("完成：成功 0，跳过 2，失败 0", Status(page));
        // Three names in all means the rerun created no further file.
        Assert.Equal(new[] { "a.png", "notes.txt", "白底_a.jpg" }, Directory.GetFiles(d).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        using (var bmp = Load(Path.Combine(d, "白底_a.jpg")))
        {
            Assert.True(Near(bmp.GetPixel(25, 25), Color.White, 2), "near-white inside: " + bmp.GetPixel(25, 25));
            Assert.True(Near(bmp.GetPixel(50, 50), Color.Red, 20), "object: " + bmp.GetPixel(50, 50));
            Assert.True(Near(bmp.GetPixel(75, 25), Color.FromArgb(200, 255, 255), 12), "below threshold: " + bmp.GetPixel(75, 25));
            Assert.True(Near(bmp.GetPixel(2, 2), Color.FromArgb(245, 250, 241), 4), "5-pixel border kept: " + bmp.GetPixel(2, 2));
        }
    }

    /// <summary>
    /// On a plain blue 400×300 picture, the text must light up more than 200 pixels in the
    /// bottom-right quarter and change nothing in the top-left quarter. A lit pixel is one whose
    /// red channel is above 80, against blue's 20.
    /// </summary>
    [Fact]
    public void Watermark_PutsTheShopNameInTheBottomRightCorner()
    {
        var d = H.Data();
        var blue = Color.FromArgb(20, 40, 120);
        Picture(d, "a.png", 400, 300, g => g.Clear(blue));
        Control page = null;
        H.App(90000,
            (() => page = H.Open("图片批量加水印"), () => page != null),
            ChooseFolder(() => page, d),
            Run(() => page, "开始加水印"));
        Assert.Equal("完成：成功 1，跳过 0，失败 0", Status(page));
        using (var bmp = Load(Path.Combine(d, "水印_a.jpg")))
        {
            Assert.Equal(new Size(400, 300), bmp.Size);
            // Range(200, 200) covers x 200 to 399 and Range(150, 150) covers y 150 to 299, which
            // together make the bottom-right quarter.
            var marked = Enumerable.Range(200, 200).SelectMany(x => Enumerable.Range(150, 150).Select(y => bmp.GetPixel(x, y))).Count(c => c.R > 80);
            var elsewhere = Enumerable.Range(0, 200).SelectMany(x => Enumerable.Range(0, 150).Select(y => bmp.GetPixel(x, y))).Count(c => !Near(c, blue, 8));
            Assert.True(marked > 200, "light text pixels in the corner: " + marked);
            Assert.Equal(0, elsewhere);
        }
    }

    /// <summary>
    /// Both images must be named IMG_ plus a three-digit number and keep their extension, while
    /// notes.txt keeps its name. A message containing 确认重命名 must appear before the run.
    /// </summary>
    [Fact]
    public void BatchRename_NumbersTheImagesWithThePrefix_AndLeavesOtherFiles()
    {
        var d = H.Data();
        Picture(d, "a.png", 30, 20, g => g.Clear(Color.Green));
        Picture(d, "b.jpg", 40, 10, g => g.Clear(Color.Blue));
        File.WriteAllText(Path.Combine(d, "notes.txt"), "not an image");
        Control page = null;
        H.App(90000,
            (() => page = H.Open("图片批量重命名"), () => page != null),
            ChooseFolder(() => page, d),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(page, "开始重命名").PerformClick(); }, () => Status(page).StartsWith("完成")));
        Assert.True(H.Any("确认重命名"), H.Messages);
        Assert.Equal("完成：成功 2，跳过 0，失败 0", Status(page));
        var names = Directory.GetFiles(d).Select(Path.GetFileName).ToList();
        // The test does not fix which image gets 001, so each is found by its extension and
        // checked by size: 30×20 for the PNG and 40×10 for the JPEG. This shows each file kept its
        // own content and extension.
        Assert.Equal(new[] { "IMG_001", "IMG_002", "notes" }, names.Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
        using (var png = Load(Path.Combine(d, names.Single(n => n.EndsWith(".png"))))) Assert.Equal(new Size(30, 20), png.Size);
        using (var jpg = Load(Path.Combine(d, names.Single(n => n.StartsWith("IMG") && n.EndsWith(".jpg"))))) Assert.Equal(new Size(40, 10), jpg.Size);
    }

    /// <summary>
    /// Deleting the folder between the confirmation and the worker's listing must end the run with
    /// a status starting 失败 and leave the start button enabled again.
    /// </summary>
    [Fact]
    public void BatchRename_AFolderRemovedAfterTheConfirmation_EndsTheRunWithAFailure()
    {
        var d = H.Data();
        Picture(d, "a.png", 30, 20, g => g.Clear(Color.Green));
        Control page = null;
        H.App(90000,
            (() => page = H.Open("图片批量重命名"), () => page != null),
            ChooseFolder(() => page, d),
            (() =>
            {
                // The folder goes once the run is confirmed, before the worker lists it.
                var status = (Label)H.Get(page, "lblStatus");
                status.TextChanged += (s, e) => { if (status.Text == "处理中...") Directory.Delete(d, true); };
                H.Answers.Enqueue("Yes"); H.Btn(page, "开始重命名").PerformClick();
            }, () => H.Btn(page, "开始重命名").Enabled));
        Assert.StartsWith("失败", Status(page));
    }

    /// <summary>
    /// A 1200×900 PNG of random squares is over the 200 KB target and must be compressed to within
    /// 20% of it at full size. A 100×100 orange JPEG already under the target counts as 已达标 and
    /// gets no 压缩_ file.
    /// </summary>
    [Fact]
    public void Compress_BringsALargeImageNearTheTargetSize_AndLeavesOneAlreadyUnderIt()
    {
        var d = H.Data();
        // A fixed seed gives the same noise on every run, so the file sizes and the outcome are
        // repeatable.
        var random = new Random(1);
        Picture(d, "big.png", 1200, 900, g =>
        {
            for (int i = 0; i < 40000; i++)
                using (var brush = new SolidBrush(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256))))
                    g.FillRectangle(brush, random.Next(1200), random.Next(900), 6, 6);
        });
        Picture(d, "small.jpg", 100, 100, g => g.Clear(Color.Orange));
        Control page = null;
        H.App(120000,
            (() => page = H.Open("图片批量压缩"), () => page != null),
            ChooseFolder(() => page, d),
            Run(() => page, "开始压缩"));
        Assert.Equal("完成：成功 1，已达标 1，跳过 0，失败 0", Status(page));
        Assert.False(File.Exists(Path.Combine(d, "压缩_small.jpg")));
        var output = Path.Combine(d, "压缩_big.jpg");
        // 200 × 1024 = 204800 bytes, so the accepted range is 163840 to 245760.
        long target = 200 * 1024;
        // The search keeps the quality whose size comes closest to the target, a little over it or under it.
        Assert.InRange(new FileInfo(output).Length, target * 8 / 10, target * 12 / 10);
        using (var bmp = Load(output)) Assert.Equal(new Size(1200, 900), bmp.Size);
    }

    /// <summary>
    /// Mode index 1 with a long-edge limit of 800 scales 2400×1200 by one third to 800×400 and
    /// 600×1200 by two thirds to 400×800. It leaves 500×300 as 已达标 with no file. Mode index 2 then
    /// turns clear.png into a JPEG with white around the red square and leaves small.jpg alone.
    /// </summary>
    [Fact]
    public void Compress_LimitsTheLongEdge_AndTurnsTransparentPngIntoWhiteJpg()
    {
        var edge = H.Data(); var convert = H.Data();
        Picture(edge, "wide.png", 2400, 1200, g => g.Clear(Color.Teal));
        Picture(edge, "tall.png", 600, 1200, g => g.Clear(Color.Teal));
        Picture(edge, "within.png", 500, 300, g => g.Clear(Color.Teal));
        // Outside the red square the bitmap is never drawn on, so clear.png is transparent there.
        // A JPEG has no alpha, so the white expected at (5,5) must come from the page.
        Picture(convert, "clear.png", 64, 64, g => g.FillRectangle(Brushes.Red, 16, 16, 32, 32));
        Picture(convert, "small.jpg", 50, 50, g => g.Clear(Color.Orange));
        Control page = null; string limited = null;
        H.App(120000,
            (() => page = H.Open("图片批量压缩"), () => page != null),
            (() => { ((ComboBox)H.Get(page, "cmbMode")).SelectedIndex = 1; ((NumericUpDown)H.Get(page, "numMaxDim")).Value = 800; }, () => true),
            ChooseFolder(() => page, edge),
            Run(() => page, "开始压缩"),
            (() => { limited = Status(page); ((ComboBox)H.Get(page, "cmbMode")).SelectedIndex = 2; }, () => true),
            ChooseFolder(() => page, convert),
            Run(() => page, "开始压缩"));
        Assert.Equal("完成：成功 2，已达标 1，跳过 0，失败 0", limited);
        using (var wide = Load(Path.Combine(edge, "压缩_wide.jpg"))) Assert.Equal(new Size(800, 400), wide.Size);
        using (var tall = Load(Path.Combine(edge, "压缩_tall.jpg"))) Assert.Equal(new Size(400, 800), tall.Size);
        Assert.False(File.Exists(Path.Combine(edge, "压缩_within.jpg")));
        Assert.Equal("完成：成功 1，已达标 1，跳过 0，失败 0", Status(page));
        using (var clear = Load(Path.Combine(convert, "压缩_clear.jpg")))
        {
            Assert.True(Near(clear.GetPixel(5, 5), Color.White, 3), "transparent became " + clear.GetPixel(5, 5));
            Assert.True(Near(clear.GetPixel(32, 32), Color.Red, 20), "centre " + clear.GetPixel(32, 32));
        }
        Assert.False(File.Exists(Path.Combine(convert, "压缩_small.jpg")));
    }

    /// <summary>
    /// Transparency must become white both in the mode the page starts in, which gave the
    /// target-size result above, and in the long-edge mode.
    /// </summary>
    [Fact]
    public void Compress_TurnsTransparencyWhiteInTheTargetSizeAndLongEdgeModes()
    {
        var target = H.Data(); var edge = H.Data();
        var random = new Random(1);
        // Noise on the left half keeps the PNG over the target size; the right half stays transparent.
        Picture(target, "clear.png", 1200, 900, g =>
        {
            // random.Next(594) plus the 6-pixel width reaches at most x 598, so columns 599 to
            // 1199 stay transparent and (900,450) samples them.
            for (int i = 0; i < 20000; i++)
                using (var brush = new SolidBrush(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256))))
                    g.FillRectangle(brush, random.Next(594), random.Next(900), 6, 6);
        });
        // Scaling 800×400 to a 400 long edge halves it. (300,100) maps to (600,200) in the
        // transparent right half, and (100,100) maps to (200,200) in the red left half.
        Picture(edge, "clear.png", 800, 400, g => g.FillRectangle(Brushes.Red, 0, 0, 400, 400));
        Control page = null;
        H.App(120000,
            (() => page = H.Open("图片批量压缩"), () => page != null),
            ChooseFolder(() => page, target),
            Run(() => page, "开始压缩"),
            (() => { ((ComboBox)H.Get(page, "cmbMode")).SelectedIndex = 1; ((NumericUpDown)H.Get(page, "numMaxDim")).Value = 400; }, () => true),
            ChooseFolder(() => page, edge),
            Run(() => page, "开始压缩"));
        using (var bmp = Load(Path.Combine(target, "压缩_clear.jpg")))
            Assert.True(Near(bmp.GetPixel(900, 450), Color.White, 8), "target size, transparent became " + bmp.GetPixel(900, 450));
        using (var bmp = Load(Path.Combine(edge, "压缩_clear.jpg")))
        {
            Assert.Equal(new Size(400, 200), bmp.Size);
            Assert.True(Near(bmp.GetPixel(300, 100), Color.White, 8), "long edge, transparent became " + bmp.GetPixel(300, 100));
            Assert.True(Near(bmp.GetPixel(100, 100), Color.Red, 20), "long edge, red became " + bmp.GetPixel(100, 100));
        }
    }

    /// <summary>
    /// Logo mode (index 1) at 左上角 and full opacity: the 200×100 red logo is scaled to a quarter of
    /// the 400 width and keeps its 2:1 shape.
    /// </summary>
    [Fact]
    public void Watermark_WithALogo_ScalesItToAQuarterOfTheWidth_AtTheChosenCorner()
    {
        var d = H.Data(); var logo = Path.Combine(H.Data(), "logo.png");
        Picture(d, "a.png", 400, 300, g => g.Clear(Color.Gray));
        Picture(Path.GetDirectoryName(logo), "logo.png", 200, 100, g => g.Clear(Color.Red));
        Control page = null;
        H.App(90000,
            (() => page = H.Open("图片批量加水印"), () => page != null),
            (() =>
            {
                ((ComboBox)H.Get(page, "cmbType")).SelectedIndex = 1;
                ((ComboBox)H.Get(page, "cmbPosition")).SelectedItem = "左上角";
                ((NumericUpDown)H.Get(page, "numOpacity")).Value = 100;
                H.Paths.Enqueue(logo); H.Btn(page, "选择Logo").PerformClick();
            }, () => true),
            ChooseFolder(() => page, d),
            Run(() => page, "开始加水印"));
        Assert.Equal("完成：成功 1，跳过 0，失败 0", Status(page));
        // (25,25) and (115,65) fall inside x 20 to 119, y 20 to 69. (125,40) lies just right of
        // that area and (60,75) just below it, so the logo can be neither larger nor placed
        // further right or lower.
        using (var bmp = Load(Path.Combine(d, "水印_a.jpg")))
        {
            // 200×100 on a 400-pixel-wide image: 100×50 at the 20-pixel margin.
            foreach (var (x, y, want) in new[] { (25, 25, Color.Red), (115, 65, Color.Red), (125, 40, Color.Gray), (60, 75, Color.Gray), (300, 200, Color.Gray) })
                Assert.True(Near(bmp.GetPixel(x, y), want, 20), $"({x},{y}) is {bmp.GetPixel(x, y)}");
        }
    }

    /// <summary>
    /// Three shapes per folder, each blue with a red middle third, are sized to 100×100. The first
    /// run uses the page's starting mode and the second uses mode index 1. Pressing 开始处理 before any
    /// folder is chosen must bring up 请先选择图片文件夹.
    /// </summary>
    [Fact]
    public void ResizeCrop_GivesEachImageTheChosenSize_FittedOrFilled_AndAsksForAFolderFirst()
    {
        var fit = H.Data(); var fill = H.Data();
        foreach (var dir in new[] { fit, fill })
            foreach (var (name, width, height) in new[] { ("wide.png", 300, 150), ("tall.png", 120, 240), ("square.jpg", 200, 200) })
                Picture(dir, name, width, height, g =>
                {
                    g.Clear(Color.Blue);
                    g.FillRectangle(Brushes.Red, width / 3, height / 3, width / 3, height / 3);
                });
        Control page = null;
        H.App(120000,
            (() => page = H.Open("图片批量裁剪缩放"), () => page != null),
            (() => H.Btn(page, "开始处理").PerformClick(), () => true),
            (() => { ((NumericUpDown)H.Get(page, "numWidth")).Value = 100; ((NumericUpDown)H.Get(page, "numHeight")).Value = 100; }, () => true),
            ChooseFolder(() => page, fit),
            Run(() => page, "开始处理"),
            (() => ((ComboBox)H.Get(page, "cmbMode")).SelectedIndex = 1, () => true),
            ChooseFolder(() => page, fill),
            Run(() => page, "开始处理"));
        Assert.True(H.Any("请先选择图片文件夹"), H.Messages);
        // Only the last run's status is still on the label, so this checks the fill pass alone.
        Assert.Equal("完成：成功 3，跳过 0，失败 0", Status(page));
        foreach (var (dir, filled) in new[] { (fit, false), (fill, true) })
            foreach (var name in new[] { "wide", "tall", "square" })
                using (var bmp = Load(Path.Combine(dir, "缩放_" + name + ".jpg")))
                {
                    Assert.Equal(new Size(100, 100), bmp.Size);
                    Assert.True(Near(bmp.GetPixel(50, 50), Color.Red, 30), name + " centre: " + bmp.GetPixel(50, 50));
                    // A corner is blank only when a picture of another shape is fitted whole.
                    var corner = filled || name == "square" ? Color.Blue : Color.White;
                    // Fitting 300×150 into 100×100 gives 100×50, centred so that about 25 rows
                    // above it stay blank, and (1,1) falls in them. Filling scales it to 200×100
                    // and crops the sides, so (1,1) is blue.
                    Assert.True(Near(bmp.GetPixel(1, 1), corner, 30), name + (filled ? " filled" : " fitted") + " corner: " + bmp.GetPixel(1, 1));
                }
    }

    /// <summary>
    /// The same 32×32 icon, with a red left half and a blue right half, must be listed as 32×32
    /// both from the .ico and from an exe built with it. It must also export as a PNG with both
    /// halves in place.
    /// </summary>
    [Fact]
    public void IconExtractor_ListsTheIconOfAnIcoAndOfAnExe_AndExportsItAsPng()
    {
        var d = H.Data();
        var ico = Path.Combine(d, "two.ico");
        using (var bmp = new Bitmap(32, 32))
        {
            using (var g = Graphics.FromImage(bmp)) { g.Clear(Color.Red); g.FillRectangle(Brushes.Blue, 16, 0, 16, 32); }
            using (var icon = Icon.FromHandle(bmp.GetHicon())) using (var fs = File.Create(ico)) icon.Save(fs);
        }
        var source = Path.Combine(d, "app.cs"); var exe = Path.Combine(d, "app.exe");
        File.WriteAllText(source, "class App { static void Main() { } }");
        // mcs, the Mono C# compiler, embeds the .ico as the exe's Win32 icon. The test waits for
        // it to exit before the exe is read.
        using (var mcs = Process.Start(new ProcessStartInfo("mcs", $"-out:\"{exe}\" -win32icon:\"{ico}\" \"{source}\"") { UseShellExecute = false }))
            mcs.WaitForExit();
        var png = Path.Combine(d, "out.png");
        Control page = null; string fromIco = null, fromExe = null;
        H.App(90000,
            (() => page = H.Open("图标提取"), () => page != null),
            (() =>
            {
                var list = (ListView)H.Get(page, "lvIcons");
                H.Paths.Enqueue(ico); H.Btn(page, "选择文件").PerformClick();
                fromIco = string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text)) + " " + Status(page).Trim();
                H.Paths.Enqueue(exe); H.Btn(page, "选择文件").PerformClick();
                fromExe = string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text)) + " " + Status(page).Trim();
            }, () => true),
            (() => { H.Paths.Enqueue(png); H.Btn(page, "导出 PNG").PerformClick(); }, () => File.Exists(png)));
        Assert.Equal("32×32 ✅ 找到 1 个图标", fromIco);
        Assert.Equal("32×32 ✅ 找到 1 个图标", fromExe);
        using (var bmp = Load(png))
        {
            Assert.Equal(new Size(32, 32), bmp.Size);
            // Exact ARGB matches work because PNG is lossless, and checking both halves also
            // catches a mirrored image.
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(4, 16).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(28, 16).ToArgb());
        }
    }

    /// <summary>
    /// One .ico holding 16, 32 and 48 pixel images must list only the 32×32 entry after loading,
    /// then the entry matching each size filter. 32 must still select its entry when chkBatch is
    /// ticked after the file was loaded.
    /// </summary>
    [Fact]
    public void IconExtractor_ASizeFilterListsTheIconAtThatSize_AlsoWithBatchTickedAfterAFile()
    {
        var d = H.Data(); var ico = Path.Combine(d, "sizes.ico");
        // One icon of 16, 32 and 48 pixel images: each saved alone, then joined under one directory.
        var parts = new[] { 16, 32, 48 }.Select(size =>
        {
            using (var bmp = new Bitmap(size, size)) using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                using (var icon = Icon.FromHandle(bmp.GetHicon())) icon.Save(ms);
                return ms.ToArray();
            }
        }).ToList();
        using (var w = new BinaryWriter(File.Create(ico)))
        {
            // ICO header: reserved 0, type 1 for icons, then the image count. That is six bytes,
            // little-endian, which is how BinaryWriter writes them.
            w.Write((short)0); w.Write((short)1); w.Write((short)parts.Count);
            int offset = 6 + 16 * parts.Count;
            // Each single-image file starts with a 6-byte header and one 16-byte entry, so its
            // entry is bytes 6 to 21 and its image data starts at byte 22. The first 12 entry
            // bytes are copied, and the last 4, the data offset, are rewritten. With three parts
            // the data begins at 6 + 16×3 = 54, and each later offset adds the previous image's
            // length minus 22.
            foreach (var p in parts) { w.Write(p, 6, 12); w.Write(offset); offset += p.Length - 22; }
            // The image data is written in the same order as the entries, so each offset written
            // above points at its own image.
            foreach (var p in parts) w.Write(p, 22, p.Length - 22);
        }
        Control page = null; var listed = new List<string>();
        H.App(90000,
            (() => page = H.Open("图标提取"), () => page != null),
            (() =>
            {
                var list = (ListView)H.Get(page, "lvIcons"); var filter = (ComboBox)H.Get(page, "cboSize");
                // show records the listed texts after each step, and one text per record means the
                // list held a single icon.
                Action show = () => listed.Add(string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text)));
                H.Paths.Enqueue(ico); H.Btn(page, "选择文件").PerformClick(); show();
                filter.SelectedItem = "16"; show();
                filter.SelectedItem = "48"; show();
                ((CheckBox)H.Get(page, "chkBatch")).Checked = true; filter.SelectedItem = "32"; show();
            }, () => true));
        Assert.Equal(new[] { "32×32", "16×16", "48×48", "32×32" }, listed);
    }
}
