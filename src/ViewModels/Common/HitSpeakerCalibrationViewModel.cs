using Cores.Hit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// Calibrates the speaker response of the HIT box; shown like the coupler calibration (View lists the values).
    /// </summary>
    public class HitSpeakerCalibrationViewModel : CouplerResponseCalibrationViewModel
    {
        public HitSpeakerCalibrationViewModel(IHitCore hitCore)
            : base(hitCore, hitCore.HitCalibration)
        {
            // Runs after the base constructor, so these values replace the calibrator settings
            // that the coupler calibration applied.
            Calibrator.CalibrationType = RemHitCalibrationType.SpeakerResponse;
            Calibrator.OctaveBands = 3;
            Calibrator.TargetLevel = 90;
            Title = Resources.HitModuleViewModel_HitModuleViewModel_Speaker_calibration;
        }
    }
}
