// Unity stand-in: Texture2D with real pixels, rows bottom-up as in Unity, decoded and encoded
// through System.Drawing (libgdiplus under Mono); Sprite over a texture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        Color[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (Bitmap source = new Bitmap(ms))
                using (Bitmap bmp = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(bmp)) g.DrawImage(source, 0, 0, source.Width, source.Height);
                    width = bmp.Width;
                    height = bmp.Height;
                    BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    byte[] raw = new byte[bd.Stride * height];
                    Marshal.Copy(bd.Scan0, raw, 0, raw.Length);
                    bmp.UnlockBits(bd);
                    pixels = new Color[width * height];
                    for (int y = 0; y < height; y++)
                    {
                        int row = (height - 1 - y) * bd.Stride;
                        for (int x = 0; x < width; x++)
                        {
                            int i = row + x * 4;
                            pixels[y * width + x] = new Color(raw[i + 2] / 255f, raw[i + 1] / 255f, raw[i] / 255f, raw[i + 3] / 255f);
                        }
                    }
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG() { return Encode(ImageFormat.Png); }
        public byte[] EncodeToJPG() { return Encode(ImageFormat.Jpeg); }

        byte[] Encode(ImageFormat format)
        {
            using (Bitmap bmp = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb))
            {
                BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                byte[] raw = new byte[bd.Stride * bmp.Height];
                for (int y = 0; y < height; y++)
                {
                    int row = (height - 1 - y) * bd.Stride;
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        int i = row + x * 4;
                        raw[i] = ToByte(c.b);
                        raw[i + 1] = ToByte(c.g);
                        raw[i + 2] = ToByte(c.r);
                        raw[i + 3] = ToByte(c.a);
                    }
                }
                Marshal.Copy(raw, 0, bd.Scan0, raw.Length);
                bmp.UnlockBits(bd);
                using (MemoryStream ms = new MemoryStream())
                {
                    bmp.Save(ms, format);
                    return ms.ToArray();
                }
            }
        }

        static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp(f, 0f, 1f) * 255); }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds");
            }
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>
        /// This does nothing in this stub, unlike Unity, where Apply uploads the changed pixels to
        /// the graphics card. Here the pixel array is already all there is.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored. The sprite keeps only its texture, unlike Unity,
            // whose Sprite keeps both.
            return new Sprite { texture = texture };
        }

        /// <summary>A blank placeholder for missing art.</summary>
        public static Sprite Blank(string name)
        {
            Texture2D t = new Texture2D(1, 1);
            return new Sprite { texture = t, name = name };
        }
    }
}
