using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace FractalCompression
{
    /// <summary>
    /// Encodes one bitmap to one output file; the block sizes and search settings must be set
    /// before Encode is called.
    /// </summary>
    public class FractalEncoder
    {
        private Bitmap img;
        string _outputPath;

        public event EventHandler ProgressChanged;
        double _progress;
        public int Progress
        {
            // Accumulated step sizes can drift a little past 1.0, so the reported percentage is
            // clamped at 100.
            get { return (int)(_progress * 100) > 100 ? 100 : (int)(_progress * 100); }
        }


        //**************************************************************************
        //**********************    Parametri enkodera  ****************************
        //**************************************************************************
        Size _rangeSize= new Size(4, 4); //pomicna
        Size _domainSize= new Size(8, 8); //glavna
        int _generationNumber= 30 ;  //broj generacija za svaki engine blok
        int _stagnationThreshold=0;  //broj generacija bez promjene najboljeg fitnessa nakon kojeg se
        //gen alg prekida i uzima se trenutno najbolje rjesenje (0 - bez prekida)
        int _populationSize=50; //velicina populacije- inicijalna
        //****************************************************************

        int numRanges; //broj pomicnih blokova

        /// <summary>
        /// Svojstvo koje odredjuje velicinu pomicnog bloka, i postavlja Util._rangeSize, jer se koristi kao 
        /// staticko svojstvo u drugim klasama.
        /// </summary>
        public Size RangeBlockSize
        {
            get { return _rangeSize;}
            set
            {
                _rangeSize = value;
                // Other classes read the range size from Util statically, so both copies have to
                // be updated together.
                Util._rangeSize = _rangeSize;
            }
        }

        /// <summary>
        /// Isto kao RangeBlockSize, samo sto odredjuje velicinu glavnog bloka
        /// </summary>
        public Size DomainBlockSize
        {
            get { return _domainSize; }
            set
            {
                _domainSize = value;
                // Population reads the domain size from Util when it sets the coordinate limits,
                // so it must be synced here.
                Util._domainSize = _domainSize;
            }
        }

        /// <summary>
        /// Vjerovatnoca mutacije
        /// </summary>
        public double MutationProbability
        {
            // Stored statically on Chromosome, so it affects every encoder and population in the
            // process.
            get { return Chromosome.MutationProbability; }
            set { Chromosome.MutationProbability = value; }
        }

        public double CrossoverProbability
        {
            get { return Chromosome.CrossoverProbability; }
            set { Chromosome.CrossoverProbability = value; }
        }

        /// <summary>
        /// Donja granica za prihvatljiva rjesenja
        /// </summary>
        public double ErrorThreshold
        {
            get { return Chromosome.ErrorThreshold; }
            set { Chromosome.ErrorThreshold = value; }
        }

        public int GenerationNumber
        {
            get { return _generationNumber; }
            set { _generationNumber = value; }
        }

        public int StagnationThreshold
        {
            get { return _stagnationThreshold; }
            set { _stagnationThreshold = value; }
        }

        public int PopulationSize
        {
            get { return _populationSize; }
            set { _populationSize = value; }
        }
        //***************************************************************************


        public FractalEncoder(string filePath, string outputPath)
        {
            img = new Bitmap(filePath);
            _outputPath = outputPath;
        }

        /// <summary>
        ///  funkcija koja vrsi enkodiranje ulazne slike
        /// </summary>
        public void Encode()
        {
            //stream koji ce da se koristi za spasavanje informacija u kompresovani zapis
            BinaryWriter writer = new BinaryWriter(new FileStream(_outputPath,
                FileMode.Create));

            Chromosome bestCromo=null;

            // Whole range blocks only; partial blocks at the right or bottom edge are left out of
            // the count. A 256x256 image with 4x4 ranges gives 64*64 = 4096.
            numRanges = (img.Width / Util._rangeSize.Width) * (img.Height / Util._rangeSize.Height);


            //velicina slike u pomicnim blokovima, i duzina vrste bloka slike u pomicnim blokovima
            writer.Write((Int16)(img.Width / Util._rangeSize.Width));
            // The header is three Int16 values, so dimensions above 32767 range blocks would
            // overflow.
            writer.Write((Int16)(img.Height / Util._rangeSize.Height));
            writer.Write((Int16)(Util.PictureBlockSize.Width / Util._rangeSize.Width));


            //ovaj niz ce kasnije biti popunjen  kompresovanim podacima
            byte[] tempBytes = new byte[(numRanges * FractalMap.CompactLength) / 8 + 1];

            //zapisi u temp niz
            int byteCount = 0;
            // Write cursor into tempBytes; Compact advances it by CompactLength bits for each
            // mapping.
            int bitCount = 0;


            //***************************************************************************************
            //Enkoder deo algoritma - za svaki blok slike trazi najbolja mapiranja i
            //redosledno ih dodaje u kompresovani zapis
            //***************************************************************************************

            int currentX=0, currentY=0;
            // Walks the image in picture blocks, row by row, and runs one genetic search for each
            // block.
            while (currentY < img.Height)
            {
                // Loads the block at the current position into Util before the position is
                // advanced below.
                Util.GetPixelsFromBmp(img, currentX, currentY);
                currentX += Util.PictureBlockSize.Width;

                // After the last block in a row, moves to the first column of the next block row.
                if (currentX >= img.Width)
                {
                    currentX = 0;
                    currentY += Util.PictureBlockSize.Height;
                }


                // Util.numberOfRangeBlock, set by GetPixelsFromBmp, decides how many mappings each
                // chromosome has.
                bestCromo = getBestForBlock(Util.numberOfRangeBlock);



                //upis u vektor, kompresovanih rezultata

                // Only the best chromosome of the final generation is written; mappings go out in
                // block order with no separators.
                bestCromo.Compact(tempBytes, ref byteCount, ref bitCount);
            }

            //dodavanje vektora u fajl
            writer.Write(tempBytes);
            // The byte array is written in full, including its spare trailing byte, whatever the
            // bit cursor reached.
            writer.Close();
        }

        /// <summary>
        ///  desava se iterativan proces po generacijama, dok se ne zavrsi pretraga optimalnog resenja 
        /// </summary>
        /// <param name="noRanges"> broj pomicnih blokova za tekuce generacije</param>
        private Chromosome getBestForBlock(int noRanges)
        {

            // A new random population is made for each block; nothing is carried over from the
            // previous block.
            Population pop = new Population(_populationSize, noRanges);
            int generationNum = _generationNumber;

            //velicina stagnacije
            int stagnationCount = 0;

            //najbolji fitness trenutno
            double bestFitness =0;


            for (int generation = 0; generation < generationNum; generation++)
            {
                //generacija
                pop.AdvanceGeneration(); //pozovi funkciju iz klase Population

                // The block's share of the total progress is split over its generations. With 16
                // ranges out of 4096 and 30 generations, each step is 1/30*16/4096 ≈ 0.00013.
                double stepSize = (1.0 / generationNum) *noRanges / numRanges;
                double tempProg = _progress;
                _progress += stepSize;
                // The event is raised only when the whole percentage changes and has a subscriber.
                if (Math.Floor(tempProg * 100) < Math.Floor(_progress * 100))
                    ProgressChanged?.Invoke(this, null);

                Console.WriteLine((generation+1)+". generacija Prosjek: "+pop.AverageFitness);
                Console.WriteLine("Najbolja: " + pop.Individuals[0].Fitness);
                Console.WriteLine("Najbolja drugi fitnes: " + pop.Individuals[0].Fitness2);
                // Stagnation counting starts at 1 on every change, so the threshold counts
                // generations that share the same best fitness.
                if (pop.Individuals[0].Fitness != bestFitness)
                {
                    stagnationCount = 1;
                    bestFitness = pop.Individuals[0].Fitness;
                }
                else
                    stagnationCount++;

                // A threshold of 0 turns early stopping off, so all generations run.
                if (_stagnationThreshold != 0 && stagnationCount == StagnationThreshold)
                   break;


            }
            Console.WriteLine("max contrast " + Util.maxContrast);
            Console.WriteLine("max bright " + Util.maxBright);
            // Individuals is sorted by descending fitness after AdvanceGeneration, so index 0 is
            // the best.
            return pop.Individuals[0];
        }

    
    }

}
