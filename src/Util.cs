using System;
using System.Drawing;

namespace FractalCompression
{
    /// <summary>
    /// Holds the picture block that the encoder is searching and scores the mappings of a
    /// chromosome against it, the way FractalDecoder will rebuild them.
    /// </summary>
    static class Util
    {
        /// <summary>
        /// Square window that one genetic search covers; its width in range blocks is the third
        /// value of the coded file's header.
        /// </summary>
        public static readonly Size PictureBlockSize = new Size(32, 32);

        /// <summary>
        /// Number of range blocks that the current picture block codes.
        /// </summary>
        public static int numberOfRangeBlock;

        //largest contrast and brightness shift fitted so far, before they are kept to the coded range
        public static double maxContrast;
        public static double maxBright;

        //grey levels of the current picture block, indexed [row, column]
        static byte[,] _pixels = new byte[PictureBlockSize.Height, PictureBlockSize.Width];

        //columns and rows of the window, in pixels, that the block to the left or above codes
        static int _skipX, _skipY;

        /// <summary>
        /// The decoder's range block size, so that the size set on the encoder is the one used to
        /// score and to decode.
        /// </summary>
        public static Size _rangeSize
        {
            get { return FractalDecoder._rangeSize; }
            set { FractalDecoder._rangeSize = value; }
        }

        /// <summary>
        /// The decoder's domain block size.
        /// </summary>
        public static Size _domainSize
        {
            get { return FractalDecoder._domainSize; }
            set { FractalDecoder._domainSize = value; }
        }

        /// <summary>
        /// Loads the picture block whose top left corner is (x, y). A block that would pass the
        /// edge of the whole range blocks is pulled back to end flush with it, as FractalDecoder
        /// pulls back its tile, and then codes only the range blocks that its neighbours have not.
        /// </summary>
        public static void GetPixelsFromBmp(Bitmap img, int x, int y)
        {
            int left = Math.Min(x, img.Width / _rangeSize.Width * _rangeSize.Width - PictureBlockSize.Width);
            int top = Math.Min(y, img.Height / _rangeSize.Height * _rangeSize.Height - PictureBlockSize.Height);
            _skipX = x - left;
            _skipY = y - top;
            numberOfRangeBlock = (PictureBlockSize.Width - _skipX) / _rangeSize.Width
                * ((PictureBlockSize.Height - _skipY) / _rangeSize.Height);

            for (int i = 0; i < PictureBlockSize.Height; i++)
                for (int j = 0; j < PictureBlockSize.Width; j++)
                {
                    Color c = img.GetPixel(left + j, top + i);
                    _pixels[i, j] = (byte)((299 * c.R + 587 * c.G + 114 * c.B) / 1000);
                }
        }

        /// <summary>
        /// Fits the contrast and brightness shift of each mapping by least squares, kept to what
        /// the coded file stores, and sets its Error: the mean squared error of the range block
        /// that the decoder makes from it.
        /// </summary>
        /// <returns>Fitness of the mappings, the negative mean of their errors (higher is better).</returns>
        public static double EvaluateMappings2(FractalMap[] mappings)
        {
            int n = _rangeSize.Width * _rangeSize.Height;
            double totalError = 0;

            for (int idx = 0; idx < mappings.Length; idx++)
            {
                FractalMap map = mappings[idx];
                // The range block that FractalDecoder.decodePart writes mapping idx to.
                Point range = FractalDecoder.rangeBlockPosition(idx, PictureBlockSize.Width, _skipX, _skipY);
                byte[,] domain = FractalDecoder.transformToRangeBlock(_pixels, map.X, map.Y, map.Isometry);

                double sumD = 0, sumR = 0, sumDD = 0, sumDR = 0;
                for (int i = 0; i < _rangeSize.Height; i++)
                    for (int j = 0; j < _rangeSize.Width; j++)
                    {
                        double d = domain[i, j], r = _pixels[range.Y + i, range.X + j];
                        sumD += d;
                        sumR += r;
                        sumDD += d * d;
                        sumDR += d * r;
                    }

                double denominator = n * sumDD - sumD * sumD;
                double contrast = denominator == 0 ? 0 : (n * sumDR - sumD * sumR) / denominator;
                maxContrast = Math.Max(maxContrast, contrast);
                //the coded file holds the contrast in 10 bits, as 0 to 1023/1024
                map.Contrast = Math.Min(Math.Max(Math.Round(contrast * 1024), 0), 1023) / 1024;

                // The shift is fitted to the contrast-scaled values as the decoder truncates them.
                double sumScaled = 0;
                for (int i = 0; i < _rangeSize.Height; i++)
                    for (int j = 0; j < _rangeSize.Width; j++)
                        sumScaled += (int)(domain[i, j] * map.Contrast);
                double shift = (sumR - sumScaled) / n;
                maxBright = Math.Max(maxBright, shift);
                //9 bits in the coded file: -256 to 255
                map.LumShift = (int)Math.Min(Math.Max(Math.Round(shift), -256), 255);

                double error = 0;
                for (int i = 0; i < _rangeSize.Height; i++)
                    for (int j = 0; j < _rangeSize.Width; j++)
                    {
                        int bright = (int)(domain[i, j] * map.Contrast) + map.LumShift;
                        double diff = (bright >= 255 ? 255 : (bright < 0 ? 0 : bright)) - _pixels[range.Y + i, range.X + j];
                        error += diff * diff;
                    }
                map.Error = error / n;
                totalError += map.Error;
            }

            return mappings.Length == 0 ? 0 : -totalError / mappings.Length;
        }
    }
}
