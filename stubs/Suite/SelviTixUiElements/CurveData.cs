// Stand-in for the suite's HIT curve data: measured curves, their conditions and the data sets holding them.
using System;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Data.Hit.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Hit.Common
{
    public interface IHitCurveData : INotifyPropertyChanged
    {
        HitDataConditions Conditions { get; }
    }

    /// <summary>The test conditions a curve was measured under.</summary>
    public class HitDataConditions
    {
        public int? Level { get; set; }

        public int? Frequency { get; set; }

        public SignalType? SignalType { get; set; }
    }

    public class HitCalibrationConditions
    {
        public string DeviceSerial { get; set; }

        public DateTime? CalibrationTime { get; set; }
    }

    /// <summary>A curve of probe points; notifies "Points" when replaced.</summary>
    public class HitProbeCurveData : PropertyChangeHelper, IHitCurveData
    {
        private ProbePoint[] m_points;

        public HitProbeCurveData()
        {
        }

        public HitProbeCurveData(ProbePoint[] points)
        {
            m_points = points;
        }

        public HitDataConditions Conditions { get; } = new HitDataConditions();

        public ProbePoint[] Points
        {
            get { return m_points; }
            set
            {
                m_points = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>The curves one test saved for one ear, kept in that ear's session.</summary>
    public class HitDataSet<T> : ObservableCollection<T>, IDataSet where T : IHitCurveData
    {
        public HitDataSet(TestId testId)
        {
            TestId = testId;
        }

        public TestId TestId { get; }

        public ISession Session { get; set; }

        public bool HasData => Count > 0;

        public HitCalibrationConditions HitCalibrationConditions { get; set; }
    }
}

namespace Common.Data.Hit.FrequencyResponse
{
    public class FrequencyResponseCurveData : HitProbeCurveData
    {
        public int MinFrequency { get; set; }

        public int MaxFrequency { get; set; }
    }
}

namespace Common.Data.Hit.InputOutput
{
    /// <summary>Output against input level at one frequency.</summary>
    public class InputOutputCurveData : HitProbeCurveData
    {
        private int m_frequency;

        public int Frequency { get => m_frequency; set => SetProperty(value, ref m_frequency); }
    }
}

namespace Common.Data.Hit.BatteryCurrent
{
    public class BatteryCurrentCurveData : HitProbeCurveData
    {
        public BatteryCurrentCurveData(ProbePoint[] points) : base(points)
        {
        }
    }
}

namespace Common.Data.Hit.EquivInputNoise
{
    public class EquivInputNoiseCurveData : HitProbeCurveData
    {
        public EquivInputNoiseCurveData(ProbePoint[] points, double ein, double hfa50) : base(points)
        {
            Ein = ein;
            Hfa50 = hfa50;
        }

        public double Ein { get; }

        public double Hfa50 { get; }
    }
}

namespace Common.Data.Hit.HarmonicDistortion
{
    public class HarmonicDistortionCurveData : HitProbeCurveData
    {
        public HarmonicDistortionCurveData(int frequency, double level, ProbePoint[] points, double thd) : base(points)
        {
            Frequency = frequency;
            Level = level;
            Thd = thd;
        }

        public int Frequency { get; }

        public double Level { get; }

        /// <summary>Total harmonic distortion in percent.</summary>
        public double Thd { get; }
    }
}

namespace Common.Data.Hit.AttackRelease
{
    /// <summary>Attack and release of one frequency: points (Input = ms since the recording start, Output = level), times in ms.</summary>
    public class AttackReleaseCurveData : PropertyChangeHelper, IHitCurveData
    {
        public HitDataConditions Conditions { get; } = new HitDataConditions();

        public ProbePoint[] AttackPoints { get; set; }

        public double AttackStartTime { get; set; }

        public double AttackTime { get; set; }

        public ProbePoint[] ReleasePoints { get; set; }

        public double ReleaseStartTime { get; set; }

        public double ReleaseTime { get; set; }
    }
}

namespace Common.Data.Hit.Fitting
{
    /// <summary>An input level for which the fitting test shows a target.</summary>
    public class TargetLevel : PropertyChangeHelper
    {
        private bool m_isShown = true;

        public TargetLevel(int level)
        {
            Level = level;
        }

        public int Level { get; }

        public bool IsShown { get => m_isShown; set => SetProperty(value, ref m_isShown); }
    }
}
