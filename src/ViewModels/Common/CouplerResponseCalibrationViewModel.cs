/*
 * Sets up a coupler response calibration dialog on top of the shared probe response calibration
 * base. The constructor gives the calibrator 24 bands, a maximum frequency of 8000 and a target
 * level of 80. It then replaces the base button row with View, Start, Stop and Close buttons. The
 * View button only sets IsViewShown, which the generated view can bind to. It is enabled while the
 * core is not running, and UpdateCommands refreshes it together with the base commands.
 */
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Common;
using Modules.RemModule.ViewModels.RemCommon;
using System.Windows;

namespace Modules.HitModule.ViewModels.Common
{
    public class CouplerResponseCalibrationViewModel : BaseProbeResponseCalibrationViewModel
    {
        private bool m_viewShown;

        public CouplerResponseCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration)
            : base(remCore, calibration)
        {
            Calibrator.OctaveBands = 2 * 12;
            Calibrator.MaxFrequency = 8000;
            Calibrator.TargetLevel = 80;
            ViewCommand = new ManualCommand(
              () =>
              {
                  IsViewShown = true;
              },
              () => !m_remCore.IsRunning);

            // The base buttons are cleared first so that only the four buttons added below appear
            // in this dialog.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.View, ViewCommand) { HorizontalAlignment = HorizontalAlignment.Left });
            Buttons.Add(new DialogButton(ButtonType.Start, StartCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Stop, StopCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
            Title = Resources.HitModuleViewModel_HitModuleViewModel_Coupler_calibration;
        }

        protected override FrameworkElement GenerateView()
        {
            return new CouplerResponseCalibrationView(this);
        }

        public bool IsViewShown
        {
            get { return m_viewShown; }
            set
            {
                SetProperty(value, ref m_viewShown);
            }
        }

        public ManualCommand ViewCommand { get; }

        /// <summary>
        /// ViewCommand's enabled state depends on whether the core is running, so it is refreshed
        /// each time the base refreshes its commands; without this the View button would keep a
        /// stale enabled state.
        /// </summary>
        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            ViewCommand.Update();
        }
    }
}
