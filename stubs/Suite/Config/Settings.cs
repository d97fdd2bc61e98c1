// Stand-in for the suite's settings classes: each notifies its changes and starts with working defaults.
using System.Collections.Generic;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit.Common;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config
{
    /// <summary>Base of every settings class: an ISettings with change notification.</summary>
    public abstract class SettingsBase : PropertyChangeHelper, ISettings
    {
    }

    public class HitSignalSettings : SettingsBase, ISignalSettings
    {
        private SignalType m_defaultSignal = SignalType.Tone;

        public IObservableCollection<SignalType> Signals { get; } = new ObservableCollection<SignalType>();

        public SignalType DefaultSignal { get => m_defaultSignal; set => SetProperty(value, ref m_defaultSignal); }
    }
}

namespace Common.Config.TestSettings
{
    public class GeneralSettings : SettingsBase
    {
    }
}

namespace Common.Config.TestSettings.Common
{
    public interface ISignalSettings : ISettings
    {
        IObservableCollection<SignalType> Signals { get; }

        SignalType DefaultSignal { get; }
    }

    public class MeasurementSettings : SettingsBase
    {
        private int m_maxFrequency = 8000;

        public int MaxFrequency { get => m_maxFrequency; set => SetProperty(value, ref m_maxFrequency); }
    }
}

namespace Common.Config.TestSettings.Hit
{
    public class HitSettings : SettingsBase
    {
        public HitTestSettings HitTestSettings { get; } = new HitTestSettings();

        public HitSignalSettings HitSignalSettings { get; } = new HitSignalSettings();

        public MeasurementSettings MeasurementSettings { get; } = new MeasurementSettings();

        public MeasurementSettings FittingMeasurementSettings { get; } = new MeasurementSettings();

        public GeneralHitSettings GeneralHitSettings { get; } = new GeneralHitSettings();

        public HitFittingSettings HitFittingSettings { get; } = new HitFittingSettings();

        public ShownTestSettings ShownTestSettings { get; } = new ShownTestSettings();
    }

    public class HitTestSettings : SettingsBase
    {
        private List<TestId> m_autoRunTests = new List<TestId>();
        private int m_autoTestLevel = 60;
        private FrequencyToUse m_attackReleaseFrequencyToUse;
        private FrequencyToUse m_harmonicDistortionFrequencyToUse;
        private FrequencyToUse m_inputOutputFrequencyToUse;
        private int m_harmonicDistortionNumber = 2;
        private int m_inputOutputStartLevel = 50;
        private bool m_inputOutputUseTrueRms;

        /// <summary>The tests run by the batch start.</summary>
        public List<TestId> AutoRunTests { get => m_autoRunTests; set => SetProperty(value, ref m_autoRunTests); }

        /// <summary>Input level (dB SPL) of the automatic tests.</summary>
        public int AutoTestLevel { get => m_autoTestLevel; set => SetProperty(value, ref m_autoTestLevel); }

        public FrequencyToUse AttackReleaseFrequencyToUse { get => m_attackReleaseFrequencyToUse; set => SetProperty(value, ref m_attackReleaseFrequencyToUse); }

        public List<int> AttackReleaseCustomFrequencies { get; } = new List<int> { 2000 };

        public FrequencyToUse HarmonicDistortionFrequencyToUse { get => m_harmonicDistortionFrequencyToUse; set => SetProperty(value, ref m_harmonicDistortionFrequencyToUse); }

        public List<int> HarmonicDistortionCustomFrequencies { get; } = new List<int> { 500, 800, 1600 };

        public int HarmonicDistortionNumber { get => m_harmonicDistortionNumber; set => SetProperty(value, ref m_harmonicDistortionNumber); }

        public FrequencyToUse InputOutputFrequencyToUse { get => m_inputOutputFrequencyToUse; set => SetProperty(value, ref m_inputOutputFrequencyToUse); }

        public List<int> InputOutputCustomFrequencies { get; } = new List<int> { 2000 };

        public int InputOutputStartLevel { get => m_inputOutputStartLevel; set => SetProperty(value, ref m_inputOutputStartLevel); }

        public bool InputOutputUseTrueRMS { get => m_inputOutputUseTrueRms; set => SetProperty(value, ref m_inputOutputUseTrueRms); }
    }

    public class HitFittingSettings : SettingsBase
    {
        private HitCurveType m_defaultCurveType = HitCurveType.Frequency_Leq;
        private bool m_showTargetForCurrentLevel = true;

        /// <summary>Input levels (dB SPL) for which the fitting test shows targets.</summary>
        public List<int> TargetLevels { get; } = new List<int> { 50, 65, 80 };

        public HitCurveType DefaultCurveType { get => m_defaultCurveType; set => SetProperty(value, ref m_defaultCurveType); }

        public bool ShowTargetForCurrentLevel { get => m_showTargetForCurrentLevel; set => SetProperty(value, ref m_showTargetForCurrentLevel); }
    }

    public enum CircuitType { Linear, Agc }

    /// <summary>The hearing aid under test: name, battery voltage, circuit and the frequencies its tests use.</summary>
    public class HearingAidSettings : SettingsBase
    {
        private string m_name = "Linear BTE";
        private double m_voltage = 1.3;
        private CircuitType m_circuitType;

        public string Name { get => m_name; set => SetProperty(value, ref m_name); }

        /// <summary>Battery voltage (V) the battery simulator supplies.</summary>
        public double Voltage { get => m_voltage; set => SetProperty(value, ref m_voltage); }

        public CircuitType CircuitType { get => m_circuitType; set => SetProperty(value, ref m_circuitType); }

        /// <summary>Frequencies (Hz) of the high-frequency average.</summary>
        public IObservableCollection<int> HfaFrequencies { get; } = new ObservableCollection<int> { 1000, 1600, 2500 };

        public IObservableCollection<int> AgcTestFrequencies { get; } = new ObservableCollection<int> { 2000 };
    }
}

namespace Common.Config.TestSettings.Hit.Common
{
    public class GeneralHitSettings : SettingsBase
    {
        private string m_standard = "ANSI S3.22";
        private int m_smoothIndex;
        private InterpolationMethod m_interpolate = InterpolationMethod.Linear;
        private bool m_showReferenceCurve = true;
        private bool m_showFullToneCurve;
        private double m_calibrationSignalLevel = 70;

        public string Standard { get => m_standard; set => SetProperty(value, ref m_standard); }

        public int SmoothIndex { get => m_smoothIndex; set => SetProperty(value, ref m_smoothIndex); }

        public InterpolationMethod Interpolate { get => m_interpolate; set => SetProperty(value, ref m_interpolate); }

        public bool ShowReferenceCurve { get => m_showReferenceCurve; set => SetProperty(value, ref m_showReferenceCurve); }

        public bool ShowFullToneCurve { get => m_showFullToneCurve; set => SetProperty(value, ref m_showFullToneCurve); }

        /// <summary>Level (dB SPL) of the signal the microphone calibration plays.</summary>
        public double CalibrationSignalLevel { get => m_calibrationSignalLevel; set => SetProperty(value, ref m_calibrationSignalLevel); }
    }

    public class ShownTestSettings : SettingsBase
    {
        public IObservableCollection<TestId> TestsToShow { get; } = new ObservableCollection<TestId>();
    }
}

namespace Common.Config.TestSettings.Rem
{
    public class RemSettings : SettingsBase
    {
        public GeneralRemSettings GeneralRemSettings { get; } = new GeneralRemSettings();

        public SignalRemSettings SignalRemSettings { get; } = new SignalRemSettings();
    }
}

namespace Common.Config.TestSettings.Rem.Common
{
    public class GeneralRemSettings : SettingsBase
    {
    }

    public class SignalRemSettings : SettingsBase, ISignalSettings
    {
        private SignalType m_defaultSignal = SignalType.WhiteNoise;

        public IObservableCollection<SignalType> Signals { get; } = new ObservableCollection<SignalType>();

        public SignalType DefaultSignal { get => m_defaultSignal; set => SetProperty(value, ref m_defaultSignal); }
    }
}

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingSettings : SettingsBase
    {
        private FittingPrescription m_prescription = FittingPrescription.HalfGain;
        private double m_compressionSlope = 1.0 / 3.0;

        /// <summary>The rule that turns the audiogram into targets.</summary>
        public FittingPrescription Prescription { get => m_prescription; set => SetProperty(value, ref m_prescription); }

        /// <summary>dB of gain taken off per dB of input above 65 dB SPL (added below it).</summary>
        public double CompressionSlope { get => m_compressionSlope; set => SetProperty(value, ref m_compressionSlope); }
    }
}
