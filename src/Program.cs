/*
 * Reads the command from the first argument and runs either the encoder, with up to six optional
 * tuning values in a fixed order, or the decoder, with an optional iteration count and a smoothing
 * flag. Any other command, or fewer than three arguments, prints the usage lines and returns 1.
 */
using System;
using System.Globalization;

namespace FractalCompression
{
    /// <summary>
    /// Console start: encodes a picture into a coded file or decodes a coded file into a JPEG.
    /// </summary>
    static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "encode")
            {
                FractalEncoder encoder = new FractalEncoder(args[1], args[2]);
                // Later values can only be given together with every value before them.
                // InvariantCulture makes the decimal point a dot on every machine, and text that
                // isn't a number throws from Parse.
                if (args.Length > 3) encoder.GenerationNumber = int.Parse(args[3], CultureInfo.InvariantCulture);
                if (args.Length > 4) encoder.PopulationSize = int.Parse(args[4], CultureInfo.InvariantCulture);
                if (args.Length > 5) encoder.StagnationThreshold = int.Parse(args[5], CultureInfo.InvariantCulture);
                if (args.Length > 6) encoder.MutationProbability = double.Parse(args[6], CultureInfo.InvariantCulture);
                if (args.Length > 7) encoder.CrossoverProbability = double.Parse(args[7], CultureInfo.InvariantCulture);
                if (args.Length > 8) encoder.ErrorThreshold = double.Parse(args[8], CultureInfo.InvariantCulture);
                encoder.ProgressChanged += (sender, e) => Console.WriteLine(encoder.Progress + "%");
                encoder.Encode();
                return 0;
            }
            if (args.Length >= 3 && args[0] == "decode")
            {
                // Smoothing is on only when "smooth" is the last argument. So "decode a b 5
                // smooth" smooths and runs 5 iterations, while a lone "smooth" in fourth place is
                // not parsed as an iteration count.
                FractalDecoder decoder = new FractalDecoder(args[args.Length - 1] == "smooth");
                if (args.Length > 3 && args[3] != "smooth") decoder.NoIterations = int.Parse(args[3], CultureInfo.InvariantCulture);
                decoder.SavePicture(args[1], args[2]);
                return 0;
            }
            Console.WriteLine("FractalCompression.exe encode <picture> <coded file> [generations [population size [stagnation threshold [mutation probability [crossover probability [error threshold]]]]]]");
            Console.WriteLine("FractalCompression.exe decode <coded file> <jpeg file> [iterations] [smooth]");
            return 1;
        }
    }
}
