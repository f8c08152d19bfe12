using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using PdfSharp.Fonts;

namespace SeldaRen
{
    /// <summary>
    /// PDFsharp finds no system fonts by itself. Every family the PDF pages ask for (SimHei, SimSun,
    /// Microsoft YaHei, KaiTi, Arial, ...) is drawn with one installed font that holds both Chinese
    /// and Latin glyphs, WenQuanYi Zen Hei, whose file fontconfig names; bold is simulated.
    /// </summary>
    public class CjkFontResolver : IFontResolver
    {
        private const string Face = "WenQuanYi Zen Hei";

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(Face, bold, italic);
        }

        public byte[] GetFont(string faceName)
        {
            string file;
            using (var p = Process.Start(new ProcessStartInfo("fc-match", "-f %{file} \"" + Face + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                file = p.StandardOutput.ReadToEnd();
            byte[] b = File.ReadAllBytes(file);
            // PDFsharp reads no .ttc collection: the first face's table directory is copied to the
            // front of the file; its table offsets already count from the start of the file.
            if (Encoding.ASCII.GetString(b, 0, 4) == "ttcf")
            {
                int off = b[12] << 24 | b[13] << 16 | b[14] << 8 | b[15];
                Buffer.BlockCopy(b, off, b, 0, 12 + 16 * (b[off + 4] << 8 | b[off + 5]));
            }
            return b;
        }
    }
}
