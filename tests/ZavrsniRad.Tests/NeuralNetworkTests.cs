/*
 * Checks NeuralNetwork.CalculateOutput against a hand computation for a 2-1-1 network whose
 * weights are decoded from 4-bit genes into [-4, 4], with tanh on the hidden layer and the
 * logistic sigmoid on the output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace ZavrsniRad.Tests
{
    public class NeuralNetworkTests
    {
        /// <summary>
        /// BitArray built from an int array stores bit 0 first, and cutting Length to 4 keeps the
        /// four lowest bits.
        /// </summary>
        static BitArray Gene(int value) => new BitArray(new[] { value }) { Length = 4 };

        [Fact]
        public void OutputOfKnownChromosome()
        {
            // 4 bit genes with weights in [-4, 4]: 4 (0100) gives 4/8 * 4 = 2, 9 (1001) has the top
            // bit set and gives 1/8 * -4 = -0.5, 2 (0010) gives 1.
            var chromosome = new List<BitArray[][]>
            {
                new[] { new[] { Gene(4) }, new[] { Gene(9) } },
                new[] { new[] { Gene(2) } }
            };
            var nn = new NeuralNetwork(chromosome, new List<int> { 2, 1, 1 }, -4, 4);

            List<double> output = nn.CalculateOutput(new List<double> { 1, 0.5 });

            // tanh(2 - 0.25) = tanh(1.75) ≈ 0.9414, and the output weight of 1 passes it unchanged
            // to the sigmoid, so the expected value is about 0.7194.
            double hidden = Math.Tanh(1 * 2 + 0.5 * -0.5);
            Assert.Single(output);
            Assert.Equal(1 / (1 + Math.Exp(-hidden)), output[0], 12);
        }
    }
}
