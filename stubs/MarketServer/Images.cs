// Stand-in for the Dallevia market server (and the ad networks), which cannot be had here.
// Pictures: every icon, screenshot and banner is a flat-colour PNG of the asked size, its colour
// derived from a name, so the same picture always looks the same.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace MarketServer
{
    static class Images
    {
        public static int Seed(string name)
        {
            int h = 17;
            foreach (char c in name.ToLowerInvariant())
            {
                h = unchecked(h * 31 + c);
            }
            return h & 0x7fffffff;
        }

        // A colour from the seed, mid-bright so that text drawn over it would still read.
        public static Color Colour(int seed)
        {
            return Color.FromArgb(60 + seed % 150, 60 + (seed / 150) % 150, 60 + (seed / 22500) % 150);
        }

        public static byte[] Png(int width, int height, int seed)
        {
            return Png(width, height, Colour(seed));
        }

        public static byte[] Png(int width, int height, Color colour)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(colour);
                }
                using (MemoryStream png = new MemoryStream())
                {
                    bitmap.Save(png, ImageFormat.Png);
                    return png.ToArray();
                }
            }
        }
    }
}
