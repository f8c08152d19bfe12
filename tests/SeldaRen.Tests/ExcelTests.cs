/*
 * Builds small .xlsx inputs, drives the 一键去掉空白行 page through its buttons and reads the saved
 * workbook back as one string that is easy to compare. Book writes each given sheet with NPOI.
 * Read flattens the first sheet through Open and Rows, and the other test classes reuse these
 * helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

public class ExcelTests
{
    // Writes an .xlsx whose first sheet holds these rows of text.
    public static string Xlsx(string dir, string name, params string[][] rows) => Book(Path.Combine(dir, name), ("S", rows));

    // Writes an .xlsx with one sheet per (name, rows) pair, all cells text.
    public static string Book(string path, params (string sheet, string[][] rows)[] sheets)
    {
        var wb = new XSSFWorkbook();
        foreach (var (sheet, rows) in sheets)
        {
            var sh = wb.CreateSheet(sheet);
            // Array row i becomes sheet row i and entry j becomes its cell j, so a row of empty
            // strings still yields a row of empty text cells rather than no row.
            for (int i = 0; i < rows.Length; i++) { var r = sh.CreateRow(i); for (int j = 0; j < rows[i].Length; j++) r.CreateCell(j).SetCellValue(rows[i][j]); }
        }
        // File.Create replaces any file already at path, and the stream is closed before the path
        // is returned.
        using (var fs = File.Create(path)) wb.Write(fs);
        return path;
    }

    // The first sheet of a saved workbook as "a,b|c,d", blank rows as "".
    public static string Read(string path) => Rows(Open(path).GetSheetAt(0));

    public static IWorkbook Open(string path) { using (var fs = File.OpenRead(path)) return WorkbookFactory.Create(fs); }

    /// <summary>
    /// LastRowNum is the zero-based index of the last row, hence the +1. Cells holds only the cells
    /// a row defines, so a row whose only cell is in column 3 reads as one value.
    /// </summary>
    public static string Rows(ISheet s) => string.Join("|", Enumerable.Range(0, s.LastRowNum + 1).Select(i => s.GetRow(i) == null ? "" : string.Join(",", s.GetRow(i).Cells)));

    /// <summary>
    /// Pressing 去除 before any file is loaded must give a message containing 你还没有选择. Six rows go in,
    /// two of them all empty, so the save keeps the header plus three data rows and reports 共删除 2
    /// 行.
    /// </summary>
    [Fact]
    public void RemoveBlankRows_SavesOnlyTheDataRows()
    {
        var d = H.Data();
        string inp = Xlsx(d, "in.xlsx", new[] { "name", "age" }, new[] { "a", "1" }, new[] { "", "" }, new[] { "b", "2" }, new[] { "", "" }, new[] { "c", "3" });
        string outp = Path.Combine(d, "out.xlsx");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("一键去掉空白行"), () => tool != null),
            (() => H.Btn(tool, "去除").PerformClick(), () => true),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择").PerformClick(); }, () => H.Get(tool, "_dataTable") != null),
            (() => H.Btn(tool, "去除").PerformClick(), () => true),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "另存").PerformClick(); }, () => File.Exists(outp)));
        Assert.Equal("name,age|a,1|b,2|c,3", Read(outp));
        Assert.True(H.Any("你还没有选择"), H.Messages);
        Assert.True(H.Any("共删除 2 行"), H.Messages);
    }

    /// <summary>
    /// The "=1+1" value is expected back as 2 and the 3.0 as "3", while the all-empty row is
    /// dropped.
    /// </summary>
    [Fact]
    public void RemoveBlankRows_SavesFormulaResults()
    {
        var d = H.Data();
        string inp = ExcelFaultTests.Book(d, "in.xlsx", new object[] { "name", "n" }, new object[] { "a", "=1+1" }, new object[] { "", "" }, new object[] { "b", 3.0 });
        string outp = Path.Combine(d, "out.xlsx");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("一键去掉空白行"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择").PerformClick(); }, () => H.Get(tool, "_dataTable") != null),
            (() => H.Btn(tool, "去除").PerformClick(), () => true),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "另存").PerformClick(); }, () => File.Exists(outp)));
        Assert.Equal("name,n|a,2|b,3", Read(outp));
    }
}
