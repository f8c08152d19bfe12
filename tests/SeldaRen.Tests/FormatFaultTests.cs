/*
 * End-to-end tests for four tool pages: date formatting, number/text conversion, batch file
 * renaming with undo, and image borders. Each test builds its input on disk and opens the page. It
 * then presses the page's buttons in order, queueing a path or a "Yes" before each button that
 * needs one. Finally it checks the saved file, the page's private fields or the folder contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

public class FormatFaultTests
{
    /// <summary>
    /// The zh-CN display of the date cell differs from the expected 2024-01-05, so the page must
    /// read the cell's date value itself and not its formatted text.
    /// </summary>
    [Fact]
    public void NormalizeDate_ReadsCompactTextAndRealDateCells()
    {
        var d = H.Data();
        string inp = Path.Combine(d, "in.xlsx"), outp = Path.Combine(d, "out.xlsx");
        var wb = new XSSFWorkbook(); var sheet = wb.CreateSheet("S");
        sheet.CreateRow(0).CreateCell(0).SetCellValue("日期");
        sheet.CreateRow(1).CreateCell(0).SetCellValue("20240101");
        var dateCell = sheet.CreateRow(2).CreateCell(0);
        dateCell.SetCellValue(new DateTime(2024, 1, 5));
        // Excel stores a date as a serial number, and only the yyyy/m/d data format marks this
        // numeric cell as a date.
        dateCell.CellStyle = wb.CreateCellStyle();
        dateCell.CellStyle.DataFormat = wb.CreateDataFormat().GetFormat("yyyy/m/d");
        using (var fs = File.Create(inp)) wb.Write(fs);
        // before keeps the thread culture so the last step can restore it after the save.
        Control tool = null; CultureInfo before = null;
        H.App(90000,
            (() => tool = H.Open("日期统一格式化"), () => tool != null),
            // Under zh-CN, NPOI's own text for the date cell is "05-1月-2024".
            (() => { before = Thread.CurrentThread.CurrentCulture; Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN"); H.Paths.Enqueue(inp); H.Btn(tool, "选择").PerformClick(); },
             () => H.Get(tool, "_dataTable") != null && ((Button)H.Get(tool, "btnSave")).Enabled),
            (() => H.Btn(tool, "预览").PerformClick(), () => true),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行").PerformClick(); }, () => true),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "另存").PerformClick(); }, () => File.Exists(outp)),
            (() => Thread.CurrentThread.CurrentCulture = before, () => true));
        // Row 1's "20240101" must be split into 2024-01-01, and the real date cell must come out
        // as 2024-01-05.
        Assert.Equal("日期|2024-01-01|2024-01-05", ExcelTests.Read(outp));
    }

    /// <summary>
    /// The formula returns the text "2024/1/5", and the expected output is that value in yyyy-MM-dd
    /// form, not the formula.
    /// </summary>
    [Fact]
    public void NormalizeDate_ReadsTheDatesFormulaCellsGive()
    {
        var d = H.Data();
        string inp = ExcelFaultTests.Book(d, "in.xlsx", new object[] { "日期" }, new object[] { "=\"2024/1/5\"" }), outp = Path.Combine(d, "out.xlsx");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("日期统一格式化"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择").PerformClick(); }, () => H.Get(tool, "_dataTable") != null && ((Button)H.Get(tool, "btnSave")).Enabled),
            (() => H.Btn(tool, "预览").PerformClick(), () => true),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行").PerformClick(); }, () => true),
            (() => { H.Paths.Enqueue(outp); H.Answers.Enqueue("Yes"); H.Btn(tool, "另存").PerformClick(); }, () => File.Exists(outp)));
        Assert.Equal("日期|2024-01-05", ExcelTests.Read(outp));
    }

    /// <summary>
    /// Column 0 holds the text "12" and column 1 the number 0.000012. Converting the first to a
    /// number and the second to text must yield a numeric 12 and the string "0.000012", not
    /// "1.2E-05", which is what double.ToString gives for this value.
    /// </summary>
    [Fact]
    public void ConvertNumberText_SavesNumbersAsNumbersAndTextWithoutExponent()
    {
        var d = H.Data();
        string inp = Path.Combine(d, "in.xlsx"), outp = Path.Combine(d, "out.xlsx");
        var wb = new XSSFWorkbook(); var sheet = wb.CreateSheet("S");
        var header = sheet.CreateRow(0); header.CreateCell(0).SetCellValue("文本"); header.CreateCell(1).SetCellValue("数字");
        var row = sheet.CreateRow(1); row.CreateCell(0).SetCellValue("12"); row.CreateCell(1).SetCellValue(0.000012);
        using (var fs = File.Create(inp)) wb.Write(fs);
        Control tool = null;
        // Checks only the given column and picks the direction: 0 = 文本转数字, 1 = 数字转文本.
        Action<int> convert = column =>
        {
            var columns = (CheckedListBox)H.Get(tool, "chkColumns");
            // Both items are set on every call, so convert(1) unticks column 0 again and the 12
            // made by convert(0) is not turned back into text.
            columns.SetItemChecked(0, column == 0); columns.SetItemChecked(1, column == 1);
            ((ComboBox)H.Get(tool, "cboDirection")).SelectedIndex = column;
            H.Btn(tool, "查找").PerformClick();
            H.Answers.Enqueue("Yes"); H.Btn(tool, "执行").PerformClick();
        };
        H.App(90000,
            (() => tool = H.Open("数字与文本互转"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择").PerformClick(); },
             () => H.Get(tool, "_dataTable") != null && ((Button)H.Get(tool, "btnSave")).Enabled),
            (() => convert(0), () => true),
            (() => convert(1), () => true),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "另存").PerformClick(); }, () => File.Exists(outp)));
        // Cell types are checked directly because Read would print the number 12 and the text "12"
        // alike.
        IWorkbook saved = ExcelTests.Open(outp);
        var cells = saved.GetSheetAt(0).GetRow(1);
        Assert.Equal(CellType.Numeric, cells.GetCell(0).CellType);
        Assert.Equal(12, cells.GetCell(0).NumericCellValue);
        Assert.Equal(CellType.String, cells.GetCell(1).CellType);
        Assert.Equal("0.000012", cells.GetCell(1).StringCellValue);
    }

    // A whole number past the long range keeps its value, and a formula is converted by its result.
    [Fact]
    public void ConvertNumberText_TextToNumber_KeepsHugeWholeNumbersAndConvertsFormulaResults()
    {
        var d = H.Data(); string outp = Path.Combine(d, "out.xlsx");
        // No column or direction is chosen here, so both stay as the page sets them after loading.
        string inp = ExcelFaultTests.Book(d, "in.xlsx", new object[] { "文本", "公式" }, new object[] { "1e20", "=3*4" });
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("数字与文本互转"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择").PerformClick(); },
             () => H.Get(tool, "_dataTable") != null && ((Button)H.Get(tool, "btnSave")).Enabled),
            (() => { H.Btn(tool, "查找").PerformClick(); H.Answers.Enqueue("Yes"); H.Btn(tool, "执行").PerformClick(); }, () => true),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "另存").PerformClick(); }, () => File.Exists(outp)));
        var cells = ExcelTests.Open(outp).GetSheetAt(0).GetRow(1);
        // 1e20 lies above long.MaxValue (about 9.22e18), so parsing through long could not give
        // this value.
        Assert.Equal(1e20, cells.GetCell(0).NumericCellValue);
        Assert.Equal(12, cells.GetCell(1).NumericCellValue);
    }

    /// <summary>
    /// Renames the two old_ files to new_ and then undoes the renames. Undo must report 已恢复：2,
    /// restore the original names on disk and leave _files in the order it had right after the
    /// folder was added.
    /// </summary>
    [Fact]
    public void BatchRename_UndoKeepsEveryFileInItsOrder()
    {
        var d = H.Data();
        foreach (var name in new[] { "old_1.txt", "keep.txt", "old_2.txt", "other.txt" }) File.WriteAllText(Path.Combine(d, name), name);
        Control tool = null; string[] listed = null;
        H.App(90000,
            (() => tool = H.Open("批量重命名"), () => tool != null),
            (() => { H.Folders.Enqueue(d); H.Btn(tool, "添加文件夹").PerformClick(); }, () => ((List<string>)H.Get(tool, "_files")).Count == 4),
            (() =>
            {
                // The list is copied before 开始 runs, so the later comparison sees the order from
                // before the rename.
                listed = ((List<string>)H.Get(tool, "_files")).ToArray();
                ((TextBox)H.Get(tool, "txtFind")).Text = "old"; ((TextBox)H.Get(tool, "txtReplace")).Text = "new";
                H.Btn(tool, "开始").PerformClick();
            }, () => File.Exists(Path.Combine(d, "new_1.txt"))),
            (() => H.Btn(tool, "撤销").PerformClick(), () => true));
        Assert.True(H.Any("已恢复：2"), H.Messages);
        Assert.Equal(listed, ((List<string>)H.Get(tool, "_files")).ToArray());
        // Directory.GetFiles gives no guaranteed order, so the names are sorted ordinally before
        // they are compared.
        Assert.Equal(new[] { "keep.txt", "old_1.txt", "old_2.txt", "other.txt" }, Directory.GetFiles(d).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
    }

    /// <summary>
    /// A 100×100 red picture with a rounded border must come out as a 140×140 JPEG, 40 pixels wider
    /// and taller. Its corner pixel (0,0) lies outside the rounded shape, so it must carry the
    /// border colour and not some other fill.
    /// </summary>
    [Fact]
    public void ImageAddBorder_FillsRoundCornersWithTheBorderColour()
    {
        var d = H.Data();
        using (var picture = new Bitmap(100, 100)) { using (var g = Graphics.FromImage(picture)) g.Clear(Color.Red); picture.Save(Path.Combine(d, "p.png"), ImageFormat.Png); }
        string outp = Path.Combine(d, "边框_p.jpg");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("图片批量加边框"), () => tool != null),
            (() => { H.Folders.Enqueue(d); H.Btn(tool, "选择文件夹").PerformClick(); }, () => true),
            (() =>
            {
                ((ComboBox)H.Get(tool, "cmbColor")).SelectedIndex = 2; // 浅灰
                ((CheckBox)H.Get(tool, "chkRoundCorner")).Checked = true;
                H.Btn(tool, "开始处理").PerformClick();
            }, () => ((Label)H.Get(tool, "lblStatus")).Text.StartsWith("完成")));
        using (var result = new Bitmap(outp))
        {
            Assert.Equal(new Size(140, 140), result.Size);
            var corner = result.GetPixel(0, 0);
            // Color.LightGray is 211,211,211, and the tolerance of under 8 per channel allows for
            // JPEG loss.
            Assert.True(Math.Abs(corner.R - 211) < 8 && Math.Abs(corner.G - 211) < 8 && Math.Abs(corner.B - 211) < 8, corner.ToString());
        }
    }
}
