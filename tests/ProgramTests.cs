/*
 * Runs the program through Main. A synthetic picture is encoded and decoded, and the result must
 * beat a flat grey picture tenfold. The printed progress lines are parsed from captured console
 * output, and bad commands must print usage and return 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FractalCompression.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void EncodeThenDecodeGivesThePictureBack()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string picture = Path.Combine(dir, "in.bmp"), coded = Path.Combine(dir, "in.fc"), jpeg = Path.Combine(dir, "out.jpg");
            // A ramp, a sine band and a brighter disc of radius 16 give the encoder both edges and
            // gradients. Draw clamps any sum above 255.
            Bitmap original = Pictures.Draw(64, 64, (x, y) =>
                40 + 2 * x + (int)(40 * Math.Sin(y / 5.0)) + ((x - 38) * (x - 38) + (y - 26) * (y - 26) < 256 ? 80 : 0));
            original.Save(picture, ImageFormat.Bmp);

            int encoded = 0, decoded = 0;
            string output = consoleOutput(() =>
            {
                encoded = Program.Main(new[] { "encode", picture, coded, "10", "20" });
                decoded = Program.Main(new[] { "decode", coded, jpeg });
                // A caller that does not follow the progress encodes too.
                new FractalEncoder(picture, Path.Combine(dir, "quiet.fc")) { GenerationNumber = 1, PopulationSize = 5 }.Encode();
            });

            Assert.Equal(0, encoded);
            Assert.Equal(0, decoded);
            // Multiline anchors match each "N%" line on its own, and \r? accepts the Windows line
            // ending that WriteLine can add.
            int[] progress = Regex.Matches(output, @"^(\d+)%\r?$", RegexOptions.Multiline)
                .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.True(progress.Length > 10 && progress.Last() >= 97, "progress: " + string.Join(" ", progress));

            using (Bitmap result = new Bitmap(jpeg))
            {
                Assert.Equal(original.Size, result.Size);
                int mean = (int)Enumerable.Range(0, 64 * 64).Average(i => original.GetPixel(i % 64, i / 64).R);
                double flatError = Pictures.MeanSquaredError(original, Pictures.Draw(64, 64, (x, y) => mean));
                double error = Pictures.MeanSquaredError(original, result);
                // A flat picture at the mean grey is the baseline, and the decoded JPEG must have
                // under a tenth of its error.
                Assert.True(error < flatError / 10, "error " + error + ", flat grey " + flatError);
            }
        }

        [Fact]
        public void UnknownCommandPrintsUsageAndFails()
        {
            int unknown = 0, tooFew = 0;
            string output = consoleOutput(() =>
            {
                unknown = Program.Main(new[] { "compress", "a.bmp", "a.fc" });
                // Two arguments are fewer than the three either command needs, so decode also
                // falls through to usage.
                tooFew = Program.Main(new[] { "decode", "a.fc" });
            });
            Assert.Equal(1, unknown);
            Assert.Equal(1, tooFew);
            Assert.Contains("decode <coded file> <jpeg file> [iterations] [smooth]", output);
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter while run executes and restores the original in
        /// finally, so a failing run doesn't leave the console redirected for other tests.
        /// </summary>
        static string consoleOutput(Action run)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
