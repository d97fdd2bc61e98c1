/*
 * Hosts the HIT module: the constructor reads the HIT and general settings, builds the HitControl,
 * hooks change handlers on the earside controller, hearing-aid manager, hearing-aid view model and
 * settings, and adds calibration actions to the menu. The test view models and the HitCore change
 * subscription are created only when Activate assigns Hardware. Each calibration action follows
 * the same pattern: it deactivates the selected test, shows a modal dialog, in most cases saves
 * the HIT calibration to EPROM, and then reactivates the test. Hearing-aid data is kept per ear in
 * a two-slot array and read through the current Earside.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Cores.Core.Aud;
using Cores.Hit;
using Common.Icons;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;
using Modules.HitModule.ViewModels.Common;
using Common.SuiteTools;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.RemCommon;
using Common.Interfaces.Core.RemHit;
using Modules.RemModule.ViewModels.Sampling;
using Common.TargetCalculator;
using System;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Interfaces.Playlists;
using Module = Modules.BaseModule.Module;
using EarsideController = Common.SelviTixUiElements.Module.ViewModels.Common.EarsideController;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// Implements IRemViewModel so REM-side view models such as SamplingTestViewModel, which
    /// receives this instance, can read fitting, HIT and REM settings and the signals view model
    /// from it.
    /// </summary>
    public class HitModuleViewModel : BaseModuleViewModel, IRemViewModel
    {
        private readonly HitControl m_hitControl;
        private IHardware m_hardware;
        private readonly HearingAidManager m_hearingAidManager;
        private readonly GeneralSettings m_generalSettings;
        private readonly HitSettings m_hitSettings;
        private readonly MeasurementSettings m_measurementSettings;
        private readonly GeneralHitSettings m_generalHitSettings;
        private GeneralRemSettings m_generalRemSettings;
        private SimpleAudTestViewModel m_audTestViewModel;
        private HitTestWrapperViewModel m_hitTestViewModel;
        /// <summary>
        /// Returned by the EarsideController override and reset to its default in both the
        /// constructor and Activate.
        /// </summary>
        private readonly EarsideController m_earsideController = new EarsideController(null, Earside.Ignore);
        /// <summary>
        /// Set by the first Init call; later calls return at once.
        /// </summary>
        private bool m_hasBeenInited;
        /// <summary>
        /// Created on the first Sampling command and reused by later ones.
        /// </summary>
        protected SamplingTestViewModel m_samplingTestViewModel;
        private readonly HearingAidViewModel m_hearingAidViewModel = new HearingAidViewModel();
        /// <summary>
        /// One HearingAidInfo per ear, indexed by Earside.Index(). HearingAidInfo and
        /// HearingAidSerial read the slot of the current Earside, so an unfilled slot yields null
        /// there.
        /// </summary>
        private readonly HearingAidInfo[] m_hearingAidInfo = new HearingAidInfo[2];

        public HitModuleViewModel(Module module)
            : base(module)
        {
            AudCore.Register();
            m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_hitSettings = m_moduleController.SettingsManager.GetSetting<HitSettings>();
            m_measurementSettings = m_hitSettings.MeasurementSettings;
            m_generalHitSettings = m_hitSettings.GeneralHitSettings;
            m_generalHitSettings.PropertyChanged += OnGeneralHitSettingsPropertyChanged;
            m_measurementSettings.PropertyChanged += OnMeasurementSettingsPropertyChanged;

            // Resetting the earside before the handler below is attached means this reset raises
            // no HearingAidInfo or HearingAidSerial notification from this view model.
            EarsideController.MakeDefaultEarside();
            EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;
            // Uses the hearing-aid manager already registered in SuiteProps, or registers a new
            // one there if none is found.
            m_hearingAidManager = SuiteProps.Resolve<HearingAidManager>() ?? SuiteProps.Register(new HearingAidManager());
            m_hearingAidManager.PropertyChanged += OnHearingAidManagerPropertyChanged;
            m_hearingAidViewModel.PropertyChanged += OnHearingAidViewModelPropertyChanged;
            // The lambda reads SelectedHearingAid when the command runs, not when it is created,
            // so setup opens for whichever hearing aid is selected at that moment.
            HearingAidSetupCommand = new Command(() => ShowSetup(HearingAidViewModel.SelectedHearingAid));
            // Fills both ear slots from the selected hearing aid. SelectedHearingAid must be
            // non-null here, because its Name and Voltage are read without a check.
            SetHearingAidInfo(Earside.Both);

            m_hitControl = new HitControl(m_hitSettings);
            {
                // With no running Application, the null-conditional operator leaves the dispatcher
                // null.
                m_hitControl.Dispatcher = Application.Current?.Dispatcher;
            }

            // Runs after m_hitControl exists so its HearingAid can take the selected hearing aid's
            // data. UpdateVoltage does nothing here unless IsActive is already true.
            UpdateHearingAid();

            // Unlike the hearing-aid manager, a newly created TargetCalculatorManager is not
            // registered with SuiteProps.
            TargetCalculatorManager = SuiteProps.Resolve<TargetCalculatorManager>() ?? new TargetCalculatorManager();


            //Add extra command,s to the menu
            m_extraActions.Add(
                new BaseAction(
                    Resources.HitModuleViewModel_HitModuleViewModel_Open_mic_corrections,
                    new ManualCommand(ShowMicCorrections),
                    new CalibrationIcon(),
                    null,
                    new Binding("CanLoadCalibration") { Source = this }));

            // This action and the next two are enabled through a binding to CanCalibrate on this
            // instance. UpdateCommands and the access-level handler raise the change notifications
            // that refresh the binding.
            m_extraActions.Add(
                new BaseAction(
                    Resources.HitModuleViewModel_HitModuleViewModel_Open_coupler_calibration,
                    new ManualCommand(ShowCouplerCalibration),
                    new CouplerIcon(),
                    null,
                    new Binding("CanCalibrate") { Source = this }));

            m_extraActions.Add(
                new BaseAction(
                    Resources.HitModuleViewModel_HitModuleViewModel_Open_speaker_calibration,
                    new ManualCommand(ShowSpeakerCalibration),
                    new SpeakerIcon(),
                    null,
                    new Binding("CanCalibrate") { Source = this }));

            m_extraActions.Add(
                new BaseAction(
                    Resources.HitModuleViewModel_HitModuleViewModel_Open_Tone_Sweep_calibration,
                    new ManualCommand(ShowToneSweepCalibration),
                    new SignalToneSweepIcon(),
                    null,
                    new Binding("CanCalibrate") { Source = this }));

            // No enabling binding is passed, so this action does not depend on CanCalibrate.
            m_extraActions.Add(
                new BaseAction(
                    Resources.HitModuleViewModel_HitModuleViewModel_Open_HitBox_Verification,
                    new ManualCommand(ShowHitBoxVerification),
                    new CheckedIcon(),
                    null));

            AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            // An empty list is filled with the four HIT tests before being exposed as
            // ShownTestSettings, which the general setup edits.
            if (m_hitSettings.ShownTestSettings.TestsToShow.Count == 0)
            {
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.Aud);
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.Hit);
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.HitFitting);
                m_hitSettings.ShownTestSettings.TestsToShow.Add(TestId.HitAuditoryMasking);
            }
            ShownTestSettings = m_hitSettings.ShownTestSettings;
        }

        #region ViewModels
        /// <summary>
        /// HearingAidInfo and HearingAidSerial both read the array slot of the current earside, so
        /// only an Earside change needs to refresh them.
        /// </summary>
        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Earside")
            {
                OnPropertyChanged("HearingAidInfo");
                OnPropertyChanged("HearingAidSerial");
            }
        }

        public override IEarsideController EarsideController
        {
            get
            {
                return m_earsideController;
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// CanCalibrate and CanLoadCalibration both end in RemHitCore.CanStart, so a CanStart
        /// change must re-raise them.
        /// </summary>
        private void OnHitCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CanStart")
                UpdateCommands();
        }

        #endregion

        #region Helpers
        private void UpdateCommands()
        {
            OnPropertyChanged("CanCalibrate");
            OnPropertyChanged("CanLoadCalibration");
        }

        /// <summary>
        /// Adds tests in this order: Aud, then Hit, then, unless the HIT wrapper is ApiOnly,
        /// Fitting and Auditory Masking. The masking wrapper receives the fitting wrapper as its
        /// parent, and Hit becomes the selected test.
        /// </summary>
        private void CreateTests()
        {
            m_hitTestViewModel = new HitTestWrapperViewModel(this);

            Tests.Add(m_audTestViewModel = new SimpleAudTestViewModel(m_moduleController));
            Tests.Add(m_hitTestViewModel);

            // Aud DataSet changes are re-raised as AudDataSet.
            m_audTestViewModel.PropertyChanged += OnAudDataSetPropertyChanged;

            if (m_hitTestViewModel.ApiOnly == false)
            {
                var parentTestWrapper = new HitFittingTestWrapperViewModel(TestId.HitFitting, this, null);
                Tests.Add(parentTestWrapper);
                Tests.Add(new HitFittingTestWrapperViewModel(TestId.HitAuditoryMasking, this, parentTestWrapper));
            }
            SelectedTest = HitTestViewModel;
        }

        /// <summary>
        /// Runs its body once per instance and is called from Activate.
        /// </summary>
        private void Init()
        {
            if (m_hasBeenInited)
                return;

            m_hasBeenInited = true;


        }
        #endregion

        #region Properties
        /// <summary>
        /// Forwards the Aud test's DataSet, so it is usable only after CreateTests has run.
        /// </summary>
        public IDataSet AudDataSet
        {
            get { return m_audTestViewModel.DataSet; }
        }
        #endregion

        #region Event Handlers

        private void OnAudDataSetPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DataSet")
                OnPropertyChanged("AudDataSet");
        }

        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CurrentAccessLevel")
            {
                OnPropertyChanged("CanCalibrate");
                OnPropertyChanged("CanLoadCalibration");
            }

        }



        /// <summary>
        /// Access rights, or Ctrl+Shift+Tab held together with C at the moment of evaluation, allow
        /// calibration; the result then also requires the core to report CanStart. For example,
        /// with no rights and no keys held the result is false whatever the core state, and with no
        /// core it is false too.
        /// </summary>
        public bool CanCalibrate
        {
            get
            {
                if (AccessManager.CurrentAccessLevel.CanCalibrate() || (KeyboardHelper.IsCtrlShiftTabDown && KeyboardHelper.IsKeyDown(Key.C)))
                    return RemHitCore?.CanStart ?? false;

                return false;
            }
        }

        /// <summary>
        /// Has no keyboard override: only the access level allows it, and the core must still
        /// report CanStart.
        /// </summary>
        public bool CanLoadCalibration
        {
            get
            {
                if (AccessManager.CurrentAccessLevel.CanLoadCalibration())
                    return RemHitCore?.CanStart ?? false;

                return false;
            }
        }

        /// <summary>
        /// The selected test is deactivated while the modal dialog is open and reactivated after it
        /// closes.
        /// </summary>
        private void ShowHitBoxVerification()
        {
            SelectedTest?.Deactivate(true);
            SuiteProps.ShowDialog(new HitBoxVerificationViewModel(HitControl));
            SelectedTest?.Activate(false);
        }

        private void ShowToneSweepCalibration()
        {
            SelectedTest?.Deactivate(true);
            SuiteProps.ShowDialog(new ToneSweepCalibrationViewModel(HitControl));
            SelectedTest?.Activate(false);
        }


        /// <summary>
        /// Holding Ctrl+R switches to reference-response calibration, which uses HitCore through
        /// IRemHitCore; otherwise coupler-response calibration runs. Both routes then save to
        /// EPROM.
        /// </summary>
        private void ShowCouplerCalibration()
        {
            SelectedTest?.Deactivate(true);
            try
            {
                if (KeyboardHelper.IsCtrlDown && KeyboardHelper.IsKeyDown(Key.R))
                    SuiteProps.Dialog.ShowDialog(new ReferenceResponseCalibrationViewModel((IRemHitCore)HitCore, Earside.Ignore));
                else
                    SuiteProps.Dialog.ShowDialog(new CouplerResponseCalibrationViewModel(HitCore, HitCore.HitCalibration));
                new SaveHitCalibrationDialog(m_hitControl, m_moduleController.DialogHelper).SaveToEprom();

            }
            catch (Exception ex)
            {
                // If a dialog or the save throws, the message is shown and the test is still
                // reactivated below. A failure in a dialog skips the save.
                SuiteProps.MessageBox(ex.Message, MessageBoxButton.OK, null);
            }

            SelectedTest?.Activate(false);
        }

        /// <summary>
        /// The full calibration dialog, followed by a save, opens only when CanCalibrate is true
        /// and Ctrl and Shift are both up or both down. For example, holding only Ctrl gives true
        /// != false, so the entry dialog opens instead, without deactivating the test and without
        /// saving.
        /// </summary>
        public void ShowMicCorrections()
        {
            if (CanCalibrate && KeyboardHelper.IsCtrlDown == KeyboardHelper.IsShiftDown)
            {
                SelectedTest?.Deactivate(true);
                SuiteProps.Dialog.ShowDialog(new HitMicCalibrationViewModel(HitCore, HitCore.HitCalibration));
                new SaveHitCalibrationDialog(m_hitControl, m_moduleController.DialogHelper).SaveToEprom();
                SelectedTest?.Activate(true);
                return;
            }

            SuiteProps.Dialog.ShowDialog(new HitMicCalibrationEntryViewModel(HitCore.HitCalibration));


        }


        #endregion

        #region Core
        public HitControl HitControl
        {
            get { return m_hitControl; }
        }

        /// <summary>
        /// This property and RemHitCore return the same HitCore object through two interfaces. The
        /// result is null only if HitControl or its core is null.
        /// </summary>
        public IHitCore HitCore
        {
            get { return HitControl?.HitCore; }
        }

        public IRemHitCore RemHitCore
        {
            get { return HitControl?.HitCore; }
        }

        #endregion


        #region Hardware
        /// <summary>
        /// Assigning the same reference does nothing. A new value is passed to HitControl,
        /// CreateTests runs, and the core handler is removed and then added again so the same core
        /// is never subscribed twice.
        /// </summary>
        public override IHardware Hardware
        {
            get
            {
                return m_hardware;
            }
            protected set
            {
                if (m_hardware == value)
                    return;
                m_hardware = value;
                m_hitControl.Hardware = m_hardware;
                CreateTests();
                m_hitControl.HitCore.PropertyChanged -= OnHitCorePropertyChanged;
                m_hitControl.HitCore.PropertyChanged += OnHitCorePropertyChanged;
                UpdateCommands();
                OnPropertyChanged("Hardware");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Uses the module controller's DialogHelper rather than SuiteProps.Dialog, then saves the
        /// calibration to EPROM.
        /// </summary>
        public void ShowSpeakerCalibration()
        {
            SelectedTest?.Deactivate(true);

            m_moduleController.DialogHelper.ShowDialog(new HitSpeakerCalibrationViewModel(m_hitControl.HitCore));
            new SaveHitCalibrationDialog(m_hitControl, m_moduleController.DialogHelper).SaveToEprom();

            SelectedTest?.Activate(true);
        }
        #endregion
        #region Measurement Settings
        private void OnMeasurementSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {

        }
        #endregion
        #region General HIT Settings

        /// <summary>
        /// The title is the localized short HIT module name followed by the standard in
        /// parentheses: for a standard S it reads "&lt;short name&gt; (S)".
        /// </summary>
        private void UpdateTitle()
        {
            m_moduleController.ModuleTitle = EnumLocalizationConverter.Convert(ModuleId.Hit, "short") + string.Format(" ({0})", GeneralHitSettings.Standard);
        }

        private void OnGeneralHitSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Standard")
                UpdateTitle();
        }

        #endregion

        public MeasurementSettings MeasurementSettings
        {
            get { return m_measurementSettings; }
        }

        public GeneralHitSettings GeneralHitSettings
        {
            get { return m_generalHitSettings; }
        }

        internal HitTestWrapperViewModel HitTestViewModel
        {
            get { return m_hitTestViewModel; }
        }

        /// <summary>
        /// Reads the slot of the module's current Earside through Earside.Index().
        /// </summary>
        public HearingAidInfo HearingAidInfo
        {
            get
            {
                return m_hearingAidInfo[Earside.Index()];
            }
        }

        public HearingAidManager HearingAidManager
        {
            get { return m_hearingAidManager; }
        }

        public HearingAidSettings SelectedHearingAid
        {
            get { return m_hearingAidViewModel.SelectedHearingAid; }
        }

        public HearingAidViewModel HearingAidViewModel
        {
            get { return m_hearingAidViewModel; }
        }

        public ICommand HearingAidSetupCommand { get; }

        /// <summary>
        /// The getter tolerates an empty slot. The setter ignores an unchanged value and writes
        /// into the current ear's HearingAidInfo, so each ear keeps its own serial.
        /// </summary>
        public string HearingAidSerial
        {
            get
            {
                return HearingAidInfo?.Serial;
            }
            set
            {
                if (value == HearingAidInfo.Serial)
                    return;
                HearingAidInfo.Serial = value;
                OnPropertyChanged("HearingAidSerial");
            }
        }

        /// <summary>
        /// A dual-side earside recurses once for Left and once for Right. A single side creates its
        /// slot on first use, then copies only the name and voltage, leaving any serial already
        /// stored in place.
        /// </summary>
        private void SetHearingAidInfo(Earside earside)
        {
            if (earside.IsLikeDualSide())
            {
                SetHearingAidInfo(Earside.Left);
                SetHearingAidInfo(Earside.Right);
                return;
            }

            int index = earside.Index();
            if (m_hearingAidInfo[index] == null) {
                m_hearingAidInfo[index] = new HearingAidInfo();
            }
            m_hearingAidInfo[index].Name = SelectedHearingAid.Name;
            m_hearingAidInfo[index].Voltage = SelectedHearingAid.Voltage;
        }


        /// <summary>
        /// Copies the circuit type and the HFA and AGC frequencies into HitControl's hearing aid
        /// when there is one, pushes the voltage to the battery simulator, and records the voltage
        /// in the current ear's info.
        /// </summary>
        private void UpdateHearingAid()
        {
            if (HitControl?.HearingAid != null)
            {
                HitControl.HearingAid.CircuitType = SelectedHearingAid.CircuitType;
                HitControl.HearingAid.HfaFrequencies = SelectedHearingAid.HfaFrequencies;
                HitControl.HearingAid.AgcFrequencies = SelectedHearingAid.AgcTestFrequencies;
            }

            UpdateVoltage();

            HearingAidInfo.Voltage = SelectedHearingAid.Voltage;

            OnPropertyChanged("SelectedHearingAid");
        }

        private void OnHearingAidSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {

        }

        private void OnHearingAidViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedHearingAid")
                OnPropertyChanged("SelectedHearingAid");
        }


        /// <summary>
        /// Only a change for the ear currently shown is applied. For example, with Earside Right, a
        /// LeftHearingAid change is ignored.
        /// </summary>
        private void OnHearingAidManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "LeftHearingAid":
                    if (Earside.Index() == Earside.Left.Index())
                        UpdateHearingAid();
                    break;
                case "RightHearingAid":
                    if (Earside.Index() == Earside.Right.Index())
                        UpdateHearingAid();
                    break;
            }
        }

        /// <summary>
        /// Sets the simulator voltage only while the module is active. The simulator itself may be
        /// null.
        /// </summary>
        private void UpdateVoltage()
        {
            if (!IsActive)
                return;

            if (SelectedHearingAid != null)
                HitCore.BatterySimulator?.SetVoltage(SelectedHearingAid.Voltage);
        }

        #region Module Override

        /// <summary>
        /// Hardware is assigned first so the tests and the core subscription exist before Init and
        /// HitControl.Activate. UpdateVoltage comes last, after base.Activate, because it does
        /// nothing unless IsActive is true.
        /// </summary>
        public override void Activate()
        {
            Hardware = m_moduleController.GetHardware(ModuleId.Hit);
            UpdateTitle();
            EarsideController.MakeDefaultEarside();
            Init();
            HitControl.Activate();
            base.Activate();
            UpdateVoltage();
        }

        /// <summary>
        /// Reverses the activation order: the base first, then HitControl.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            HitControl.Deactivate();
        }

        public override Earside Earside
        {
            get
            {
                return base.Earside;
            }
            // An unchanged value is ignored. Otherwise the voltage is updated for the new side
            // before the ear-specific properties are re-raised.
            set
            {
                if (Earside == value)
                    return;

                base.Earside = value;
                UpdateVoltage();
                OnPropertyChanged("HearingAidSerial");
                OnPropertyChanged("HearingAidSettings");
                OnPropertyChanged("Earside");
            }
        }



        public override ISession[] Session
        {
            get { return base.Session; }
        }

        public TargetCalculatorManager TargetCalculatorManager { get; }

        #endregion

        #region Implementation of IRemViewModel
        public FittingSettings FittingSettings
        {
            get { return TargetCalculatorManager.FittingSettings; }
        }

        public HitSettings HitSettings
        {
            get { return m_hitSettings; }
        }

        /// <summary>
        /// Fetched from RemSettings on first access, then cached in the field.
        /// </summary>
        public GeneralRemSettings GeneralRemSettings
        {
            get
            {
                return m_generalRemSettings ?? (m_generalRemSettings = m_moduleController.SettingsManager.GetSetting<RemSettings>().GeneralRemSettings);
            }
        }

        /// <summary>
        /// Null until CreateTests has created the HIT wrapper.
        /// </summary>
        public ISignalsViewModel SignalsViewModel
        {
            get { return m_hitTestViewModel?.HitSignalsViewModel; }
        }

        public IPlaylistManager PlaylistManager { get; }

        /// <summary>
        /// While a setup is showing, every command goes straight to the base. ToggleChannel maps
        /// Left to Right and any other side to Left; for example, Both becomes Left. The first two
        /// cases return true without calling the base, whereas Sampling selects the sampling test
        /// and then still falls through to base.CommandExecuter.
        /// </summary>
        protected override bool CommandExecuter(Commands command)
        {

            if (!IsShowingSetup)
                switch (command)
                {
                    case Commands.EnableDisableReferenceTarget:
                        HitSettings.GeneralHitSettings.ShowReferenceCurve = !HitSettings.GeneralHitSettings.ShowReferenceCurve;
                        return true;
                    case Commands.ToggleChannel:
                        Earside = Earside == Earside.Left ? Earside.Right : Earside.Left;
                        return true;
                    case Commands.Sampling:
                        if (m_samplingTestViewModel == null)
                            m_samplingTestViewModel = new SamplingTestViewModel(this);
                        SelectedTest = m_samplingTestViewModel;
                        break;
                }

            return base.CommandExecuter(command);
        }

        /// <summary>
        /// For the HIT wrapper, help comes from its own inner selected test, giving null if that
        /// test has none.
        /// </summary>
        protected override string HelpFile
        {
            get
            {
                if (IsShowingSetup)
                    return SelectedSetup.HelpFile;

                if (SelectedTest is HitTestWrapperViewModel vm)
                    return vm.SelectedTest?.HelpFile;

                return SelectedTest?.HelpFile;
            }
        }

        protected override ISetup GenerateGeneralSetup()
        {
            // Receives the same ShownTestSettings that the constructor filled with defaults when
            // the list was empty.
            return new HitGeneralSetupViewModel(ShownTestSettings, this);
        }
        #endregion
    }
}
