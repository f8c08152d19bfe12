/*
 * Runs the column-selection, table-comparison, format-conversion, batch-replace and
 * picture-extraction tools through their forms on small workbooks and checks the files they write.
 * Inputs are built with ExcelTests.Book, which takes a full path and (sheet, rows) tuples, or with
 * ExcelFaultTests.Book when a cell must be a number or a formula. Results are read back as joined
 * strings: ExcelTests.Read for one sheet, or Sheets here for a workbook with several. Each test
 * enqueues a file path, folder or answer just before the click that uses it, in steps passed to
 * H.App.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

public class ExcelTableTests
{
    // Every sheet of a saved workbook as "name=a,b|c,d", joined by " / ".
    static string Sheets(string path)
    {
        var wb = ExcelTests.Open(path);
        // Sheets are taken in index order. An example result is "仅在A中=编号,姓名,分数|1,甲,90 / ...".
        return string.Join(" / ", Enumerable.Range(0, wb.NumberOfSheets).Select(n => wb.GetSheetAt(n)).Select(s => s.SheetName + "=" + ExcelTests.Rows(s)));
    }

    /// <summary>
    /// Params lets each row be written inline as Row("a", "b") inside the tuple arrays.
    /// </summary>
    static string[] Row(params string[] cells) => cells;

    [Fact]
    public void SelectColumns_KeepsTheTickedColumns_InTheChosenFolder()
    {
        // The output folder is created up front, because its path is enqueued as a chosen folder.
        var d = H.Data(); var outDir = Directory.CreateDirectory(Path.Combine(d, "out")).FullName;
        string inp = ExcelTests.Book(Path.Combine(d, "名单.xlsx"), ("S", new[] { Row("姓名", "年龄", "城市"), Row("张三", "30", "北京"), Row("李四", "40", "上海") }));
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("保留删除指定列"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择样本文件").PerformClick(); }, () => H.Get<CheckedListBox>(tool, "chkColumns").Items.Count == 3),
            (() =>
            {
                // Unticks index 1 (年龄), so 姓名 and 城市 are expected to remain.
                H.Get<CheckedListBox>(tool, "chkColumns").SetItemChecked(1, false);
                // The sample file is also the one file to process.
                H.Paths.Enqueue(inp); H.Get<Button>(tool, "btnAddFiles").PerformClick();
            }, () => true),
            (() => { H.Folders.Enqueue(outDir); H.Btn(tool, "选择文件夹").PerformClick(); }, () => true),
            (() => H.Btn(tool, "执行处理").PerformClick(), () => H.Any("处理完成")));
        // Output goes to the chosen folder under the source's base name plus "_已筛选.xlsx".
        Assert.Equal("姓名,城市|张三,北京|李四,上海", ExcelTests.Read(Path.Combine(outDir, "名单_已筛选.xlsx")));
        Assert.True(H.Any("成功：1 个"), H.Messages);
    }

    // Remove mode keeps the sample's other columns, found by name in files of another layout: a file with all of
    // them in another order, one with some (partial), one with none (skipped); with no output folder each result
    // goes beside its source.
    [Fact]
    public void SelectColumns_RemoveMode_MatchesColumnsByNameInOtherLayouts()
    {
        var d = H.Data();
        string sample = ExcelTests.Book(Path.Combine(d, "样本.xlsx"), ("S", new[] { Row("姓名", "年龄", "城市") }));
        string reordered = ExcelTests.Book(Path.Combine(d, "乙.xlsx"), ("S", new[] { Row("城市", "年龄", "姓名"), Row("北京", "30", "张三") }));
        string partial = ExcelTests.Book(Path.Combine(d, "丙.xlsx"), ("S", new[] { Row("电话", "姓名"), Row("123", "李四") }));
        string none = ExcelTests.Book(Path.Combine(d, "丁.xlsx"), ("S", new[] { Row("x", "y"), Row("1", "2") }));
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("保留删除指定列"), () => tool != null),
            (() => { H.Paths.Enqueue(sample); H.Btn(tool, "选择样本文件").PerformClick(); }, () => H.Get<CheckedListBox>(tool, "chkColumns").Items.Count == 3),
            (() =>
            {
                var columns = H.Get<CheckedListBox>(tool, "chkColumns");
                // Ticks only index 1 (年龄). In remove mode that column goes, and 姓名 and 城市 are
                // kept.
                for (int i = 0; i < 3; i++) columns.SetItemChecked(i, i == 1);
                H.Get<RadioButton>(tool, "rbRemove").Checked = true;
                // The added folder is d itself, which holds the sample and the three other files.
                H.Folders.Enqueue(d); H.Get<Button>(tool, "btnAddFolder").PerformClick();
            }, () => true),
            (() => H.Btn(tool, "执行处理").PerformClick(), () => H.Any("处理完成")));
        // 乙 has the columns as 城市, 年龄, 姓名. Its output follows the sample's order 姓名, 城市 and drops
        // 年龄.
        Assert.Equal("姓名,城市|张三,北京", ExcelTests.Read(Path.Combine(d, "乙_已筛选.xlsx")));
        // 丙 has only 姓名 of the kept columns, so it is written partially. Its 电话 column is not in
        // the sample and is dropped.
        Assert.Equal("姓名|李四", ExcelTests.Read(Path.Combine(d, "丙_已筛选.xlsx")));
        // 丁 shares no column name with the sample, so no output is written for it.
        Assert.False(File.Exists(Path.Combine(d, "丁_已筛选.xlsx")));
        Assert.True(H.Any("部分匹配：1 个") && H.Any("跳过/失败：1 个") && H.Any("未找到：城市"), H.Messages);
    }

    [Fact]
    public void SelectColumns_KeepsTheResultsOfFormulas()
    {
        var d = H.Data();
        // Uses the other Book so that A2 is a number and B2 a formula: 3 and A2*2 = 6.
        string inp = ExcelFaultTests.Book(d, "表.xlsx", new object[] { "n", "double" }, new object[] { 3.0, "=A2*2" });
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("保留删除指定列"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择样本文件").PerformClick(); }, () => H.Get<CheckedListBox>(tool, "chkColumns").Items.Count == 2),
            (() => { H.Paths.Enqueue(inp); H.Get<Button>(tool, "btnAddFiles").PerformClick(); }, () => true),
            (() => H.Btn(tool, "执行处理").PerformClick(), () => H.Any("处理完成")));
        Assert.Equal("n,double|3,6", ExcelTests.Read(Path.Combine(d, "表_已筛选.xlsx")));
    }

    [Fact]
    public void CompareTables_SavesRowsOnlyInA_OnlyInB_AndThoseThatDiffer()
    {
        var d = H.Data(); string outp = Path.Combine(d, "结果.xlsx");
        // Both tables key on 编号 at index 0, the default the next steps wait for.
        string a = ExcelTests.Book(Path.Combine(d, "旧.xlsx"), ("S", new[] { Row("编号", "姓名", "分数"), Row("1", "甲", "90"), Row("2", "乙", "80"), Row("3", "丙", "70") }));
        string b = ExcelTests.Book(Path.Combine(d, "新.xlsx"), ("S", new[] { Row("编号", "姓名", "分数"), Row("2", "乙", "80"), Row("3", "丙", "75"), Row("4", "丁", "60") }));
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("两个表对比"), () => tool != null),
            (() => { H.Paths.Enqueue(a); H.Btn(tool, "选择文件A").PerformClick(); }, () => H.Get<ComboBox>(tool, "cmbKeyA").SelectedIndex == 0),
            (() => { H.Paths.Enqueue(b); H.Btn(tool, "选择文件B").PerformClick(); }, () => H.Get<ComboBox>(tool, "cmbKeyB").SelectedIndex == 0),
            (() => H.Btn(tool, "开始对比").PerformClick(), () => H.Get<Button>(tool, "btnSave").Enabled),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "保存结果").PerformClick(); }, () => H.Any("结果已保存")));
        // Traced: key 1 is only in A, key 4 only in B, key 2 is equal on both sides and not
        // listed, and key 3 differs in 分数 (70 vs 75). The difference sheet pairs each column as A_
        // and B_ after the key.
        Assert.Equal("仅在A中=编号,姓名,分数|1,甲,90 / 仅在B中=编号,姓名,分数|4,丁,60 / 有差异=匹配键,A_编号,B_编号,A_姓名,B_姓名,A_分数,B_分数|3,3,3,丙,丙,70,75", Sheets(outp));
    }

    // The key columns may differ in name and place between the tables; keys are trimmed, blank keys are left out
    // on both sides, and only the ticked columns count as differences.
    [Fact]
    public void CompareTables_MatchesTrimmedKeysOfChosenColumns_ComparingOnlyTickedColumns()
    {
        var d = H.Data(); string outp = Path.Combine(d, "结果.xlsx");
        // In A, key " 1" has a leading space and one key is blank. In B the key column is 工号 at
        // index 1, with "1 " trailing a space and one blank key.
        string a = ExcelTests.Book(Path.Combine(d, "旧.xlsx"), ("S", new[] { Row("编号", "姓名", "备注"), Row(" 1", "甲", "x"), Row("", "空", "y"), Row("2", "乙", "z") }));
        string b = ExcelTests.Book(Path.Combine(d, "新.xlsx"), ("S", new[] { Row("姓名", "工号", "备注"), Row("甲", "1 ", "改了"), Row("乙乙", "2", "z"), Row("无", "", "q") }));
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("两个表对比"), () => tool != null),
            (() => { H.Paths.Enqueue(a); H.Btn(tool, "选择文件A").PerformClick(); }, () => H.Get<ComboBox>(tool, "cmbKeyA").SelectedIndex == 0),
            (() => { H.Paths.Enqueue(b); H.Btn(tool, "选择文件B").PerformClick(); }, () => H.Get<ComboBox>(tool, "cmbKeyB").SelectedIndex == 0),
            (() =>
            {
                // Picks 工号 as B's key in place of the default first column.
                H.Get<ComboBox>(tool, "cmbKeyB").SelectedIndex = 1;
                var columns = H.Get<CheckedListBox>(tool, "clbCompareCols");
                // Unticking positions 0 and 2 leaves only 姓名 compared, as the expected result
                // shows.
                columns.SetItemChecked(0, false); columns.SetItemChecked(2, false);
                H.Btn(tool, "开始对比").PerformClick();
            }, () => H.Get<Button>(tool, "btnSave").Enabled),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "保存结果").PerformClick(); }, () => H.Any("结果已保存")));
        // Traced: " 1" and "1 " trim to the same key, where 甲 matches and the 备注 change is ignored
        // as unticked. Key 2 differs (乙 vs 乙乙). The blank-key rows appear nowhere, so both only-in
        // sheets hold just a header.
        Assert.Equal("仅在A中=编号,姓名,备注 / 仅在B中=姓名,工号,备注 / 有差异=匹配键,A_姓名,B_姓名|2,乙,乙乙", Sheets(outp));
    }

    // An empty header is named by its place and a repeated one gets a suffix, as the other Excel tools do; a
    // formula is compared by its result.
    [Fact]
    public void CompareTables_NamesEmptyAndRepeatedHeaders_AndComparesFormulaResults()
    {
        var d = H.Data(); string outp = Path.Combine(d, "结果.xlsx");
        // The second header is empty and 分数 appears twice.
        var header = new object[] { "编号", "", "分数", "分数" };
        // A's first row has D2 = C2, giving 90, equal to B's 90, so only key 2 differs (70 vs 75).
        string a = ExcelFaultTests.Book(d, "旧.xlsx", header, new object[] { "1", "甲", 90.0, "=C2" }, new object[] { "2", "乙", 80.0, 70.0 });
        string b = ExcelFaultTests.Book(d, "新.xlsx", header, new object[] { "1", "甲", 90.0, 90.0 }, new object[] { "2", "乙", 80.0, 75.0 });
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("两个表对比"), () => tool != null),
            (() => { H.Paths.Enqueue(a); H.Btn(tool, "选择文件A").PerformClick(); }, () => H.Get<ComboBox>(tool, "cmbKeyA").SelectedIndex == 0),
            (() => { H.Paths.Enqueue(b); H.Btn(tool, "选择文件B").PerformClick(); }, () => H.Get<ComboBox>(tool, "cmbKeyB").SelectedIndex == 0),
            (() => H.Btn(tool, "开始对比").PerformClick(), () => H.Get<Button>(tool, "btnSave").Enabled || H.Any("对比失败")),
            (() => { H.Paths.Enqueue(outp); H.Btn(tool, "保存结果").PerformClick(); }, () => true));
        Assert.False(H.Any("对比失败"), H.Messages);
        // The empty header becomes 列2 from its 1-based place, and the repeat becomes 分数_2. Numbers
        // are written as "80", not "80.0".
        Assert.Equal("仅在A中=编号,列2,分数,分数_2 / 仅在B中=编号,列2,分数,分数_2 / 有差异=匹配键,A_编号,B_编号,A_列2,B_列2,A_分数,B_分数,A_分数_2,B_分数_2|2,2,2,乙,乙,80,80,70,75", Sheets(outp));
    }

    [Fact]
    public void ExcelConvert_ToCsv_WritesOneFilePerSheet()
    {
        var d = H.Data();
        // Two sheets, where 乙's single row has an empty middle cell.
        string inp = ExcelTests.Book(Path.Combine(d, "表.xlsx"), ("甲", new[] { Row("姓名", "城市"), Row("张三", "北京") }), ("乙", new[] { Row("a", "", "c") }));
        Control tool = null; string log = null;
        H.App(90000,
            (() => tool = H.Open("Excel格式互转"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择文件").PerformClick(); }, () => true),
            (() => { H.Btn(tool, "开始转换").PerformClick(); log = H.Get<TextBox>(tool, "txtLog").Text; }, () => true));
        Assert.EndsWith("✅ 完成！", log);
        Assert.Equal(new[] { "姓名,城市", "张三,北京" }, File.ReadAllLines(Path.Combine(d, "表_甲.csv"), Encoding.UTF8));
        // The empty cell survives as an empty field between the commas.
        Assert.Equal(new[] { "a,,c" }, File.ReadAllLines(Path.Combine(d, "表_乙.csv"), Encoding.UTF8));
    }

    // The other four modes: JSON (values escaped, all sheets in one file), TSV per sheet, one workbook per sheet,
    // and CSV to Excel reading both UTF-8 and GB2312 (a file that is not valid UTF-8).
    [Fact]
    public void ExcelConvert_OtherModes_WriteJsonTsvSheetWorkbooksAndReadCsvInEitherEncoding()
    {
        var d = H.Data();
        // 甲 holds a double quote and a backslash to test JSON escaping.
        string inp = ExcelTests.Book(Path.Combine(d, "表.xlsx"), ("甲", new[] { Row("名", "说\"明\""), Row("张三", "a\\b") }), ("乙", new[] { Row("x", "y") }));
        string utf8 = Path.Combine(d, "u.csv"), gb = Path.Combine(d, "g.csv");
        // UTF-8 without a byte-order mark, so the encoding must be recognised from the bytes
        // alone.
        File.WriteAllBytes(utf8, new UTF8Encoding(false).GetBytes("姓名,城市\r\n张三,北京\r\n"));
        File.WriteAllBytes(gb, Encoding.GetEncoding("GB2312").GetBytes("姓名,城市\r\n张三,北京\r\n"));
        Control tool = null; var logs = new System.Collections.Generic.List<string>();
        // Each call builds one step: choose the file, set the mode, convert and record the log.
        Action run(string file, int mode) => () =>
        {
            H.Paths.Enqueue(file); H.Btn(tool, "选择文件").PerformClick();
            H.Get<ComboBox>(tool, "cmbMode").SelectedIndex = mode;
            H.Btn(tool, "开始转换").PerformClick(); logs.Add(H.Get<TextBox>(tool, "txtLog").Text);
        };
        H.App(90000,
            (() => tool = H.Open("Excel格式互转"), () => tool != null),
            (run(inp, 1), () => true), (run(inp, 2), () => true), (run(inp, 4), () => true),
            (run(utf8, 3), () => true), (run(gb, 3), () => true));
        Assert.All(logs, l => Assert.EndsWith("✅ 完成！", l));
        // Two-space indent with one row per line. A quote becomes \" and a backslash becomes \\.
        Assert.Equal(new[] { "{", "  \"甲\": [", "    [\"名\",\"说\\\"明\\\"\"],", "    [\"张三\",\"a\\\\b\"]", "  ],", "  \"乙\": [", "    [\"x\",\"y\"]", "  ]", "}" },
            File.ReadAllLines(Path.Combine(d, "表.json"), Encoding.UTF8));
        Assert.Equal(new[] { "x\ty" }, File.ReadAllLines(Path.Combine(d, "表_乙.tsv"), Encoding.UTF8));
        Assert.Equal("名,说\"明\"|张三,a\\b", ExcelTests.Read(Path.Combine(d, "表_甲.xlsx")));
        Assert.Equal("x,y", ExcelTests.Read(Path.Combine(d, "表_乙.xlsx")));
        // The CSV's result is named after its base name with .xlsx.
        Assert.Equal("姓名,城市|张三,北京", ExcelTests.Read(Path.Combine(d, "u.xlsx")));
        Assert.Equal("姓名,城市|张三,北京", ExcelTests.Read(Path.Combine(d, "g.xlsx")));
    }

    // Standard CSV both ways: a field holding a comma, quote or line break is written in quotes with inner quotes
    // doubled, and CSV → Excel splits only on commas outside quotes and undoes the quoting.
    [Fact]
    public void ExcelConvert_CsvQuotesFieldsWithCommasQuotesAndLineBreaks_AndReadsQuotedFields()
    {
        var d = H.Data();
        // The four cells hold a comma, quotes, a line feed, and plain text.
        string inp = ExcelTests.Book(Path.Combine(d, "表.xlsx"), ("甲", new[] { Row("a,b", "say \"hi\"", "l1\nl2", "x") }));
        string csv = Path.Combine(d, "in.csv");
        // The third field is quoted and holds a CRLF. The second record has an empty middle field.
        File.WriteAllText(csv, "\"a,b\",\"say \"\"hi\"\"\",\"l1\r\nl2\",x\r\np,,q\r\n", new UTF8Encoding(false));
        Control tool = null;
        Action run(string file, int mode) => () =>
        {
            H.Paths.Enqueue(file); H.Btn(tool, "选择文件").PerformClick();
            H.Get<ComboBox>(tool, "cmbMode").SelectedIndex = mode; H.Btn(tool, "开始转换").PerformClick();
        };
        H.App(90000, (() => tool = H.Open("Excel格式互转"), () => tool != null), (run(inp, 0), () => true), (run(csv, 3), () => true));
        // ReadAllLines also splits at the break inside the quoted field, so the one record shows
        // as two lines.
        Assert.Equal(new[] { "\"a,b\",\"say \"\"hi\"\"\",\"l1", "l2\",x" }, File.ReadAllLines(Path.Combine(d, "表_甲.csv"), Encoding.UTF8));
        var sheet = ExcelTests.Open(Path.Combine(d, "in.xlsx")).GetSheetAt(0);
        // Cells are joined with ";" so that commas inside a cell stay visible. The quoted CRLF
        // comes back as "\n" in "l1\nl2", and the empty field as an empty cell.
        Assert.Equal("a,b;say \"hi\";l1\nl2;x|p;;q", string.Join("|", new[] { 0, 1 }.Select(r => string.Join(";", sheet.GetRow(r).Cells))));
    }

    [Fact]
    public void ExcelConvert_WritesTheResultsOfFormulas_InEveryExportAndSplit()
    {
        var d = H.Data();
        // A single row with no header: 3 and A1*2 = 6. The sheet is "Data", hence the "_Data"
        // names.
        string inp = ExcelFaultTests.Book(d, "表.xlsx", new object[] { 3.0, "=A1*2" });
        Control tool = null;
        Action run(int mode) => () =>
        {
            H.Paths.Enqueue(inp); H.Btn(tool, "选择文件").PerformClick();
            H.Get<ComboBox>(tool, "cmbMode").SelectedIndex = mode; H.Btn(tool, "开始转换").PerformClick();
        };
        // Mode 0 is CSV, 1 is JSON, 2 is TSV and 4 is one workbook per sheet. Each mode reselects
        // the same file.
        H.App(90000, (() => tool = H.Open("Excel格式互转"), () => tool != null), (run(0), () => true), (run(1), () => true), (run(2), () => true), (run(4), () => true));
        Assert.Equal(new[] { "3,6" }, File.ReadAllLines(Path.Combine(d, "表_Data.csv"), Encoding.UTF8));
        Assert.Contains("[\"3\",\"6\"]", File.ReadAllText(Path.Combine(d, "表.json"), Encoding.UTF8));
        Assert.Equal(new[] { "3\t6" }, File.ReadAllLines(Path.Combine(d, "表_Data.tsv"), Encoding.UTF8));
        Assert.Equal("3,6", ExcelTests.Read(Path.Combine(d, "表_Data.xlsx")));
    }

    [Fact]
    public void BatchReplace_WritesReplacedCopiesOfEachFile_InTheTickedColumnsOnly()
    {
        var d = H.Data(); var inDir = Directory.CreateDirectory(Path.Combine(d, "in")).FullName; var outDir = Directory.CreateDirectory(Path.Combine(d, "out")).FullName;
        // The page keeps its results in the shared temp folder under the input's name, so the names are unique.
        string tag = Path.GetFileName(d);
        // 甲 has 地址 first and 乙 has it second, so the ticked columns must be matched by name.
        ExcelTests.Book(Path.Combine(inDir, tag + "甲.xlsx"), ("S", new[] { Row("地址", "备注"), Row("北京市北京", "北京"), Row("上海市", "") }));
        ExcelTests.Book(Path.Combine(inDir, tag + "乙.xlsx"), ("S", new[] { Row("备注", "地址"), Row("北京", "南京北京路") }));
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("批量替换（跨文件）"), () => tool != null),
            (() => { H.Folders.Enqueue(inDir); H.Btn(tool, "选择路径").PerformClick(); }, () => H.Get<CheckedListBox>(tool, "clbColumns").Items.Count == 2),
            (() =>
            {
                H.Get<TextBox>(tool, "txtFind").Text = "北京"; H.Get<TextBox>(tool, "txtReplace").Text = "BJ";
                var columns = H.Get<CheckedListBox>(tool, "clbColumns");
                // Unticks 备注 by its text, since its position in the list is not fixed.
                columns.SetItemChecked(columns.Items.IndexOf("备注"), false);
                H.Btn(tool, "预览替换效果").PerformClick();
            }, () => H.Get<Button>(tool, "btnReplace").Enabled),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行替换").PerformClick(); }, () => H.Get<Button>(tool, "btnSave").Enabled),
            (() => { H.Folders.Enqueue(outDir); H.Btn(tool, "保存结果").PerformClick(); }, () => H.Any("文件已保存")));
        // Every occurrence in 地址 is replaced ("北京市北京" becomes "BJ市BJ"), while the unticked 备注
        // keeps "北京".
        Assert.Equal("地址,备注|BJ市BJ,北京|上海市,", ExcelTests.Read(Path.Combine(outDir, "替换后_" + tag + "甲.xlsx")));
        Assert.Equal("备注,地址|北京,南京BJ路", ExcelTests.Read(Path.Combine(outDir, "替换后_" + tag + "乙.xlsx")));
        // The source file keeps its original text.
        Assert.Equal("地址,备注|北京市北京,北京|上海市,", ExcelTests.Read(Path.Combine(inDir, tag + "甲.xlsx")));
        Assert.True(H.Any("确定要对 2 个文件执行替换吗"), H.Messages);
    }

    // With the regex box ticked the find text is a pattern and the replacement may use its groups.
    [Fact]
    public void BatchReplace_RegexMode_ReplacesWithGroupReferences()
    {
        var d = H.Data(); var inDir = Directory.CreateDirectory(Path.Combine(d, "in")).FullName;
        string tag = Path.GetFileName(d);
        ExcelTests.Book(Path.Combine(inDir, tag + ".xlsx"), ("S", new[] { Row("电话"), Row("13812345678"), Row("无") }));
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("批量替换（跨文件）"), () => tool != null),
            (() => { H.Folders.Enqueue(inDir); H.Btn(tool, "选择路径").PerformClick(); }, () => H.Get<CheckedListBox>(tool, "clbColumns").Items.Count == 1),
            (() =>
            {
                // Group 1 is the first three digits and group 2 the last four. "13812345678"
                // becomes "138****5678", and "无" does not match and stays as it is.
                H.Get<TextBox>(tool, "txtFind").Text = @"(\d{3})\d{4}(\d{4})"; H.Get<TextBox>(tool, "txtReplace").Text = "$1****$2";
                H.All(tool).OfType<CheckBox>().First(c => c.Text == "使用正则表达式").Checked = true;
                H.Btn(tool, "预览替换效果").PerformClick();
            }, () => H.Get<Button>(tool, "btnReplace").Enabled),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行替换").PerformClick(); }, () => H.Get<Button>(tool, "btnSave").Enabled),
            (() => { H.Folders.Enqueue(d); H.Btn(tool, "保存结果").PerformClick(); }, () => H.Any("文件已保存")));
        Assert.Equal("电话|138****5678|无", ExcelTests.Read(Path.Combine(d, "替换后_" + tag + ".xlsx")));
    }

    // Each label stands left of its box, and a formula cell is matched by its result.
    [Fact]
    public void BatchReplace_LabelsStandLeftOfTheirBoxes_AndMatchesFormulaResults()
    {
        var d = H.Data(); var inDir = Directory.CreateDirectory(Path.Combine(d, "in")).FullName;
        string tag = Path.GetFileName(d);
        // The third row's formula gives "a.c", the same text as the plain cell above it.
        ExcelFaultTests.Book(inDir, tag + ".xlsx", new object[] { "值" }, new object[] { "a.c" }, new object[] { "=\"a\"&\".c\"" });
        Control tool = null; var left = new int[4];
        H.App(90000,
            (() => tool = H.Open("批量替换（跨文件）"), () => tool != null),
            (() =>
            {
                var labels = H.All(tool).OfType<Label>().ToList();
                left = new[] { labels.First(l => l.Text == "查找内容：").Left, H.Get<TextBox>(tool, "txtFind").Left, labels.First(l => l.Text == "替换为：").Left, H.Get<TextBox>(tool, "txtReplace").Left };
                H.Folders.Enqueue(inDir); H.Btn(tool, "选择路径").PerformClick();
            }, () => H.Get<CheckedListBox>(tool, "clbColumns").Items.Count == 1),
            (() =>
            {
                // Regex is not ticked, so "a.c" is searched as plain text. It matches the plain
                // cell and the formula's result.
                H.Get<TextBox>(tool, "txtFind").Text = "a.c"; H.Get<TextBox>(tool, "txtReplace").Text = "X";
                H.Btn(tool, "预览替换效果").PerformClick();
            }, () => H.Get<Button>(tool, "btnReplace").Enabled),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行替换").PerformClick(); }, () => H.Get<Button>(tool, "btnSave").Enabled),
            (() => { H.Folders.Enqueue(d); H.Btn(tool, "保存结果").PerformClick(); }, () => H.Any("文件已保存")));
        Assert.Equal(left.OrderBy(x => x), left);
        // Both cells come out as "X", including the one that held a formula.
        Assert.Equal("值|X|X", ExcelTests.Read(Path.Combine(d, "替换后_" + tag + ".xlsx")));
    }

    [Fact]
    public void ExtractImages_SavesEachPicture_NamedByTheChosenColumn()
    {
        var d = H.Data(); string inp = Path.Combine(d, "照片.xlsx");
        var colors = new[] { Color.Red, Color.Lime, Color.Blue };
        var wb = new XSSFWorkbook(); var sh = wb.CreateSheet("S");
        // The names include a header, a slash and a duplicate, to test file naming.
        var names = new[] { "姓名", "张三", "A/B", "张三" };
        for (int i = 0; i < names.Length; i++) sh.CreateRow(i).CreateCell(0).SetCellValue(names[i]);
        var drawing = sh.CreateDrawingPatriarch();
        for (int i = 0; i < 3; i++)
        {
            using (var bmp = new Bitmap(4, 4)) using (var g = Graphics.FromImage(bmp)) using (var ms = new MemoryStream())
            {
                g.Clear(colors[i]); bmp.Save(ms, ImageFormat.Png);
                // The anchor spans column 1 to 2 and row i + 1 to i + 2, so picture i sits in
                // column B beside names[i + 1].
                drawing.CreatePicture(new XSSFClientAnchor(0, 0, 0, 0, 1, i + 1, 2, i + 2), wb.AddPicture(ms.ToArray(), PictureType.PNG));
            }
        }
        using (var fs = File.Create(inp)) wb.Write(fs);
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("提取图片"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); H.Btn(tool, "选择 Excel 文件").PerformClick(); }, () => H.Get<ComboBox>(tool, "cmbNameColumn").Items.Count == 2),
            (() =>
            {
                // Selects the second of the two entries the combo was waited on to hold.
                H.Get<ComboBox>(tool, "cmbNameColumn").SelectedIndex = 1;
                H.Btn(tool, "开始提取图片").PerformClick();
            }, () => H.Get<Label>(tool, "lblInfo").Text.Contains("提取完成") || H.Any("提取失败")));
        // Pictures go to a folder named "提取图片_" plus the workbook's base name, next to the
        // workbook.
        var outDir = Path.Combine(d, "提取图片_照片");
        // "A/B" is saved with "_" in place of the slash, and the second 张三 is saved with the
        // suffix "_2".
        var files = new[] { "张三.png", "A_B.png", "张三_2.png" };
        Assert.Equal(files.OrderBy(f => f), Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(f => f));
        // The pixel colour ties each file to its row's picture: red for 张三, lime for A_B and blue
        // for 张三_2.
        for (int i = 0; i < 3; i++)
            using (var bmp = new Bitmap(Path.Combine(outDir, files[i])))
                Assert.Equal(colors[i].ToArgb(), bmp.GetPixel(1, 1).ToArgb());
    }
}
