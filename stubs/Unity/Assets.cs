// Stand-ins for the paid Unity assets the project uses:
// - TexDrawLib (TEXDraw): a component that keeps its text and draws nothing;
// - iTween: MoveFrom and Hash, with no animation;
// - Paroxe.PdfRenderer: PDF documents, pages and rendering, handed on to poppler-utils
//   (pdfinfo for page count and size, pdftoppm for the pixels).
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TexDrawLib
{
    public interface ITEXDraw
    {
        string text { get; set; }
    }

    public class TEXDraw : Behaviour, ITEXDraw
    {
        public string text { get; set; }
        internal override string Describe() { return "\"" + text + "\""; }
    }
}

public static class iTween
{
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        // An odd trailing argument is dropped here; iTween itself logs an error and returns null
        // for an odd count.
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    /// <summary>The object is already where it ends: nothing moves.</summary>
    public static void MoveFrom(GameObject target, Hashtable args) { }
}

namespace Paroxe.PdfRenderer
{
    public class PDFDocument
    {
        internal readonly string file;
        readonly int pageCount;

        /// <summary>
        /// password is never passed to pdfinfo or pdftoppm, so a PDF that needs one gives no Pages
        /// line and counts zero pages.
        /// </summary>
        public PDFDocument(byte[] bytes, string password)
        {
            file = Path.Combine(Path.GetTempPath(), "pdf_" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(file, bytes);
            Match m = Regex.Match(Poppler.Run("pdfinfo", Poppler.Quote(file)), @"Pages:\s+(\d+)");
            pageCount = m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        public int GetPageCount() { return pageCount; }

        /// <summary>The page's size in points.</summary>
        public Vector2 GetPageSize(int pageIndex)
        {
            int n = pageIndex + 1;
            string info = Poppler.Run("pdfinfo", "-f " + n + " -l " + n + " " + Poppler.Quote(file));
            Match m = Regex.Match(info, @"size:\s+([\d.]+) x ([\d.]+)");
            return new Vector2(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        public PDFPage GetPage(int pageIndex) { return new PDFPage(this, pageIndex); }
    }

    public class PDFPage
    {
        internal readonly PDFDocument document;
        internal readonly int index;
        internal PDFPage(PDFDocument document, int index)
        {
            this.document = document;
            this.index = index;
        }
    }

    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            int n = page.index + 1;
            string prefix = Path.Combine(Path.GetTempPath(), "page_" + Guid.NewGuid().ToString("N"));
            Poppler.Run("pdftoppm", "-f " + n + " -l " + n + " -singlefile -png -scale-to-x " + width + " -scale-to-y " + height + " " + Poppler.Quote(page.document.file) + " " + Poppler.Quote(prefix));
            Texture2D texture = new Texture2D(width, height);
            string png = prefix + ".png";
            if (File.Exists(png))
            {
                texture.LoadImage(File.ReadAllBytes(png));
                File.Delete(png);
            }
            return texture;
        }
    }

    static class Poppler
    {
        internal static string Quote(string path) { return "\"" + path + "\""; }

        internal static string Run(string tool, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(tool, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
