// Stand-in for the suite's shared enums (Common.Interfaces.Enums): the members the HIT module names.
namespace Common.Interfaces.Enums
{
    public enum Earside { NoEarside = -1, Left = 0, Right = 1, Both = 2, Ignore = 3, Invalid = 4 }

    public static class EarsideExtensions
    {
        /// <summary>Index into per-ear arrays: 1 for the right ear, 0 for every other value.</summary>
        public static int Index(this Earside earside) => earside == Earside.Right ? 1 : 0;

        /// <summary>True for the values that stand for both ears at once.</summary>
        public static bool IsLikeDualSide(this Earside earside) => earside == Earside.Both || earside == Earside.Ignore;
    }

    public enum ModuleId { None, Aud, Rem, Hit }

    public enum TestId
    {
        None, Aud, Hit, HitFitting, HitAuditoryMasking, HitCalibration, Calibration, Sampling,
        BasicFrequencyResponse, Ospl90Level, Ospl90Frequency, FullOnGain, FrequencyResponse, InductionCoil,
        BatteryCurrent, CouplerGain, CouplerSspl, ReferenceGain, HarmonicDistortion, EquivalentInputNoise,
        InputOutput, AttackRelease, DXOaeTuning, Recd
    }

    public enum SignalType
    {
        Tone, Noise, Narrowband, Sweep, ChirpNoiseToneThruNRT, Speech, WhiteNoise, PinkNoise65, Aspire512, HitFit
    }

    public enum HitTestState
    {
        Stopped, AdjustingLevel, Measuring, Completed, Finished, LevelFailure, NoiseFailure, NotFoundLevel, NoiseTooHigh
    }

    public enum HitCurveType
    {
        Unknown, Input, Output, Calculated, OutputCalculated, OSPL90RAW, Response, Spectrum, BatteryCurrent,
        EquivalentInputNoise, InputOutput, HitResponse, HitSpectrum, Frequency_Leq, Frequency_Lmax, Both
    }

    public enum FittingCurveType { Leq, Lmax, AnyLevel, AuditoryMasking }

    public static class HitCurveTypeExtensions
    {
        /// <summary>The target curve type that a fitting curve type is compared with.</summary>
        public static FittingCurveType FittingCurveType(this HitCurveType curveType) =>
            curveType == HitCurveType.Frequency_Lmax ? Enums.FittingCurveType.Lmax : Enums.FittingCurveType.Leq;
    }

    public enum Commands
    {
        None, EnableDisableReferenceTarget, ToggleChannel, Sampling, LabReset, LabSpace, TestKeyDown, TestKeyUp,
        MuteTone, ToggleShowMedianCurves
    }

    public enum RemHitCalibrationType { SoundPressure, HitRef, Hit40CB, CouplerResponse, SpeakerResponse, ReferenceResponse, Microphone }

    public enum InterpolationMethod { None, Linear, Cubic }

    public enum ArCurveType { Normal }

    public enum FrequencyToUse { Standard, Custom }

    public enum HitFeature { Export_Hit_Comm_PC }
}

namespace Common.Interfaces.Hardware
{
    public enum RemHitMics { TopRear, RearSide, TopSide }
}
