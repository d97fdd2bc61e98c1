// Stand-in for the HIT test box and its core (a device, not rebuilt): runs tests and calibrations on a dispatcher timer against a modelled box.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.Aud
{
    /// <summary>The audiometry core the module registers once; the box stand-in has no audiometer behind it.</summary>
    public static class AudCore
    {
        private static bool s_registered;

        public static void Register()
        {
            if (s_registered)
            {
                return;
            }
            s_registered = true;
        }
    }
}

namespace Cores.Hit
{
    public enum AveragingMode { Linear, Exponential }

    public class HitResult
    {
        public ProbePoint[] Points { get; set; }
    }

    public interface IHitCore : IRemHitCore
    {
        IHitCalibration HitCalibration { get; }

        IHardware Hardware { get; }

        HitResult ResultData { get; }

        /// <summary>Bands per octave of the measured spectra (12 when null).</summary>
        int? OctaveBands { get; set; }

        double? ImmediateAveragingTime { get; set; }

        double? AveragingTime { get; set; }

        AveragingMode? AveragingMode { get; set; }

        List<ProbePoint> SweepCalibration { get; }

        BatterySimulator BatterySimulator { get; }

        void Reset(bool clearPrecalibration);

        void ResetState();

        void StartSweepCalibration();
    }

    /// <summary>The HIT box as the suite hands it to the module: a real device without feature restrictions.</summary>
    public class HitBox : IHardware, IDevice
    {
        public IDevice Device => this;

        public bool IsSimulated => false;

        /// <summary>False while the user has taken the hearing aid out: the box then measures its own path.</summary>
        public bool HearingAidInCoupler { get; set; } = true;

        public T GetInterface<T>() where T : class => this as T;
    }

    internal class TestSignal : PropertyChangeHelper, ITestSignal
    {
        private SignalType m_signalType;

        public SignalType SignalType
        {
            get { return m_signalType; }
            set
            {
                if (SetProperty(value, ref m_signalType))
                {
                    OnPropertyChanged(nameof(SubSignals));
                }
            }
        }

        /// <summary>The parts the box plays in turn: one per talker for speech signals, the signal itself otherwise.</summary>
        public IList<string> SubSignals => m_signalType == SignalType.Speech || m_signalType == SignalType.Aspire512
            ? new List<string> { "Female", "Male", "Child" }
            : new List<string> { m_signalType.ToString() };
    }

    internal class PrecalibrationControl : PropertyChangeHelper, IPrecalibrationControl
    {
        private bool m_isActive;
        private bool m_recalibrate;
        private bool m_isCalibrated;

        public bool IsActive { get => m_isActive; set => SetProperty(value, ref m_isActive); }

        public bool Recalibrate { get => m_recalibrate; set => SetProperty(value, ref m_recalibrate); }

        public bool IsCalibrated { get => m_isCalibrated; internal set => SetProperty(value, ref m_isCalibrated); }

        internal bool IsUsed => m_isActive && m_isCalibrated;

        public void ClearCalibration() => IsCalibrated = false;
    }

    /// <summary>The box's calibration memory: values and responses per ear and type, stamped when saved.</summary>
    internal class HitCalibration : IHitCalibration
    {
        private readonly Dictionary<(int, RemHitCalibrationType), Entry> m_entries = new Dictionary<(int, RemHitCalibrationType), Entry>();

        public ProbePoint[] ToneSweepCalibration { get; set; }

        public double GetCalValue(Earside earside, RemHitCalibrationType type) => Find(earside, type)?.Value ?? 0;

        public void SetCalValue(Earside earside, RemHitCalibrationType type, double value) => Change(earside, type, e => e.Value = value);

        public ProbePoint[] GetResponse(Earside earside, RemHitCalibrationType type) => Find(earside, type)?.Response;

        public void SetResponse(Earside earside, RemHitCalibrationType type, ProbePoint[] points) => Change(earside, type, e => e.Response = points);

        public DateTime? GetCalibrationTime(Earside earside, RemHitCalibrationType type) => Find(earside, type)?.Time;

        public string GetDeviceSerial(Earside earside) => "HIT-0417";

        public bool Save(Earside earside)
        {
            lock (m_entries)
            {
                foreach (var pair in m_entries.Where(p => p.Value.Time == null && (earside.IsLikeDualSide() || p.Key.Item1 == earside.Index())))
                {
                    pair.Value.Time = DateTime.Now;
                }
            }
            return true;
        }

        private Entry Find(Earside earside, RemHitCalibrationType type)
        {
            lock (m_entries)
            {
                return m_entries.TryGetValue((earside.Index(), type), out var entry) ? entry : null;
            }
        }

        private void Change(Earside earside, RemHitCalibrationType type, Action<Entry> change)
        {
            lock (m_entries)
            {
                foreach (int side in earside.IsLikeDualSide() ? new[] { 0, 1 } : new[] { earside.Index() })
                {
                    if (!m_entries.TryGetValue((side, type), out var entry))
                    {
                        m_entries[(side, type)] = entry = new Entry();
                    }
                    change(entry);
                    entry.Time = null;
                }
            }
        }

        private class Entry
        {
            public double Value;
            public ProbePoint[] Response;
            public DateTime? Time;
        }
    }

    /// <summary>
    /// Controls the box: one run at a time (a test, a calibration or a tone sweep) stepped by a dispatcher timer.
    /// The box regulates its speaker at the reference microphone, reads the coupler microphone and applies the
    /// stored calibration; the hearing aid in the coupler is <see cref="HearingAid"/>.
    /// </summary>
    public class HitControl : PropertyChangeHelper, IHitCore, ILevelRegulator
    {
        internal const double Tick = 0.15;
        private const double c_refMicOffset = -0.8;
        private const double c_couplerMicOffset = 1.1;
        private readonly HitSettings m_settings;
        private readonly Dictionary<Type, IHitTest> m_tests = new Dictionary<Type, IHitTest>();
        private readonly HitCalibration m_calibration = new HitCalibration();
        private readonly PrecalibrationControl m_openFit = new PrecalibrationControl();
        private readonly TestSignal m_testSignal = new TestSignal();
        private readonly Random m_random = new Random();
        private DispatcherTimer m_timer;
        private IEnumerator<double> m_run;
        private HitTest m_runningTest;
        private HitTest m_lastTest;
        private IHardware m_hardware;
        private bool m_isActive;
        private double m_spread = 1;
        private double m_speakerLevel;

        public HitControl(HitSettings settings)
        {
            m_settings = settings;
            BatterySimulator = new BatterySimulator();
            HearingAid = new HearingAid(BatterySimulator);
        }

        /// <summary>Raised with the test as sender for its TestState, IsRunning and TestProgress.</summary>
        public event PropertyChangedEventHandler TestPropertyChanged;

        public event Action<Earside, ProbePoint[]> OnStableData;

        public event Action<double> NewRms;

        public Dispatcher Dispatcher { get; set; }

        public IHardware Hardware
        {
            get { return m_hardware; }
            set
            {
                m_hardware = value;
                OnPropertyChanged(nameof(CanStart));
            }
        }

        public IHitCore HitCore => this;

        public HearingAid HearingAid { get; }

        public BatterySimulator BatterySimulator { get; }

        public IHitCalibration HitCalibration => m_calibration;

        public ITestSignal TestSignal => m_testSignal;

        public IPrecalibrationControl OpenFitControl => m_openFit;

        public ILevelRegulator LevelRegulator => this;

        public HitResult ResultData { get; internal set; }

        public int? OctaveBands { get; set; }

        public double? ImmediateAveragingTime { get; set; }

        public double? AveragingTime { get; set; }

        public AveragingMode? AveragingMode { get; set; }

        public List<ProbePoint> SweepCalibration { get; } = new List<ProbePoint>();

        /// <summary>HFA average of the saved OSPL90 curve, for the reference test gain.</summary>
        public double? Ospl90Hfa { get; set; }

        /// <summary>HFA average of the saved full-on gain curve, for the reference test gain.</summary>
        public double? FogHfa { get; set; }

        public bool IsRunning => m_run != null;

        public bool CanStart => m_isActive && m_hardware != null && !IsRunning;

        public HitTestState TestState => m_lastTest?.TestState ?? HitTestState.Stopped;

        public double TestProgress => m_lastTest?.TestProgress ?? 0;

        public void Activate()
        {
            m_isActive = true;
            OnPropertyChanged(nameof(CanStart));
        }

        public void Deactivate()
        {
            StopRun(HitTestState.Stopped);
            m_isActive = false;
            OnPropertyChanged(nameof(CanStart));
        }

        public T GetTest<T>() where T : class, IHitTest
        {
            if (!m_tests.TryGetValue(typeof(T), out var test))
            {
                m_tests[typeof(T)] = test = typeof(T).Name switch
                {
                    nameof(IBasicFrequencyTest) => new BasicFrequencyTest(this),
                    nameof(IOspl90Test) => new Ospl90Test(this),
                    nameof(IFullOnGainTest) => new FullOnGainTest(this),
                    nameof(IFrequencyResponseTest) => new FrequencyResponseTest(this),
                    nameof(IInductionCoilTest) => new InductionCoilTest(this),
                    nameof(IBatteryCurrentTest) => new BatteryCurrentTest(this),
                    nameof(ICouplerFittingTest) => new CouplerFittingTest(this),
                    nameof(IReferenceGainTest) => new ReferenceGainTest(this),
                    nameof(IAttackReleaseTest) => new AttackReleaseTest(this),
                    nameof(IEquivalentInputNoiseTest) => new EquivalentInputNoiseTest(this),
                    nameof(IHarmonicDistortionTest) => new HarmonicDistortionTest(this),
                    nameof(IInputOutputTest) => new InputOutputTest(this),
                    _ => throw new NotSupportedException(typeof(T).Name)
                };
            }
            return (T)test;
        }

        public void Stop(Earside earside) => StopRun(HitTestState.Stopped);

        public void Reset(bool clearPrecalibration)
        {
            StopRun(HitTestState.Stopped);
            ResultData = null;
            if (clearPrecalibration)
            {
                m_openFit.ClearCalibration();
            }
            ResetState();
        }

        /// <summary>Every test is reset before any change is raised, so that no handler sees a half-reset box.</summary>
        public void ResetState()
        {
            foreach (var (test, propertyName) in m_tests.Values.Cast<HitTest>().SelectMany(test => test.Reset()).ToList())
            {
                test.Notify(propertyName);
            }
        }

        public void StartCalibration(RemHitCalibrationType type, double level, int octaveBands, int maxFrequency) =>
            Run(null, Calibrate(type, level, octaveBands > 0 ? octaveBands : 12, maxFrequency > 0 ? maxFrequency : MaxFrequency));

        /// <summary>Plays tones from 200 to 8000 Hz, storing the reference microphone's reading of each in SweepCalibration.</summary>
        public void StartSweepCalibration()
        {
            StopRun(HitTestState.Stopped);
            SweepCalibration.Clear();
            Run(null, Sweep(m_settings?.GeneralHitSettings.CalibrationSignalLevel ?? 70));
        }

        internal int MaxFrequency => Math.Min(8000, m_settings?.MeasurementSettings.MaxFrequency ?? 8000);

        /// <summary>Reference microphone error: the box's own offset corrected by the stored calibration value.</summary>
        internal double RefError => c_refMicOffset + m_calibration.GetCalValue(Earside.Left, RemHitCalibrationType.HitRef);

        internal double CouplerError => c_couplerMicOffset + m_calibration.GetCalValue(Earside.Left, RemHitCalibrationType.Hit40CB);

        /// <summary>Speaker response of the box at the reference microphone, in dB.</summary>
        internal static double Ripple(double frequency) => 1.5 * Math.Sin(3 * Math.Log2(frequency / 200.0));

        /// <summary>Loss of the coupler path to the measuring microphone at high frequencies.</summary>
        internal static double CouplerLoss(double frequency) => -2 * Math.Max(0, Math.Log2(frequency / 3000.0));

        internal static bool IsTone(SignalType signal) => signal == SignalType.Tone || signal == SignalType.Sweep;

        /// <summary>Frequencies of a spectrum with the given bands per octave, 1 kHz on the grid.</summary>
        internal int[] Grid(int minFrequency, int maxFrequency, int bands)
        {
            var grid = new List<int>();
            for (int k = (int)Math.Ceiling(bands * Math.Log2(minFrequency / 1000.0)); 1000 * Math.Pow(2, (double)k / bands) <= maxFrequency + 0.5; k++)
            {
                grid.Add((int)Math.Round(1000 * Math.Pow(2, (double)k / bands)));
            }
            return grid.ToArray();
        }

        internal void SetAveraging(double seconds)
        {
            double window = AveragingMode == Hit.AveragingMode.Exponential ? Math.Min(seconds, ImmediateAveragingTime ?? 1) : seconds;
            m_spread = 1 / Math.Sqrt(1 + 4 * window);
        }

        internal double Jitter() => (m_random.NextDouble() - 0.5) * 2 * m_spread;

        /// <summary>True when the test's precalibration replaces the level regulation and equalizes the speaker.</summary>
        internal bool IsPrecalibrated(HitTest test) => test is IHitTestPrecalibrator && m_openFit.IsUsed;

        /// <summary>Reference microphone reading of one band of a signal at the given level, the speaker equalized by its stored response.</summary>
        internal double Reading(SignalType signal, double level, int frequency, int bands, bool equalized)
        {
            if (IsTone(signal))
            {
                return level;
            }
            double tilt = signal == SignalType.WhiteNoise ? 3 * Math.Log2(frequency / 1000.0)
                : signal == SignalType.Speech ? -3 * Math.Max(0, Math.Log2(frequency / 500.0)) : 0;
            var speaker = m_calibration.GetResponse(Earside.Left, RemHitCalibrationType.SpeakerResponse);
            double correction = speaker?.Length > 0 ? Nearest(speaker, frequency).Input - speaker.Average(p => p.Input) : 0;
            return level - 10 * Math.Log10(5.3 * bands) + tilt + (equalized ? 0 : Ripple(frequency) - correction);
        }

        /// <summary>Coupler microphone reading of a true coupler level, corrected by the stored coupler response.</summary>
        internal double CouplerReading(int frequency, double level)
        {
            var response = m_calibration.GetResponse(Earside.Left, RemHitCalibrationType.CouplerResponse);
            double correction = response?.Length > 0 ? Nearest(response, frequency).Gain : 0;
            return level + CouplerLoss(frequency) + CouplerError - correction + Jitter();
        }

        internal static ProbePoint Nearest(ProbePoint[] points, int frequency) => points.OrderBy(p => Math.Abs(p.Frequency - frequency)).First();

        internal bool HearingAidInCoupler => (m_hardware as HitBox)?.HearingAidInCoupler != false;

        /// <summary>True level in the coupler: the hearing aid's output, or the input itself while the aid is out.</summary>
        internal double Output(int frequency, double input, double drive) =>
            HearingAidInCoupler ? HearingAid.Output(frequency, input, drive) : input;

        /// <summary>Measures the hearing aid at one frequency: reading at the reference microphone, drive seen by its compressor.</summary>
        internal ProbePoint Probe(int frequency, double reading, double drive) =>
            new ProbePoint(frequency, reading + 0.3 * Jitter(),
                CouplerReading(frequency, Output(frequency, reading - RefError, drive - RefError)));

        /// <summary>Regulates the speaker until the reference microphone reads the level; nothing to do when precalibrated.</summary>
        internal IEnumerable<double> Adjust(HitTest test, double level)
        {
            test.TestState = HitTestState.AdjustingLevel;
            double error = IsPrecalibrated(test) ? 0 : m_speakerLevel > 0 ? m_speakerLevel - level : -20;
            m_speakerLevel = level;
            for (; Math.Abs(error) > 1; error /= 3)
            {
                NewRms?.Invoke(level + error);
                yield return test.TestProgress;
            }
        }

        /// <summary>With the hearing aid off, finds the speaker level for the signal and keeps it as the precalibration.</summary>
        internal IEnumerable<double> Precalibrate(HitTest test, double level)
        {
            test.TestState = HitTestState.AdjustingLevel;
            for (int i = 1; i <= 5; i++)
            {
                NewRms?.Invoke(level - 10.0 / i);
                yield return 20 * i;
            }
            m_speakerLevel = level;
            test.TestState = HitTestState.Stopped;
            m_openFit.IsCalibrated = true;
        }

        internal void Run(HitTest test, IEnumerable<double> steps)
        {
            StopRun(HitTestState.Stopped);
            var dispatcher = Dispatcher ?? Dispatcher.CurrentDispatcher;
            if (m_timer?.Dispatcher != dispatcher)
            {
                m_timer?.Stop();
                m_timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = TimeSpan.FromSeconds(Tick) };
                m_timer.Tick += OnTick;
            }
            m_run = steps.GetEnumerator();
            m_runningTest = test;
            m_lastTest = test ?? m_lastTest;
            m_timer.Start();
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(CanStart));
            if (test != null)
            {
                test.Progress = 0;
                test.SetRunning(true);
            }
        }

        internal void StopRun(HitTestState? state)
        {
            if (m_run == null)
            {
                return;
            }
            var test = m_runningTest;
            m_run = null;
            m_runningTest = null;
            m_timer.Stop();
            if (test != null && state.HasValue)
            {
                test.TestState = state.Value;
            }
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(CanStart));
            test?.SetRunning(false);
        }

        internal void RaiseTestPropertyChanged(HitTest test, string propertyName) =>
            TestPropertyChanged?.Invoke(test, new PropertyChangedEventArgs(propertyName));

        private void OnTick(object sender, EventArgs args)
        {
            var run = m_run;
            if (run == null)
            {
                return;
            }
            bool more = run.MoveNext();
            if (run != m_run)
            {
                return;
            }
            if (!more)
            {
                StopRun(null);
            }
            else if (m_runningTest != null)
            {
                m_runningTest.Progress = run.Current;
                if (m_runningTest.TestState == HitTestState.Measuring)
                {
                    NewRms?.Invoke(m_speakerLevel + 0.3 * Jitter());
                }
            }
        }

        private IEnumerable<double> Calibrate(RemHitCalibrationType type, double level, int bands, int maxFrequency)
        {
            bool microphone = type == RemHitCalibrationType.SoundPressure || type == RemHitCalibrationType.HitRef
                || type == RemHitCalibrationType.Hit40CB || type == RemHitCalibrationType.Microphone;
            int[] grid = microphone ? new[] { 1000 } : Grid(200, maxFrequency, bands);
            const int ticks = 20;
            for (int tick = 1; tick <= ticks; tick++)
            {
                SetAveraging(tick * Tick);
                var points = grid.Select(f =>
                {
                    double field = microphone ? level : level + Ripple(f);
                    double path = type == RemHitCalibrationType.CouplerResponse ? CouplerLoss(f) : 0;
                    return new ProbePoint(f, field + RefError + 0.3 * Jitter(), field + path + CouplerError + 0.3 * Jitter());
                }).ToArray();
                OnStableData?.Invoke(Earside.Left, points);
                yield return 100.0 * tick / ticks;
            }
        }

        private IEnumerable<double> Sweep(double level)
        {
            int[] grid = Grid(200, 8000, OctaveBands ?? 12);
            SetAveraging(0.5);
            foreach (int frequency in grid)
            {
                double reading = level + Ripple(frequency) + RefError + 0.3 * Jitter();
                SweepCalibration.Add(new ProbePoint(frequency, level, reading));
                var spectrum = grid.Select(f => new ProbePoint(f, level,
                    Math.Max(20, reading - 40 * Math.Abs(Math.Log2((double)f / frequency))))).ToArray();
                OnStableData?.Invoke(Earside.Left, spectrum);
                yield return 100.0 * SweepCalibration.Count / grid.Length;
            }
        }
    }
}
