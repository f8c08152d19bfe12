/*
 * Drives the batch QR/barcode page end to end. Each test builds a spreadsheet, opens the page by
 * its tree name, feeds in the input path, picks a column and an output folder, and starts the run.
 * It then decodes every PNG written with ZXing and compares the decoded text with the source
 * cells. The first test also checks that the finished folder is handed to the xdg-open script
 * found first on PATH. The second checks that rows whose file names would clash keep separate
 * images, and that the workbook copy written back names them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class QrTests
{
    [Fact]
    public void BatchQr_FromAnExcelColumn_EachPngDecodesToItsCell_AndTheFolderOpens()
    {
        var d = H.Data();
        // The three cells cover plain ASCII, Chinese text with a full-width comma, and a URL
        // holding ':', '/' and '?', which cannot stay in a file name.
        string[] cells = { "ABC-001", "你好，世界", "https://example.com/a?b=1" };
        string inp = ExcelTests.Xlsx(d, "codes.xlsx", new[] { "编号", "内容" }, new[] { "1", cells[0] }, new[] { "2", cells[1] }, new[] { "3", cells[2] });
        string outputFolder = Path.Combine(d, "二维码");
        // A fake desktop opener, first on PATH: the explorer.exe stand-in hands it the folder, which it writes down.
        string opener = Path.Combine(d, "bin"), opened = Path.Combine(d, "opened.txt");
        Directory.CreateDirectory(opener);
        // The script writes all its arguments, joined by spaces, into opened.txt, so the file's
        // content is exactly the folder path it was given.
        File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\nprintf '%s' \"$*\" > '" + opened + "'\n");
        // WaitForExit makes sure the execute bit is set before the run starts; without it the
        // script could not be launched.
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(opener, "xdg-open")).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // The script directory is prepended with the Unix ':' separator, so it is searched before
        // any system copy of xdg-open.
        Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
        Control tool = null;
        try
        {
            H.App(90000,
                (() => tool = H.Open("批量生成二维码/条形码"), () => tool != null),
                (() => { H.Paths.Enqueue(inp); ((Button)H.Get(tool, "btnBrowseFile")).PerformClick(); }, () => true),
                (() =>
                {
                    ((ComboBox)H.Get(tool, "cmbCol")).SelectedIndex = 1;
                    ((TextBox)H.Get(tool, "txtOutputDir")).Text = outputFolder;
                    // Yes is queued before the start click, and the condition that follows holds
                    // only once opened.txt exists, so this run must end with the folder passed to
                    // the script.
                    H.Answers.Enqueue("Yes");
                    ((Button)H.Get(tool, "btnStart")).PerformClick();
                }, () => File.Exists(opened)));
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
        Assert.True(H.Any("生成完成！成功 3 张"), H.Messages);
        // If nothing was opened, the placeholder text appears in the assertion failure instead of
        // a missing-file exception.
        Assert.Equal(outputFolder, File.Exists(opened) ? File.ReadAllText(opened) : "(no folder opened)");
        // Each PNG is named after its cell (characters a file name can't hold become '_') and decodes to it.
        var reader = new ZXing.BarcodeReader();
        // The dictionary is keyed by file name; a PNG that ZXing cannot read gives a null value,
        // which matches no cell.
        var decoded = Directory.GetFiles(outputFolder).ToDictionary(Path.GetFileName, file => { using (var image = new Bitmap(file)) return reader.Decode(image)?.Text; });
        // Both sides are sorted, so directory order does not matter; the counts must match as
        // well, so an extra or missing PNG fails.
        Assert.Equal(cells.OrderBy(c => c), decoded.Values.OrderBy(c => c));
        // Only the cells whose text is already a valid file name are checked by name; the URL is
        // covered by the decode check above.
        Assert.Equal("ABC-001", decoded["ABC-001.png"]);
        Assert.Equal("你好，世界", decoded["你好，世界.png"]);
    }

    // Contents that give the same file name (equal, or equal in their first 50 characters) each keep their own image,
    // also in the copy written back, and a formula cell is encoded by its result.
    [Fact]
    public void BatchQr_RowsWhoseNamesClash_EachKeepTheirOwnImage_AndFormulasGiveTheirResult()
    {
        var d = H.Data();
        string prefix = "https://example.com/" + new string('x', 40);
        // Cells 0 and 2 are identical. Cells 0 and 1 are 62 characters long (20 + 40 + 2) and
        // differ only in the last one. The formula ="F"&"1" evaluates to F1, which is why cells[3]
        // expects that text.
        string[] cells = { prefix + "/1", prefix + "/2", prefix + "/1", "F1" };
        string inp = ExcelFaultTests.Book(d, "codes.xlsx", new object[] { "内容" }, new object[] { cells[0] }, new object[] { cells[1] }, new object[] { cells[2] }, new object[] { "=\"F\"&\"1\"" });
        string outputFolder = Path.Combine(d, "二维码");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("批量生成二维码/条形码"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); ((Button)H.Get(tool, "btnBrowseFile")).PerformClick(); }, () => true),
            (() =>
            {
                ((ComboBox)H.Get(tool, "cmbCol")).SelectedIndex = 0;
                ((TextBox)H.Get(tool, "txtOutputDir")).Text = outputFolder;
                ((CheckBox)H.Get(tool, "chkInsertBack")).Checked = true;
                // No is queued before the start click; unlike the first test, no opener script is
                // put on PATH, and the condition only looks for the completion text.
                H.Answers.Enqueue("No");
                ((Button)H.Get(tool, "btnStart")).PerformClick();
            }, () => H.Any("生成完成")));
        var reader = new ZXing.BarcodeReader();
        // The results are a plain sequence rather than a dictionary: cells 0 and 2 decode to the
        // same text, so four PNGs must exist, two of them with equal values.
        var decoded = Directory.GetFiles(outputFolder).Select(file => { using (var image = new Bitmap(file)) return reader.Decode(image)?.Text; });
        Assert.Equal(cells.OrderBy(c => c), decoded.OrderBy(c => c));
        // The copy written back names each row's own image.
        var copy = ExcelTests.Open(Path.Combine(d, "带二维码_codes.xlsx")).GetSheetAt(0);
        // Row 0 holds the header, so rows 1 to 4 are the data rows. Column 1, beside the content
        // column, must hold exactly the set of PNG names in the folder.
        Assert.Equal(Directory.GetFiles(outputFolder).Select(Path.GetFileName).OrderBy(f => f), Enumerable.Range(1, 4).Select(i => copy.GetRow(i).GetCell(1).ToString()).OrderBy(f => f));
    }
}
