/*
 * Runs a tone sweep calibration and shows two curves: the live measured response and the
 * calibration curve. Activate loads the stored sweep calibration and starts listening for core
 * property changes. Start begins the sweep, clears both curves and subscribes to stable-data
 * events, which replace the live curve and rebuild the calibration curve from the sweep in
 * progress. When IsRunning changes and the sweep's last point is at 8000, that sweep is copied
 * into the calibration and saved for both ears. Stop and Deactivate remove the event
 * subscriptions.
 */
using Common.Data.Hit.Common;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Modules.HitModule.ViewModels.Common
{
    public class ToneSweepCalibrationViewModel : BaseDialogViewModel
    {
        private readonly Cores.Hit.HitControl m_hitControl;
        private readonly HitProbeCurveData m_curveData;
        private readonly HitProbeCurveData m_calCurveData;
        private readonly HitCurveViewModel m_hitCurveViewModel;
        private readonly HitCurveViewModel m_calCurveViewModel;

        public ToneSweepCalibrationViewModel(Cores.Hit.HitControl hitControl)
        {
            m_hitControl = hitControl;
            m_curveData = new HitProbeCurveData();
            m_calCurveData = new HitProbeCurveData();
            m_hitCurveViewModel = new HitCurveViewModel(m_curveData, HitCurveType.Response, Earside.Left, InterpolationMethod.Linear, 3);
            m_calCurveViewModel = new HitCurveViewModel(m_calCurveData, HitCurveType.Response, Earside.Left, InterpolationMethod.Linear, 3);
            // Both commands read IsRunning, so they are refreshed in OnHitCorePropertyChanged
            // whenever IsRunning changes.
            StartCommand = new ManualCommand(() => Start(), () => !HitCore.IsRunning);
            StopCommand = new ManualCommand(() => Stop(), () => HitCore.IsRunning);
            m_title = Resources.ToneSweepCalibration;
            m_icon = new SignalToneSweepIcon();
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Start, StartCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Stop, StopCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
        }

        private Cores.Hit.IHitCore HitCore { get { return m_hitControl.HitCore; } }

        protected override void Activate()
        {
            // The null-conditional chain leaves Points null when there is no calibration or no
            // stored sweep.
            m_calCurveData.Points = HitCore.HitCalibration?.ToneSweepCalibration?.Select(p => new ProbePoint(p)).ToArray();

            HitCore.PropertyChanged += OnHitCorePropertyChanged;
        }

        protected override void Deactivate()
        {
            HitCore.PropertyChanged -= OnHitCorePropertyChanged;
            HitCore.OnStableData -= OnStablePoints;
        }

        private void Start()
        {
            HitCore.StartSweepCalibration();
            m_calCurveData.Points = null;
            m_curveData.Points = null;
            // Removing the handler before adding it means repeated Start calls leave exactly one
            // handler attached.
            HitCore.OnStableData -= OnStablePoints;
            HitCore.OnStableData += OnStablePoints;
        }

        private void Stop()
        {
            HitCore.Stop(Earside.Both);
            HitCore.OnStableData -= OnStablePoints;
            // After a manual stop, the calibration curve goes back to the stored sweep and the
            // live curve is cleared.
            m_calCurveData.Points = HitCore.HitCalibration?.ToneSweepCalibration?.Select(p => new ProbePoint(p)).ToArray();
            m_curveData.Points = null;
        }

        /// <summary>
        /// Runs for each stable measurement: the live points are shown directly, and the
        /// calibration curve is rebuilt from the sweep collected so far, or set to null if there is
        /// none.
        /// </summary>
        private void OnStablePoints(Earside earside, ProbePoint[] points)
        {
            m_curveData.Points = points;
            m_calCurveData.Points = HitCore.SweepCalibration?.Select(p => new ProbePoint(p)).ToArray();
        }

        private void Save()
        {
            using (new WaitCursor())
            {
                // The current sweep is copied into the calibration before saving, so the sweep
                // just measured is what gets saved; a false result from Save shows an error box.
                HitCore.HitCalibration.ToneSweepCalibration = HitCore.SweepCalibration.ToArray();
                if (HitCore.HitCalibration.Save(Earside.Both) == false)
                    SuiteProps.ErrorMessageBox("Error while saving to EPROM");
            }
        }

        void OnHitCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(HitCore.IsRunning):
                    // This check runs on every IsRunning change; for example, if the last sweep
                    // point is at 8000 the sweep is saved, while a last point at 4000 is not.
                    if (HitCore.SweepCalibration != null && HitCore.SweepCalibration.Count > 0)
                    {
                        if (HitCore.SweepCalibration.LastOrDefault().Frequency == 8000)
                            Save();
                    }
                    StartCommand.Update();
                    StopCommand.Update();
                    break;
            }
        }

        public HitCurveViewModel HitCurveViewModel => m_hitCurveViewModel;
        public HitCurveViewModel CalibrationCurveViewModel => m_calCurveViewModel;
        public ManualCommand StartCommand { get; }
        public ManualCommand StopCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new Views.Common.ToneSweepCalibrationView(this);
        }
    }
}
