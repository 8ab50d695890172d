/*
 * Tests GeneticAlgorithm.ChildFromParents on small all-ones and all-zeros parents. With a mutation
 * rate of 0, a child's genes are expected to be a one-point crossover of the parents. With a rate
 * of 1, every bit is expected to be flipped. The helpers build chromosomes as a list with one
 * BitArray[from][to] array for each pair of adjacent layers and flatten them into genes, and
 * SimulationTests reuses them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ZavrsniRad.Tests
{
    public class GeneticAlgorithmTests
    {
        /// <summary>
        /// Layer sizes 3 and 2 make one pair of layers with 3 × 2 = 6 genes, the count asserted
        /// below.
        /// </summary>
        static readonly List<int> Design = new List<int> { 3, 2 };

        /// <summary>A chromosome of the layout of design whose bits are all set to bit.</summary>
        internal static List<BitArray[][]> Chromosome(List<int> design, int geneLength, bool bit) =>
            Enumerable.Range(0, design.Count - 1).Select(i =>
                Enumerable.Range(0, design[i]).Select(_ =>
                    Enumerable.Range(0, design[i + 1]).Select(__ => new BitArray(geneLength, bit)).ToArray()).ToArray()).ToList();

        static List<BitArray[][]> Filled(bool bit) => Chromosome(Design, 8, bit);

        internal static IEnumerable<BitArray> Genes(List<BitArray[][]> chromosome) =>
            chromosome.SelectMany(layer => layer.SelectMany(row => row));

        [Fact]
        public void ChildGenesComeFromBothParentsAroundOnePoint()
        {
            var ga = new GeneticAlgorithm(10, Design, 8, 0);
            var ones = Filled(true);
            var zeros = Filled(false);

            var child = ga.ChildFromParents(ones, zeros);

            Assert.Equal(6, Genes(child).Count());
            foreach (BitArray gene in Genes(child))
            {
                // Bits up to the point come from the second parent, the rest from the first.
                bool[] bits = gene.Cast<bool>().ToArray();
                // The leading run of false bits is the part taken from zeros, and point is its
                // last index, so point >= 0 demands at least one bit from the second parent and
                // every later bit must be a one.
                int point = bits.TakeWhile(b => !b).Count() - 1;
                Assert.True(point >= 0);
                Assert.All(bits.Skip(point + 1), Assert.True);
            }
            // Afterwards both parents must still be all ones and all zeros, so building the child
            // may not change their bits.
            Assert.All(Genes(ones), g => Assert.True(g.Cast<bool>().All(b => b)));
            Assert.All(Genes(zeros), g => Assert.True(g.Cast<bool>().All(b => !b)));
        }

        [Fact]
        public void MutationRateOneInvertsEveryBit()
        {
            var ga = new GeneticAlgorithm(10, Design, 8, 1);

            var child = ga.ChildFromParents(Filled(false), Filled(false));

            // Both parents are all zeros, so an all-ones child can only come from mutation
            // inverting each bit.
            Assert.All(Genes(child), g => Assert.True(g.Cast<bool>().All(b => b)));
        }
    }
}
