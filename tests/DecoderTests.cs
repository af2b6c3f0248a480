using System;
using System.Drawing;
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
    }
}
