// Stand-in for the suite's fitting target calculators: targets from the audiogram by the half-gain rule, and RECD.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Hit.Common;
using Common.Data.Hit.Fitting;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Common.Interfaces.Targets
{
    public enum FittingPrescription { None, HalfGain }

    /// <summary>Computes fitting targets of one ear from an audiogram.</summary>
    public interface ITargetCalculator
    {
        FittingPrescription FittingType { get; }

        Earside Earside { get; set; }

        FittingSettings Settings { get; set; }

        IDataSet DataSet { get; set; }

        /// <summary>RECD (dB) per frequency added to the targets, or null.</summary>
        IDictionary<int, double> Recd { get; set; }

        /// <summary>Raised when the audiogram or the settings change the targets.</summary>
        event Action<Earside, IList<FittingCurveType>> TargetsUpdated;

        /// <summary>
        /// Target points at the audiogram's frequencies for an input level (dB SPL): Input = signal level,
        /// Output = target output, Gain = Output - Input. An earside other than Left/Right means the calculator's Earside.
        /// </summary>
        ProbePoint[] GetTargets(FittingCurveType curveType, double inputLevel, Earside earside);
    }

    /// <summary>A test whose target levels can be edited.</summary>
    public interface ITargetLevelControl
    {
        IObservableCollection<TargetLevel> TargetLevels { get; }

        bool IsLevelFixed { get; }
    }
}

namespace Common.TargetCalculator
{
    public class TargetCalculatorManager
    {
        public TargetCalculatorManager()
        {
            FittingSettings = SeldavexServiceProvider.Resolve<ISettingsManager>()?.GetSetting<FittingSettings>() ?? new FittingSettings();
        }

        public FittingSettings FittingSettings { get; }

        /// <summary>A new calculator for the prescription, or null when it gives no targets.</summary>
        public static ITargetCalculator CreateTargetCalculator(FittingPrescription prescription)
        {
            return prescription == FittingPrescription.HalfGain ? new HalfGainTargetCalculator() : null;
        }
    }

    /// <summary>
    /// Half-gain rule (Lybarger): insertion gain = threshold / 2 at 65 dB SPL input, less by CompressionSlope dB per
    /// dB of louder input (more for softer input), never below 0. Lmax targets lie 12 dB (speech crest) above Leq.
    /// </summary>
    public class HalfGainTargetCalculator : ITargetCalculator
    {
        private const double c_referenceLevel = 65;
        private const double c_crestFactor = 12;
        private FittingSettings m_settings;
        private IDataSet m_dataSet;

        public event Action<Earside, IList<FittingCurveType>> TargetsUpdated;

        public FittingPrescription FittingType => FittingPrescription.HalfGain;

        public Earside Earside { get; set; }

        public IDictionary<int, double> Recd { get; set; }

        public FittingSettings Settings
        {
            get { return m_settings; }
            set { Follow(ref m_settings, value); }
        }

        public IDataSet DataSet
        {
            get { return m_dataSet; }
            set { Follow(ref m_dataSet, value); }
        }

        public ProbePoint[] GetTargets(FittingCurveType curveType, double inputLevel, Earside earside)
        {
            var audiogram = m_dataSet as AudiogramDataSet;
            if (audiogram == null)
            {
                return new ProbePoint[0];
            }
            if (earside != Earside.Left && earside != Earside.Right)
            {
                earside = Earside;
            }
            if (earside != Earside.Left && earside != Earside.Right)
            {
                earside = audiogram.GetThresholds(Earside.Left).Any() ? Earside.Left : Earside.Right;
            }
            double slope = m_settings?.CompressionSlope ?? 1.0 / 3.0;
            double level = curveType == FittingCurveType.Lmax || curveType == FittingCurveType.AuditoryMasking
                ? inputLevel + c_crestFactor
                : inputLevel;
            return audiogram.GetThresholds(earside).Select(point =>
            {
                double gain = Math.Max(0, point.Threshold.Value / 2 - (inputLevel - c_referenceLevel) * slope);
                double recd = Recd != null && Recd.TryGetValue(point.Frequency, out double value) ? value : 0;
                return new ProbePoint(point.Frequency, level, level + gain + recd);
            }).ToArray();
        }

        /// <summary>Replaces a followed object: its changes (thresholds, settings) update the targets.</summary>
        private void Follow<T>(ref T field, T value) where T : class
        {
            if (ReferenceEquals(field, value))
            {
                return;
            }
            if (field is INotifyPropertyChanged oldSource)
            {
                oldSource.PropertyChanged -= OnSourcePropertyChanged;
            }
            field = value;
            if (field is INotifyPropertyChanged newSource)
            {
                newSource.PropertyChanged += OnSourcePropertyChanged;
            }
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Thresholds" || e.PropertyName == nameof(FittingSettings.CompressionSlope))
            {
                TargetsUpdated?.Invoke(Earside, (FittingCurveType[])Enum.GetValues(typeof(FittingCurveType)));
            }
        }
    }

    /// <summary>The RECD (real-ear-to-coupler difference) of one ear: the Gain of the latest curve of its Recd data set.</summary>
    public class RecdCalculator
    {
        private readonly ISession m_session;

        public RecdCalculator(ISession session)
        {
            m_session = session;
        }

        public bool HaveRecd => Curve != null;

        public IDictionary<int, double> CalcRecd()
        {
            var points = Curve?.Points;
            if (points == null)
            {
                return null;
            }
            var recd = new Dictionary<int, double>();
            foreach (var point in points)
            {
                recd[point.Frequency] = point.Gain;
            }
            return recd;
        }

        private HitProbeCurveData Curve =>
            m_session?.Where(d => d.TestId == TestId.Recd)
                .OfType<IEnumerable<IHitCurveData>>()
                .SelectMany(curves => curves)
                .OfType<HitProbeCurveData>()
                .LastOrDefault(c => c.Points != null && c.Points.Length > 0);
    }
}
