/*
 * Checks the encoding and timestamp page and the text re-encoding page by setting their controls
 * directly, then reading the output box or the file written. ConvertOnPage holds the steps the
 * first page's tests share: the function index from the constants, the direction, the input and
 * the convert click. The re-encoding tests write source bytes in a known encoding, then read the
 * _fixed file back with a strict decoder or compare its bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class TextToolTests
{
    // Runs one conversion on the 编码 & 时间戳 page: picks the function, types the input, encodes or decodes, returns the output box.
    static string ConvertOnPage(Control tool, int function, string input, bool decode)
    {
        ((ComboBox)H.Get(tool, "cmbFunc")).SelectedIndex = function;
        // The decode radio button is left alone for the timestamp function (index 5) and whenever
        // the page has no rbDec control.
        if (H.Get(tool, "rbDec") is RadioButton decodeButton && function != 5) decodeButton.Checked = decode;
        ((TextBox)H.Get(tool, "txtInput")).Text = input;
        ((Button)H.Get(tool, "btnConvert")).PerformClick();
        return ((TextBox)H.Get(tool, "txtOutput")).Text;
    }

    /// <summary>
    /// These are indexes into cmbFunc; entries 1 and 2 are not used by these tests.
    /// </summary>
    const int Url = 0, Hex = 3, Html = 4, Timestamp = 5;

    [Fact]
    public void EncodeTools_UrlEncodesEveryByte_AndDecodesBack()
    {
        var outputs = new List<string>();
        H.App(60000, (() =>
        {
            var tool = H.Open("编码 & 时间戳");
            outputs.Add(ConvertOnPage(tool, Url, "中a b", false));
            outputs.Add(ConvertOnPage(tool, Url, outputs[0], true));
        }, () => true));
        // 中 is E4 B8 AD in UTF-8, and the ASCII letters and the space are escaped too, as %61, %20
        // and %62; decoding that result must restore the input.
        Assert.Equal(new[] { "%E4%B8%AD%61%20%62", "中a b" }, outputs);
    }

    [Fact]
    public void EncodeTools_UrlDecode_KeepsRawNonAsciiTextBesideEscapes()
    {
        string output = null;
        // The input mixes raw Chinese text, one escape and an emoji made of a surrogate pair; only
        // %61 should change.
        H.App(60000, (() => output = ConvertOnPage(H.Open("编码 & 时间戳"), Url, "中文%61😀", true), () => true));
        Assert.Equal("中文a😀", output);
    }

    [Fact]
    public void EncodeTools_TimestampUnitFollowsItsLength_AndTextGivesTheTimeNow()
    {
        var outputs = new List<string>(); long before = 0, after = 0;
        H.App(60000, (() =>
        {
            var tool = H.Open("编码 & 时间戳");
            outputs.Add(ConvertOnPage(tool, Timestamp, "1700000000", false));
            // This input has 13 digits: the same instant given in milliseconds must produce the
            // same text as the 10-digit seconds value.
            outputs.Add(ConvertOnPage(tool, Timestamp, "1700000000000", false));
            ((RadioButton)H.Get(tool, "rbTsMs")).Checked = true;
            before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            outputs.Add(ConvertOnPage(tool, Timestamp, "现在", false));
            after = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }, () => true));
        // 1700000000 seconds after the Unix epoch is the UTC time built here; it is converted to
        // local time to match the page's output.
        string date = new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        Assert.Equal(date + " (秒)", outputs[0]);
        Assert.Equal(date + " (秒)", outputs[1]);
        // The lower bound sits one second before the reading taken ahead of the call, so a value
        // rounded down to a whole second still passes.
        Assert.InRange(long.Parse(outputs[2]), before - 1000, after);
    }

    [Fact]
    public void EncodeTools_HtmlEscapesAmpersandOnce_AndHexDecodesWithOrWithoutSpaces()
    {
        var outputs = new List<string>();
        H.App(60000, (() =>
        {
            var tool = H.Open("编码 & 时间戳");
            // The existing &lt; inside the attribute must become &amp;lt;, with the ampersand
            // escaped once, while the quotes and angle brackets become entities.
            outputs.Add(ConvertOnPage(tool, Html, "<a title=\"&lt;\">", false));
            // Decoding removes one level only: &amp;lt; gives back &lt;, while &lt; gives <.
            outputs.Add(ConvertOnPage(tool, Html, "&amp;lt;&lt;", true));
            outputs.Add(ConvertOnPage(tool, Hex, "中", false));
            // 中文 is E4 B8 AD E6 96 87, and the decoder must accept those bytes split by spaces and
            // a CRLF as well as run together.
            outputs.Add(ConvertOnPage(tool, Hex, "E4 B8 AD\r\nE6 96 87", true));
            outputs.Add(ConvertOnPage(tool, Hex, "E4B8ADE69687", true));
        }, () => true));
        Assert.Equal(new[] { "&lt;a title=&quot;&amp;lt;&quot;&gt;", "&lt;<", "E4 B8 AD", "中文", "中文" }, outputs);
    }

    [Fact]
    public void TextEncodingFix_SavesAGb2312FileAsUtf8()
    {
        var d = H.Data();
        string text = "中文乱码修复\r\n第二行：测试", inp = Path.Combine(d, "旧.txt");
        // The file holds GB2312 bytes with no marker, so the page has to work out the encoding
        // from the content.
        File.WriteAllBytes(inp, Encoding.GetEncoding("GB2312").GetBytes(text));
        Control tool = null; string preview = null, source = null;
        H.App(60000,
            (() => tool = H.Open("文本乱码修复"), () => tool != null),
            (() => { H.Paths.Enqueue(inp); ((Button)H.Get(tool, "btnBrowse")).PerformClick(); }, () => true),
            (() =>
            {
                // These values are read before the convert click: the preview must already show
                // the decoded text, and the source box must name GB2312.
                preview = ((TextBox)H.Get(tool, "txtPreview")).Text; source = ((ComboBox)H.Get(tool, "cmbSourceEnc")).Text;
                ((Button)H.Get(tool, "btnConvert")).PerformClick();
            }, () => true));
        Assert.Equal(text, preview);
        Assert.Equal("GB2312", source);
        // The strict UTF8Encoding throws on invalid bytes, so output that is not UTF-8 fails here
        // instead of decoding to replacement characters.
        Assert.Equal(text, File.ReadAllText(Path.Combine(d, "旧_fixed.txt"), new UTF8Encoding(false, true)));
    }

    [Fact]
    public void TextEncodingFix_KeepsUtf8WithoutAByteOrderMark_AndUsesTheEncodingsChosen()
    {
        var d = H.Data();
        string text = "第一行 abc\r\n第二行";
        string utf8 = Path.Combine(d, "utf8.txt"), utf16 = Path.Combine(d, "utf16.txt");
        // Encoding.UTF8.GetBytes writes no byte order mark, and neither does
        // Encoding.Unicode.GetBytes for the UTF-16LE file below.
        File.WriteAllBytes(utf8, Encoding.UTF8.GetBytes(text));
        File.WriteAllBytes(utf16, Encoding.Unicode.GetBytes(text));
        H.App(60000, (() =>
        {
            var tool = H.Open("文本乱码修复");
            H.Paths.Enqueue(utf8);
            ((Button)H.Get(tool, "btnBrowse")).PerformClick();
            ((Button)H.Get(tool, "btnConvert")).PerformClick();
            H.Paths.Enqueue(utf16);
            ((Button)H.Get(tool, "btnBrowse")).PerformClick();
            // UTF-16 without a byte order mark isn't detected: the user names it, and asks for GBK.
            ((ComboBox)H.Get(tool, "cmbSourceEnc")).Text = "Unicode";
            ((ComboBox)H.Get(tool, "cmbTargetEnc")).Text = "GBK";
            ((Button)H.Get(tool, "btnConvert")).PerformClick();
        }, () => true));
        Assert.Equal(text, File.ReadAllText(Path.Combine(d, "utf8_fixed.txt"), new UTF8Encoding(false, true)));
        // The output is compared byte for byte, so it must be GBK with nothing added before the
        // text.
        Assert.Equal(Encoding.GetEncoding("GBK").GetBytes(text), File.ReadAllBytes(Path.Combine(d, "utf16_fixed.txt")));
    }
}
