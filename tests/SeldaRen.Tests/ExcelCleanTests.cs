/*
 * Runs the program's tools for removing duplicate rows, filling blanks, trimming spaces and
 * invisible characters, merging and splitting workbooks, end to end through H.App. Each case
 * builds its workbooks in a fresh H.Data folder. Before pressing a button that opens a dialog, the
 * case queues the file paths, folders and message-box answers in H, so the driver's tick can
 * answer that dialog. Clean and Marked wrap the common sequences, and the other cases spell out
 * their own steps. The results are checked after the run, from the saved file read back with Read,
 * from page fields and from the driver's log.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ExcelTests;

public class ExcelCleanTests
{
    // Opens a tool through the tree, loads the input with 选择 Excel 文件, lets the case set the page's options, then
    // presses the find button, the process button (answering its confirmation with Yes) and 另存为新文件.
    // Returns the saved file.
    static string Clean(string node, string input, Action<Control> options, string find, string process)
    {
        // The output goes beside the input under a random name of six hex digits, so that repeated
        // Clean calls on one input, as in the fill-mode case, each get their own file.
        string output = Path.Combine(Path.GetDirectoryName(input), "out-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".xlsx");
        Control tool = null;
        // Each step's condition gates the next action: the page must exist, then _dataTable must
        // be loaded before the options are set. The find and process steps wait only for H.App's
        // own check that no dialog is open. The save step ends the run once a logged dialog
        // contains 保存成功.
        H.App(90000,
            (() => tool = H.Open(node), () => tool != null),
            (() => { H.Paths.Enqueue(input); H.Btn(tool, "选择 Excel 文件").PerformClick(); }, () => H.Get(tool, "_dataTable") != null),
            (() => { options(tool); H.Btn(tool, find).PerformClick(); }, () => true),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, process).PerformClick(); }, () => true),
            (() => { H.Paths.Enqueue(output); H.Btn(tool, "另存为新文件").PerformClick(); }, () => H.Any("保存成功")));
        // On failure, the whole driver log becomes the message and shows the dialog or message box
        // the run stopped at.
        Assert.True(File.Exists(output), H.Messages);
        return output;
    }

    // Opens a tool through the tree, loads the input with the button named load, sorts the grid by its first column
    // descending as a header click does, presses the find button and returns the values of the grid cells then marked
    // yellow, on their own or through their row.
    internal static string Marked(string node, string input, string load, string find)
    {
        Control tool = null; string marked = null;
        // A cell counts as marked only if this exact colour is set on the cell's own style or on
        // its row's default style.
        var yellow = Color.FromArgb(255, 255, 200);
        H.App(90000,
            (() => tool = H.Open(node), () => tool != null),
            (() => { H.Paths.Enqueue(input); H.Btn(tool, load).PerformClick(); }, () => H.Get(tool, "_dataTable") != null),
            (() =>
            {
                var dgv = H.Get<DataGridView>(tool, "dgv");
                // Sorting before the search tests that the page maps the rows it finds to their
                // rows in the sorted grid. With inputs a, b, c, the descending sort shows c, b, a,
                // so a mark on the file's first row must appear on the last grid row.
                dgv.Sort(dgv.Columns[0], ListSortDirection.Descending);
                H.Btn(tool, find).PerformClick();
                // Cells are taken row by row in the grid's sorted order. A row marked as a whole
                // contributes every cell, so in the blank-row case a row of "a" and "" gives "a,".
                marked = string.Join(",", dgv.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>())
                    .Where(c => c.Style.BackColor == yellow || c.OwningRow.DefaultCellStyle.BackColor == yellow).Select(c => c.Value));
            }, () => true));
        return marked;
    }

    /// <summary>
    /// Sets the tick of the item at the given index in chkColumns; the cases treat index 0 as the
    /// first table column and index 1 as the second.
    /// </summary>
    static void Check(Control tool, int column, bool on) => ((CheckedListBox)H.Get(tool, "chkColumns")).SetItemChecked(column, on);

    [Fact]
    public void RemoveDuplicates_KeepsTheFirstOfEachRepeatedRow()
    {
        // Only the third data row repeats an earlier row in every column. The fourth row shares
        // the name 张三 but has another city, so with the options left as loaded exactly one row is
        // deleted.
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "city" }, new[] { "张三", "北京" }, new[] { "李四", "上海" }, new[] { "张三", "北京" }, new[] { "张三", "上海" });
        string output = Clean("去重工具", input, tool => { }, "查找重复", "执行去重");
        Assert.Equal("name,city|张三,北京|李四,上海|张三,上海", Read(output));
        Assert.True(H.Any("共删除 1 行"), H.Messages);
    }

    [Fact]
    public void RemoveDuplicates_KeepLast_OnOneKeyColumn()
    {
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "city" }, new[] { "张三", "北京" }, new[] { "李四", "上海" }, new[] { "张三", "上海" }, new[] { "李四", "广州" });
        // Unticking city leaves name as the only key, and cboKeep index 1 keeps the last row of
        // each name: 张三 keeps 上海 from row 3 and 李四 keeps 广州 from row 4.
        string output = Clean("去重工具", input, tool => { Check(tool, 1, false); ((ComboBox)H.Get(tool, "cboKeep")).SelectedIndex = 1; }, "查找重复", "执行去重");
        Assert.Equal("name,city|张三,上海|李四,广州", Read(output));
    }

    // Unticking every key column after Find leaves no key: Remove refuses instead of keeping one row of all.
    [Fact]
    public void RemoveDuplicates_WithNoKeyColumnTicked_RemovesNothing()
    {
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "city" }, new[] { "张三", "北京" }, new[] { "李四", "上海" }, new[] { "张三", "北京" });
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("去重工具"), () => tool != null),
            (() => { H.Paths.Enqueue(input); H.Btn(tool, "选择 Excel 文件").PerformClick(); }, () => H.Get(tool, "_dataTable") != null),
            (() => H.Btn(tool, "查找重复").PerformClick(), () => true),
            (() => { Check(tool, 0, false); Check(tool, 1, false); H.Answers.Enqueue("Yes"); H.Btn(tool, "执行去重").PerformClick(); }, () => true));
        Assert.Equal(3, H.Get<System.Data.DataTable>(tool, "_dataTable").Rows.Count);
        Assert.True(H.Any("请至少勾选一列"), H.Messages);
    }

    [Fact]
    public void RemoveDuplicates_ComparesAndSavesTheResultsOfFormulas()
    {
        // The third column holds the formulas =B2*2 and =B3*2, so the two rows are duplicates only
        // when the computed 6 is compared, and the saved file must hold that value.
        string input = ExcelFaultTests.Book(H.Data(), "in.xlsx", new object[] { "name", "n", "double" }, new object[] { "a", 3.0, "=B2*2" }, new object[] { "a", 3.0, "=B3*2" });
        string output = Clean("去重工具", input, tool => { }, "查找重复", "执行去重");
        Assert.Equal("name,n,double|a,3,6", Read(output));
    }

    [Fact]
    public void RemoveDuplicates_MarksTheRepeatedRow_AfterTheUserSortedTheGrid()
    {
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "n" }, new[] { "x", "1" }, new[] { "y", "2" }, new[] { "x", "3" });
        Control tool = null; string[] marked = null;
        H.App(90000,
            (() => tool = H.Open("去重工具"), () => tool != null),
            (() => { H.Paths.Enqueue(input); H.Btn(tool, "选择 Excel 文件").PerformClick(); }, () => H.Get(tool, "_dataTable") != null),
            (() =>
            {
                var dgv = H.Get<DataGridView>(tool, "dgv");
                // Comparing as text, the descending sort on n shows x,3, then y,2, then x,1. With
                // only name as the key, the repeat is x,3, which is the later row in the file but
                // the top row in the grid.
                dgv.Sort(dgv.Columns[1], System.ComponentModel.ListSortDirection.Descending);
                Check(tool, 1, false); H.Btn(tool, "查找重复").PerformClick();
                // Any row whose default back colour is not white counts as marked, so unmarked
                // rows must be painted white.
                marked = dgv.Rows.Cast<DataGridViewRow>().Where(r => r.DefaultCellStyle.BackColor != System.Drawing.Color.White).Select(r => r.Cells[1].Value.ToString()).ToArray();
            }, () => true));
        Assert.Equal(new[] { "3" }, marked);
    }

    [Fact]
    public void HandleEmptyValues_FillsBlanksWithTheGivenText()
    {
        // The blanks are an empty string and a lone space, two in all. Both become the default
        // fill text 未知, so a value of only whitespace counts as blank.
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "city" }, new[] { "张三", "" }, new[] { " ", "上海" }, new[] { "王五", "北京" });
        string output = Clean("空值处理", input, tool => { }, "查找空值", "执行处理");
        Assert.Equal("name,city|张三,未知|未知,上海|王五,北京", Read(output));
        Assert.True(H.Any("共处理 2 处空值"), H.Messages);
    }

    [Fact]
    public void HandleEmptyValues_FillDown_FillUp_AndDeleteRows_OnlyInTheCheckedColumn()
    {
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "city" }, new[] { "a", "北京" }, new[] { "b", "" }, new[] { "", "上海" }, new[] { "d", "" });
        // Each call reruns the whole program on the same input, with name unticked and cboFillMode
        // set to the given index.
        Func<int, string> mode = index => Read(Clean("空值处理", input, tool => { Check(tool, 0, false); ((ComboBox)H.Get(tool, "cboFillMode")).SelectedIndex = index; }, "查找空值", "执行处理"));
        // Index 1 fills each blank city from the row above: b takes 北京 and d takes 上海. The blank
        // name in row 3 stays because that column is unticked.
        Assert.Equal("name,city|a,北京|b,北京|,上海|d,上海", mode(1));
        // Index 2 fills from the row below: b takes 上海 from row 3, while d, the last row, has
        // nothing below it and stays blank.
        Assert.Equal("name,city|a,北京|b,上海|,上海|d,", mode(2));
        // Index 3 deletes b and d, whose city is blank, and keeps the row whose only blank is in
        // the unticked name column.
        Assert.Equal("name,city|a,北京|,上海", mode(3));
    }

    [Fact]
    public void HandleEmptyValues_MarksTheBlankRowsOfASortedGrid_AndFillsFormulasThatGiveBlank()
    {
        var d = H.Data();
        Assert.Equal("a,", Marked("空值处理", Xlsx(d, "in.xlsx", new[] { "name", "city" }, new[] { "a", "" }, new[] { "b", "x" }, new[] { "c", "y" }), "选择 Excel 文件", "查找空值"));
        // ="" is a formula whose result is an empty string, so it must count as blank and be
        // replaced by 未知.
        string input = ExcelFaultTests.Book(d, "f.xlsx", new object[] { "name", "city" }, new object[] { "a", "=\"\"" });
        Assert.Equal("name,city|a,未知", Read(Clean("空值处理", input, tool => { }, "查找空值", "执行处理")));
    }

    [Fact]
    public void TrimSpaces_TrimsOnlyTheEndsOfCheckedColumns()
    {
        // Only the first row's name and code have spaces or a tab at their ends, so 2 cells
        // change. The inner space of 李 四 stays, and so does the padding in note, which is
        // unticked.
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "code", "note" }, new[] { "  张三 ", " 001\t", "  keep  " }, new[] { "李 四", "002", " x" });
        string output = Clean("清除首尾空格", input, tool => Check(tool, 2, false), "查找空格", "执行清除");
        Assert.Equal("name,code,note|张三,001,  keep  |李 四,002, x", Read(output));
        Assert.True(H.Any("共清除 2 个单元格"), H.Messages);
    }

    [Fact]
    public void TrimSpaces_ReadsTheResultsOfFormulaCells()
    {
        // The padded name is trimmed, and the formula cell must be saved as its result 6.
        string input = ExcelFaultTests.Book(H.Data(), "in.xlsx", new object[] { "name", "n", "double" }, new object[] { " a ", 3.0, "=B2*2" });
        Assert.Equal("name,n,double|a,3,6", Read(Clean("清除首尾空格", input, tool => { }, "查找空格", "执行清除")));
    }

    [Fact]
    public void RemoveInvisibleChars_RemovesZeroWidthNoBreakTabAndLineBreaks()
    {
        // In name, the zero-width space, the no-break space, and the tab and line break in the
        // third row make 3 cells to clean. The ordinary space in 赵 六 stays, and note keeps its tab
        // and line break because it is unticked.
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "note" }, new[] { "张\u200B三", "x\ty" }, new[] { "李\u00A0四", "p\nq" }, new[] { "王\t五\n", "ok" }, new[] { "赵 六", "z" });
        string output = Clean("删除不可见字符", input, tool => Check(tool, 1, false), "查找不可见字符", "执行清除");
        Assert.Equal("name,note|张三,x\ty|李四,p\nq|王五,ok|赵 六,z", Read(output));
        Assert.True(H.Any("共清除 3 个单元格"), H.Messages);
    }

    [Fact]
    public void RemoveInvisibleChars_SavesTheResultsOfFormulas()
    {
        string input = ExcelFaultTests.Book(H.Data(), "in.xlsx", new object[] { "name", "n", "double" }, new object[] { "张\u200B三", 3.0, "=B2*2" });
        string output = Clean("删除不可见字符", input, tool => { }, "查找不可见字符", "执行清除");
        Assert.Equal("name,n,double|张三,3,6", Read(output));
    }

    [Fact]
    public void RemoveInvisibleChars_MarksTheDirtyCell_AfterTheUserSortedTheGrid()
    {
        // A zero-width space is invisible in the grid, so the marked value is compared with its
        // escape.
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name" }, new[] { "a\u200Bx" }, new[] { "b" }, new[] { "c" });
        Assert.Equal("a\u200Bx", Marked("删除不可见字符", input, "选择 Excel 文件", "查找不可见字符"));
    }

    [Fact]
    public void CleanExtraSpaces_SqueezesRunsAndTrimsEnds()
    {
        // Name has an inner run of spaces, padded ends and a space-tab-space run, 3 cells in all.
        // Each run becomes one space and the ends are trimmed, while 王 五 has a single space and is
        // left alone.
        string input = Xlsx(H.Data(), "in.xlsx", new[] { "name", "note" }, new[] { "张   三", "x   y" }, new[] { "  李四  ", "z" }, new[] { "a \t b", "w" }, new[] { "王 五", "v" });
        string output = Clean("清除多余空格", input, tool => Check(tool, 1, false), "查找多余空格", "执行清除");
        Assert.Equal("name,note|张 三,x   y|李四,z|a b,w|王 五,v", Read(output));
        Assert.True(H.Any("共清除 3 个单元格"), H.Messages);
    }

    [Fact]
    public void CleanExtraSpaces_MarksTheFoundCellsOfASortedGrid_AndReadsTheResultsOfFormulaCells()
    {
        var d = H.Data();
        Assert.Equal("a  b", Marked("清除多余空格", Xlsx(d, "in.xlsx", new[] { "name" }, new[] { "a  b" }, new[] { "c" }, new[] { "d" }), "选择 Excel 文件", "查找多余空格"));
        // A run of spaces in a text cell is squeezed, and the formula beside it must be saved as
        // its result 6.
        string input = ExcelFaultTests.Book(d, "f.xlsx", new object[] { "name", "n", "double" }, new object[] { "a  b", 3.0, "=B2*2" });
        Assert.Equal("name,n,double|a b,3,6", Read(Clean("清除多余空格", input, tool => { }, "查找多余空格", "执行清除")));
    }

    [Fact]
    public void MergeFiles_MatchesColumnsByName_AndAddsTheSourceFile()
    {
        string data = H.Data();
        string first = Xlsx(data, "a.xlsx", new[] { "name", "age" }, new[] { "张三", "20" });
        // b.xlsx has its columns in another order plus a city column. The default mode matches
        // columns by header, so the result keeps the first file's columns plus _来源文件, which names
        // each row's file, and city is dropped.
        string second = Xlsx(data, "b.xlsx", new[] { "age", "name", "city" }, new[] { "30", "李四", "上海" });
        string output = Path.Combine(data, "merged.xlsx");
        Control tool = null;
        // Reads the page's _selectedFiles list, so each add step waits until the dialog's file has
        // actually been taken.
        Func<int> files = () => ((IList)H.Get(tool, "_selectedFiles")).Count;
        H.App(90000,
            (() => tool = H.Open("合并Excle表格"), () => tool != null),
            (() => { H.Paths.Enqueue(first); H.Btn(tool, "选择文件").PerformClick(); }, () => files() == 1),
            (() => { H.Paths.Enqueue(second); H.Btn(tool, "添加").PerformClick(); }, () => files() == 2),
            (() => H.Btn(tool, "预览合并").PerformClick(), () => H.Get(tool, "_mergedTable") != null),
            (() => H.Btn(tool, "执行合并").PerformClick(), () => true),
            (() => { H.Paths.Enqueue(output); H.Btn(tool, "另存为新文件").PerformClick(); }, () => H.Any("保存成功")));
        Assert.Equal("name,age,_来源文件|张三,20,a.xlsx|李四,30,b.xlsx", Read(output));
    }

    [Fact]
    public void MergeFiles_StrictMode_CopiesSameColumnsByPosition_AndRefusesAnotherOrder()
    {
        string data = H.Data();
        string first = Xlsx(data, "a.xlsx", new[] { "name", "age" }, new[] { "张三", "20" });
        string second = Xlsx(data, "b.xlsx", new[] { "name", "age" }, new[] { "李四", "30" });
        string swapped = Xlsx(data, "c.xlsx", new[] { "age", "name" }, new[] { "40", "王五" });
        string output = Path.Combine(data, "merged.xlsx");
        Control tool = null;
        Func<int> files = () => ((IList)H.Get(tool, "_selectedFiles")).Count;
        H.App(90000,
            (() => tool = H.Open("合并Excle表格"), () => tool != null),
            (() => { H.Paths.Enqueue(first); H.Btn(tool, "选择文件").PerformClick(); }, () => files() == 1),
            (() => { H.Paths.Enqueue(second); H.Btn(tool, "添加").PerformClick(); }, () => files() == 2),
            (() =>
            {
                ((ComboBox)H.Get(tool, "cboMergeMode")).SelectedIndex = 1;
                ((CheckBox)H.Get(tool, "chkAddSource")).Checked = false;
                // Index 1 of cboMergeMode is the strict mode under test. With the source column
                // switched off, the output holds exactly the two files' columns.
                H.Btn(tool, "预览合并").PerformClick();
            }, () => H.Get(tool, "_mergedTable") != null),
            (() => H.Btn(tool, "执行合并").PerformClick(), () => true),
            (() => { H.Paths.Enqueue(output); H.Btn(tool, "另存为新文件").PerformClick(); }, () => H.Any("保存成功")),
            (() => { H.Paths.Enqueue(swapped); H.Btn(tool, "添加").PerformClick(); }, () => files() == 3),
            (() => H.Btn(tool, "预览合并").PerformClick(), () => H.Any("合并失败")));
        // The saved file comes from the first merge. Adding c.xlsx, whose columns run age then
        // name, then makes the next preview fail with a message that names that file.
        Assert.Equal("name,age|张三,20|李四,30", Read(output));
        Assert.True(H.Any("c.xlsx」的列结构与第一个文件不一致"), H.Messages);
    }

    // Files added after a preview make it stale: the merge asks for a new preview, which reads formula results.
    [Fact]
    public void MergeFiles_AfterTheFilesChange_AsksForANewPreview_AndMergesFormulaResults()
    {
        string data = H.Data();
        string first = ExcelFaultTests.Book(data, "a.xlsx", new object[] { "name", "n" }, new object[] { "张三", "=2*10" });
        string second = Xlsx(data, "b.xlsx", new[] { "name", "n" }, new[] { "李四", "30" });
        string output = Path.Combine(data, "merged.xlsx");
        Control tool = null;
        Func<int> files = () => ((IList)H.Get(tool, "_selectedFiles")).Count;
        H.App(90000,
            (() => tool = H.Open("合并Excle表格"), () => tool != null),
            (() => { H.Paths.Enqueue(first); H.Btn(tool, "选择文件").PerformClick(); }, () => files() == 1),
            (() => H.Btn(tool, "预览合并").PerformClick(), () => H.Get(tool, "_mergedTable") != null),
            (() => { H.Paths.Enqueue(second); H.Btn(tool, "添加").PerformClick(); }, () => files() == 2),
            (() => H.Btn(tool, "执行合并").PerformClick(), () => true),
            (() => H.Btn(tool, "预览合并").PerformClick(), () => H.Get(tool, "_mergedTable") != null),
            (() => H.Btn(tool, "执行合并").PerformClick(), () => true),
            (() => { H.Paths.Enqueue(output); H.Btn(tool, "另存为新文件").PerformClick(); }, () => H.Any("保存成功")));
        // The first 执行合并 after b.xlsx was added must refuse and ask for a new preview, so 合并完成 is
        // logged once, for the second merge. The formula =2*10 arrives as 20.
        Assert.True(H.Any("请先点击「预览合并」") && H.Log.Count(l => l.Contains("合并完成")) == 1, H.Messages);
        Assert.Equal("name,n,_来源文件|张三,20,a.xlsx|李四,30,b.xlsx", Read(output));
    }

    [Fact]
    public void SplitFile_WritesOneFilePerValue_IntoTheChosenFolder()
    {
        string data = H.Data();
        // 北京 and " 北京 " with surrounding spaces must land in one file, and A/B becomes A_B in its
        // file name, so 3 files in all.
        string input = Xlsx(data, "in.xlsx", new[] { "name", "city" }, new[] { "张三", "北京" }, new[] { "李四", "上海" }, new[] { "王五", " 北京 " }, new[] { "赵六", "A/B" });
        string folder = Path.Combine(data, "parts"); Directory.CreateDirectory(folder);
        Control tool = null;
        // 选择文件夹 is answered from H.Folders by the driver's folder-browser branch, and split column
        // index 1 is city.
        H.App(90000,
            (() => tool = H.Open("拆分Excle表格"), () => tool != null),
            (() => { H.Paths.Enqueue(input); H.Btn(tool, "选择文件").PerformClick(); }, () => H.Get(tool, "_sourceTable") != null),
            (() => { H.Folders.Enqueue(folder); H.Btn(tool, "选择文件夹").PerformClick(); }, () => true),
            (() => { ((ComboBox)H.Get(tool, "cboSplitColumn")).SelectedIndex = 1; H.Btn(tool, "预览拆分").PerformClick(); }, () => true),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行拆分").PerformClick(); }, () => H.Any("拆分成功")));
        Assert.Equal(3, Directory.GetFiles(folder).Length);
        Assert.Equal("name,city|张三,北京|王五,北京", Read(Path.Combine(folder, "in_city_北京.xlsx")));
        Assert.Equal("name,city|李四,上海", Read(Path.Combine(folder, "in_city_上海.xlsx")));
        Assert.Equal("name,city|赵六,A/B", Read(Path.Combine(folder, "in_city_A_B.xlsx")));
    }

    [Fact]
    public void SplitFile_NamesFilesByTheColumnWithoutInvalidCharacters_AndGroupsFormulaResults()
    {
        string data = H.Data();
        // The split column is the third one, headed n/2 and holding =B2*2 and =B3*2. Both compute
        // to 6, so one file results, and the / in the header becomes _ in its name.
        string input = ExcelFaultTests.Book(data, "in.xlsx", new object[] { "name", "n", "n/2" }, new object[] { "a", 3.0, "=B2*2" }, new object[] { "b", 3.0, "=B3*2" });
        string folder = Path.Combine(data, "parts"); Directory.CreateDirectory(folder);
        Control tool = null;
        // The last condition also accepts 拆分失败, so a failing split ends the run at once and is
        // reported by the assertions rather than by a timeout.
        H.App(90000,
            (() => tool = H.Open("拆分Excle表格"), () => tool != null),
            (() => { H.Paths.Enqueue(input); H.Btn(tool, "选择文件").PerformClick(); }, () => H.Get(tool, "_sourceTable") != null),
            (() => { H.Folders.Enqueue(folder); H.Btn(tool, "选择文件夹").PerformClick(); }, () => true),
            (() => { ((ComboBox)H.Get(tool, "cboSplitColumn")).SelectedIndex = 2; H.Btn(tool, "预览拆分").PerformClick(); }, () => true),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行拆分").PerformClick(); }, () => H.Any("拆分成功") || H.Any("拆分失败")));
        Assert.Equal(new[] { "in_n_2_6.xlsx" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        Assert.Equal("name,n,n/2|a,3,6|b,3,6", Read(Path.Combine(folder, "in_n_2_6.xlsx")));
    }

    [Fact]
    public void SplitFile_AfterAFileFailsToLoad_WritesNothingUnderItsName()
    {
        string data = H.Data();
        string input = Xlsx(data, "in.xlsx", new[] { "name", "city" }, new[] { "张三", "北京" });
        // A text file under an .xlsx name, which can't be read as a workbook.
        string broken = Path.Combine(data, "broken.xlsx"); File.WriteAllText(broken, "not a workbook");
        string folder = Path.Combine(data, "parts"); Directory.CreateDirectory(folder);
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("拆分Excle表格"), () => tool != null),
            (() => { H.Paths.Enqueue(input); H.Btn(tool, "选择文件").PerformClick(); }, () => H.Get(tool, "_sourceTable") != null),
            (() => { H.Paths.Enqueue(broken); H.Btn(tool, "选择文件").PerformClick(); }, () => H.Any("读取失败")),
            (() => { H.Folders.Enqueue(folder); H.Btn(tool, "选择文件夹").PerformClick(); }, () => true),
            (() => H.Btn(tool, "预览拆分").PerformClick(), () => true),
            (() => { H.Answers.Enqueue("Yes"); H.Btn(tool, "执行拆分").PerformClick(); }, () => true));
        // After the second load fails, the page must not split the first file any more: the folder
        // stays empty and the split asks for a file to be chosen.
        Assert.Empty(Directory.GetFiles(folder));
        Assert.True(H.Any("请先选择 Excel 文件"), H.Messages);
    }
}
