/*
 * Builds and breeds bit-string chromosomes shaped like a layered network design. For each pair of
 * adjacent layer sizes there is a matrix of genes, one per connection, each GeneLength bits long.
 * RandomBitArrayChromosome fills that shape with random genes. ChildFromParents walks the same
 * shape, combining matching genes with single-point crossover and then mutating the result. All
 * randomness comes from the one shared Random instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ZavrsniRad
{
    class GeneticAlgorithm
    {
        double _mutationRate;
        Random _rand;
        List<int> _chromosomeDesign;

        int _populationNumber, _geneLength;

        public double MutationRate { get => _mutationRate; set => _mutationRate = value; }
        public Random Rand { get => _rand; set => _rand = value; }
        public List<int> ChromosomeDesign { get => _chromosomeDesign; set => _chromosomeDesign = value; }
        public int PopulationNumber { get => _populationNumber; set => _populationNumber = value; }
        public int GeneLength { get => _geneLength; set => _geneLength = value; }

        public GeneticAlgorithm(int populationNumber, List<int> chromosomeDesign, int geneLength, double mutationRate)
        {
            MutationRate = mutationRate;
            Rand = new Random();
            GeneLength = geneLength;
            ChromosomeDesign = chromosomeDesign;
            PopulationNumber = populationNumber;
        }

        /// <summary>
        /// Both parents must have the shape given by ChromosomeDesign; for example, design {4,3,2}
        /// gives a 4x3 gene matrix and then a 3x2 one. The parents stay unaltered because each
        /// child gene is a new BitArray built before mutation.
        /// </summary>
        public List<BitArray[][]> ChildFromParents(List<BitArray[][]> firstParent, List<BitArray[][]> secondParent)
        {
            List<BitArray[][]> result = new List<BitArray[][]>();
            for(int i = 0; i < _chromosomeDesign.Count() - 1; i++)
            {
                BitArray[][] first = firstParent[i];
                BitArray[][] second = secondParent[i];
                BitArray[][] value = new BitArray[_chromosomeDesign[i]][];
                for (int j = 0; j < ChromosomeDesign[i]; j++)
                {
                    value[j] = new BitArray[_chromosomeDesign[i+1]];
                    for (int k = 0; k < _chromosomeDesign[i + 1]; k++)
                    {
                        value[j][k] = MutateBitArray(PointCrossoverBitArrays(first[j][k], second[j][k]));
                    }
                }
                result.Add(value);
            }
            return result;
        }

        public List<BitArray[][]> RandomBitArrayChromosome()
        {
            List<BitArray[][]> result = new List<BitArray[][]>();
            for (int i = 0; i < _chromosomeDesign.Count() - 1; i++)
            {
                BitArray[][] value = new BitArray[_chromosomeDesign[i]][];
                for (int j = 0; j < ChromosomeDesign[i]; j++)
                {
                    value[j] = new BitArray[_chromosomeDesign[i+1]];
                    for (int k = 0; k < _chromosomeDesign[i + 1]; k++)
                    {
                        value[j][k] = RandomBitArray();
                    }
                }
                result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// This is a uniform crossover: at each bit index one of the two arguments is cleared at
        /// random, so both caller arrays change. Or then writes the combination into the first
        /// array and returns it.
        /// </summary>
        BitArray CrossoverBitArrays(BitArray first, BitArray second)
        {
            for(int i = 0; i < first.Count; i++)
            {
                if (Rand.NextDouble() < 0.50)
                    first.Set(i, false);
                else
                    second.Set(i, false);
            }
            return first.Or(second);
        }

        BitArray PointCrossoverBitArrays(BitArray first, BitArray second)
        {
            BitArray result = new BitArray(first.Count,false);
            // Next(Count) picks a point from 0 to Count-1, so bit 0 always comes from the second
            // parent. For an 8-bit gene with point 2, bits 0-2 come from the second parent and
            // bits 3-7 from the first; point 7 copies the second gene entirely.
            int point = Rand.Next(first.Count);
            for (int i = 0; i < first.Count; i++)
            {
                if (i <= point)
                    result[i] = second[i];
                else
                    result[i] = first[i];
            }
            return result;
        }

        BitArray MutateBitArray(BitArray value)
        {
            for(int i = 0; i < value.Count; i++)
            {
                // Each bit flips on its own with probability MutationRate, in place on the array
                // passed in.
                if (Rand.NextDouble() < MutationRate)
                {
                    if (value[i])
                        value.Set(i, false);
                    else
                        value.Set(i, true);
                }
            } 
            return value;
        }

        BitArray RandomBitArray()
        {
            // Each of the GeneLength bits is set with probability one half.
            BitArray result = new BitArray(GeneLength,false);
            for(int i = 0; i < GeneLength; i++)
            {
                if (Rand.NextDouble() < 0.50)
                    result[i] = true;
            }
            return result;
        }

    }
}
