using System;
using System.Drawing.Imaging;

namespace FractalCompression
{
    /// <summary>
    /// Klasa individua populacije FractalMap
    /// </summary>
    class Chromosome : IComparable<Chromosome> 
    {

        double _fitness;

        /// <summary>
        /// Granica prihvatljive greske
        /// Staticka je jer je zajednicka za sve hromozome u aplikaciji.
        /// </summary>
        static double _errorTreshold=0.0;
        /// <summary>
        /// Static switch: when it is set, Fitness returns the count of mappings under the threshold
        /// instead of the evaluated fitness.
        /// </summary>
        public static bool UseSecondFitness=false;

        /// <summary>
        /// Verovatnoca mutacije
        /// </summary>
        static double _mutationP = 0.15;

        /// <summary>
        /// Vjerovatnoca krizanja
        /// </summary>
        static double _crossoverP = 0.8;


        //broj mapiranja sa greskom ispod granice, drugi nacin evaluacije
        int _numBlocksUnderTreshold = 0;
        public int Fitness2
        {
            get{return _numBlocksUnderTreshold;}
        }


        public double Fitness
        {
            get
            {
                if (!UseSecondFitness)
                    return _fitness;
                else
                    return _numBlocksUnderTreshold;
            }
        }

        /// <summary>
        /// Sirina prozora pomjeranja vrijednosti pri mutaciji
        /// </summary>
        int _shiftWindow = 16;

        public FractalMap[] Mappings
        {
            get { return _mappings; }
        }

        public static double MutationProbability
        {
            get { return _mutationP; }
            set { _mutationP = value;}
        }
    
        public static double CrossoverProbability
        {
            get { return _crossoverP; }
            set { _crossoverP = value; }
        }

        public static double ErrorThreshold
        {
            get { return _errorTreshold; }
            set { _errorTreshold = value; }
        }

        public FractalMap[] _mappings;

        //generator slucajnih brojeva
        //shared by all chromosomes: instances made in the same tick would get the same seed
        static Random _R = new Random();

        //maksimalne vrijednosti parametara mapiranja
        FractalMap _maxValue;


        /// <summary>
        /// Konstruktor hromozoma, mapiranja se inicijalizuju na slucajan nacin
        /// </summary>
        /// <param name="maxValue">Maksimalne vrijednosti parametara mapiranja</param>
        /// <param name="noMappings">Broj mapiranja</param>
        public Chromosome(FractalMap maxValue, int noMappings)
        {
            _maxValue = maxValue;
            _mappings = new FractalMap[noMappings];

            //slucajna inicijalizacija svakog mapiranja
            for (int i = 0; i < noMappings; i++)
            {
                FractalMap candidate = new FractalMap();
                // Random.Next(max) is exclusive, so each parameter lies in [0, max).
                candidate.LumShift = _R.Next(_maxValue.LumShift);
                candidate.X = _R.Next(_maxValue.X);
                candidate.Y = _R.Next(_maxValue.Y);
                candidate.Isometry = _R.Next(_maxValue.Isometry);
                candidate.Contrast = 0.5;
                candidate.Error = Double.MaxValue;
                _mappings[i] = candidate;
            }

            //evaluacija mapiranja
            _fitness = Util.EvaluateMappings2(_mappings);

            //mappings under the threshold are counted, as mutate counts them for a child
            for (int i = 0; i < noMappings; i++)
                if (_mappings[i].Error < _errorTreshold)
                    _numBlocksUnderTreshold++;
        }

        /// <summary>
        /// Konstruktor koji pravi potomka od dva roditelja (krizanje i mutacija)
        /// </summary>
        /// <param name="parent1">Majka</param>
        /// <param name="parent2">Otac</param>
        public Chromosome(Chromosome parent1, Chromosome parent2)
        {
            _mappings = new FractalMap[parent1._mappings.Length];
            _maxValue = parent1._maxValue;

            // If crossover does not happen, the child starts as a deep copy of the first parent
            // only.
            if (_R.NextDouble() < _crossoverP)
                smartCrossover(parent1, parent2);
            else
            {
                for (int i = 0; i < _mappings.Length; i++)
                    _mappings[i] = new FractalMap(parent1._mappings[i]);
            }
            
            
            //mutiranje
            mutate();

            //evaluacija mapiranja
            _fitness = Util.EvaluateMappings2(_mappings);
        }

        /// <summary>
        ///  Krizanje u jednoj tacki. Nije koriscena u kodu.
        /// </summary>
        /// <param name="parent1"></param>
        /// <param name="parent2"></param>

        private void onePointCrossover(Chromosome parent1, Chromosome parent2)
        {
            //parent1:01101|10011000101
            //parent2:11001|11000011110
            //child: 01101|11000011110

            int cutoff = parent1._mappings.Length / 2;

            //prva polovina od prvog roditelja
            for (int i = 0; i < cutoff; i++)
                _mappings[i] = new FractalMap(parent1._mappings[i]);

            //druga polovina od drugog roditelja
            for (int i = cutoff; i < parent1._mappings.Length; i++)
                _mappings[i] = new FractalMap(parent2._mappings[i]);

        }

        private void smartCrossover(Chromosome parent1, Chromosome parent2)
        {
            for (int i = 0; i < parent1._mappings.Length; i++)
            {
                //uzima se mapiranje roditelja sa manjom greskom
                if (parent1._mappings[i].Error < parent2._mappings[i].Error)
                    _mappings[i] = new FractalMap(parent1._mappings[i]);
                else
                    _mappings[i] = new FractalMap(parent2._mappings[i]);
            }
        }

        private int mutateValue(int value, int max, Random R)
        {
            // Shift in -7..8 for a window of 16.
            int diff = _shiftWindow / 2 - R.Next(_shiftWindow);
            value += diff;

            //proveri da li je u granicama
            if (!(value < max && value >= 0))
            {
                // Values out of range wrap back inside [0, max). With max 8, a value of 9 becomes
                // 1 and -3 becomes 3. A max of 0 would throw here.
                value = Math.Abs(value - max) % max;  
            }

            return value;
        }

        //NIKAD SE NE KORISTI!
        private void mutate2()
        {
            for (int i = 0; i < _mappings.Length; i++)
            {
                //mapiranja sa greskom ispod granice se ne mutiraju
                if (_mappings[i].Error < _errorTreshold)
                {
                    _numBlocksUnderTreshold++;
                    continue;
                }

                if (_R.NextDouble() < _mutationP)
                {
                    //generisi na random nacin nove vrijednosti mapiranja
                            _mappings[i].X = _R.Next(_maxValue.X);
                            _mappings[i].Y = _R.Next(_maxValue.Y);
                            _mappings[i].Isometry = _R.Next(_maxValue.Isometry);
                }
            }
        }

        /// <summary>
        /// Mutiranje
        /// Mutiraju se mapiranja cija greska nije ispod granice
        /// </summary>
        private void mutate()
        {
            // Reset here because the count is rebuilt during this mutation pass.
            _numBlocksUnderTreshold = 0;

            for (int i = 0; i < _mappings.Length; i++)
            {
                //mapiranja sa greskom ispod granice se broje i ne mutiraju
                if (_mappings[i].Error < _errorTreshold)
                {
                    _numBlocksUnderTreshold++;
                    continue;
                }

                if (_R.NextDouble() < _mutationP)
                {
                    //mutiranje u jednom od bilo kojih parametara mape
                    switch (_R.Next(3))
                    {
                        case 0://mutiranje X koordinate
                            _mappings[i].X = mutateValue(_mappings[i].X, _maxValue.X, _R);
                            break;

                        case 1://mutiranje Y koordinate
                            _mappings[i].Y = mutateValue(_mappings[i].Y, _maxValue.Y, _R);
                            break;

                        case 2://mutiranje izometrije
                            _mappings[i].Isometry = mutateValue(_mappings[i].Isometry, _maxValue.Isometry, _R);
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Poredjenje po fitnessu, hromozom sa vecim fitnessom dolazi prvi pri sortiranju
        /// </summary>
        /// <param name="C">Hromozom sa kojim se poredi</param>
        public int CompareTo(Chromosome C)
        {
            // The sign is reversed on purpose so that List.Sort puts the highest fitness first.
            if (Fitness - C.Fitness < 0)
                return 1;

            if (Fitness == C.Fitness)
                return 0;

            return -1;
        }

        /// <summary>
        /// Zapisivanje svih mapiranja u kompresovani niz bajtova.
        /// </summary>
        /// <param name="bytes">Niz u koji se upisuje.</param>
        /// <param name="bytePos">Pozicija bajta u nizu.</param>
        /// <param name="bitPos">Pozicija bita u bajtu.</param>
        public void Compact(byte[] bytes, ref int bytePos, ref int bitPos)
        {
            for (int i = 0; i < _mappings.Length; i++)
            {
                // Writes the mappings in order, each advancing the shared bit cursor by 36 bits.
                _mappings[i].Compact(bytes,ref bytePos, ref bitPos);
            }
        }
    }
}
