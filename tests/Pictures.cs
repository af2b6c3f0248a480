/*
 * Builds test inputs: grey bitmaps drawn from a function, coded files in the decoder's format, and
 * the mean squared error between two pictures.
 */
using System;
using System.Drawing;
using System.IO;

namespace FractalCompression.Tests
{
    /// <summary>
    /// Pictures and coded files that the tests make for themselves.
    /// </summary>
    static class Pictures
    {
        public static Bitmap Draw(int width, int height, Func<int, int, int> grey)
        {
            Bitmap img = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // Greys are clamped to 0..255 and written to all three channels, so reading R
                    // alone gives the grey back.
                    int v = Math.Max(0, Math.Min(255, grey(x, y)));
                    img.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            return img;
        }

        /// <summary>
        /// Writes a coded file of cols x rows range blocks in 32x32 tiles; mapping i is the i-th
        /// the decoder reads.
        /// </summary>
        public static string WriteCoded(int cols, int rows, Func<int, FractalMap> mapping)
        {
            string path = Path.GetTempFileName();
            // Integer division drops a partial last byte when the bit total isn't a multiple of 8,
            // and the +1 keeps room for it.
            byte[] bytes = new byte[cols * rows * FractalMap.CompactLength / 8 + 1];
            int bytePos = 0, bitPos = 0;
            for (int i = 0; i < cols * rows; i++)
                mapping(i).Compact(bytes, ref bytePos, ref bitPos);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write((short)cols);
                writer.Write((short)rows);
                // The third header value is the window width in range blocks: a 32-pixel window
                // over 4-pixel blocks gives 8.
                writer.Write((short)8);
                writer.Write(bytes);
            }
            return path;
        }

        public static double MeanSquaredError(Bitmap a, Bitmap b)
        {
            double sum = 0;
            for (int y = 0; y < a.Height; y++)
                for (int x = 0; x < a.Width; x++)
                {
                    // Only the red channel is compared, and the loop takes its size from a, so b
                    // must be at least as large.
                    double d = a.GetPixel(x, y).R - b.GetPixel(x, y).R;
                    sum += d * d;
                }
            return sum / (a.Width * a.Height);
        }
    }
}
