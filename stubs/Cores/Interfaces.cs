// Stand-in for the test box's interfaces: probe points, HIT tests, the core, calibration store and hardware.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    /// <summary>One measured point: levels in dB SPL at the reference (Input) and measuring (Output) microphones.</summary>
    public struct ProbePoint
    {
        public int Frequency { get; set; }

        public double Input { get; set; }

        public double Output { get; set; }

        public double Gain { get; set; }

        public ProbePoint(ProbePoint p) : this(ref p)
        {
        }

        public ProbePoint(ref ProbePoint p)
        {
            Frequency = p.Frequency;
            Input = p.Input;
            Output = p.Output;
            Gain = p.Gain;
        }

        public ProbePoint(int frequency, double input, double output)
        {
            Frequency = frequency;
            Input = input;
            Output = output;
            Gain = output - input;
        }
    }

    public interface IFeatureControl
    {
        bool IsAllowed(HitFeature feature);
    }
}

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTest : INotifyPropertyChanged
    {
        HitTestState TestState { get; set; }

        bool IsRunning { get; }

        /// <summary>Progress of the run in percent.</summary>
        double TestProgress { get; }

        void Start();

        void Stop();
    }

    public interface IHitTestLevel
    {
        double Level { get; set; }
    }

    public interface IHitTestFrequency
    {
        int Frequency { get; set; }
    }

    public interface IHitTestSignal
    {
        SignalType SignalType { get; set; }
    }

    public interface IHitTestLiveData
    {
        event Action<ProbePoint[]> LiveDataReady;
    }

    public interface IHitTestPrecalibrator
    {
        IPrecalibrationControl Precalibrator { get; }
    }

    public interface IHitTestMsc
    {
        /// <summary>Starts a continuous run that lasts until Stop.</summary>
        void StartMsc();
    }

    public interface IHitTestProbePointsResult
    {
        ProbePoint[] ResultData { get; }
    }

    public interface IBasicFrequencyTest : IHitTest, IHitTestLevel, IHitTestSignal, IHitTestLiveData, IHitTestMsc, IHitTestProbePointsResult
    {
    }

    public interface IOspl90Test : IHitTest, IHitTestLevel, IHitTestFrequency, IHitTestLiveData, IHitTestMsc, IHitTestProbePointsResult
    {
    }

    public interface IFullOnGainTest : IHitTest, IHitTestLevel, IHitTestFrequency, IHitTestLiveData, IHitTestMsc, IHitTestProbePointsResult
    {
    }

    public interface IFrequencyResponseTest : IHitTest, IHitTestLevel, IHitTestSignal, IHitTestLiveData, IHitTestMsc, IHitTestPrecalibrator, IHitTestProbePointsResult
    {
        /// <summary>The result and the frequency range the signal covered.</summary>
        ProbePoint[] GetResult(out int minFrequency, out int maxFrequency);
    }

    public interface IInductionCoilTest : IHitTest, IHitTestLiveData, IHitTestMsc, IHitTestProbePointsResult
    {
    }

    public interface IBatteryCurrentTest : IHitTest, IHitTestLevel, IHitTestLiveData, IHitTestProbePointsResult
    {
        bool IsBatteryPillAvailable { get; }
    }

    public interface ICouplerFittingTest : IHitTest, IHitTestLevel, IHitTestSignal, IHitTestLiveData, IHitTestMsc, IHitTestPrecalibrator, IHitTestProbePointsResult
    {
    }

    public interface IReferenceGainTest : IHitTest
    {
        /// <summary>Reference test gain (ANSI S3.22); null while neither OSPL90 nor full-on gain is known.</summary>
        double? TargetGain { get; }

        /// <summary>HFA gain measured at 60 dB SPL input while the test runs.</summary>
        double? Gain { get; }
    }

    public class AttackReleasePhase
    {
        public ProbePoint[] Points { get; set; }

        public double? StartTime { get; set; }

        public double? Time { get; set; }
    }

    public class AttackReleaseResult
    {
        public int Frequency { get; set; }

        public AttackReleasePhase Attack { get; set; }

        public AttackReleasePhase Release { get; set; }
    }

    public interface IAttackReleaseTest : IHitTest
    {
        IList<int> Frequencies { get; set; }

        IList<AttackReleaseResult> ResultAttackRelease { get; }
    }

    public interface IEquivalentInputNoiseTest : IHitTest
    {
        ProbePoint[] ResultData { get; }

        double? ResultEin { get; }

        double? ResultHfa50 { get; }
    }

    public class ThdResult
    {
        public int Frequency { get; set; }

        public double Level { get; set; }

        public ProbePoint[] Points { get; set; }

        /// <summary>Total harmonic distortion in percent.</summary>
        public double Thd { get; set; }
    }

    public interface IHarmonicDistortionTest : IHitTest, IHitTestLevel
    {
        IList<int> Frequencies { get; set; }

        int HarmonicNumber { get; set; }

        IList<ThdResult> ResultThd { get; }
    }

    public interface IInputOutputTest : IHitTest, IHitTestLiveData
    {
        IList<int> Frequencies { get; set; }

        double LevelStep { get; set; }

        double LevelStart { get; set; }

        bool UseTrueRms { get; set; }

        /// <summary>One array of points per frequency.</summary>
        ProbePoint[][] ResultData { get; }
    }
}

namespace Common.Interfaces.Core.RemHit
{
    public interface ITestSignal : INotifyPropertyChanged
    {
        SignalType SignalType { get; set; }

        IList<string> SubSignals { get; }
    }

    public interface IPrecalibrationControl : INotifyPropertyChanged
    {
        bool IsActive { get; set; }

        bool Recalibrate { get; set; }

        bool IsCalibrated { get; }

        void ClearCalibration();
    }

    public interface ILevelRegulator
    {
        /// <summary>Level read at the reference microphone while the box regulates or measures.</summary>
        event Action<double> NewRms;
    }

    public interface IRemHitCore : INotifyPropertyChanged
    {
        bool IsRunning { get; }

        bool CanStart { get; }

        ITestSignal TestSignal { get; }

        IPrecalibrationControl OpenFitControl { get; }

        ILevelRegulator LevelRegulator { get; }

        event Action<Earside, ProbePoint[]> OnStableData;

        void Stop(Earside earside);

        /// <summary>Plays the calibration signal and reports the measured points until it stops by itself.</summary>
        void StartCalibration(RemHitCalibrationType type, double level, int octaveBands, int maxFrequency);
    }
}

namespace Common.Interfaces.Hardware
{
    public interface IDevice
    {
        bool IsSimulated { get; }

        T GetInterface<T>() where T : class;
    }

    public interface IHardware
    {
        IDevice Device { get; }
    }

    public interface IRemHitCalibration
    {
        double GetCalValue(Earside earside, RemHitCalibrationType type);

        void SetCalValue(Earside earside, RemHitCalibrationType type, double value);

        ProbePoint[] GetResponse(Earside earside, RemHitCalibrationType type);

        void SetResponse(Earside earside, RemHitCalibrationType type, ProbePoint[] points);

        bool Save(Earside earside);
    }

    public interface IHitCalibration : IRemHitCalibration
    {
        string GetDeviceSerial(Earside earside);

        DateTime? GetCalibrationTime(Earside earside, RemHitCalibrationType type);

        ProbePoint[] ToneSweepCalibration { get; set; }
    }
}
