/*
 * Adapts the shared microphone calibration dialog to this module. It offers three microphones to
 * choose from and starts with RearSide active. The target level is read from and written to the
 * calibration signal level in the general settings, which the settings manager resolves once at
 * construction.
 */
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Services;
using Modules.HitModule.Views.Common;
using Modules.RemModule.ViewModels.RemCommon;
using System.Collections.Generic;
using System.Windows;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitMicCalibrationViewModel : BaseMicCalibrationViewModel
    {
        private readonly GeneralHitSettings m_generalHitSettings;

        /// <summary>
        /// These three microphones are the full set returned by AvailableMicrophones.
        /// </summary>
        private readonly List<RemHitMics> m_hitMics = new List<RemHitMics>()
        {
            RemHitMics.TopRear,
            RemHitMics.RearSide,
            RemHitMics.TopSide
        };

        public HitMicCalibrationViewModel(IRemHitCore core, IRemHitCalibration calibration)
            : base(core, calibration)
        {
            m_generalHitSettings = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<HitSettings>().GeneralHitSettings;
            m_activeMicrophones = RemHitMics.RearSide;
            Title = Resources.HitMicrophoneCalibration;
        }

        /// <summary>
        /// The setter writes straight into the resolved settings object and returns early on an
        /// equal value, so PropertyChanged is raised only for a real change.
        /// </summary>
        public override double TargetLevel
        {
            get { return m_generalHitSettings.CalibrationSignalLevel; }
            set
            {
                if (value == m_generalHitSettings.CalibrationSignalLevel) return;
                m_generalHitSettings.CalibrationSignalLevel = value;
                OnPropertyChanged(nameof(TargetLevel));
            }
        }

        public override List<RemHitMics> AvailableMicrophones => m_hitMics;

        protected override FrameworkElement GenerateView()
        {
            return new HitMicCalibrationView(this);
        }
    }
}
