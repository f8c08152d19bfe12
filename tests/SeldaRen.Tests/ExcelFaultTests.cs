/*
 * Drives several Excel tools through their forms with workbooks built on disk, then reopens what
 * they saved with NPOI and checks formulas, file formats, highlighted cells, embedded pictures and
 * cleaned phone numbers. Book writes the fixture workbooks and is also used by the other test
 * class, and ServeImages supplies PNGs over loopback HTTP for the URL-to-picture tests. Each test
 * passes H.App a list of pairs, each an action on the tool and a condition over its controls or
 * messages. Any path or answer a click needs is enqueued just before that click.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

public class ExcelFaultTests
{
    // Writes a workbook (.xls or .xlsx by its extension) whose first sheet "Data" holds these rows; a double is
    // written as a number, a string starting with "=" as a formula (with its result stored, as Excel saves it),
    // any other string as text.
    internal static string Book(string dir, string name, params object[][] rows)
    {
        // Only a name ending in ".xls" gets the binary HSSF format. "book.xlsx", a name with no
        // extension or any other name gets XSSF.
        IWorkbook wb = name.EndsWith(".xls") ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
        var sh = wb.CreateSheet("Data");
        for (int i = 0; i < rows.Length; i++)
        {
            var r = sh.CreateRow(i);
            for (int j = 0; j < rows[i].Length; j++)
            {
                var c = r.CreateCell(j);
                // Every entry must be a double or a non-null string. An int or other boxed number
                // fails the string cast, and a null entry fails on StartsWith. For example,
                // "=B2*2" is stored as the formula B2*2.
                if (rows[i][j] is double d) c.SetCellValue(d);
                else if (((string)rows[i][j]).StartsWith("=")) c.SetCellFormula(((string)rows[i][j]).Substring(1));
                else c.SetCellValue((string)rows[i][j]);
            }
        }
        // Runs once, after every cell is set, so a formula can refer to any cell in the sheet.
        // With B2 = 3, the formula B2*2 gets the cached result 6.
        wb.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
        var p = Path.Combine(dir, name);
        // File.Create overwrites a file already at this path.
        using (var fs = File.Create(p)) wb.Write(fs);
        return p;
    }


    /// <summary>
    /// The same two-row grid is exported twice, once from .xlsx and once from .xls. This checks
    /// both that the formula survives as a formula and that the output keeps its source's format.
    /// </summary>
    [Fact]
    public void ExportSheets_CopiesFormulasAsFormulas_AndSavesInTheSourceFormat()
    {
        var d = H.Data();
        string xlsx = Book(d, "book.xlsx", new object[] { "name", "n", "double" }, new object[] { "a", 3.0, "=B2*2" });
        string xls = Book(d, "old.xls", new object[] { "name", "n", "double" }, new object[] { "a", 3.0, "=B2*2" });
        Control tool = null;
        // Checks the info label for the file's own name, so the second load is told apart from the
        // first.
        Func<string, bool> loaded = name => ((Label)H.Get(tool, "lblInfo")).Text.Contains("已加载「" + name + "」");
        // The buttons come back only after the success box has closed.
        Func<int, bool> exported = n => H.Log.Count(l => l.Contains("导出成功")) == n && ((Button)H.Get(tool, "btnSelect")).Enabled;
        H.App(90000,
            (() => tool = H.Open("批量导出工作表"), () => tool != null),
            (() => { H.Paths.Enqueue(xlsx); ((Button)H.Get(tool, "btnSelect")).PerformClick(); }, () => loaded("book.xlsx")),
            (() => H.Btn(tool, "导出为 Excel").PerformClick(), () => exported(1)),
            (() => { H.Paths.Enqueue(xls); ((Button)H.Get(tool, "btnSelect")).PerformClick(); }, () => loaded("old.xls")),
            (() => H.Btn(tool, "导出为 Excel").PerformClick(), () => exported(2)));

        // The export is named after the source's base name and the sheet name, so "book.xlsx" with
        // sheet "Data" becomes "book_Data.xlsx".
        var fromXlsx = ExcelTests.Open(Path.Combine(d, "book_Data.xlsx")).GetSheetAt(0).GetRow(1).GetCell(2);
        Assert.Equal(CellType.Formula, fromXlsx.CellType);
        Assert.Equal("B2*2", fromXlsx.CellFormula);
        // Both checks matter: the .xls file must exist and no .xlsx twin may have been written.
        // The second argument is shown only when the assertion fails.
        Assert.True(File.Exists(Path.Combine(d, "old_Data.xls")) && !File.Exists(Path.Combine(d, "old_Data.xlsx")), H.Messages);
        // Opening with HSSFWorkbook directly fails on anything that is not the binary .xls format,
        // so this tests the content and not just the extension.
        HSSFWorkbook fromXls; using (var fs = File.OpenRead(Path.Combine(d, "old_Data.xls"))) fromXls = new HSSFWorkbook(fs);
        Assert.Equal("B2*2", fromXls.GetSheetAt(0).GetRow(1).GetCell(2).CellFormula);
    }

    [Fact]
    public void ExportSheets_ToCsv_WritesFormulaResults()
    {
        var d = H.Data();
        string xlsx = Book(d, "book.xlsx", new object[] { "name", "n", "double" }, new object[] { "a", 3.0, "=B2*2" });
        Control tool = null;
        // The last condition waits for any message containing "导出" and for the select button to be
        // enabled again.
        H.App(90000,
            (() => tool = H.Open("批量导出工作表"), () => tool != null),
            (() => { H.Paths.Enqueue(xlsx); ((Button)H.Get(tool, "btnSelect")).PerformClick(); }, () => ((Label)H.Get(tool, "lblInfo")).Text.Contains("已加载")),
            (() => H.Btn(tool, "导出为 CSV").PerformClick(), () => H.Any("导出") && ((Button)H.Get(tool, "btnSelect")).Enabled));
        Assert.True(H.Any("导出成功"), H.Messages);
        // The CSV holds the formula's result, not its text: B2 = 3 gives "6". The double 3.0 is
        // written as "3".
        Assert.Equal(new[] { "name,n,double", "a,3,6" }, File.ReadAllLines(Path.Combine(d, "book_Data.csv")));
    }

    [Fact]
    public void DataInspection_FlagsOnlyDigitsThatWereTextInTheFile()
    {
        var d = H.Data();
        // Only A2 holds digits as text ("123"). The qty values are numbers, and the formulas give
        // 200 and 14 as numeric results, so none of those may be flagged.
        string inp = Book(d, "in.xlsx", new object[] { "code", "qty", "double" }, new object[] { "123", 100.0, "=B2*2" }, new object[] { "x", 7.0, "=B3*2" });
        string outp = Path.Combine(d, "out.xlsx");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("数据巡检"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择").PerformClick(); }, () => H.Get(tool, "_dataTable") != null),
            (() => H.Btn(tool, "开始巡检").PerformClick(), () => true),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "另存").PerformClick(); }, () => File.Exists(outp)));

        var sheet = ExcelTests.Open(outp).GetSheetAt(0);
        // Collects the addresses of the two data rows' cells whose fill is LightYellow. Rows 1 and
        // 2 are zero-based and skip the header.
        var yellow = Enumerable.Range(1, 2).SelectMany(i => sheet.GetRow(i).Cells)
            .Where(c => c.CellStyle.FillForegroundColor == IndexedColors.LightYellow.Index).Select(c => c.Address.ToString());
        Assert.Equal(new[] { "A2" }, yellow);
        Assert.True(H.Any("文本型数字：1 个"), H.Messages);
        // A formula cell is read, and saved, as its result.
        Assert.Equal("code,qty,double|123,100,200|x,7,14", ExcelTests.Read(outp));
    }

    [Fact]
    public void DataInspection_MarksTheIssuesOfASortedGrid()
    {
        // The grid is a "code" header over the texts 1, x and y. The expected result of the run is
        // the string "1".
        Assert.Equal("1", ExcelCleanTests.Marked("数据巡检", ExcelTests.Xlsx(H.Data(), "in.xlsx", new[] { "code" }, new[] { "1" }, new[] { "x" }, new[] { "y" }), "选择", "开始巡检"));
    }

    // Serves a red PNG at any path from a local listener: 40x30 pixels, or 40x1000 for a path with "tall" in it.
    static HttpListener ServeImages(out string url)
    {
        // Binding port 0 lets the OS choose a free port. The probe is stopped so that HttpListener
        // can bind that port.
        int port; var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        var server = new HttpListener(); server.Prefixes.Add($"http://127.0.0.1:{port}/"); server.Start();
        // A single background loop answers requests one at a time until the listener is closed.
        Task.Run(() =>
        {
            while (server.IsListening)
            {
                // GetContext throws once the listener is closed, and the catch then ends the loop.
                // The IsListening check covers a close between requests.
                HttpListenerContext ctx; try { ctx = server.GetContext(); } catch { return; }
                // For example, ".../tall.png" gives a 40x1000 image and ".../a.png" gives 40x30.
                using (var bmp = new Bitmap(40, ctx.Request.Url.AbsolutePath.Contains("tall") ? 1000 : 30)) using (var ms = new MemoryStream())
                {
                    using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                    bmp.Save(ms, ImageFormat.Png);
                    ctx.Response.ContentType = "image/png";
                    ctx.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                    // Closing the response ends it, so the client stops reading after the PNG
                    // bytes.
                    ctx.Response.Close();
                }
            }
        });
        url = $"http://127.0.0.1:{port}/";
        return server;
    }

    [Fact]
    public void UrlToImages_EmbedsThePictures_InAColumnInsertedRightOfTheUrls()
    {
        var d = H.Data();
        var server = ServeImages(out string url);
        // Both URLs point at the local server, so each row should get a 40x30 red picture.
        string inp = ExcelTests.Xlsx(d, "in.xlsx", new[] { "url", "note" }, new[] { url + "a.png", "first" }, new[] { url + "b.png", "second" });
        string outp = Path.Combine(d, "out.xlsx");
        Control tool = null;
        try
        {
            H.App(90000,
                (() => tool = H.Open("URL转图片"), () => tool != null),
                (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择 Excel").PerformClick(); }, () => ((ComboBox)H.Get(tool, "cmbUrlColumn")).Items.Count == 2),
                (() => { ((ComboBox)H.Get(tool, "cmbPosition")).SelectedItem = "插入到右侧"; H.Btn(tool, "开始转换").PerformClick(); }, () => ((Button)H.Get(tool, "btnSave")).Enabled || H.Any("转换失败")),
                (() => { H.Paths.Enqueue(outp); H.Btn(tool, "保存为新文件").PerformClick(); }, () => File.Exists(outp)));
        }
        finally { server.Close(); }

        var sheet = (XSSFSheet)ExcelTests.Open(outp).GetSheetAt(0);
        var pictures = sheet.GetDrawingPatriarch().GetShapes().OfType<XSSFPicture>().ToList();
        Assert.True(pictures.Count == 2, H.Messages);
        // Col1 = 1 is column B, the column inserted to the right of the URLs.
        Assert.All(pictures, p => Assert.Equal(1, p.ClientAnchor.Col1));
        // Sorted, because the order of the shapes is not relied on. Rows 1 and 2 are the two data
        // rows.
        Assert.Equal(new[] { 1, 2 }, pictures.Select(p => p.ClientAnchor.Row1).OrderBy(r => r));
        // The embedded bytes keep the served size of 40x30.
        using (var img = Image.FromStream(new MemoryStream(pictures[0].PictureData.Data))) Assert.Equal(new Size(40, 30), img.Size);
        // The note column moved right, past the inserted column B that holds the pictures.
        Assert.Equal(new[] { "url,,note", url + "a.png,,first", url + "b.png,,second" },
            Enumerable.Range(0, 3).Select(i => string.Join(",", Enumerable.Range(0, 3).Select(j => sheet.GetRow(i).GetCell(j)?.ToString()))));
    }

    // An .xls keeps its format when saved under a typed name with no extension; a URL made by a formula is fetched and cleared;
    // a tall picture gives a row height Excel accepts; the labels stand left of their boxes; and choosing another
    // file leaves nothing of the last conversion to save under the new file's name.
    [Fact]
    public void UrlToImages_OldXls_SavesAsXls_WithFormulaUrlsAndRowHeightsExcelAccepts_AndANewFileMustBeConvertedBeforeSaving()
    {
        var d = H.Data();
        var server = ServeImages(out string url);
        // The URL exists only as a formula's result: a string literal of the "tall" address,
        // giving a 40x1000 picture.
        string xls = Book(d, "old.xls", new object[] { "url" }, new object[] { "=\"" + url + "tall.png\"" });
        string xlsx = ExcelTests.Xlsx(d, "new.xlsx", new[] { "url" }, new[] { url + "a.png" });
        // Holds four x positions in screen order: URL label, URL combo, position label, position
        // combo.
        Control tool = null; var left = new int[4];
        Func<Control, bool> ready = t => ((Button)H.Get(t, "btnConvert")).Enabled;
        try
        {
            H.App(90000,
                (() => tool = H.Open("URL转图片"), () => tool != null),
                (() =>
                {
                    var labels = H.All(tool).OfType<Label>().ToList();
                    left = new[] { labels.First(l => l.Text == "URL 列：").Left, ((Control)H.Get(tool, "cmbUrlColumn")).Left, labels.First(l => l.Text == "图片位置：").Left, ((Control)H.Get(tool, "cmbPosition")).Left };
                    H.Paths.Enqueue(xls); H.Btn(tool, "选择 Excel").PerformClick();
                }, () => ready(tool) && ((ComboBox)H.Get(tool, "cmbUrlColumn")).Items.Count == 1),
                (() => H.Btn(tool, "开始转换").PerformClick(), () => ready(tool)),
                (() => { H.Paths.Enqueue(Path.Combine(d, "saved")); H.Btn(tool, "保存为新文件").PerformClick(); }, () => H.Any("保存成功") || H.Any("保存失败") || H.Any("没有可保存")),
                (() => { H.Paths.Enqueue(xlsx); H.Btn(tool, "选择 Excel").PerformClick(); }, () => ready(tool)),
                (() => { H.Paths.Enqueue(Path.Combine(d, "second.xlsx")); H.Btn(tool, "保存为新文件").PerformClick(); }, () => true));
        }
        finally { server.Close(); }

        // Equal to its sorted copy means each control starts no further left than the one before
        // it.
        Assert.Equal(left.OrderBy(x => x), left);
        Assert.True(File.Exists(Path.Combine(d, "saved.xls")), H.Messages);
        var sheet = (HSSFSheet)ExcelTests.Open(Path.Combine(d, "saved.xls")).GetSheetAt(0);
        Assert.Single(((HSSFPatriarch)sheet.DrawingPatriarch).Children.OfType<HSSFPicture>());
        // Row height is counted in twips, 1/20 of a point, so the upper bound 409 * 20 is Excel's
        // largest row height of 409 points.
        Assert.InRange(sheet.GetRow(1).Height, (short)1, (short)(409 * 20));
        // The formula cell that held the URL reads as empty after conversion.
        Assert.Equal("", sheet.GetRow(1).GetCell(0).ToString());
        Assert.False(File.Exists(Path.Combine(d, "second.xlsx")), H.Messages);
    }

    [Fact]
    public void PhoneClean_WritesTheCleanedNumberAndMarks_OnlyWhenTheirOptionsAreTicked()
    {
        var d = H.Data();
        // The first number has spaces to clean out. "12345" has too few digits.
        string inp = ExcelTests.Xlsx(d, "in.xlsx", new[] { "phone" }, new[] { "138 0013 8000" }, new[] { "12345" });
        string off = Path.Combine(d, "off.xlsx"), on = Path.Combine(d, "on.xlsx");
        Control tool = null;
        // Sets both options, processes the phone column and exports, answering "done" and then "no" to opening the folder.
        Action<bool, string> processAndExport = (ticked, path) =>
        {
            ((CheckBox)H.Get(tool, "chkClean")).Checked = ticked; ((CheckBox)H.Get(tool, "chkMark")).Checked = ticked;
            ((ComboBox)H.Get(tool, "cmbCol")).SelectedIndex = 0;
            H.Btn(tool, "开始处理").PerformClick();
            // The path and both answers are queued before the export click that consumes them.
            H.Paths.Enqueue(path); H.Answers.Enqueue(null); H.Answers.Enqueue("No");
            H.Btn(tool, "导出Excel").PerformClick();
        };
        H.App(90000,
            (() => tool = H.Open("手机号清洗/脱敏"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() => processAndExport(false, off), () => File.Exists(off)),
            (() => processAndExport(true, on), () => File.Exists(on)));

        // With both options off, the cleaned column and the short number's status stay empty, but
        // the masked number is still written. Row numbers start at 2, the first data row in
        // Excel's numbering.
        Assert.Equal("行号,原始号码,清洗后号码,脱敏号码,状态|2,138 0013 8000,,138****8000,✓ 正常|3,12345,,,", ExcelTests.Read(off));
        // With both options ticked, the cleaned number loses its spaces and "12345" gets the "❌
        // 位数不足" status.
        Assert.Equal("行号,原始号码,清洗后号码,脱敏号码,状态|2,138 0013 8000,13800138000,138****8000,✓ 正常|3,12345,,,❌ 位数不足", ExcelTests.Read(on));
    }

    [Fact]
    public void PhoneClean_ReadsTheNumberAFormulaCellGives()
    {
        var d = H.Data();
        // A2 holds only "=B2", so the number must come from the formula's cached result
        // 13800138000.
        string inp = Book(d, "in.xlsx", new object[] { "phone", "raw" }, new object[] { "=B2", 13800138000.0 }), outp = Path.Combine(d, "out.xlsx");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("手机号清洗/脱敏"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "浏览").PerformClick(); }, () => true),
            (() =>
            {
                ((ComboBox)H.Get(tool, "cmbCol")).SelectedIndex = 0;
                H.Btn(tool, "开始处理").PerformClick();
                H.Paths.Enqueue(outp); H.Answers.Enqueue(null); H.Answers.Enqueue("No");
                H.Btn(tool, "导出Excel").PerformClick();
            }, () => File.Exists(outp)));
        Assert.Equal("行号,原始号码,清洗后号码,脱敏号码,状态|2,13800138000,13800138000,138****8000,✓ 正常", ExcelTests.Read(outp));
    }
}
