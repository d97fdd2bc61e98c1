/*
 * Configures the battery current measurement within the shared frequency-test flow. The
 * constructor tags it with the battery current test id, and the overrides supply a battery current
 * graph capped at the configured maximum frequency, curve view models for probe data, a start
 * guard and result saving. Starting is refused with a warning when the test reports no battery
 * pill; otherwise the base start logic runs.
 */
using Common.Data.Hit.BatteryCurrent;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SelviTixUiElements.Module.ViewModels.Hit.BatteryCurrent;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels.Tests
{
    internal class BatteryCurrentTestViewModel : FrequencyTestViewModel
    {
        #region - Constructors

        public BatteryCurrentTestViewModel(HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel)
            : base(hitModuleViewModel, hitTestViewModel, TestId.BatteryCurrent)
        {
        }
        #endregion 

        #region - Test Methods
        protected override BaseHitGraphViewModel CreateGraphViewModel()
        {
            var graphViewModel = new BatteryCurrentGraphViewModel(Earside, this, m_hitTestViewModel);
            graphViewModel.MaxFrequency = m_hitModuleViewModel.MeasurementSettings.MaxFrequency;

            return graphViewModel;
        }

        protected override IHitCurveViewModel CreateCurveViewModel(IHitCurveData curveData)
        {
            // Any other curve data type yields null, so only probe curves get a view model here.
            if (curveData is HitProbeCurveData)
            {
                return new BatteryCurrentCurveViewModel((HitProbeCurveData)curveData, Earside, GeneralHitSettings.SmoothIndex);
            }

            return null;
        }

        protected override void SaveTestResult()
        {
            // The cast yields null when HitTest is not a battery current test, and in that case
            // nothing is saved.
            var batTest = HitTest as IBatteryCurrentTest;
            if (batTest != null)
            {
                Save(new BatteryCurrentCurveData(batTest.ResultData));
            }
        }

        protected override bool PrepareStart(bool autoStop)
        {
            // Precondition: HitTest must implement IBatteryCurrentTest here, since the cast result
            // is read directly.
            var hitTest = HitTest as IBatteryCurrentTest;
            if (!hitTest.IsBatteryPillAvailable)
            {
                SuiteProps.WarningMessageBox(Resources.Hit_BatteryPillNotConnected);
                // Returning false before the base call means none of the base start preparation
                // runs when the pill is absent.
                return false;
            }

            return base.PrepareStart(autoStop);

        }
        #endregion 
    }
}
