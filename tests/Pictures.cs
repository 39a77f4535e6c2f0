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
            using (Bitmap bmp = new Bitmap(600, 120 + 60 * lines.Length))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28))
            {
                g.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                {
                    g.DrawString(lines[i], font, Brushes.Black, 40, 60 + 60 * i);
                }
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }
    }
}
