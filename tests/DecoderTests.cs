using System;
using System.Drawing;
using System.Linq;
using Xunit;

namespace FractalCompression.Tests
{
    public class DecoderTests
    {
        [Fact]
        public void PulledBackEdgeTilesFillTheirOwnBlocks()
        {
            // 25 x 19 range blocks: the last tile of each row and the last tile row are pulled back.
            string coded = Pictures.WriteCoded(25, 19, i => new FractalMap { Contrast = 0, LumShift = 77 });
            using (Bitmap picture = new FractalDecoder(false).getBitmap(coded, 1))
            {
                Assert.Equal(new Size(100, 76), picture.Size);
                for (int y = 0; y < picture.Height; y++)
                    for (int x = 0; x < picture.Width; x++)
                        Assert.True(picture.GetPixel(x, y).R == 77, "pixel " + x + "," + y + " is " + picture.GetPixel(x, y).R);
            }
        }

        [Fact]
        public void IterationCountAndSeamSmoothingAreApplied()
        {
            // Each pass halves the starting grey 128.
            string halving = Pictures.WriteCoded(8, 8, i => new FractalMap { Contrast = 0.5, LumShift = 0 });
            string jpeg = System.IO.Path.GetTempFileName();
            FractalDecoder decoder = new FractalDecoder(false);
            decoder.NoIterations = 1;
            decoder.SavePicture(halving, jpeg);
            using (Bitmap once = new Bitmap(jpeg))
                Assert.InRange(once.GetPixel(10, 10).R, 62, 66);
            new FractalDecoder(false).SavePicture(halving, jpeg);
            using (Bitmap tenTimes = new Bitmap(jpeg))
                Assert.InRange(tenTimes.GetPixel(10, 10).R, 0, 2);

            // Left half 60, right half 120: only the two pixels beside the seam at x 15|16 change.
            string halves = Pictures.WriteCoded(8, 8, i => new FractalMap { Contrast = 0, LumShift = i % 8 < 4 ? 60 : 120 });
            using (Bitmap smooth = new FractalDecoder(true).getBitmap(halves, 1))
                for (int y = 0; y < 32; y++)
                    for (int x = 0; x < 32; x++)
                        Assert.Equal(x == 15 ? 70 : x == 16 ? 110 : x < 16 ? 60 : 120, smooth.GetPixel(x, y).R);

            // Decode alone, as SavePicture2 follows it: the right half halves its own domain at
            // (24, 0) towards 0, not the left half's 200 at (0, 0).
            string ownDomain = Pictures.WriteCoded(8, 8, i => i % 8 < 4
                ? new FractalMap { Contrast = 0, LumShift = 200 } : new FractalMap { X = 24, Contrast = 0.5, LumShift = 0 });
            FractalDecoder direct = new FractalDecoder(false);
            direct.Decode(ownDomain);
            string bmp = System.IO.Path.GetTempFileName();
            direct.SavePicture2(bmp);
            using (Bitmap decoded = new Bitmap(bmp))
                Assert.Equal(new[] { 200, 0 }, new[] { decoded.GetPixel(8, 8).R, decoded.GetPixel(24, 8).R }.Select(v => (int)v));
        }
    }
}
