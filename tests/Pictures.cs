/*
 * Generates input files in a given folder and returns each full path: PNG pages of black text on
 * white drawn with System.Drawing, a page holding a coloured picture block between two text lines,
 * and a minimal PDF assembled by hand. Image sizes follow directly from the arguments, so tests
 * can predict the dimensions the program reports. For the PDF, object numbers and byte offsets are
 * worked out while the text is built.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace HMScanner.Tests
{
    /// <summary>Test pages: black text on white, as a scan would give.</summary>
    public static class Pictures
    {
        public static string Page(string folder, string name, params string[] lines)
        {
            string path = Path.Combine(folder, name);
            // Height is a 120-pixel margin plus 60 pixels a line: one line gives 600x180, the size
            // a recognition test expects for its shown image.
            using (Bitmap bmp = new Bitmap(600, 120 + 60 * lines.Length))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28))
            {
                g.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Lines start 60 pixels down and sit 60 apart, so each has its own band.
                    g.DrawString(lines[i], font, Brushes.Black, 40, 60 + 60 * i);
                }
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>A page with a line of text, a picture (a coloured block, 300 pixels narrower than
        /// the page), and a line below it.</summary>
        public static string PageWithPicture(string folder, string name, string above, string below, int width = 800)
        {
            string path = Path.Combine(folder, name);
            using (Bitmap bmp = new Bitmap(width, 900))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28))
            using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(150, 250, width - 300, 400), Color.OrangeRed, Color.DarkBlue, 45f))
            {
                g.Clear(Color.White);
                g.DrawString(above, font, Brushes.Black, 40, 80);
                // The block spans x 150 to width-150 and y 250 to 650, clear of the text at 80 and
                // 760, so it forms a region separate from both lines.
                g.FillRectangle(brush, 150, 250, width - 300, 400);
                // The dots stay inside the block: at width 800, x runs from 160 to 619, so a
                // 30-pixel ellipse ends by 649; y tops out at 619 and the 20-pixel height ends by
                // 639, under 650.
                for (int i = 0; i < 40; i++) g.FillEllipse(i % 2 == 0 ? Brushes.Yellow : Brushes.Green, 160 + (i * 37) % (width - 340), 260 + (i * 53) % 360, 30, 20);
                g.DrawString(below, font, Brushes.Black, 40, 760);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>A PDF of A4 pages, one line of Helvetica text on each.</summary>
        public static string Pdf(string folder, string name, params string[] pages)
        {
            // Objects are numbered by position plus one: catalog 1, page tree 2 (a null
            // placeholder filled once its kids are known) and font 3.
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            List<string> kids = new List<string>();
            foreach (string text in pages)
            {
                string content = "BT /F1 36 Tf 72 700 Td (" + text + ") Tj ET";
                // /Length counts the characters of content, which matches its byte count for ASCII
                // text.
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                // Once the content stream is added, objects.Count equals that stream's object
                // number, 4 for the first page; the page then becomes object 5, the next page's
                // stream 6 and its page 7.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count) + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + pages.Length + " >>";
            System.Text.StringBuilder pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Each offset marks where an object's header starts, recorded before the object is
                // appended; it equals the byte offset while all text is ASCII.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The table has one entry more than there are objects, for the free object 0, and each
            // entry is 20 characters with a ten-digit offset.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("0000000000")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, pdf.ToString());
            return path;
        }
    }
}
