/*
 * Checks the encoder's parts one at a time: Util's scoring against a loaded picture block, the
 * pull-back of edge windows, the packed form of a mapping, and the genetic rules. Util and
 * Chromosome hold their state in static fields, so each test loads its own block first and the
 * genetic test restores what it changes.
 */
using System;
using System.Linq;
using Xunit;

namespace FractalCompression.Tests
{
    public class EncoderTests
    {
        [Fact]
        public void ScoringFitsContrastAndShiftAsTheDecoderRebuildsThem()
        {
            // A ramp: every domain, shrunk, is a range block at half contrast.
            Util.GetPixelsFromBmp(Pictures.Draw(32, 32, (x, y) => 4 * x), 0, 0);
            FractalMap exact = new FractalMap { X = 8, Y = 0, Isometry = 0 };
            FractalMap turned = new FractalMap { X = 8, Y = 0, Isometry = 1 };
            // 0.5 is exactly 512/1024, so the 10-bit rounding loses nothing and the error can
            // reach 0. exactFitness is then 0, and a turned mapping with any error scores below
            // it.
            double exactFitness = Util.EvaluateMappings2(new[] { exact });
            Assert.Equal(0, exact.Error);
            Assert.Equal(0.5, exact.Contrast);
            Assert.Equal(-17, exact.LumShift);
            Assert.True(exactFitness > Util.EvaluateMappings2(new[] { turned }));

            // The range block rises 30 times faster than the domain: the contrast is kept to 10 bits.
            Util.GetPixelsFromBmp(Pictures.Draw(32, 32, (x, y) => x < 4 ? 60 * x : x), 0, 0);
            // The range block climbs 0, 60, 120, 180 across a row while the domain climbs one grey
            // per column. The fitted contrast therefore lands far above 1, and the Min in
            // EvaluateMappings2 clamps it to 1023/1024.
            FractalMap steep = new FractalMap { X = 8, Y = 0, Isometry = 0 };
            Util.EvaluateMappings2(new[] { steep });
            Assert.Equal(1023 / 1024.0, steep.Contrast);
        }

        [Fact]
        public void EdgeBlocksArePulledBackAndCodeOnlyNewRangeBlocks()
        {
            var img = Pictures.Draw(100, 76, (x, y) => x + y);
            Util.GetPixelsFromBmp(img, 0, 0);
            // With 4-pixel range blocks, windows in a 100x76 picture are pulled back to x 68 and y
            // 44. At (96, 0), 28 columns are already coded, leaving 1 x 8 blocks; at (0, 64), 20
            // rows are, leaving 8 x 3; the corner leaves 1 x 3.
            Assert.Equal(64, Util.numberOfRangeBlock);
            Util.GetPixelsFromBmp(img, 96, 0);
            Assert.Equal(8, Util.numberOfRangeBlock);
            Util.GetPixelsFromBmp(img, 0, 64);
            Assert.Equal(24, Util.numberOfRangeBlock);
            Util.GetPixelsFromBmp(img, 96, 64);
            Assert.Equal(3, Util.numberOfRangeBlock);

            // The corner window starts at (68, 44); its mappings code the blocks at (96, 64) and
            // (96, 68), whose shift to the shrunk domain at (68, 44) tells where they lie.
            FractalMap[] mappings = { new FractalMap(), new FractalMap() };
            Util.EvaluateMappings2(mappings);
            // Both mappings read the same domain, so their shifts differ by exactly the 4 greys
            // that x + y gains over the 4 rows between their range blocks.
            Assert.Equal(new[] { 104, 108 }, mappings.Select(m => m.LumShift));
            Assert.All(mappings, m => Assert.Equal(0, m.Error));
        }

        [Fact]
        public void CodedFormGivesTheMappingBack()
        {
            FractalMap first = new FractalMap { X = 100, Y = 5, Isometry = 7, LumShift = -200, Contrast = 700 / 1024.0 };
            FractalMap second = new FractalMap { X = 3, Y = 127, Isometry = 2, LumShift = 255, Contrast = 1 / 1024.0 };
            // A negative contrast, which the 10 bits do not hold, is coded as the nearest they do, 0.
            FractalMap negative = new FractalMap { Contrast = -0.25 };
            // Compact moves bytePos and bitPos past what it writes, so the mappings lie back to
            // back and are read again in the same order from bit 0.
            byte[] bytes = new byte[14];
            int bytePos = 0, bitPos = 0;
            first.Compact(bytes, ref bytePos, ref bitPos);
            second.Compact(bytes, ref bytePos, ref bitPos);
            negative.Compact(bytes, ref bytePos, ref bitPos);

            bytePos = 0;
            bitPos = 0;
            foreach (FractalMap expected in new[] { first, second })
            {
                FractalMap read = new FractalMap(bytes, ref bytePos, ref bitPos);
                Assert.Equal(expected.ToString(), read.ToString());
                Assert.Equal(0, read.CompareTo(expected));
            }
            Assert.Equal(0, new FractalMap(bytes, ref bytePos, ref bitPos).Contrast);
            Assert.True(first.CompareTo(second) > 0 && second.CompareTo(first) < 0);
        }

        [Fact]
        public void GeneticRulesKeepTheBetterMappings()
        {
            Util.GetPixelsFromBmp(Pictures.Draw(32, 32, (x, y) => (x * 37 + y * 91) % 256), 0, 0);
            try
            {
                // Both probabilities and the threshold are static on Chromosome, which is why the
                // finally block puts them back for the tests that follow.
                Population population = new Population(10, 64);
                Chromosome mother = population.Individuals[0], father = population.Individuals[1];

                // Crossover takes each mapping from the parent whose mapping has the lower error.
                Chromosome.CrossoverProbability = 1;
                Chromosome.MutationProbability = 0;
                Chromosome child = new Chromosome(mother, father);
                for (int i = 0; i < 64; i++)
                {
                    // The test expects ties to go to the father, since only a strictly lower error
                    // picks the mother's mapping. With mutation off, the child keeps the chosen
                    // mapping unchanged.
                    FractalMap better = mother.Mappings[i].Error < father.Mappings[i].Error ? mother.Mappings[i] : father.Mappings[i];
                    Assert.Equal(new[] { better.X, better.Y, better.Isometry },
                        new[] { child.Mappings[i].X, child.Mappings[i].Y, child.Mappings[i].Isometry });
                }

                // Mappings under the error threshold are counted and never mutated.
                Chromosome.CrossoverProbability = 0;
                Chromosome.MutationProbability = 1;
                // Every error lies below double.MaxValue, so all 64 mappings count in Fitness2 and
                // none mutates. With crossover off, the child copies the mother.
                Chromosome.ErrorThreshold = double.MaxValue;
                Chromosome kept = new Chromosome(mother, father);
                Assert.Equal(64, kept.Fitness2);
                Assert.Equal(mother.Mappings.Select(m => m.ToString()), kept.Mappings.Select(m => m.ToString()));
                // At threshold 0 no mapping counts and all may mutate, so at probability 1 the
                // child's domains and isometries no longer match the mother's as a whole.
                Chromosome.ErrorThreshold = 0;
                Chromosome mutated = new Chromosome(mother, father);
                Assert.Equal(0, mutated.Fitness2);
                Assert.NotEqual(mother.Mappings.Select(m => m.X + "," + m.Y + "," + m.Isometry),
                    mutated.Mappings.Select(m => m.X + "," + m.Y + "," + m.Isometry));

                // Elitism: the best fitness never drops from one generation to the next.
                Chromosome.CrossoverProbability = 0.8;
                Chromosome.MutationProbability = 0.15;
                double best = population.Individuals[0].Fitness;
                for (int generation = 0; generation < 10; generation++)
                {
                    population.AdvanceGeneration();
                    Assert.True(population.Individuals[0].Fitness >= best);
                    best = population.Individuals[0].Fitness;
                }
            }
            finally
            {
                Chromosome.CrossoverProbability = 0.8;
                Chromosome.MutationProbability = 0.15;
                Chromosome.ErrorThreshold = 0;
            }
        }
    }
}
