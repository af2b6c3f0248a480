using System;
using System.Collections.Generic;
using System.Linq;

namespace FractalCompression
{
    /// <summary>
    /// Populacija svih individua ovog DNA
    /// </summary>
    class Population
    {
        /// <summary>
        /// The size given at construction; averaging and parent selection use this, not the current
        /// list length.
        /// </summary>
        int _size;

        double _averageFitness;

        List<Chromosome> _theBest = new List<Chromosome>();

        int noMappings;

        public int NumberOfMappings
        {
            get { return noMappings; }
            set { noMappings = value; }
        }


        List<Chromosome> _individuals = new List<Chromosome>();
       
        bool _useSecondFitness=false;

        public bool UseSecondFitnessForEvaluation
        {
            get { return _useSecondFitness; }
            set { _useSecondFitness = value; }
        }

        int _tournamentSize = 5; //velicina turnira


        int _elitismChromoCount = 3; //broj najboljih koji se prenose u sledecu generaciju (elitizam)

        Random _R = new Random();

        public Population(int size, int numMappings)
        {
            _size = size;

            FractalMap maxValue = new FractalMap();

            // Exclusive upper bounds for Random.Next, so X stays in 0..(picture width - domain
            // width).
            maxValue.X = Util.PictureBlockSize.Width - Util._domainSize.Width + 1;
            maxValue.Y = Util.PictureBlockSize.Height - Util._domainSize.Height + 1;
            // Random.Next(8) gives isometries 0..7, which fit the 3 bits in the compact format.
            maxValue.Isometry = 8;
            // Initial LumShift values are drawn from 0..127 only.
            maxValue.LumShift = 128;
            maxValue.Contrast = 2.0;

            //incijalizacija populacije chromosome individua
            for (int j = 0; j < size; j++)
            {
                _individuals.Add(new Chromosome(maxValue, numMappings));
            }

            //sortiranje populacije po fitnessu
            _individuals.Sort();

            //kopiranje najboljih jedinki (elitizam)
            _theBest.AddRange(_individuals.Take(_elitismChromoCount));

         }

        /// <summary>
        /// Punjenje i vracanje liste objekata Chromosom- Potencijalni roditelji
        /// </summary>
        /// <param name="R">Generator random objekata</param>
        /// <returns>Vraca listu slucajno odabranih objekata klase Chromosome</returns>
        private IEnumerable<Chromosome> getPotentialParents(Random R)
        {
            List<Chromosome> lists = new List<Chromosome>();
            //turnirska selekcija
            for (int i = 0; i < _tournamentSize; i++)
            {
                // Parents are drawn with replacement, so the same chromosome can take up several
                // tournament slots.
                lists.Add(_individuals[R.Next(_size)]);
            }

            return lists;
        }

        public void AdvanceGeneration()
        {
           
            List<Chromosome> newGen = new List<Chromosome>();//nova generacija
            List<Chromosome> potentialParents = new List<Chromosome>();//roditelji

            //najbolji iz prethodne generacije prelaze u novu (elitizam)
            newGen.AddRange(_theBest);
            // The elites were added to newGen above before this clear, so they are not lost.
            _theBest.Clear();

            _averageFitness = 0;


            //ostatak nove generacije se dobija ukrstanjem roditelja izabranih turnirom
            for (int i = 0; i < _individuals.Count - _elitismChromoCount; i++)
            {
                potentialParents.Clear();
                potentialParents.AddRange(getPotentialParents(_R));
                potentialParents.Sort();   

                //uzmi najbolje dvije

                Chromosome mother = potentialParents[0];
                // Removes only the first reference; if the tournament drew the same chromosome
                // twice, the father can be the mother again.
                potentialParents.Remove(mother);
                Chromosome father = potentialParents[0];
                Chromosome child = new Chromosome(mother, father); //djeca mutiraju nakon rodjenja

                newGen.Add(child);
            }

            //uvecaj zbir tekuce generacije za pripadajuci fitness
            for (int i = 0; i < _size; i++)
            {
                // The average is taken over the generation being replaced, not over newGen.
                _averageFitness += _individuals[i].Fitness;
            }

            //prosjecan fitness populacije tekuce iteracije
            _averageFitness /= _size;

            // Descending sort, so Take gives the highest-fitness chromosomes as the next elites.
            newGen.Sort();

            //backup najboljih koji se prenose dalje
            _theBest.AddRange(newGen.Take(_elitismChromoCount));
            _individuals = newGen;//nova generacija postane tekuca
        }

        public double AverageFitness
        {
            get { return _averageFitness; }
        }

        /// <summary>
        /// Vracanje tekuce populacije objekata Chromosom
        /// </summary>
        public List<Chromosome> Individuals
        {
            get { return _individuals; }
        }
    }
}
