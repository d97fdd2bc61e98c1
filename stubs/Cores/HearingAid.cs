// Stand-in for the hearing aid in the test box: a model of a hearing aid from a few parameters, and the battery simulator.
using System;
using System.Linq;
using Common.Config.TestSettings.Hit;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Cores.Hit
{
    /// <summary>Supplies the hearing aid in the box; 1.3 V until set.</summary>
    public class BatterySimulator
    {
        public double Voltage { get; private set; } = HearingAid.NominalVoltage;

        public void SetVoltage(double voltage)
        {
            Voltage = voltage;
        }
    }

    /// <summary>
    /// Output of a modelled hearing aid in the coupler: a band-pass gain curve with a resonance, compression above a
    /// knee point (AGC circuits), soft limiting at OSPL90 (lowered by a weak battery), a noise floor, harmonic
    /// distortion growing towards saturation, compressor attack/release and a battery current following output power.
    /// </summary>
    public class HearingAid
    {
        public const double NominalVoltage = 1.3;
        private const double c_fullOnGain = 45;
        private const double c_ospl90 = 116;
        private const double c_kneePoint = 55;
        private const double c_ratio = 2.5;
        private const double c_ein = 24;
        private const double c_attackMs = 8;
        private const double c_releaseMs = 90;
        private const double c_idleCurrent = 0.9;
        private readonly BatterySimulator m_battery;

        public HearingAid(BatterySimulator battery)
        {
            m_battery = battery;
        }

        public CircuitType CircuitType { get; set; }

        public IObservableCollection<int> HfaFrequencies { get; set; }

        public IObservableCollection<int> AgcFrequencies { get; set; }

        public bool IsAgc => CircuitType == CircuitType.Agc;

        public double AttackMs => IsAgc ? c_attackMs : 0;

        public double ReleaseMs => IsAgc ? c_releaseMs : 0;

        public int[] Hfa => HfaFrequencies?.Count > 0 ? HfaFrequencies.ToArray() : new[] { 1000, 1600, 2500 };

        /// <summary>Gain shape in dB re the peak: 12 dB/octave below 500 Hz, 24 dB/octave above 5 kHz, resonance at 2.5 kHz.</summary>
        public static double Shape(double frequency)
        {
            double octave = Math.Log2(frequency / 2500.0);
            return -12 * Math.Max(0, Math.Log2(500.0 / frequency)) - 24 * Math.Max(0, Math.Log2(frequency / 5000.0))
                + 4 * Math.Exp(-octave * octave / 0.2) - 4;
        }

        public double Ospl90(double frequency) =>
            c_ospl90 + 0.6 * Shape(frequency) + 30 * Math.Log10(Math.Max(0.5, m_battery.Voltage) / NominalVoltage);

        /// <summary>Output before limiting for an input level; drive is the level the compressor sees.</summary>
        public double LinearOutput(double frequency, double input, double drive)
        {
            double output = input + c_fullOnGain + Shape(frequency);
            if (IsAgc && drive > c_kneePoint)
            {
                output -= (drive - c_kneePoint) * (1 - 1 / c_ratio);
            }
            return output;
        }

        /// <summary>Output in dB SPL: the linear output softly limited at OSPL90, over the noise floor.</summary>
        public double Output(double frequency, double input, double drive)
        {
            double limited = -10 * Math.Log10(Math.Pow(10, -LinearOutput(frequency, input, drive) / 10)
                                              + Math.Pow(10, -Ospl90(frequency) / 10));
            return 10 * Math.Log10(Math.Pow(10, limited / 10) + Math.Pow(10, NoiseOutput(frequency) / 10));
        }

        public double NoiseOutput(double frequency) => c_ein + c_fullOnGain + Shape(frequency);

        /// <summary>Level of the n-th harmonic in dB re the fundamental, rising as the output nears saturation.</summary>
        public double Harmonic(double frequency, double input, double drive, int n)
        {
            double overdrive = LinearOutput(frequency, input, drive) - Ospl90(frequency);
            return Math.Min(-6, -40 - 10 * (n - 2) + 1.5 * Math.Max(overdrive, -25));
        }

        /// <summary>Total harmonic distortion in percent from the 2nd up to the given harmonic.</summary>
        public double Thd(double frequency, double input, double drive, int harmonics) =>
            100 * Math.Sqrt(Enumerable.Range(2, Math.Max(1, harmonics - 1))
                .Sum(n => Math.Pow(10, Harmonic(frequency, input, drive, n) / 10)));

        /// <summary>Battery current in mA: idle current plus a part following the output power.</summary>
        public double Current(double frequency, double input) =>
            (c_idleCurrent + 1.5 * Math.Pow(10, (Output(frequency, input, input) - 115) / 10)) * m_battery.Voltage / NominalVoltage;
    }
}
