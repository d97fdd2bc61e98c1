// Stand-in for the suite's curve arithmetic (Common.Data.Helpers.Calc): in-place point operations, smoothing, band regrouping.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;

namespace Common.Data.Helpers.Calc
{
    public delegate void ProbePointAction(ref ProbePoint point);

    public static class Calc
    {
        /// <summary>Runs the action on every point in place.</summary>
        public static void ForEach(ProbePoint[] points, ProbePointAction action)
        {
            for (int i = 0; i < points.Length; i++)
            {
                action(ref points[i]);
            }
        }

        /// <summary>Scales the levels of a point (input, output and gain) by the factor.</summary>
        public static void Multiply(ref ProbePoint point, double factor)
        {
            point.Input *= factor;
            point.Output *= factor;
            point.Gain *= factor;
        }

        public static double Sum(ProbePoint[] points, Func<int, double> value)
        {
            double sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                sum += value(i);
            }
            return sum;
        }

        /// <summary>Centred moving average over n points (fewer at the ends); null when there is nothing to smooth.</summary>
        public static ProbePoint[] Smooth(ProbePoint[] points, int n)
        {
            if (points == null || n < 2 || points.Length < n)
            {
                return null;
            }
            int half = n / 2;
            var result = new ProbePoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                int from = Math.Max(0, i - half);
                int to = Math.Min(points.Length - 1, i + half);
                int count = to - from + 1;
                double input = 0, output = 0;
                for (int j = from; j <= to; j++)
                {
                    input += points[j].Input;
                    output += points[j].Output;
                }
                result[i] = new ProbePoint(points[i].Frequency, input / count, output / count);
            }
            return result;
        }
    }

    /// <summary>Regroups fine frequency bands into 1/fraction-octave bands by adding their energies.</summary>
    public class FftRecalulations
    {
        private double[] m_centres = new double[0];
        private double m_halfWidth;

        /// <summary>Sets up the 1/fraction-octave bands (centres on 1000 Hz * 2^(k/fraction), 100 Hz to 16 kHz).</summary>
        public void CalcBins(int fraction)
        {
            var centres = new List<double>();
            for (int k = -10 * fraction; k <= 4 * fraction; k++)
            {
                double centre = 1000 * Math.Pow(2, (double)k / fraction);
                if (centre >= 100 && centre <= 16000)
                {
                    centres.Add(centre);
                }
            }
            m_centres = centres.ToArray();
            m_halfWidth = Math.Pow(2, 0.5 / fraction);
        }

        /// <summary>One point per band holding input and output energy of the fine points inside it;
        /// with average, the mean energy per fine point instead of the sum. Bands without points are left out.</summary>
        public ProbePoint[] Calc(ProbePoint[] points, bool average)
        {
            var result = new List<ProbePoint>();
            if (points == null)
            {
                return result.ToArray();
            }
            foreach (double centre in m_centres)
            {
                var inBand = points.Where(p => p.Frequency >= centre / m_halfWidth && p.Frequency < centre * m_halfWidth).ToList();
                if (inBand.Count == 0)
                {
                    continue;
                }
                double input = inBand.Sum(p => Math.Pow(10, p.Input / 10));
                double output = inBand.Sum(p => Math.Pow(10, p.Output / 10));
                if (average)
                {
                    input /= inBand.Count;
                    output /= inBand.Count;
                }
                result.Add(new ProbePoint((int)Math.Round(centre), 10 * Math.Log10(input), 10 * Math.Log10(output)));
            }
            return result.ToArray();
        }
    }
}
