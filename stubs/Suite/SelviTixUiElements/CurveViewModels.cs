// Stand-in for the suite's HIT curve view models: what each curve plots, its colour, state and legend text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Data.Helpers.Calc;
using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Data.Hit.FrequencyResponse;
using Common.Data.Hit.HarmonicDistortion;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    public interface IHitCurveViewModel : INotifyPropertyChanged
    {
        IHitCurveData HitCurveData { get; }

        Color? Color { get; set; }

        bool IsHighlighted { get; set; }

        bool IsFaded { get; set; }

        Earside Earside { get; set; }

        int SmoothIndex { get; set; }

        bool IsFrequencyBar { get; set; }

        /// <summary>The points as drawn: x = frequency (or level/time when IsLinearXAxis), y = dB.</summary>
        IList<Point> GraphPoints { get; }

        bool IsLinearXAxis { get; }

        void Clear();
    }

    /// <summary>A curve of probe points; the curve type chooses what it plots.</summary>
    public class HitCurveViewModel : PropertyChangeHelper, IHitCurveViewModel
    {
        private readonly IHitCurveData m_data;
        private HitCurveType m_curveType;
        private InterpolationMethod m_interpolation;
        private int m_smoothIndex;
        private Earside m_earside;
        private Color? m_color;
        private Color? m_overrideColor;
        private bool m_isHighlighted;
        private bool m_isFaded;
        private bool m_isFrequencyBar;
        private string m_comment;
        private double m_lineThickness = 1.5;
        private IEnumerable<int> m_hfaFrequencies;

        public HitCurveViewModel(HitProbeCurveData data, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = 0)
            : this((IHitCurveData)data, curveType, earside, interpolation, smoothIndex)
        {
        }

        protected HitCurveViewModel(IHitCurveData data, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolation, int smoothIndex)
        {
            m_data = data;
            m_curveType = curveType;
            m_earside = earside;
            m_interpolation = interpolation;
            m_smoothIndex = smoothIndex;
            if (m_data != null)
            {
                m_data.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(GraphPoints));
            }
        }

        public IHitCurveData HitCurveData => m_data;

        public HitProbeCurveData HitProbeCurveData => m_data as HitProbeCurveData;

        public HitCurveType CurveType { get => m_curveType; set => SetGraphProperty(value, ref m_curveType, nameof(CurveType)); }

        public InterpolationMethod Interpolation { get => m_interpolation; set => SetGraphProperty(value, ref m_interpolation, nameof(Interpolation)); }

        public int SmoothIndex { get => m_smoothIndex; set => SetGraphProperty(value, ref m_smoothIndex, nameof(SmoothIndex)); }

        public Earside Earside { get => m_earside; set => SetProperty(value, ref m_earside); }

        /// <summary>The colour handed out by the colour pool.</summary>
        public Color? Color { get => m_color; set => SetProperty(value, ref m_color); }

        /// <summary>A colour that wins over Color while set.</summary>
        public Color? OverrideColor { get => m_overrideColor; set => SetProperty(value, ref m_overrideColor); }

        public bool IsHighlighted { get => m_isHighlighted; set => SetProperty(value, ref m_isHighlighted); }

        public bool IsFaded { get => m_isFaded; set => SetProperty(value, ref m_isFaded); }

        /// <summary>Drawn as vertical bars instead of a line.</summary>
        public bool IsFrequencyBar { get => m_isFrequencyBar; set => SetProperty(value, ref m_isFrequencyBar); }

        public string Comment { get => m_comment; set => SetProperty(value, ref m_comment); }

        public double LineThickness { get => m_lineThickness; set => SetProperty(value, ref m_lineThickness); }

        public IEnumerable<int> HfaFrequencies { get => m_hfaFrequencies; set => SetProperty(value, ref m_hfaFrequencies); }

        public double? Hfa => CalculateHfa(HitProbeCurveData, CurveType, HfaFrequencies);

        public virtual bool IsLinearXAxis => false;

        public IList<Point> GraphPoints => CreateGraphPoints();

        /// <summary>Legend text: ear, conditions, HFA and the curve's own result.</summary>
        public virtual string Description => string.Join(", ", new[]
        {
            m_earside.ToString(),
            m_data?.Conditions.Level is int level ? level + " dB" : null,
            m_data?.Conditions.Frequency is int frequency ? frequency + " Hz" : null,
            m_data?.Conditions.SignalType?.ToString(),
            Hfa is double hfa ? "HFA " + Format(hfa) + " dB" : null,
            m_comment
        }.Where(part => !string.IsNullOrEmpty(part)));

        public virtual void Clear()
        {
            if (HitProbeCurveData != null)
            {
                HitProbeCurveData.Points = null;
            }
        }

        protected virtual IList<Point> CreateGraphPoints()
        {
            var points = HitProbeCurveData?.Points;
            if (points == null)
            {
                return new Point[0];
            }
            if (m_smoothIndex > 1)
            {
                points = Calc.Smooth(points, m_smoothIndex) ?? points;
            }
            return points.Select(p => new Point(p.Frequency, Value(p, m_curveType))).ToList();
        }

        /// <summary>What a curve type plots of a point: input level, gain, or output level.</summary>
        public static double Value(ProbePoint point, HitCurveType curveType)
        {
            switch (curveType)
            {
                case HitCurveType.Input:
                case HitCurveType.HitSpectrum:
                case HitCurveType.EquivalentInputNoise:
                    return point.Input;
                case HitCurveType.Calculated:
                case HitCurveType.HitResponse:
                    return point.Gain;
                default:
                    return point.Output;
            }
        }

        /// <summary>The mean of the curve's value at the HFA frequencies (interpolated on a log frequency scale).</summary>
        public static double? CalculateHfa(HitProbeCurveData data, HitCurveType curveType, IEnumerable<int> hfaFrequencies)
        {
            var points = data?.Points?.Where(p => p.Frequency > 0).OrderBy(p => p.Frequency).ToArray();
            var frequencies = hfaFrequencies?.ToList();
            if (points == null || points.Length == 0 || frequencies == null || frequencies.Count == 0)
            {
                return null;
            }
            return frequencies.Average(f => ValueAt(points, f, curveType));
        }

        private static double ValueAt(ProbePoint[] points, int frequency, HitCurveType curveType)
        {
            int i = Array.FindIndex(points, p => p.Frequency >= frequency);
            if (i < 0)
            {
                return Value(points[points.Length - 1], curveType);
            }
            if (i == 0 || points[i].Frequency == frequency)
            {
                return Value(points[i], curveType);
            }
            var a = points[i - 1];
            var b = points[i];
            double t = Math.Log((double)frequency / a.Frequency) / Math.Log((double)b.Frequency / a.Frequency);
            return Value(a, curveType) + t * (Value(b, curveType) - Value(a, curveType));
        }

        protected static string Format(double value) => value.ToString("0.0", CultureInfo.InvariantCulture);

        private void SetGraphProperty<T>(T value, ref T field, string name)
        {
            if (SetProperty(value, ref field, name))
            {
                OnPropertyChanged(nameof(GraphPoints));
            }
        }
    }

    public interface ITargetCurveViewModel : IHitCurveViewModel
    {
        FittingCurveType FittingCurveType { get; }

        bool IsShown { get; set; }

        int InputLevel { get; set; }
    }

    /// <summary>The fitting target for one input level, taken from a target calculator (output level per frequency).</summary>
    public class TargetCurveViewModel : HitCurveViewModel, ITargetCurveViewModel
    {
        private readonly ITargetCalculator m_calculator;
        private readonly bool m_showBoth;
        private int m_inputLevel;
        private bool m_isShown = true;

        /// <param name="isCurrentLevel">The target of the test's current level (drawn thinner, follows InputLevel).</param>
        /// <param name="showBoth">Also draw the Lmax target, closing the Leq target into a range.</param>
        public TargetCurveViewModel(FittingCurveType fittingCurveType, ITargetCalculator calculator, int inputLevel,
            Earside earside, bool isCurrentLevel, bool showBoth)
            : base(new HitProbeCurveData(), HitCurveType.Output, earside)
        {
            FittingCurveType = fittingCurveType;
            m_calculator = calculator;
            m_inputLevel = inputLevel;
            m_showBoth = showBoth;
            LineThickness = isCurrentLevel ? 1 : 2;
            HitProbeCurveData.Conditions.Level = inputLevel;
            HitProbeCurveData.Points = calculator.GetTargets(fittingCurveType, inputLevel, earside);
        }

        public FittingCurveType FittingCurveType { get; }

        public bool IsShown
        {
            get { return m_isShown; }
            set
            {
                if (SetProperty(value, ref m_isShown))
                {
                    OnPropertyChanged(nameof(GraphPoints));
                }
            }
        }

        public int InputLevel
        {
            get { return m_inputLevel; }
            set
            {
                if (SetProperty(value, ref m_inputLevel))
                {
                    HitProbeCurveData.Conditions.Level = value;
                    HitProbeCurveData.Points = m_calculator.GetTargets(FittingCurveType, value, Earside);
                }
            }
        }

        public override string Description => "Target " + FittingCurveType + ", " + base.Description;

        protected override IList<Point> CreateGraphPoints()
        {
            if (!m_isShown)
            {
                return new Point[0];
            }
            var points = base.CreateGraphPoints();
            if (!m_showBoth || FittingCurveType == FittingCurveType.Lmax || FittingCurveType == FittingCurveType.AuditoryMasking)
            {
                return points;
            }
            var lmax = m_calculator.GetTargets(FittingCurveType.Lmax, m_inputLevel, Earside);
            return points.Concat(lmax.Reverse().Select(p => new Point(p.Frequency, p.Output))).ToList();
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.FrequencyResponse
{
    public class FrequencyCurveViewModel : HitCurveViewModel
    {
        public FrequencyCurveViewModel(HitProbeCurveData data, TestId testId, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolation = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(data, curveType, earside, interpolation, smoothIndex)
        {
            TestId = testId;
        }

        /// <summary>The test whose data the curve shows.</summary>
        public TestId TestId { get; }

        public bool ShowBars { get => IsFrequencyBar; set => IsFrequencyBar = value; }

        public override string Description => TestId + ", " + base.Description;
    }

    public class FrequencyResponseCurveViewModel : FrequencyCurveViewModel
    {
        public FrequencyResponseCurveViewModel(FrequencyResponseCurveData data, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolation, int smoothIndex)
            : base(data, TestId.FrequencyResponse, curveType, earside, interpolation, smoothIndex)
        {
        }

        public override string Description
        {
            get
            {
                var data = (FrequencyResponseCurveData)HitCurveData;
                return base.Description + ", " + data.MinFrequency + "-" + data.MaxFrequency + " Hz";
            }
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.BatteryCurrent
{
    public class BatteryCurrentCurveViewModel : HitCurveViewModel
    {
        public BatteryCurrentCurveViewModel(HitProbeCurveData data, Earside earside, int smoothIndex)
            : base(data, HitCurveType.BatteryCurrent, earside, InterpolationMethod.Linear, smoothIndex)
        {
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.EquivalentInputNoise
{
    public class EquivInputNoiseCurveViewModel : HitCurveViewModel
    {
        public EquivInputNoiseCurveViewModel(EquivInputNoiseCurveData data, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolation, int smoothIndex)
            : base(data, curveType, earside, interpolation, smoothIndex)
        {
        }

        public override string Description
        {
            get
            {
                var data = (EquivInputNoiseCurveData)HitCurveData;
                return base.Description + ", EIN " + Format(data.Ein) + " dB, HFA50 " + Format(data.Hfa50) + " dB";
            }
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.HarmonicDistortion
{
    /// <summary>The spectrum of one distortion measurement, drawn as bars.</summary>
    public class HarmonicDistortionCurveViewModel : HitCurveViewModel
    {
        public HarmonicDistortionCurveViewModel(HarmonicDistortionCurveData data, Earside earside)
            : base(data, HitCurveType.Spectrum, earside, InterpolationMethod.None, 0)
        {
            IsFrequencyBar = true;
        }

        public override string Description => base.Description + ", THD " + Format(((HarmonicDistortionCurveData)HitCurveData).Thd) + " %";
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput
{
    /// <summary>Output level against input level at one frequency.</summary>
    public class InputOutputCurveViewModel : HitCurveViewModel
    {
        public InputOutputCurveViewModel(InputOutputCurveData data, Earside earside, InterpolationMethod interpolation)
            : base(data, HitCurveType.InputOutput, earside, interpolation, 0)
        {
        }

        public InputOutputCurveData InputOutputDataCurve => (InputOutputCurveData)HitCurveData;

        public override bool IsLinearXAxis => true;

        public override string Description => base.Description + ", " + InputOutputDataCurve.Frequency + " Hz";

        protected override IList<Point> CreateGraphPoints()
        {
            var points = InputOutputDataCurve.Points ?? new ProbePoint[0];
            return points.OrderBy(p => p.Input).Select(p => new Point(p.Input, p.Output)).ToList();
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease
{
    /// <summary>Output level against time (ms): the attack recording, then the release recording.</summary>
    public class AttackReleaseCurveViewModel : HitCurveViewModel
    {
        public AttackReleaseCurveViewModel(AttackReleaseCurveData data, Earside earside, ArCurveType arCurveType)
            : base(data, HitCurveType.Output, earside, InterpolationMethod.Linear, 0)
        {
            ArCurveType = arCurveType;
        }

        public ArCurveType ArCurveType { get; }

        public AttackReleaseCurveData AttackReleaseCurveData => (AttackReleaseCurveData)HitCurveData;

        public override bool IsLinearXAxis => true;

        public override string Description => base.Description + ", attack " + Format(AttackReleaseCurveData.AttackTime) +
            " ms, release " + Format(AttackReleaseCurveData.ReleaseTime) + " ms";

        protected override IList<Point> CreateGraphPoints()
        {
            var data = AttackReleaseCurveData;
            var attack = data.AttackPoints ?? new ProbePoint[0];
            double offset = attack.Length > 0 ? attack[attack.Length - 1].Input : 0;
            return attack.Select(p => new Point(p.Input, p.Output))
                .Concat((data.ReleasePoints ?? new ProbePoint[0]).Select(p => new Point(offset + p.Input, p.Output))).ToList();
        }
    }
}
