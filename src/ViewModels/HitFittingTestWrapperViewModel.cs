/*
 * Wraps a single fitting test that it creates itself, selecting that test when activated and
 * clearing the selection when deactivated. Its side panels are a controls panel built once plus
 * the fitting test's own panel, kept last in the list. The signal type either comes from a parent
 * wrapper's signals view model or from one built on the REM signal settings, and DXOaeTuning hides
 * the HitFit signal.
 */
using System;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Rem;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Modules.BaseModule.ViewModels.Common;
using Modules.HitModule.Views.Fitting;
using Modules.HitModule.ViewModels.Fitting;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.HitModule.ViewModels.Common;
using System.Windows.Markup;
using System.Collections.Generic;
using Modules.HitModule.Views;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// Collection of normal hit tests
    /// which additionally uses a custom fitting signal.
    /// </summary>
    internal class HitFittingTestWrapperViewModel : BaseHitTestWrapperViewModel, IHitTestViewModel
    {
        // ==============================================================
        #region Constructors, destructor and initializer

        private readonly HitFittingTestViewModel m_fittingTestViewModel;
        /// <summary>
        /// When set, its signals view model is used instead of creating one, so both wrappers share
        /// one signal selection.
        /// </summary>
        private readonly HitFittingTestWrapperViewModel m_parentTestWrapper;

        public HitFittingTestWrapperViewModel(TestId testId, HitModuleViewModel hitModuleViewModel,
            HitFittingTestWrapperViewModel parentTestWrapper = null)
            : base( testId, hitModuleViewModel)
        {
            // The fitting test gets this wrapper and is appended to the list, which the base
            // constructor creates empty.
            m_fittingTestViewModel = new HitFittingTestViewModel(testId, hitModuleViewModel, this);
            m_parentTestWrapper = parentTestWrapper;
            m_tests.Add(m_fittingTestViewModel);
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region Activation

        public override void Activate(bool loadDefaults = true)
        {
            // The base call already selects the fitting test, since it is the only test added, so
            // the assignment below changes nothing. The explicit Activate then passes the caller's
            // loadDefaults, while the setter passes false.
            base.Activate(loadDefaults);
            SelectedTest = m_fittingTestViewModel;
            m_fittingTestViewModel.Activate(loadDefaults);
            // The filter is reset to null for other tests so a filter set by an earlier
            // DXOaeTuning activation does not remain.
            if (TestId == TestId.DXOaeTuning)
                HitSignalsViewModel.SignalFilter = s => s != SignalType.HitFit;
            else
                HitSignalsViewModel.SignalFilter = null;
        }

        /// <summary>
        /// Clearing the selection after the base call runs the setter, which stops the test,
        /// deactivates it and removes its handlers.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            m_fittingTestViewModel.Deactivate(resetTest);
            base.Deactivate(resetTest);
            SelectedTest = null;
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region View models, models and resources

        protected override void CreateSidePanels()
        {
            // Panels are UI objects, so a call from another thread is re-run synchronously on the
            // view's dispatcher.
            if (!View.Dispatcher.CheckAccess())
            {
                View.Dispatcher.Invoke((Action)CreateSidePanels);
                return;
            }

            // Keep the active side panel if possible.
            var prevActiveSidePanel = ActiveSidePanel;
            // The controls panel is created only on the first call, and later calls reuse it.
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(
                    new ControlsIcon(),
                    new FittingControlsView(this),
                    false));
            }
            // Removing before adding keeps exactly one fitting panel, always in the last position.
            m_sidePanels.Remove(FittingSidePanelViewModel);
            m_sidePanels.Add(FittingSidePanelViewModel);
            // The previously active panel is kept if it is still in the list; otherwise the first
            // panel, or null for an empty list, becomes active.
            ActiveSidePanel = prevActiveSidePanel != null && m_sidePanels.Contains(prevActiveSidePanel)
                ? prevActiveSidePanel
                : m_sidePanels.FirstOrDefault();
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region Properties

        public HitFittingTestViewModel FittingTestViewModel => m_fittingTestViewModel;

        public FittingSidePanelViewModel FittingSidePanelViewModel => m_fittingTestViewModel.FittingSidePanelViewModel;

        /// <summary>
        /// Prefers the parent's signals view model, falling back to the base's lazily created one.
        /// </summary>
        public override HitSignalsViewModel HitSignalsViewModel
        {
            get { return m_parentTestWrapper?.HitSignalsViewModel ?? base.HitSignalsViewModel; }
        }

        /// <summary>
        /// Create the signals view model for this view model.
        /// Overridden to use the REM signal settings.
        /// </summary>
        protected override HitSignalsViewModel CreateSignalsViewModel()
        {
            // Uses the REM signal settings and passes no setup command, unlike the base version.
            return new HitSignalsViewModel(TestId, m_moduleController.SettingsManager.GetSetting<RemSettings>().SignalRemSettings, null);
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region ViewModelBase implementation

        /// <summary>
        /// Returns a new HitTestSetupViewModel object.
        /// </summary>
        protected override ISetup GenerateSetup()
        {
            return new HitTestSetupViewModel(m_hitModuleViewModel, m_hitSettings.HitTestSettings, TestId);
        }

        /// <summary>
        /// Returns a new view object.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            // The view is built on this wrapper as its data source.
            return new HitTestView(this);
        }

        #endregion
        // --------------------------------------------------------------
    }
}
