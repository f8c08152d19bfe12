/*
 * Checks how the Word pages behave without valid input, and two file-handling rules. The first
 * test opens each page by its tree name and clicks its action button with nothing chosen. It keeps
 * only the log entries added by that click, then inspects the layout of the Word to PDF page. The
 * other two tests list a folder on the merge page and run image extraction where the output
 * folder's name is already taken by a file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class WordToolTests
{
    [Fact]
    public void WordTools_RunWithNoFileChosen_AskForOne()
    {
        const string WordFile = "请先选择有效的 Word 文件！";
        // Each entry gives the tree node to open, the text of the button to click, and the message
        // that click must produce.
        var cases = new[]
        {
            ("清除修订痕迹和批注", "一键清除修订和批注", WordFile),
            ("批量提取图片", "开始提取图片", WordFile),
            ("Word表格提取到Excel", "开始提取", "请先选择有效的 .docx 文件！"),
            ("合并Word文档", "开始合并文档", "请至少勾选一个 Word 文件！"),
            ("删除空段落/多余空行", "开始删除空段落", WordFile),
            ("清除页眉页脚和水印", "一键清除页眉页脚", WordFile),
            ("批量统一图片大小", "开始统一图片大小", WordFile),
            ("拆分Word文档", "开始拆分文档", WordFile),
            ("清除超链接(保留文字)", "一键清除超链接", WordFile),
            ("Word批量转PDF", "开始转换", "请先选择文件！"),
        };
        var shown = new Dictionary<string, string>();
        string[] gridColumns = null; bool outputBox = false; int browseButtons = 0;
        H.App(60000, (() =>
        {
            foreach (var (node, button, _) in cases)
            {
                var page = H.Open(node);
                // The log is counted before the click, so Skip keeps only what this page logged.
                int logged = H.Log.Count;
                H.Btn(page, button).PerformClick();
                shown[node] = string.Join("\n", H.Log.Skip(logged));
            }
            // The Word to PDF page: a result grid, an output folder box and a browse button for input and output.
            var controls = H.All(H.Open("Word批量转PDF")).ToList();
            // Single fails unless the page holds exactly one grid; its header texts are collected
            // in column order.
            gridColumns = controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToArray();
            outputBox = controls.OfType<TextBox>().Any(t => t.Name == "txtOutputPath");
            browseButtons = controls.OfType<Button>().Count(b => b.Text == "浏览...");
        }, () => true));
        foreach (var (node, _, message) in cases)
            Assert.True(shown.TryGetValue(node, out var got) && got.Contains(message), node + ": " + H.Messages);
        Assert.Equal(new[] { "文件名", "状态", "消息" }, gridColumns);
        Assert.True(outputBox);
        // The page needs one browse button for the input and one for the output folder.
        Assert.Equal(2, browseButtons);
    }

    // Word's hidden owner file of an open document (~$名.docx) and the earlier merge result in the folder are not
    // offered as sources.
    [Fact]
    public void WordMerge_ListsNeitherWordLockFilesNorTheEarlierMergeResult()
    {
        var d = H.Data();
        // The files hold a single character, not real documents; only the file list is checked.
        foreach (var n in new[] { "甲.docx", "乙.doc", "~$甲.docx", "合并结果.docx" }) File.WriteAllText(Path.Combine(d, n), "x");
        Control tool = null; string[] listed = null;
        H.App(60000,
            (() => tool = H.Open("合并Word文档"), () => tool != null),
            (() => { H.Folders.Enqueue(d); H.Get<Button>(tool, "btnBrowseSource").PerformClick(); },
             () => (listed = H.Get<CheckedListBox>(tool, "chkListFiles").Items.Cast<string>().Select(Path.GetFileName).ToArray()).Length > 0));
        // Ordinal order puts 乙 (U+4E59) before 甲 (U+7532) whatever the culture. The .doc stays in
        // the list, while the ~$ file and 合并结果.docx are left out.
        Assert.Equal(new[] { "乙.doc", "甲.docx" }, listed.OrderBy(n => n, System.StringComparer.Ordinal).ToArray());
    }

    // An output folder name taken by a plain file is reported as the tool's own failure, and the tool stays usable.
    [Fact]
    public void WordExtractImages_OutputFolderNameTakenByAFile_ShowsTheFailure()
    {
        var d = H.Data(); string src = Path.Combine(d, "报告.docx");
        // The source is plain text as well, and a plain file named 报告_图片 sits beside it.
        File.WriteAllText(src, "x"); File.WriteAllText(Path.Combine(d, "报告_图片"), "x");
        Control tool = null;
        H.App(60000,
            (() => tool = H.Open("批量提取图片"), () => tool != null),
            (() => { H.Paths.Enqueue(src); H.Get<Button>(tool, "btnBrowse").PerformClick(); }, () => true),
            (() => H.Get<Button>(tool, "btnExecute").PerformClick(), () => H.Log.Count > 1));
        Assert.True(H.Any("提取失败"), H.Messages);
        // After the failure, the execute button must be enabled again.
        Assert.True(H.Get<Button>(tool, "btnExecute").Enabled);
    }
}
