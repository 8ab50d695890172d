/*
 * Decodes a chromosome of bit-string genes into weight matrices and runs a feed-forward pass
 * through them. The constructor decodes every gene once into WeightMatrix, shaped MatrixDesign[i]
 * by MatrixDesign[i+1] for each pair of adjacent layers. CalculateOutput then multiplies layer by
 * layer, using tanh on hidden layers and the logistic function on the last, so outputs lie between
 * 0 and 1. No bias terms are added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZavrsniRad
{
    class NeuralNetwork
    {
        List<BitArray[][]> _chromosome;
        List<double[][]> _weightMatrix;
        List<int> _matrixDesign;

        public List<BitArray[][]> Chromosome { get => _chromosome; set => _chromosome = value; }
        public List<double[][]> WeightMatrix { get => _weightMatrix; set => _weightMatrix = value; }
        public List<int> MatrixDesign { get => _matrixDesign; set => _matrixDesign = value; }

        public NeuralNetwork(List<BitArray[][]> chromosome, List<int> matrixDesign, double minimalWeight, double maximalWeight)
        {
            Chromosome = chromosome;
            MatrixDesign = matrixDesign;
            UpdateWeightMatrix(Chromosome, minimalWeight, maximalWeight);
        }

        /// <summary>
        /// The inputs list must hold at least MatrixDesign[0] values; any extra are ignored. With
        /// design {2,1}, inputs [1, 0.5] and weights 0.4 and -0.2 give a sum of 0.3 and an output
        /// of about 0.574.
        /// </summary>
        public List<double> CalculateOutput(List<double> inputs)
        {
            List<double> layerSums = new List<double>();
            List<double> values = new List<double>();
            for (int i = 0; i < inputs.Count(); i++)
            {
                values.Add(inputs[i]);
            }

            for (int i = 0; i < _weightMatrix.Count; i++)
            {
                double[][] weights = _weightMatrix[i];
                layerSums.Clear();
                for (int j = 0; j < MatrixDesign[i + 1]; j++)
                {
                    layerSums.Add(0);
                    for (int k = 0; k < MatrixDesign[i]; k++)
                    {
                        layerSums[j] += values[k] * weights[k][j];
                    }
                }

                // values is cleared only after every sum for this layer exists, because the inner
                // loop still reads the previous layer's values.
                values.Clear();
                if (i < _weightMatrix.Count - 1)
                {
                    for (int j = 0; j < layerSums.Count(); j++)
                    {
                        values.Add(Math.Tanh(layerSums[j]));
                    }
                }
                else
                {
                    for (int j = 0; j < layerSums.Count(); j++)
                    {
                        values.Add(1 / (1 + Math.Exp(-1 * layerSums[j])));
                    }
                }
            }

            return values;
        }

        void UpdateWeightMatrix(List<BitArray[][]> chromosome, double minWeight, double maxWeight)
        {
            WeightMatrix = new List<double[][]>();
            for (int i = 0; i < MatrixDesign.Count()-1; i++)
            {
                double[][] value = new double[MatrixDesign[i]][];
                BitArray[][] chromosomeLayer = chromosome[i];
                for (int j = 0; j < MatrixDesign[i]; j++)
                {
                    value[j] = new double[MatrixDesign[i+1]];
                    for (int k = 0; k < MatrixDesign[i + 1]; k++)
                    {
                        value[j][k] = BitArrayToWeight(chromosomeLayer[j][k],minWeight,maxWeight);
                    }
                }
                WeightMatrix.Add(value);
            }
        }

        int BitArrayToInt32(BitArray bitArray)
        {
            if (bitArray.Count <= 32)
            {
                int[] array = new int[1];
                // CopyTo packs bit 0 into the lowest bit of the int; genes longer than 32 bits
                // decode as 0.
                bitArray.CopyTo(array, 0);
                return array[0];
            }
            else
                return 0;
        }

        /// <summary>
        /// The highest bit chooses the side. When it is set, it is masked off and the remaining
        /// bits scale minValue; otherwise the whole value scales maxValue, each divided by
        /// 2^(Count-1). For 8 bits with the top bit set and low bits worth 3, the weight is 3/128
        /// of minValue, so a nonzero limit is never quite reached.
        /// </summary>
        double BitArrayToWeight(BitArray bitArray, double minValue, double maxValue)
        {
            if (bitArray[bitArray.Count - 1])
            {
                return (BitArrayToInt32(bitArray) & ~(1 << (bitArray.Count - 1))) / Math.Pow(2, bitArray.Count - 1) * minValue;
            }
            else
            {
                return BitArrayToInt32(bitArray) / Math.Pow(2, bitArray.Count - 1) * maxValue;
            }
        }
    }
}
