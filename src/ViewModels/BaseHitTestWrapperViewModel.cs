/*
 * Wraps one or more HIT test view models, keeps one of them selected and routes start, stop,
 * level, signal and earside actions to it, relaying its changes back to the view. Setup is lazy:
 * the first Activate runs Construct, which creates the commands and event subscriptions, then
 * activates the selected test and subscribes to it and to the precalibrator. Level and Frequency
 * are copies taken from the selected test, while earside and the HIT core come from the shared
 * module view model. A start checks CanStart, handles the precalibration dialog and level locking,
 * then delegates to the test, whose IsRunning changes refresh the commands and release the level
 * lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cores.Hit;
using Common.Config;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.BaseTest;
using Modules.HitModule.ViewModels.Common;
using static Common.Localization.Properties.Resources;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels
{
    /// <summary>
    /// Base view model for HIT tests in general.
    /// Encapsulates test control. Implements INotifyPropertyChanged.
    /// </summary>
    internal class BaseHitTestWrapperViewModel : BaseTestViewModel, IHitTestViewModel
    {
        // ==============================================================
        #region Constructors, destructor and initializer

        protected readonly HitModuleViewModel m_hitModuleViewModel;
        /// <summary>
        /// Never null after construction, because a null argument is replaced by an empty list that
        /// derived classes may add to.
        /// </summary>
        protected readonly IList<BaseHitTestViewModel> m_tests;
        /// <summary>
        /// Change through SelectedTest so that activation and event subscriptions follow the
        /// selection.
        /// </summary>
        protected BaseHitTestViewModel m_selectedTest;
        protected readonly HitSettings m_hitSettings;
        protected readonly HitSignalSettings m_hitSignalSettings;
        protected HitSignalsViewModel m_hitSignalsViewModel;

        /// <summary>
        /// The base receives a localized short name only when testId is TestId.Hit; every other
        /// test id passes null.
        /// </summary>
        public BaseHitTestWrapperViewModel(TestId testId, HitModuleViewModel hitModuleViewModel,
            IList<BaseHitTestViewModel> tests = null)
            : base(
                  hitModuleViewModel.ModuleController, testId,
                  testId == TestId.Hit
                      ? EnumLocalizationConverter.Convert(ModuleId.Hit, "short")
                      : null)
        {
            m_hitModuleViewModel = hitModuleViewModel;
            // Reads through the public HitModuleViewModel property, which returns
            // m_hitModuleViewModel, so this must come after the assignment above.
            m_hitSettings = HitModuleViewModel.ModuleController.SettingsManager.GetSetting<HitSettings>();
            m_hitSignalSettings = m_hitSettings.HitSignalSettings;
            m_tests = tests ?? new List<BaseHitTestViewModel>();
        }

        /// <summary>
        /// For intended use with FittingProtocol and TopScore tests.
        /// </summary>
        public BaseHitTestWrapperViewModel(HitModuleViewModel hitModuleViewModel,
            IList<BaseHitTestViewModel> tests = null)
            : this(TestId.Hit, hitModuleViewModel, tests)
        {
        }

        /// <summary>
        /// Convenience overload that wraps a single test in a new one-item list.
        /// </summary>
        public BaseHitTestWrapperViewModel(
            TestId testId, HitModuleViewModel hitModuleViewModel, BaseHitTestViewModel test)
            : this(testId, hitModuleViewModel, new List<BaseHitTestViewModel> { test })
        {
        }

        /// <summary>
        /// Range used both to enable the level buttons and to clamp StepLevel.
        /// </summary>
        protected const int c_minLevel = 0;     // dB HL.
        protected const int c_maxLevel = 90;    // dB HL.

        /// <summary>
        /// Set on the first Construct call so that the commands and subscriptions are created only
        /// once.
        /// </summary>
        private bool m_constructed;

        /// <summary>
        /// Runs from Activate rather than from a constructor, so the commands are null until the
        /// first activation and UpdateCommands depends on that activation having happened.
        /// </summary>
        private void Construct()
        {
            if (m_constructed) return;
            m_constructed = true;

            // Fills an empty signal list in the shared settings object with tone and noise, so the
            // signals view model always has choices.
            if (m_hitSignalSettings.Signals.Count <= 0)
            {
                m_hitSignalSettings.Signals.Add(SignalType.Tone);
                m_hitSignalSettings.Signals.Add(SignalType.Noise);
            }
            // Going through the HitSignalType setter creates the signals view model on demand, and
            // if the default differs from its current type, it stops the test first.
            HitSignalType = m_hitSignalSettings.DefaultSignal;
            m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;
            SwitchEarsideCommand = new ManualCommand(ToggleEarside);
            // The same Start method backs both commands: true requests an automatic play and stop
            // sequence, false plays until stopped.
            StartCommand = new ManualCommand(() => Start(true), () => CanStart(true));
            StartMscCommand = new ManualCommand(() => Start(false), () => CanStart(false));
            // Stop is enabled only while a selected test is running, and is disabled when no test
            // is selected.
            StopCommand = new ManualCommand(Stop, () => SelectedTest?.IsRunning ?? false);
            StartPrecalibrationCommand = new ManualCommand(StartPrecalibration, () => CanStartPrecalibration);
            // Each button turns off at its end of the range; for example, at Level 90 Up is
            // disabled and Down stays enabled.
            LevelUpCommand = new ManualCommand(() => StepLevel(1), () => Level < c_maxLevel);
            LevelDownCommand = new ManualCommand(() => StepLevel(-1), () => Level > c_minLevel);

            // The setter copies Frequency and Level from the first test and refreshes the commands
            // that were created above.
            SelectedTest = m_tests?.FirstOrDefault();

            // Keeps CanClearData in step with the database's HasData flag.
            DatabaseManager.DatabaseManagerPropertyChanged += OnDataPropertyChanged;
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region View models, models and resources

        protected IHardware Hardware => m_hitModuleViewModel?.Hardware;

        protected HitControl HitControl => m_hitModuleViewModel.HitControl;

        /// <summary>
        /// Create the signals view model for this view model (can be overridden).
        /// </summary>
        protected virtual HitSignalsViewModel CreateSignalsViewModel()
        {
            // Default signals view model built from the HIT signal settings, with a command that
            // opens the setup for those settings.
            return new HitSignalsViewModel(TestId.Hit, m_hitSettings.HitSignalSettings,
                new Command(() => m_hitModuleViewModel.ShowSetup(HitSignalSettings)));
        }

        /// <summary>
        /// Gets view model for manipulating signal types. (Tone, noise, speech.) 
        /// </summary>
        public virtual HitSignalsViewModel HitSignalsViewModel
        {
            // Creates the view model on first access and attaches the handler only then, so each
            // instance is subscribed once.
            get
            {
                if (m_hitSignalsViewModel == null)
                {
                    m_hitSignalsViewModel = CreateSignalsViewModel();
                    m_hitSignalsViewModel.PropertyChanged += OnSignalViewModelPropertyChanged;
                }
                return m_hitSignalsViewModel;
            }
        }

        /// <summary>
        /// Triggered when signal type has been changed.
        /// Signal and curve view model will be updated.
        /// </summary>
        private void OnSignalViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of signal type matters: the running test is stopped and listeners of
            // HitSignalType are told to re-read it.
            switch (args.PropertyName)
            {
                case nameof(HitSignalsViewModel.SignalType):
                    Stop();
                    OnPropertyChanged(nameof(HitSignalType));
                    break;
            }
        }

        /// <summary>
        /// Activates the session.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            // Construct must run before anything below uses the commands or the signals view
            // model.
            Construct();
            base.Activate(loadDefaults);

            // Ensure the test module has prepared the hit core.
            if (m_hitCore == null) m_hitCore = m_hitModuleViewModel.HitCore;

            // Assign test signal to the signal view model.
            HitSignalsViewModel.TestSignal = (m_hitCore as IRemHitCore)?.TestSignal;

            // Ensure that the selected test is activated.
            if (m_selectedTest == null)
                SelectedTest = m_tests.First();
            else
                m_selectedTest.Activate(loadDefaults);

            // Subscribe to certain events while the session is activated.
            SubscribeEvents(true);
        }

        /// <summary>
        /// Deactivates the session.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            // Deactivates the selected test first, then switches precalibration off before the
            // base deactivation.
            m_selectedTest?.Deactivate(resetTest);
            UsePrecalibration = false;
            base.Deactivate(resetTest);
        }

        /// <summary>
        /// The rules depend on the mode. A simulated device or a missing or unready test always
        /// blocks. In auto-stop mode, a running test can be restarted only if it was not already
        /// started in auto-stop mode; for example, running with m_autoStop false still allows a
        /// start. In manual mode, the test must be idle.
        /// </summary>
        protected virtual bool CanStart(bool autoStop)
        {
            if (Hardware?.Device.IsSimulated ?? false) return false;
            if (m_selectedTest == null) return false;
            if (!m_selectedTest.CanStart) return false;
            if (autoStop)
            {
                if (m_selectedTest.IsRunning && m_autoStop) return false;
            }
            else
            {
                if (m_selectedTest.IsRunning) return false;
            }
            return true;
        }

        /// <summary>
        /// The getter returns false when there is no precalibrator, and the setter still raises the
        /// change notification in that case.
        /// </summary>
        public bool UsePrecalibration
        {
            get
            {
                return Precalibrator?.IsActive ?? false;
            }
            set
            {
                if (Precalibrator != null)
                    Precalibrator.IsActive = value;
                OnPropertyChanged(nameof(UsePrecalibration));
            }
        }

        /// <summary>
        /// The comparison with false also yields false when no test is selected, so precalibration
        /// then stays disabled.
        /// </summary>
        protected bool CanStartPrecalibration => Precalibrator != null && !(Hardware?.Device.IsSimulated ?? false) && m_selectedTest?.IsRunning == false;

        /// <summary>
        /// Recalibrate is forced on only for this one Start call, which makes Start show the dialog
        /// and clear the old calibration, and it is reset afterwards whether or not the start
        /// succeeded.
        /// </summary>
        protected void StartPrecalibration()
        {
            Precalibrator.IsActive = true;
            Precalibrator.Recalibrate = true;
            Start(true);
            Precalibrator.Recalibrate = false;
        }

        public override IEarsideController EarsideController => m_hitModuleViewModel.EarsideController;

        /// <summary>
        /// While this property is true, changing headphone signal type is allowed.
        /// </summary>
        public bool IsSignalEnabled
        {
            // All three conditions must hold; for example, a stored true still reads false while a
            // batch runs or while the test fixes its signal.
            get { return m_isSignalEnabled && !IsBatchRunning && !(m_selectedTest?.IsSignalFixed ?? false); }
            set { SetProperty(value, ref m_isSignalEnabled); }
        }

        /// <summary>
        /// While this property is true, changing headphone signal level is allowed.
        /// </summary>
        public bool IsLevelEnabled
        {
            // The combination works like IsSignalEnabled, but uses the test's IsLevelFixed flag.
            get { return m_isLevelEnabled && !IsBatchRunning && !(m_selectedTest?.IsLevelFixed ?? false); }
            set { SetProperty(value, ref m_isLevelEnabled); }
        }

        public bool IsPrecalibrationSupported => m_selectedTest != null && m_selectedTest.IsPrecalibrationSupported;

        /// <summary>
        /// Start the currently selected test.
        /// </summary>
        /// <param name="autoStop">Do an automatic play/stop sequence.</param>
        /// <returns>True if going to play, false if unable to start or if playing the test is not intended.</returns>
        protected bool Start(bool autoStop)
        {
            // Returns false without side effects when the current mode does not allow a start.
            if (!CanStart(autoStop))
                return false;

            // The user is asked to confirm before calibrating, either because recalibration is
            // requested or because there is no calibration yet. Cancelling aborts the start, and
            // OK discards the old calibration.
            if (Precalibrator != null && Precalibrator.IsActive)
            {
                // Show dialog for precalibration.
                if (Precalibrator.Recalibrate || !Precalibrator.IsCalibrated)
                {
                    if (SuiteProps.MessageBox(Resources.HitTestViewModel_StartPrecalibration_Make_sure_the_hearing_aid_is_turned_off, Resources.HitTestViewModel_StartPrecalibration_Precalibration, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        return false;
                    // Remove the existing precalibration.
                    Precalibrator.ClearCalibration();
                }
            }

            // An already calibrated, active precalibration locks the level; an active
            // precalibration that is still calibrating leaves the level as it is; an inactive one
            // unlocks it.
            if (Precalibrator?.IsActive == true)
            {
                // If the precal is already done, disable the level buttons during precal.
                if (!Precalibrator.Recalibrate && Precalibrator.IsCalibrated)
                    IsLevelEnabled = false;
            }
            else
                IsLevelEnabled = true;

            // Update auto-stop property.
            m_autoStop = autoStop;

            // m_autoStop is stored before delegating so that later CanStart calls see the mode the
            // test was started in.
            return m_selectedTest.Start(autoStop);
        }

        /// <summary>
        /// Stop the currently selected test.
        /// </summary>
        public void Stop()
        {
            // The batch flag is cleared even when there is no selected test to stop.
            IsBatchRunning = false;
            m_selectedTest?.Stop();
        }

        protected bool m_isBatchRunning;

        public bool IsBatchRunning
        {
            get { return m_isBatchRunning; }
            set { SetProperty(value, ref m_isBatchRunning); }
        }

        /// <summary>
        /// Runs from the precalibrator's property event as a fire-and-forget async method: it stops
        /// the test, yields so the UI can redraw, and then shows the level-found message.
        /// </summary>
        private async void PrecalibrationCalibrated()
        {
            Stop();

            // Let the UI refresh itself.
            await Task.Yield();

            SuiteProps.MessageBox(Openfit_Level_found__turn_on_the_hearing_aid, Level_found, MessageBoxButton.OK);
        }

        private void OnPrecalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only a change to a calibrated state triggers the stop and message, not a change
                // back to uncalibrated.
                case nameof(Precalibrator.IsCalibrated):
                    if (Precalibrator.IsCalibrated)
                        PrecalibrationCalibrated();
                    break;
            }
        }

        /// <summary>
        /// Re-read from the current core on each access; it is null when the core does not
        /// implement IRemHitCore.
        /// </summary>
        private IPrecalibrationControl Precalibrator => (m_hitCore as IRemHitCore)?.OpenFitControl;

        /// <summary>
        /// Handler for the level regulator's NewRms event, attached and detached when the module's
        /// core changes.
        /// </summary>
        private void OnNewRefRmsAvailable(double d)
        {
            RefMicRms = d;
        }

        /// <summary>
        /// Relays module-level changes that this wrapper shows or depends on.
        /// </summary>
        private void OnHitModuleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(m_hitModuleViewModel.Earside):
                    OnPropertyChanged(nameof(Earside));
                    UpdateCommands();
                    break;

                // The handler moves from the old core to the new one, so RMS updates never come
                // from two cores at once.
                case nameof(m_hitModuleViewModel.HitCore):
                    if (m_hitCore is IRemHitCore oldHitCore)
                        oldHitCore.LevelRegulator.NewRms -= OnNewRefRmsAvailable;
                    m_hitCore = m_hitModuleViewModel.HitCore;
                    if (m_hitCore is IRemHitCore remHitCore)
                        remHitCore.LevelRegulator.NewRms += OnNewRefRmsAvailable;
                    break;
            }
        }

        /// <summary>
        /// Earside is stored in the module view model, so every wrapper that shares that module
        /// sees the same side.
        /// </summary>
        public override Earside Earside
        {
            get
            {
                return m_hitModuleViewModel.Earside;
            }
            set
            {
                m_hitModuleViewModel.Earside = value;
            }
        }

        /// <summary>
        /// Any value other than Left becomes Left, and Left becomes Right.
        /// </summary>
        private void ToggleEarside()
        {
            Earside = (Earside == Earside.Left ? Earside.Right : Earside.Left);
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region Properties

        public HitModuleViewModel HitModuleViewModel => m_hitModuleViewModel;

        /// <summary>
        /// The setter stops, deactivates and unsubscribes the old test, then activates and
        /// subscribes the new one when the wrapper is active, copies its parameters and refreshes
        /// dependent properties and commands.
        /// </summary>
        public BaseHitTestViewModel SelectedTest
        {
            get
            {
                return m_selectedTest;
            }
            set
            {
                // Reassigning the same test does nothing, so no extra stop or activation happens.
                if (value == m_selectedTest) return;

                // Remove subscriptions of the previous test.
                if (m_selectedTest != null)
                {
                    // SubscribeEvents(false) works on m_selectedTest, so it has to run before the
                    // field is replaced below.
                    m_selectedTest.Stop();
                    m_selectedTest.Deactivate(true);
                    SubscribeEvents(false);
                }

                m_selectedTest = value;

                // The new test is activated without loading defaults and is subscribed only while
                // the wrapper itself is active.
                if (m_selectedTest != null && IsActive)
                {
                    m_selectedTest?.Activate(false);
                    SubscribeEvents(true);
                }

                if (m_selectedTest != null)
                {
                    // Make a copy of certain test parameters.
                    PresetTestParameters();
                }

                // These properties read from the selected test, so they are announced after every
                // change of selection.
                OnPropertyChanged(nameof(IsLevelEnabled));
                OnPropertyChanged(nameof(IsSignalEnabled));
                OnPropertyChanged(nameof(IsPrecalibrationSupported));

                // Needs the commands that Construct creates.
                UpdateCommands();

                OnPropertyChanged(nameof(SelectedTest));
            }
        }

        /// <summary>
        /// Make a copy of certain test parameters in selected test.
        /// </summary>
        protected virtual void PresetTestParameters()
        {
            // Copies the values once; later changes to the test's values are not carried over
            // here.
            Frequency = m_selectedTest.Frequency;
            Level = m_selectedTest.Level;
        }

        /// <summary>
        /// Requires a non-null m_selectedTest, which is dereferenced in both branches.
        /// </summary>
        protected virtual void SubscribeEvents(bool subscribe)
        {
            if (subscribe)
            {
                // Removing the handlers before adding them keeps a repeated call from attaching
                // them twice.
                SubscribeEvents(false);
                m_selectedTest.PropertyChanged += OnTestPropertyChanged;
                if (Precalibrator != null)
                    Precalibrator.PropertyChanged += OnPrecalibratorPropertyChanged;
            }
            else
            {
                m_selectedTest.PropertyChanged -= OnTestPropertyChanged;
                if (Precalibrator != null)
                    Precalibrator.PropertyChanged -= OnPrecalibratorPropertyChanged;
            }
        }

        /// <summary>
        /// Makes every command re-check whether it can execute.
        /// </summary>
        protected virtual void UpdateCommands()
        {
            StartCommand.Update();
            StartMscCommand.Update();
            StopCommand.Update();
            StartPrecalibrationCommand.Update();
            LevelUpCommand.Update();
            LevelDownCommand.Update();
        }

        /// <summary>
        /// Called when IsRunning property was changed.
        /// </summary>
        protected virtual void OnIsRunningChanged(bool isRunning)
        {

        }

        /// <summary>
        /// Reacts to the selected test's property changes that affect the commands.
        /// </summary>
        private void OnTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(BaseHitTestViewModel.IsRunning):
                    UpdateCommands();
                    // Once the test stops, the auto-stop mode is cleared and the precalibration
                    // level lock is released.
                    if (!m_selectedTest.IsRunning)
                    {
                        m_autoStop = false;
                        IsLevelEnabled = true;
                    }

                    OnIsRunningChanged(m_selectedTest.IsRunning);

                    break;

                // A change of auto-stop on the test alters whether the commands are enabled.
                case nameof(IRemTestViewModel.IsAutoStop):
                    UpdateCommands();
                    break;
            }
        }

        /// <summary>
        /// Tests associated with this test.
        /// Intended for both top score test and fitting test.
        /// </summary>
        public IList<BaseHitTestViewModel> Tests => m_tests;

        public HitSettings HitSettings => m_hitSettings;

        public HitSignalSettings HitSignalSettings => m_hitSignalSettings;

        /// <summary>
        /// Delegates to the signals view model; a real change stops the test first, and the change
        /// event then stops it again and raises HitSignalType.
        /// </summary>
        public HitSignalType HitSignalType
        {
            get
            {
                return HitSignalsViewModel.SignalType;
            }
            set
            {
                if (value != HitSignalsViewModel.SignalType)
                {
                    Stop();
                    HitSignalsViewModel.SignalType = value;
                }
            }
        }

        /// <summary>
        /// Default level in dB HL, replaced with the test's level when a test is selected.
        /// </summary>
        protected int m_level = 70;

        public int Level
        {
            get
            {
                return m_level;
            }
            set
            {
                SetProperty(value, ref m_level);
            }
        }

        /// <summary>
        /// Default frequency, replaced with the test's frequency when a test is selected.
        /// </summary>
        protected int m_frequency = 1000;

        public int Frequency
        {
            get
            {
                return m_frequency;
            }
            set
            {
                SetProperty(value, ref m_frequency);
            }
        }

        /// <summary>
        /// Only the sign of dir is used, and the step size is chosen by the Ctrl key. For example,
        /// 88 plus 5 gives 93, which is clamped to 90; with Ctrl held, 88 becomes 89.
        /// </summary>
        private void StepLevel(int dir)
        {
            int step = Math.Sign(dir) * (KeyboardHelper.IsCtrlDown ? 1 : 5);
            int newLevel = Level + step;
            if (newLevel > c_maxLevel)
                newLevel = c_maxLevel;
            else if (newLevel < c_minLevel)
                newLevel = c_minLevel;
            Level = newLevel;
            // Re-checks the Up and Down buttons against the new level.
            UpdateCommands();
        }

        /// <summary>
        /// Reference microphone RMS, set only from the level regulator's NewRms event.
        /// </summary>
        public double RefMicRms
        {
            get { return m_refMicRms; }
            private set
            {
                SetProperty(value, ref m_refMicRms);
            }
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region Private data

        protected IHitCore m_hitCore;
        /// <summary>
        /// True while the current run was started in auto-stop mode; it is cleared when the test
        /// stops.
        /// </summary>
        protected bool m_autoStop;
        protected double m_refMicRms;
        protected bool m_isLevelEnabled = true;
        protected bool m_isSignalEnabled = true;

        #endregion
        // --------------------------------------------------------------

        // ==============================================================  
        #region IModuleViewModel implementation

        /// <summary>
        /// Returns true if any of the sub tests has data.
        /// </summary>
        public override bool CanClearData => m_tests.Any(t => t.CanClearData);

        /// <summary>
        /// Clears the data of each test in turn.
        /// </summary>
        public override void ClearData()
        {
            foreach (var test in m_tests)
            {
                test.ClearData();
            }
        }

        /// <summary>
        /// Only HasData changes are relayed, as a change of CanClearData.
        /// </summary>
        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DatabaseManager.HasData))
                OnPropertyChanged(nameof(CanClearData));
        }

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region ViewModelBase implementation

        public IKeyboardOverrider KeyboardOverrider => ModuleController.KeyboardOverrider;

        #endregion
        // --------------------------------------------------------------

        // ==============================================================
        #region Commands

        /// <summary>
        /// Command to switch between left and right ears.
        /// </summary>
        public System.Windows.Input.ICommand SwitchEarsideCommand { get; set; }

        public ManualCommand StartPrecalibrationCommand { get; set; }
        public ManualCommand LevelUpCommand { get; set; }
        public ManualCommand LevelDownCommand { get; set; }
        public ManualCommand StartCommand { get; private set; }
        public ManualCommand StartMscCommand { get; private set; }
        public ManualCommand StopCommand { get; set; }

        /// <summary>
        /// Maps keyboard and hardware commands to actions, passing everything else to the base
        /// class.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.LabReset:
                    // LabReset raises the level and LabSpace lowers it; StepLevel uses only the
                    // sign of the value passed.
                    StepLevel(KeyboardHelper.IsCtrlDown ? 1 : 5);
                    return true;

                case Commands.LabSpace:
                    StepLevel(KeyboardHelper.IsCtrlDown ? -1 : -5);
                    return true;

                // Goes through the command object, so CanStart(true) is checked before the start.
                case Commands.TestKeyDown:
                    StartCommand.Execute(null);
                    return true;

                // On key release, a test that is not already running is started in manual mode.
                case Commands.TestKeyUp:
                    if (!SelectedTest.IsRunning)
                        StartMscCommand.Execute(null);
                    return true;

                // Muting stops the test through StopCommand, which is enabled only while the test
                // is running.
                case Commands.MuteTone:
                    StopCommand.Execute(null);
                    return true;

                // Toggles the curve type of the selected test, if there is one.
                case Commands.ToggleShowMedianCurves:
                    m_selectedTest?.ToggleCurveType();
                    return true;
            }

            // Commands not handled here go to the base implementation.
            return base.CommandExecuter(command);
        }

        /// <summary>
        /// Returns a new HitTestSetupViewModel object.
        /// </summary>
        protected override ISetup GenerateSetup()
        {
            // The setup view model gets the module view model, the HIT test settings and this
            // wrapper's test id.
            return new HitTestSetupViewModel(m_hitModuleViewModel, m_hitSettings.HitTestSettings, TestId);
        }

        #endregion
    }
}
