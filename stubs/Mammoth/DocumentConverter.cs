// Stand-in for the Mammoth library (Word .docx to clean HTML), which no package registry serves.
// Own code, written from its one caller (UcWordToHtml): it declares only what that page calls and
// does the conversion itself with DocumentFormat.OpenXml. Output: h1-h6 for heading paragraphs,
// p for the others, ul/ol for list paragraphs, table/tr/td, strong/em for bold and italic runs,
// images as base64 data URIs; no styles, no classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Mammoth
{
    /// <summary>The outcome of a conversion: Value holds the HTML.</summary>
    public class Result
    {
        public Result(string value) { Value = value; }

        public string Value { get; }
    }

    /// <summary>Converts a .docx file to an HTML fragment.</summary>
    public class DocumentConverter
    {
        private static readonly Regex HeadingName = new Regex(@"^heading\s*([1-6])$", RegexOptions.IgnoreCase);

        private MainDocumentPart _main;

        /// <summary>Reads the .docx at path; a file that is not a Word document throws.</summary>
        public Result ConvertToHtml(string path)
        {
            using (var doc = WordprocessingDocument.Open(path, false))
            {
                _main = doc.MainDocumentPart;
                var html = new StringBuilder();
                WriteBlocks(_main.Document.Body, html);
                return new Result(html.ToString());
            }
        }

        /// <summary>Writes the paragraphs and tables of a body, cell or content control.</summary>
        private void WriteBlocks(OpenXmlElement container, StringBuilder html)
        {
            // Open lists, innermost on top: the tag (ul/ol) and the level it was opened for.
            var lists = new Stack<KeyValuePair<string, int>>();
            foreach (var element in container.Elements())
            {
                if (element is Paragraph para)
                {
                    string content = RunsToHtml(para);
                    if (content.Length == 0) continue;

                    int level;
                    string listTag = ListTag(para, out level);
                    if (listTag != null)
                    {
                        WriteListItem(lists, listTag, level, content, html);
                        continue;
                    }
                    CloseLists(lists, html);
                    int heading = HeadingLevel(para);
                    string tag = heading > 0 ? "h" + heading : "p";
                    html.Append('<').Append(tag).Append('>').Append(content).Append("</").Append(tag).Append('>');
                }
                else if (element is Table table)
                {
                    CloseLists(lists, html);
                    html.Append("<table>");
                    foreach (var row in table.Elements<TableRow>())
                    {
                        html.Append("<tr>");
                        foreach (var cell in row.Elements<TableCell>())
                        {
                            html.Append("<td>");
                            WriteBlocks(cell, html);
                            html.Append("</td>");
                        }
                        html.Append("</tr>");
                    }
                    html.Append("</table>");
                }
                else if (element is SdtBlock sdt && sdt.SdtContentBlock != null)
                {
                    CloseLists(lists, html);
                    WriteBlocks(sdt.SdtContentBlock, html);
                }
            }
            CloseLists(lists, html);
        }

        /// <summary>Adds one li, opening a nested list for a deeper level and closing deeper ones.</summary>
        private static void WriteListItem(Stack<KeyValuePair<string, int>> lists, string tag, int level, string content, StringBuilder html)
        {
            while (lists.Count > 0 && lists.Peek().Value > level)
                html.Append("</li></").Append(lists.Pop().Key).Append('>');
            if (lists.Count > 0 && lists.Peek().Value == level)
            {
                if (lists.Peek().Key == tag)
                    html.Append("</li>");
                else
                    html.Append("</li></").Append(lists.Pop().Key).Append('>');
            }
            if (lists.Count == 0 || lists.Peek().Value < level)
            {
                html.Append('<').Append(tag).Append('>');
                lists.Push(new KeyValuePair<string, int>(tag, level));
            }
            html.Append("<li>").Append(content);
        }

        private static void CloseLists(Stack<KeyValuePair<string, int>> lists, StringBuilder html)
        {
            while (lists.Count > 0)
                html.Append("</li></").Append(lists.Pop().Key).Append('>');
        }

        private Style FindStyle(Paragraph para)
        {
            string id = para.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
            if (id == null) return null;
            return _main.StyleDefinitionsPart?.Styles?.Elements<Style>().FirstOrDefault(s => s.StyleId?.Value == id);
        }

        /// <summary>1-6 for a paragraph whose style is named "heading N" (or has that id), else 0.</summary>
        private int HeadingLevel(Paragraph para)
        {
            string id = para.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
            if (id == null) return 0;
            var m = HeadingName.Match(FindStyle(para)?.StyleName?.Val?.Value ?? id);
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>
        /// "ul" or "ol" for a paragraph with numbering (its own or its style's), with the list level;
        /// null for other paragraphs. A bullet format gives ul, any other format ol.
        /// </summary>
        private string ListTag(Paragraph para, out int level)
        {
            level = 0;
            var numPr = para.ParagraphProperties?.NumberingProperties
                        ?? FindStyle(para)?.StyleParagraphProperties?.NumberingProperties;
            int? numId = numPr?.NumberingId?.Val?.Value;
            if (numId == null || numId == 0) return null;
            level = numPr.NumberingLevelReference?.Val?.Value ?? 0;

            var numbering = _main.NumberingDefinitionsPart?.Numbering;
            var instance = numbering?.Elements<NumberingInstance>().FirstOrDefault(n => n.NumberID?.Value == numId);
            int? abstractId = instance?.AbstractNumId?.Val?.Value;
            var abstractNum = numbering?.Elements<AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == abstractId);
            int ilvl = level;
            var format = abstractNum?.Elements<Level>().FirstOrDefault(l => l.LevelIndex?.Value == ilvl)?.NumberingFormat?.Val;
            return format == null || format.Value == NumberFormatValues.Bullet ? "ul" : "ol";
        }

        /// <summary>The inline HTML of a paragraph: text, breaks and images, with strong/em.</summary>
        private string RunsToHtml(Paragraph para)
        {
            var html = new StringBuilder();
            bool bold = false, italic = false;
            foreach (var run in Runs(para))
            {
                string content = RunContent(run);
                if (content.Length == 0) continue;
                var rPr = run.RunProperties;
                bool b = IsOn(rPr?.Bold), i = IsOn(rPr?.Italic);
                if (b != bold || i != italic)
                {
                    if (italic) html.Append("</em>");
                    if (bold && !b) html.Append("</strong>");
                    if (b && !bold) html.Append("<strong>");
                    if (i) html.Append("<em>");
                    bold = b;
                    italic = i;
                }
                html.Append(content);
            }
            if (italic) html.Append("</em>");
            if (bold) html.Append("</strong>");
            return html.ToString();
        }

        /// <summary>The runs of a paragraph in order, also those inside hyperlinks, fields and insertions.</summary>
        private static IEnumerable<Run> Runs(OpenXmlElement parent)
        {
            foreach (var child in parent.Elements())
            {
                if (child is Run run)
                    yield return run;
                else if (!(child is ParagraphProperties))
                    foreach (var inner in Runs(child))
                        yield return inner;
            }
        }

        private static bool IsOn(OnOffType toggle)
        {
            return toggle != null && (toggle.Val == null || toggle.Val.Value);
        }

        private string RunContent(Run run)
        {
            var html = new StringBuilder();
            foreach (var child in run.Elements())
            {
                if (child is Text text)
                    html.Append(Escape(text.Text));
                else if (child is TabChar)
                    html.Append('\t');
                else if (child is CarriageReturn
                         || child is Break br && (br.Type == null || br.Type.Value == BreakValues.TextWrapping))
                    html.Append("<br />");
                else if (child is Drawing drawing)
                    html.Append(ImageToHtml(drawing));
            }
            return html.ToString();
        }

        /// <summary>An img with the picture embedded as a base64 data URI, or nothing for a linked picture.</summary>
        private string ImageToHtml(Drawing drawing)
        {
            string relId = drawing.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value;
            if (relId == null || !(_main.GetPartById(relId) is ImagePart image)) return "";

            byte[] bytes;
            using (var stream = image.GetStream())
            using (var copy = new System.IO.MemoryStream())
            {
                stream.CopyTo(copy);
                bytes = copy.ToArray();
            }
            string alt = drawing.Descendants<WP.DocProperties>().FirstOrDefault()?.Description?.Value;
            return "<img src=\"data:" + image.ContentType + ";base64," + Convert.ToBase64String(bytes) + "\""
                   + (string.IsNullOrEmpty(alt) ? "" : " alt=\"" + Escape(alt) + "\"") + " />";
        }

        private static string Escape(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}
