// Stand-in for the HIT box's tests: each run steps on the box's timer and computes its points from its settings and the modelled hearing aid.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Hit
{
    internal abstract class HitTest : PropertyChangeHelper, IHitTest
    {
        protected readonly HitControl m_control;
        private HitTestState m_testState;
        private bool m_isRunning;
        private double m_progress;
        private bool m_continuous;

        protected HitTest(HitControl control, double level)
        {
            m_control = control;
            Level = level;
        }

        public event Action<ProbePoint[]> LiveDataReady;

        public double Level { get; set; }

        public int Frequency { get; set; } = 1000;

        public SignalType SignalType { get; set; }

        public IPrecalibrationControl Precalibrator => m_control.OpenFitControl;

        public ProbePoint[] ResultData { get; private set; }

        public HitTestState TestState
        {
            get { return m_testState; }
            set
            {
                if (m_testState != value)
                {
                    m_testState = value;
                    Notify(nameof(TestState));
                }
            }
        }

        public bool IsRunning => m_isRunning;

        public double TestProgress => m_progress;

        internal double Progress
        {
            set
            {
                if (m_progress != value)
                {
                    m_progress = value;
                    Notify(nameof(TestProgress));
                }
            }
        }

        protected HearingAid HearingAid => m_control.HearingAid;

        /// <summary>True while a continuous run lasts; a Start during it ends the run in one finite measurement.</summary>
        protected bool Continuous => m_continuous;

        protected int Bands => m_control.OctaveBands ?? 12;

        internal void SetRunning(bool isRunning)
        {
            m_isRunning = isRunning;
            Notify(nameof(IsRunning));
        }

        /// <summary>Measures once; during a continuous run of this test, that run goes on into one finite measurement.</summary>
        public void Start()
        {
            bool continuing = m_isRunning && m_continuous;
            m_continuous = false;
            if (!continuing)
            {
                m_control.Run(this, Steps());
            }
        }

        public void StartMsc()
        {
            m_continuous = true;
            m_control.Run(this, Steps());
        }

        public void Stop()
        {
            if (m_isRunning)
            {
                m_control.StopRun(HitTestState.Stopped);
            }
        }

        /// <summary>The measuring steps after the level is regulated, each yielding the progress; continuous runs last until stopped.</summary>
        protected abstract IEnumerable<double> Measure();

        /// <summary>A precalibration run when one is due, else the level regulation followed by the measurement.</summary>
        private IEnumerable<double> Steps() =>
            this is IHitTestPrecalibrator && Precalibrator.IsActive && !Precalibrator.IsCalibrated
                ? m_control.Precalibrate(this, Level)
                : m_control.Adjust(this, Level).Concat(Measure());

        protected void RaiseLiveData(ProbePoint[] points) => LiveDataReady?.Invoke(points);

        /// <summary>Ends a run: the result is set, Completed (callers save it), then Finished.</summary>
        protected void Complete(ProbePoint[] points)
        {
            ResultData = points;
            m_control.ResultData = new HitResult { Points = points };
            TestState = HitTestState.Completed;
            TestState = HitTestState.Finished;
        }

        protected static int[] FrequenciesOr(IList<int> frequencies, IList<int> defaults) =>
            (frequencies?.Count > 0 ? frequencies : defaults?.Count > 0 ? defaults : new[] { 2000 }).ToArray();

        /// <summary>Stopped with no progress, without raising; returns the changes to raise once every test is reset.</summary>
        internal IEnumerable<(HitTest, string)> Reset()
        {
            if (m_testState != HitTestState.Stopped)
            {
                m_testState = HitTestState.Stopped;
                yield return (this, nameof(TestState));
            }
            if (m_progress != 0)
            {
                m_progress = 0;
                yield return (this, nameof(TestProgress));
            }
        }

        internal void Notify(string propertyName)
        {
            OnPropertyChanged(propertyName);
            m_control.RaiseTestPropertyChanged(this, propertyName);
        }
    }

    /// <summary>A response over frequency: a tone sweep, or a broadband signal averaged over the whole spectrum.</summary>
    internal abstract class SweepTest : HitTest
    {
        protected SweepTest(HitControl control, double level) : base(control, level)
        {
        }

        private bool IsTone => this is not IHitTestSignal || HitControl.IsTone(SignalType);

        protected virtual ProbePoint MeasureAt(int frequency) =>
            m_control.Probe(frequency, m_control.Reading(IsTone ? SignalType.Tone : SignalType, Level, frequency, Bands, m_control.IsPrecalibrated(this)), Level);

        protected override IEnumerable<double> Measure()
        {
            TestState = HitTestState.Measuring;
            for (double t = HitControl.Tick; Continuous && this is IHitTestFrequency; t += HitControl.Tick)
            {
                m_control.SetAveraging(t);
                RaiseLiveData(new[] { MeasureAt(Frequency) });
                yield return 0;
            }
            int[] grid = m_control.Grid(!IsTone && SignalType == SignalType.Speech ? 100 : 200, m_control.MaxFrequency, Bands);
            ProbePoint[] points = null;
            do
            {
                if (IsTone)
                {
                    var sweep = new List<ProbePoint>();
                    m_control.SetAveraging(0.5);
                    foreach (int frequency in grid)
                    {
                        sweep.Add(MeasureAt(frequency));
                        if (sweep.Count % 8 == 0 || sweep.Count == grid.Length)
                        {
                            RaiseLiveData(points = sweep.ToArray());
                            yield return 100.0 * sweep.Count / grid.Length;
                        }
                    }
                }
                else
                {
                    double duration = m_control.AveragingTime ?? 2;
                    for (double t = HitControl.Tick; t < duration + HitControl.Tick / 2; t += HitControl.Tick)
                    {
                        m_control.SetAveraging(t);
                        RaiseLiveData(points = grid.Select(MeasureAt).ToArray());
                        yield return Math.Min(100, 100 * t / duration);
                    }
                }
            }
            while (Continuous);
            Complete(points);
        }
    }

    internal sealed class BasicFrequencyTest : SweepTest, IBasicFrequencyTest
    {
        public BasicFrequencyTest(HitControl control) : base(control, 70)
        {
        }
    }

    internal sealed class Ospl90Test : SweepTest, IOspl90Test
    {
        public Ospl90Test(HitControl control) : base(control, 90)
        {
        }
    }

    internal sealed class FullOnGainTest : SweepTest, IFullOnGainTest
    {
        public FullOnGainTest(HitControl control) : base(control, 50)
        {
        }
    }

    internal sealed class FrequencyResponseTest : SweepTest, IFrequencyResponseTest
    {
        public FrequencyResponseTest(HitControl control) : base(control, 60)
        {
        }

        public ProbePoint[] GetResult(out int minFrequency, out int maxFrequency)
        {
            minFrequency = ResultData?.First().Frequency ?? 0;
            maxFrequency = ResultData?.Last().Frequency ?? 0;
            return ResultData;
        }
    }

    internal sealed class CouplerFittingTest : SweepTest, ICouplerFittingTest
    {
        public CouplerFittingTest(HitControl control) : base(control, 65)
        {
        }
    }

    /// <summary>SPLITS: the telecoil in a 31.6 mA/m field acts like about 60 dB SPL at 1 kHz, 6 dB less per octave below.</summary>
    internal sealed class InductionCoilTest : SweepTest, IInductionCoilTest
    {
        public InductionCoilTest(HitControl control) : base(control, 60)
        {
        }

        protected override ProbePoint MeasureAt(int frequency)
        {
            double equivalent = Level + 6 * Math.Min(0, Math.Log2(frequency / 1000.0));
            return new ProbePoint(frequency, Level, m_control.CouplerReading(frequency, m_control.Output(frequency, equivalent, Level)));
        }
    }

    /// <summary>Battery current (Output, in mA) drawn while a tone of the level plays at each frequency.</summary>
    internal sealed class BatteryCurrentTest : SweepTest, IBatteryCurrentTest
    {
        public BatteryCurrentTest(HitControl control) : base(control, 65)
        {
        }

        public bool IsBatteryPillAvailable => true;

        protected override ProbePoint MeasureAt(int frequency) =>
            new ProbePoint(frequency, Level, HearingAid.Current(frequency, Level - m_control.RefError) * (1 + 0.01 * m_control.Jitter()));
    }

    /// <summary>Measures the HFA gain at 60 dB SPL until stopped while the hearing aid is set to the reference test gain.</summary>
    internal sealed class ReferenceGainTest : HitTest, IReferenceGainTest
    {
        private double? m_gain;

        public ReferenceGainTest(HitControl control) : base(control, 60)
        {
        }

        public double? TargetGain
        {
            get
            {
                double? rtg = m_control.Ospl90Hfa - 77;
                double? fullOnGain = m_control.FogHfa - m_control.GetTest<IFullOnGainTest>().Level;
                return rtg == null || fullOnGain < rtg + 17 ? fullOnGain - 17 : rtg;
            }
        }

        public double? Gain
        {
            get { return m_gain; }
            private set { SetProperty(value, ref m_gain); }
        }

        protected override IEnumerable<double> Measure()
        {
            Gain = null;
            TestState = HitTestState.Measuring;
            for (double t = HitControl.Tick; ; t += HitControl.Tick)
            {
                m_control.SetAveraging(t);
                Gain = Math.Round(HearingAid.Hfa.Average(f => m_control.Probe(f, Level, Level).Gain), 1);
                yield return 0;
            }
        }
    }

    /// <summary>THD at each frequency for a tone of the level, from the 2nd up to the given harmonic.</summary>
    internal sealed class HarmonicDistortionTest : HitTest, IHarmonicDistortionTest
    {
        public HarmonicDistortionTest(HitControl control) : base(control, 70)
        {
        }

        public IList<int> Frequencies { get; set; }

        public int HarmonicNumber { get; set; } = 3;

        public IList<ThdResult> ResultThd { get; private set; } = new List<ThdResult>();

        protected override IEnumerable<double> Measure()
        {
            int[] frequencies = FrequenciesOr(Frequencies, new[] { 500, 800, 1600 });
            int harmonics = Math.Max(2, HarmonicNumber);
            var results = new List<ThdResult>();
            TestState = HitTestState.Measuring;
            m_control.SetAveraging(1);
            foreach (int frequency in frequencies)
            {
                double input = Level - m_control.RefError;
                var fundamental = m_control.Probe(frequency, Level, Level);
                var points = Enumerable.Range(2, harmonics - 1).Select(n => new ProbePoint(n * frequency, Level,
                    fundamental.Output + HearingAid.Harmonic(frequency, input, input, n))).Prepend(fundamental).ToArray();
                results.Add(new ThdResult
                {
                    Frequency = frequency,
                    Level = Level,
                    Points = points,
                    Thd = 100 * Math.Sqrt(points.Skip(1).Sum(p => Math.Pow(10, (p.Output - fundamental.Output) / 10)))
                });
                yield return 100.0 * results.Count / frequencies.Length;
            }
            ResultThd = results;
            Complete(results.SelectMany(r => r.Points).ToArray());
        }
    }

    /// <summary>ANSI S3.22 EIN: HFA output noise with no input minus the HFA gain at 50 dB SPL.</summary>
    internal sealed class EquivalentInputNoiseTest : HitTest, IEquivalentInputNoiseTest
    {
        public EquivalentInputNoiseTest(HitControl control) : base(control, 50)
        {
        }

        public double? ResultEin { get; private set; }

        public double? ResultHfa50 { get; private set; }

        protected override IEnumerable<double> Measure()
        {
            ResultEin = ResultHfa50 = null;
            TestState = HitTestState.Measuring;
            m_control.SetAveraging(1);
            int[] hfa = HearingAid.Hfa;
            double hfa50 = hfa.Average(f => m_control.Probe(f, Level, Level).Output);
            yield return 40;
            m_control.SetAveraging(2);
            double input = Level - m_control.RefError;
            var noise = m_control.Grid(200, m_control.MaxFrequency, Bands).Select(f =>
            {
                double output = m_control.CouplerReading(f, HearingAid.NoiseOutput(f));
                return new ProbePoint(f, output - (m_control.Output(f, input, input) - input), output);
            }).ToArray();
            yield return 100;
            ResultHfa50 = hfa50;
            ResultEin = hfa.Average(f => HitControl.Nearest(noise, f).Output) - (hfa50 - Level);
            Complete(noise);
        }
    }

    /// <summary>Output against input level at each frequency, from the start level to 90 dB SPL in level steps.</summary>
    internal sealed class InputOutputTest : HitTest, IInputOutputTest
    {
        private const double c_maxLevel = 90;

        public InputOutputTest(HitControl control) : base(control, 50)
        {
        }

        public IList<int> Frequencies { get; set; }

        public double LevelStep { get; set; } = 5;

        public double LevelStart { get; set; } = 50;

        /// <summary>With true RMS the harmonics count in the output level, else the fundamental alone.</summary>
        public bool UseTrueRms { get; set; }

        public new ProbePoint[][] ResultData { get; private set; }

        protected override IEnumerable<double> Measure()
        {
            int[] frequencies = FrequenciesOr(Frequencies, HearingAid.AgcFrequencies);
            double step = LevelStep > 0 ? LevelStep : 5;
            int count = Math.Max(1, (int)Math.Floor((c_maxLevel - LevelStart) / step) + 1);
            var result = new ProbePoint[frequencies.Length][];
            for (int i = 0; i < frequencies.Length; i++)
            {
                var points = new List<ProbePoint>();
                for (int k = 0; k < count; k++)
                {
                    double level = LevelStart + k * step;
                    foreach (double adjust in m_control.Adjust(this, level))
                    {
                        yield return adjust;
                    }
                    TestState = HitTestState.Measuring;
                    m_control.SetAveraging(0.5);
                    var point = m_control.Probe(frequencies[i], level, level);
                    if (UseTrueRms && m_control.HearingAidInCoupler)
                    {
                        double input = level - m_control.RefError;
                        point.Output += 10 * Math.Log10(1 + Math.Pow(HearingAid.Thd(frequencies[i], input, input, 5) / 100, 2));
                        point.Gain = point.Output - point.Input;
                    }
                    points.Add(point);
                    RaiseLiveData(points.ToArray());
                    yield return 100.0 * (i * count + k + 1) / (frequencies.Length * count);
                }
                result[i] = points.ToArray();
            }
            ResultData = result;
            Complete(result.SelectMany(r => r).ToArray());
        }
    }

    /// <summary>
    /// ANSI S3.22 attack and release: the input steps between 55 and 90 dB SPL and the compressor follows with its
    /// time constant. Points: Frequency = the test frequency, Input = time in ms, Output = output level in dB SPL,
    /// Gain = output minus input level.
    /// </summary>
    internal sealed class AttackReleaseTest : HitTest, IAttackReleaseTest
    {
        private const double c_low = 55;
        private const double c_high = 90;
        private const int c_before = 10;
        private const int c_after = 50;

        public AttackReleaseTest(HitControl control) : base(control, c_low)
        {
        }

        public IList<int> Frequencies { get; set; }

        public IList<AttackReleaseResult> ResultAttackRelease { get; private set; } = new List<AttackReleaseResult>();

        protected override IEnumerable<double> Measure()
        {
            int[] frequencies = FrequenciesOr(Frequencies, HearingAid.AgcFrequencies);
            var results = new List<AttackReleaseResult>();
            TestState = HitTestState.Measuring;
            m_control.SetAveraging(1);
            foreach (int frequency in frequencies)
            {
                results.Add(new AttackReleaseResult
                {
                    Frequency = frequency,
                    Attack = Envelope(frequency, c_low, c_high, HearingAid.AttackMs, 3),
                    Release = Envelope(frequency, c_high, c_low, HearingAid.ReleaseMs, 4)
                });
                yield return 100.0 * results.Count / frequencies.Length;
            }
            ResultAttackRelease = results;
            Complete(results.SelectMany(r => r.Attack.Points.Concat(r.Release.Points)).ToArray());
        }

        /// <summary>Output after the input steps; the time is when it stays within the tolerance of its final level.</summary>
        private AttackReleasePhase Envelope(int frequency, double from, double to, double timeConstant, double tolerance)
        {
            double error = m_control.RefError;
            double dt = Math.Max(1, timeConstant) * 6 / c_after;
            var points = Enumerable.Range(0, c_before + c_after).Select(i =>
            {
                double t = (i - c_before) * dt;
                double input = (t < 0 ? from : to) - error;
                double drive = t < 0 ? from : timeConstant > 0 ? to + (from - to) * Math.Exp(-t / timeConstant) : to;
                double output = m_control.CouplerReading(frequency, m_control.Output(frequency, input, drive - error));
                return new ProbePoint(frequency, i * dt, output) { Gain = output - input - error };
            }).ToArray();
            double final = points[points.Length - 1].Output;
            int last = Array.FindLastIndex(points, p => Math.Abs(p.Output - final) > tolerance);
            return new AttackReleasePhase
            {
                Points = points,
                StartTime = c_before * dt,
                Time = Math.Max(0, last + 1 - c_before) * dt
            };
        }
    }
}
