/*
 * Drives a frequency-response test that draws hearing-aid fitting target curves next to the
 * measured curves for the fitting, DXOae tuning and auditory masking test ids. The constructor
 * subscribes to the module, the fitting side panel and the shared fitting settings, and most
 * changes funnel into UpdateTargets. UpdateTargets reuses or replaces the target calculator,
 * configures it, rebuilds m_targets with one curve per entry in m_targetLevels, and then adds an
 * optional curve for the current level. The test id also fixes the offered curve types and the
 * starting level: 65 for fitting and tuning, 90 for masking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Common;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Data.Hit.Common;
using Common.Data.Hit.Fitting;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.HitModule.ViewModels.Common;
using Modules.HitModule.ViewModels.Tests;
using Modules.HitModule.Views.Test;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels.Fitting {
    internal partial class HitFittingTestViewModel : FrequencyTestViewModel, IHitTargetViewModel, ITargetLevelControl {
        #region Declarations

        /// <summary>
        /// The optional AnyLevel curve that follows m_level; it is held so it can be removed from
        /// m_targets or retuned without a full rebuild.
        /// </summary>
        protected ITargetCurveViewModel m_currentLevelTarget;

        /// <summary>
        /// The calculator currently feeding m_targets; it is replaced whenever its FittingType no
        /// longer matches the side panel's prescription.
        /// </summary>
        protected ITargetCalculator m_targetCalculator;
        protected readonly FittingSidePanelViewModel m_fittingSidePanelViewModel;

        /// <summary>
        /// Shared settings object; its TargetLevels seed m_targetLevels and its
        /// ShowTargetForCurrentLevel toggles the current-level curve.
        /// </summary>
        protected readonly HitFittingSettings m_hitFittingSettings;

        #endregion

        #region Constructor

        public HitFittingTestViewModel(TestId testId, HitModuleViewModel hitModuleViewModel,
                                       IHitTestViewModel hitTestViewModel) :
            base(hitModuleViewModel, hitTestViewModel, testId) {
            // Every change to AudDataSet, the prescription, the settings or the target levels
            // leads back to UpdateTargets through these handlers.
            m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;

            m_fittingSidePanelViewModel = new FittingSidePanelViewModel(m_hitModuleViewModel,
                m_hitModuleViewModel.TargetCalculatorManager, this, TestId.HitFitting);
            m_fittingSidePanelViewModel.PropertyChanged += OnFittingSidePanelViewModelPropertyChanged;

            m_hitFittingSettings = HitSettings.HitFittingSettings;
            m_hitFittingSettings.PropertyChanged += OnHitFittingSettingsPropertyChanged;

            // Masking gets a single fixed 90 level and does not subscribe to level list changes,
            // so editing that list does not rebuild its targets.
            switch (testId) {
                default:
                    m_targetLevels.AddRange(m_hitFittingSettings.TargetLevels.Select(l => new TargetLevel(l)));
                    m_targetLevels.CollectionChanged += OnTargetLevelsCollectionChanged;
                    break;

                case (TestId.HitAuditoryMasking):
                    m_targetLevels.Add(new TargetLevel(90));
                    break;
            }
        }

        #endregion

        // ------------------------------------------------------------------------------------

        #region Test UI

        protected override bool UseGlobalCurveType {
            get { return false; }
        }

        /// <summary>
        /// Auditory masking pins both the view model level and the underlying test's level to 90,
        /// provided the test exposes IHitTestLevel.
        /// </summary>
        protected override void PresetTestDefaults() {
            base.PresetTestDefaults();
            if (TestId == TestId.HitAuditoryMasking) {
                m_level = 90;
                var hitTest = HitTest as IHitTestLevel;
                if (hitTest != null) {
                    hitTest.Level = 90;
                }
            }
        }

        protected override HitCurveType DefaultCurveType {
            get {
                if (m_testId == TestId.HitFitting) {
                    return HitSettings.HitFittingSettings.DefaultCurveType;
                }

                return base.DefaultCurveType;
            }
        }

        protected override IList<HitCurveType> CreateCurveTypes() {
            switch (TestId) {
                case TestId.HitFitting:
                case TestId.DXOaeTuning:
                    // Building the curve type list also sets m_level as a side effect: 65 for
                    // fitting and tuning, 90 for masking; any other test id throws.
                    m_level = 65;
                    return new List<HitCurveType> {
                        HitCurveType.Frequency_Leq, HitCurveType.Both
                    };
                case TestId.HitAuditoryMasking:
                    m_level = 90;
                    return new List<HitCurveType> {
                        HitCurveType.Frequency_Lmax, HitCurveType.Both
                    };
                default:
                    throw new ArgumentException();
            }
        }

        protected override void OnCurveTypeUpdated() {
            base.OnCurveTypeUpdated();
            UpdateTargets();
        }

        protected override MeasurementSettings MeasurementSettings {
            get { return m_hitModuleViewModel.HitSettings.FittingMeasurementSettings; }
        }

        protected override BaseHitGraphViewModel CreateGraphViewModel() {
            return new HitGraphViewModel(Earside.Both, this, m_hitTestViewModel, this) {
                MaxFrequency = MeasurementSettings.MaxFrequency
            };
        }

        public override bool IsLevelFixed {
            // Masking always runs at its fixed 90 level, whatever the base class reports.
            get { return base.IsLevelFixed || TestId == TestId.HitAuditoryMasking; }
        }

        protected override void OnLevelChanged(int level) {
            base.OnLevelChanged(level);
            // The current-level curve is recreated at the new m_level before listeners are
            // notified.
            UpdateCurrentLevelTarget();
            OnPropertyChanged("Level");
        }

        private void OnHitFittingSettingsPropertyChanged(object sender, PropertyChangedEventArgs args) {
            if (args.PropertyName == "ShowTargetForCurrentLevel") {
                UpdateCurrentLevelTarget();
            }
        }

        private void OnTargetLevelsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            UpdateTargets();
        }

        private void OnFittingSidePanelViewModelPropertyChanged(object sender,
                                                                PropertyChangedEventArgs args) {
            if (args.PropertyName == "FittingPrescription") {
                UpdateTargets();
            }
        }

        protected override void OnEarsideChanged() {
            base.OnEarsideChanged();
            UpdateTargets();
            OnPropertyChanged("IsRecdAvailable");
        }

        /// <summary>
        /// Earside.Invalid stands for "use the current Earside", so callers can omit the argument.
        /// </summary>
        private void UpdateTargets(Earside earside = Earside.Invalid) {
            if (earside == Earside.Invalid) {
                earside = Earside;
            }

            ITargetCalculator targetCalculator;
            // A calculator is reused only while its FittingType matches the side panel's
            // prescription; for example, switching the prescription makes the manager create a new
            // one.
            if (m_targetCalculator != null &&
                m_targetCalculator.FittingType == m_fittingSidePanelViewModel.FittingPrescriptionType) {
                targetCalculator = m_targetCalculator;
            } else {
                targetCalculator = TargetCalculatorManager.CreateTargetCalculator(
                    m_fittingSidePanelViewModel.FittingPrescriptionType);
            }

            if (targetCalculator != null) {
                targetCalculator.Earside = earside;
                targetCalculator.Settings = m_fittingSidePanelViewModel.FittingSettings;
                targetCalculator.DataSet = m_hitModuleViewModel.AudDataSet;
                if (UseRecd) {
                    // When no RECD object exists for the side, the null-conditional leaves Recd
                    // null, the same as when UseRecd is off.
                    targetCalculator.Recd = GetRecd(earside)?.CalcRecd();
                } else {
                    targetCalculator.Recd = null;
                }
            }

            // The handler moves from the old calculator to the new one, so events from a replaced
            // calculator no longer trigger rebuilds.
            if (m_targetCalculator != null) {
                m_targetCalculator.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
            }
            m_targetCalculator = targetCalculator;

            if (m_targetCalculator != null) {
                // Removing before adding leaves exactly one subscription even when the same
                // calculator was kept.
                m_targetCalculator.TargetsUpdated -= OnTargetCalculatorTargetsUpdated;
                m_targetCalculator.TargetsUpdated += OnTargetCalculatorTargetsUpdated;
            }

            // Cleared before the null check, so an unavailable calculator leaves no stale curves
            // on the graph.
            m_targets.Clear();
            if (m_targetCalculator == null) {
                return;
            }

            // One curve per configured level, with its shown flag copied; the last argument is
            // true only for the Both curve type.
            foreach (var level in m_targetLevels) {
                m_targets.Add(new TargetCurveViewModel(FittingCurveType, m_targetCalculator, level.Level, Earside,
                    false, CurveType == HitCurveType.Both) {
                    IsShown = level.IsShown,
                });
            }

            // Clearing m_targets also removed the current-level curve, so it has to be re-added
            // after the level curves.
            UpdateCurrentLevelTarget();
        }

        protected virtual FittingCurveType FittingCurveType {
            get {
                switch (m_testId) {
                    case (TestId.HitFitting):
                    case (TestId.DXOaeTuning):
                        // Fitting and tuning derive the target curve type from the selected curve
                        // type; masking always uses the masking target.
                        return m_curveType.FittingCurveType();
                    case (TestId.HitAuditoryMasking):
                        return FittingCurveType.AuditoryMasking;
                    default:
                        throw new ArgumentException("FittingCurveType");
                }
            }
        }

        private void UpdateCurrentLevelTarget() {
            // The previous curve is removed first so repeated calls never leave two current-level
            // curves.
            m_targets?.Remove(m_currentLevelTarget);
            m_currentLevelTarget = null;

            // Masking never shows a current-level curve, and neither does any test while the
            // setting is off.
            if (m_testId == TestId.HitAuditoryMasking) {
                return;
            }

            if (!m_hitFittingSettings.ShowTargetForCurrentLevel) {
                return;
            }

            if (m_targetCalculator != null) {
                // Unlike the per-level curves, this one is built with FittingCurveType.AnyLevel at
                // m_level and passes true as its fifth argument.
                m_currentLevelTarget = new TargetCurveViewModel(FittingCurveType.AnyLevel,
                    m_targetCalculator, m_level, Earside, true, CurveType == HitCurveType.Both);
                m_targets.Add(m_currentLevelTarget);
            }
        }

        private void OnTargetCalculatorTargetsUpdated(Earside earside, IList<FittingCurveType> fittingCurveTypes) {
            // Only updates that include AnyLevel trigger a full rebuild, which also recreates the
            // current-level curve.
            if (fittingCurveTypes.Contains(FittingCurveType.AnyLevel)) {
                UpdateTargets();
            }
        }

        private void OnHitModuleViewModelPropertyChanged(object sender,
                                                         PropertyChangedEventArgs propertyChangedEventArgs) {
            if (propertyChangedEventArgs.PropertyName == "AudDataSet") {
                UpdateTargets();
            }
        }

        public override int Level {
            get { return base.Level; }
            set {
                // Setting an unchanged level returns early, so no change notification is raised.
                if (value == Level) {
                    return;
                }
                base.Level = value;
                // The existing current-level curve is retuned in place through InputLevel.
                var targetCurveViewModel = m_currentLevelTarget as TargetCurveViewModel;
                if (targetCurveViewModel != null) {
                    targetCurveViewModel.InputLevel = value;
                }
                OnPropertyChanged("Level");
            }
        }

        public bool IsRecdAvailable {
            get {
                // Reports false when there is no RECD object for the current side.
                return GetRecd(Earside)?.HaveRecd ?? false;
            }
        }

        private bool m_useRecd = true;
        public bool UseRecd {
            get { return m_useRecd; }
            set {
                // Targets are rebuilt only when SetProperty reports that the value changed.
                if (SetProperty(value, ref m_useRecd, "UseRecd")) {
                    UpdateTargets();
                }
            }
        }
        #endregion

        // ------------------------------------------------------------------------------------
        
        #region TargetLevelControl

        protected ObservableCollection<TargetLevel> m_targetLevels = new ObservableCollection<TargetLevel>();

        public IObservableCollection<TargetLevel> TargetLevels {
            get { return m_targetLevels; }
            set {
                // The handler is detached from the outgoing collection and attached to whichever
                // collection is held afterwards, even when the value did not change; the cast
                // throws if the value is not an ObservableCollection<TargetLevel>.
                m_targetLevels.CollectionChanged -= OnTargetLevelsCollectionChanged;
                if (SetProperty((ObservableCollection<TargetLevel>)value, ref m_targetLevels, "TargetLevels")) {
                    UpdateTargets();
                }
                m_targetLevels.CollectionChanged += OnTargetLevelsCollectionChanged;
            }
        }

        protected readonly ObservableCollection<ITargetCurveViewModel> m_targets =
            new ObservableCollection<ITargetCurveViewModel>();

        public IObservableCollection<ITargetCurveViewModel> Targets {
            get { return m_targets; }
        }

        #endregion

        /// <summary>
        /// Both sides expose the same collection; the earside is chosen by the calculator, not by
        /// splitting lists.
        /// </summary>
        public IObservableCollection<ITargetCurveViewModel> LeftTargets {
            get { return m_targets; }
        }

        public IObservableCollection<ITargetCurveViewModel> RightTargets {
            get { return m_targets; }
        }

        public HitModuleViewModel ModuleViewModel {
            get { return m_hitModuleViewModel; }
        }

        /// <summary>
        /// Targets are rebuilt after base activation, then side panels are created and RECD
        /// availability is re-announced for the current side.
        /// </summary>
        public override void Activate(bool loadDefaults = true) {
            base.Activate(loadDefaults);
            UpdateTargets();
            CreateSidePanels();
            OnPropertyChanged("IsRecdAvailable");
        }

        public FittingSidePanelViewModel FittingSidePanelViewModel { get { return m_fittingSidePanelViewModel; } }

        protected override void SaveTestResult() {
            // Only tests that expose probe-point results are saved; any other test saves nothing
            // here.
            var probePointsTest = HitTest as IHitTestProbePointsResult;
            if (probePointsTest != null) {
                Save(new HitProbeCurveData(probePointsTest.ResultData));
            }
        }

        protected override ISetup GenerateSetup() {
            // The setup always uses the fitting settings and the HitFitting id, whatever TestId
            // this instance was created with.
            return new HitTestSetupViewModel(m_hitModuleViewModel, HitSettings.HitFittingSettings, TestId.HitFitting);
        }

        protected override FrameworkElement GenerateView() {
            return new FrequencyResponseView(this);
        }
    }
}
