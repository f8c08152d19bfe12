// Stand-in for PdfiumViewer (a PDFium page renderer), which no package registry serves.
// Own code, written from its one caller (UcPdfToImage): it declares only what that page calls and
// hands the rendering on to PDFium through the Docnet.Core package, whose native pdfium.so the
// build puts beside the exe as libpdfium.so.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;

namespace PdfiumViewer
{
    /// <summary>A loaded PDF file: page count, page sizes in points, and pages rendered to images.</summary>
    public class PdfDocument : IDisposable
    {
        // Docnet gives page sizes only as whole pixels at a scaling factor, so they are read at this
        // many pixels per point and divided back, which keeps two decimals of a point.
        private const double SizeScale = 100.0;

        private readonly byte[] _bytes;

        private PdfDocument(byte[] bytes)
        {
            _bytes = bytes;
            var sizes = new List<SizeF>();
            using (var reader = DocLib.Instance.GetDocReader(_bytes, new PageDimensions(SizeScale)))
            {
                for (int i = 0; i < reader.GetPageCount(); i++)
                    using (var page = reader.GetPageReader(i))
                        sizes.Add(new SizeF((float)(page.GetPageWidth() / SizeScale), (float)(page.GetPageHeight() / SizeScale)));
            }
            PageSizes = sizes;
        }

        /// <summary>Opens the PDF at path; a file that is not a PDF throws.</summary>
        public static PdfDocument Load(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        public int PageCount => PageSizes.Count;

        /// <summary>The size of each page in points (1/72 inch).</summary>
        public IList<SizeF> PageSizes { get; }

        /// <summary>
        /// Renders page (from 0) at the given resolution on a white background. The image is the
        /// page size in points times dpi / 72, cut to whole pixels.
        /// </summary>
        public Image Render(int page, float dpiX, float dpiY, bool forPrinting)
        {
            int width = (int)(PageSizes[page].Width * dpiX / 72);
            int height = (int)(PageSizes[page].Height * dpiY / 72);
            var flags = RenderFlags.RenderAnnotations | (forPrinting ? RenderFlags.RenderForPrinting : 0);

            using (var reader = DocLib.Instance.GetDocReader(_bytes, new PageDimensions(dpiX / 72.0)))
            using (var pageReader = reader.GetPageReader(page))
            using (var rendered = new Bitmap(pageReader.GetPageWidth(), pageReader.GetPageHeight(), PixelFormat.Format32bppArgb))
            {
                // PDFium gives B-G-R-A rows with a transparent background, the layout of a 32bpp ARGB bitmap.
                byte[] bgra = pageReader.GetImage(flags);
                var data = rendered.LockBits(new Rectangle(0, 0, rendered.Width, rendered.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < rendered.Height; y++)
                    Marshal.Copy(bgra, y * rendered.Width * 4, data.Scan0 + y * data.Stride, rendered.Width * 4);
                rendered.UnlockBits(data);

                var image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                image.SetResolution(dpiX, dpiY);
                using (var g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    g.DrawImage(rendered, 0, 0, width, height);
                }
                return image;
            }
        }

        public void Dispose()
        {
        }
    }
}
