/*
 * Tests the Word to Markdown/txt and Word to clean HTML pages against one .docx built here with
 * the Open XML SDK, so the expected output of every element is known. Docx writes the styles,
 * bullet numbering, a table and an inline picture whose bytes come from Png, a 4x4 red image. The
 * HTML test checks that those exact bytes come back as a data URI. The batch tests point the
 * Markdown page at the test folder and read the .md and .txt files written beside each source. The
 * HTML test selects single files and reads the page's status labels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

public class WordConvertTests
{
    // Writes a .docx as Word does: a "heading 1" paragraph, a plain paragraph, one with a bold run, a two-item bullet
    // list (List Paragraph style with numbering), a 2x2 table and a paragraph holding this PNG inline.
    public static string Docx(string path, byte[] png)
    {
        using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            var main = doc.AddMainDocumentPart();
            // Paragraphs refer to the StyleId values, while a reader going by style name sees
            // heading 1 and List Paragraph.
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
                new Style(new StyleName { Val = "heading 1" }) { Type = StyleValues.Paragraph, StyleId = "Heading1" },
                new Style(new StyleName { Val = "List Paragraph" }) { Type = StyleValues.Paragraph, StyleId = "ListParagraph" });
            // Abstract numbering 1 defines a bullet at level 0, instance 1 points at it, and the
            // list paragraphs refer to instance 1 at level 0.
            main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(
                new AbstractNum(new Level(new NumberingFormat { Val = NumberFormatValues.Bullet }, new LevelText { Val = "•" }) { LevelIndex = 0 }) { AbstractNumberId = 1 },
                new NumberingInstance(new AbstractNumId { Val = 1 }) { NumberID = 1 });
            // The PNG is stored as its own part; the relationship id taken with GetIdOfPart is
            // what the picture's blip embeds below.
            var image = main.AddImagePart(ImagePartType.Png);
            using (var ms = new MemoryStream(png)) image.FeedData(ms);

            Paragraph Para(string style, params OpenXmlElement[] runs)
            {
                var para = new Paragraph(runs);
                // PrependChild keeps the paragraph properties ahead of the runs, where the schema
                // requires them; only the list style also gets numbering properties.
                if (style == "ListParagraph") para.PrependChild(new ParagraphProperties(new ParagraphStyleId { Val = style }, new NumberingProperties(new NumberingLevelReference { Val = 0 }, new NumberingId { Val = 1 })));
                else if (style != null) para.PrependChild(new ParagraphProperties(new ParagraphStyleId { Val = style }));
                return para;
            }
            Run Text(string text, bool bold = false)
            {
                // Preserve keeps leading and trailing spaces in the text when a reader loads it.
                var run = new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
                // Run properties likewise have to come before the text, hence PrependChild.
                if (bold) run.PrependChild(new RunProperties(new Bold()));
                return run;
            }
            // A table cell must hold at least one paragraph, so each cell's text is wrapped in a
            // plain one.
            TableCell Cell(string text) => new TableCell(Para(null, Text(text)));

            main.Document = new Document(new Body(
                Para("Heading1", Text("标题")),
                Para(null, Text("第一段")),
                Para(null, Text("普通"), Text("加粗", true)),
                Para("ListParagraph", Text("一")),
                Para("ListParagraph", Text("二")),
                new Table(new TableRow(Cell("甲"), Cell("乙")), new TableRow(Cell("丙"), Cell("丁"))),
                Para(null, new Run(new Drawing(
                    "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">" +
                    "<wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"><wp:extent cx=\"38100\" cy=\"38100\"/><wp:docPr id=\"1\" name=\"图\"/>" +
                    "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                    "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"p.png\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                    "<pic:blipFill><a:blip r:embed=\"" + main.GetIdOfPart(image) + "\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                    "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"38100\" cy=\"38100\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>")))));
        }
        // The path is returned so callers can create the file and keep its path in one expression.
        return path;
    }

    static byte[] Png()
    {
        using (var bmp = new Bitmap(4, 4)) using (var g = Graphics.FromImage(bmp)) using (var ms = new MemoryStream())
        {
            // Clears the whole 4x4 canvas to red and returns the encoded PNG bytes.
            g.Clear(System.Drawing.Color.Red); bmp.Save(ms, ImageFormat.Png); return ms.ToArray();
        }
    }

    [Fact]
    public void WordToMarkdown_WritesMarkdownAndText_ForEachDocxOfTheFolder()
    {
        var d = H.Data(); Docx(Path.Combine(d, "文档.docx"), Png());
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("Word批量转Markdown/txt"), () => tool != null),
            (() => { H.Folders.Enqueue(d); H.Get<Button>(tool, "btnBrowseInput").PerformClick(); }, () => true),
            (() => { H.Answers.Enqueue("OK"); H.Btn(tool, "开始转换").PerformClick(); }, () => H.Any("转换完成")));
        // Blocks are separated by a blank line while the two list items stay together. The table
        // gets a --- header row, and the file ends in three empty lines with no Markdown for the
        // picture.
        Assert.Equal(new[] { "# 标题", "", "第一段", "", "普通**加粗**", "", "- 一", "- 二", "", "| 甲 | 乙 |", "| --- | --- |", "| 丙 | 丁 |", "", "", "" },
            File.ReadAllLines(Path.Combine(d, "文档.md")));
        // The text output keeps the bold markers, drops the blank separators and holds no table
        // text; it ends with one empty line.
        Assert.Equal(new[] { "标题", "第一段", "普通**加粗**", "一", "二", "" }, File.ReadAllLines(Path.Combine(d, "文档.txt")));
        Assert.True(H.Any("成功：1  失败：0"), H.Messages);
    }

    // An output already there is kept unless 覆盖同名文件 is ticked; a file that is not a Word document is reported
    // as failed and the batch goes on.
    [Fact]
    public void WordToMarkdown_KeepsExistingOutputsUnlessOverwriting_AndReportsABadFile()
    {
        var d = H.Data(); Docx(Path.Combine(d, "文档.docx"), Png());
        // This file has the .docx extension but plain text content, so it is picked up and fails
        // to open.
        File.WriteAllText(Path.Combine(d, "坏.docx"), "not a Word file");
        // This is an existing output that the first run must leave untouched.
        string md = Path.Combine(d, "文档.md"); File.WriteAllText(md, "旧");
        Control tool = null; string kept = null;
        H.App(90000,
            (() => tool = H.Open("Word批量转Markdown/txt"), () => tool != null),
            (() => { H.Folders.Enqueue(d); H.Get<Button>(tool, "btnBrowseInput").PerformClick(); }, () => true),
            (() => H.Btn(tool, "开始转换").PerformClick(), () => H.Any("转换完成")),
            (() => { kept = File.ReadAllText(md); H.Get<System.Windows.Forms.CheckBox>(tool, "chkOverwrite").Checked = true; H.Btn(tool, "开始转换").PerformClick(); },
             () => H.Log.Where(l => l.Contains("转换完成")).Count() == 2));
        Assert.Equal("旧", kept);
        Assert.Equal("# 标题", File.ReadAllLines(md)[0]);
        Assert.Equal("标题", File.ReadAllLines(Path.Combine(d, "文档.txt"))[0]);
        // Both runs report one success and one failure: the bad file fails each time, and 文档.docx
        // counts as a success in the first run even though its .md was kept.
        Assert.Equal(2, H.Log.Where(l => l.Contains("成功：1  失败：1")).Count());
    }

    // A legacy .doc, which the exporter can't read, is not offered: a folder holding one .docx and one .doc converts
    // the .docx alone and reports no failure.
    [Fact]
    public void WordToMarkdown_OffersOnlyDocxFilesOfTheFolder()
    {
        var d = H.Data(); Docx(Path.Combine(d, "文档.docx"), Png());
        File.WriteAllText(Path.Combine(d, "旧.doc"), "legacy Word file");
        Control tool = null;
        H.App(90000,
            (() => tool = H.Open("Word批量转Markdown/txt"), () => tool != null),
            (() => { H.Folders.Enqueue(d); H.Get<Button>(tool, "btnBrowseInput").PerformClick(); }, () => true),
            (() => H.Btn(tool, "开始转换").PerformClick(), () => H.Any("转换完成")));
        Assert.True(H.Any("成功：1  失败：0"), H.Messages);
        // No 旧.md may appear and the summary must show no failure, so the .doc file is not taken
        // into the batch.
        Assert.False(File.Exists(Path.Combine(d, "旧.md")));
    }

    [Fact]
    public void WordToHtml_WritesCleanHtmlOfEachElement_AndShowsTheFailureForANonWordFile()
    {
        var d = H.Data(); var png = Png();
        string docx = Docx(Path.Combine(d, "文档.docx"), png), html = Path.Combine(d, "文档.html");
        string bad = Path.Combine(d, "假.docx"); File.WriteAllText(bad, "not a Word file");
        Control tool = null; string done = null, failed = null, failedStatus = null;
        // The label is read afresh on each call, so each condition sees it as it is at that
        // moment.
        Func<string> info = () => H.Get<Label>(tool, "lblInfo").Text;
        H.App(90000,
            (() => tool = H.Open("Word转干净HTML"), () => tool != null),
            (() => { H.Paths.Enqueue(docx); H.Btn(tool, "选择文件").PerformClick(); H.Btn(tool, "开始转换").PerformClick(); },
             () => (done = info()).Contains("完成") || done.Contains("失败")),
            (() => { H.Paths.Enqueue(bad); H.Btn(tool, "选择文件").PerformClick(); H.Btn(tool, "开始转换").PerformClick(); },
             () => (failed = info()).Contains("失败") && (failedStatus = H.Get<Label>(tool, "lblStatus").Text) != null));
        Assert.Equal("✅ 转换完成！", done);
        string text = File.ReadAllText(html);
        Assert.Equal("<h1>标题</h1><p>第一段</p><p>普通<strong>加粗</strong></p><ul><li>一</li><li>二</li></ul>" +
                     "<table><tr><td><p>甲</p></td><td><p>乙</p></td></tr><tr><td><p>丙</p></td><td><p>丁</p></td></tr></table><p><img src=\"data:image/png;base64,",
                     text.Substring(0, text.IndexOf("base64,") + 7));
        // The pattern is anchored at the end: the picture paragraph must be the last thing in the
        // file, with only base64 characters in its data.
        var img = Regex.Match(text, "<p><img src=\"data:image/png;base64,([A-Za-z0-9+/=]+)\" /></p>$");
        Assert.True(img.Success, text);
        // The embedded bytes must equal the PNG put into the document, so the image is neither
        // re-encoded nor resized.
        Assert.Equal(png, Convert.FromBase64String(img.Groups[1].Value));
        Assert.Equal("❌ 转换失败", failed);
        Assert.StartsWith("错误：", failedStatus);
    }
}
