// Stand-in for the REM module's shared view models: the module contract, the fitting side panel and the sampling test.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Hit.Fitting;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Targets;
using Common.TargetCalculator;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.ViewModels.RemCommon;
using Seldavex.MvvmTools.Commands;

namespace Modules.RemModule.ViewModels
{
    /// <summary>A module view model offering REM measurements (the HIT module is one).</summary>
    public interface IRemViewModel
    {
        IModuleController ModuleController { get; }

        IRemHitCore RemHitCore { get; }

        HitSettings HitSettings { get; }
    }
}

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Side panel of a fitting test: the prescription (kept in FittingSettings; notifies "FittingPrescription" when it
    /// changes) and the test's target levels (add a level, remove one) unless the test's level is fixed.
    /// </summary>
    public class FittingSidePanelViewModel : BaseSidePanel
    {
        private readonly ITargetLevelControl m_targetLevelControl;
        private int m_newLevel = 90;

        public FittingSidePanelViewModel(IRemViewModel remViewModel, TargetCalculatorManager targetCalculatorManager,
                                         ITargetLevelControl targetLevelControl, TestId testId)
            : base(new HearingAid2(), CreateView(), false)
        {
            FittingSettings = targetCalculatorManager.FittingSettings;
            FittingSettings.PropertyChanged += OnFittingSettingsPropertyChanged;
            m_targetLevelControl = targetLevelControl;
            AddLevelCommand = new ManualCommand(
                () => TargetLevels.Add(new TargetLevel(NewLevel)),
                () => !m_targetLevelControl.IsLevelFixed && TargetLevels.All(l => l.Level != NewLevel));
            RemoveLevelCommand = new GenericManualCommand<TargetLevel>(
                level => TargetLevels.Remove(level),
                level => level != null && !m_targetLevelControl.IsLevelFixed && TargetLevels.Count > 1);
            TargetLevels.CollectionChanged += (s, e) => UpdateCommands();
            View.DataContext = this;
        }

        public FittingSettings FittingSettings { get; }

        public FittingPrescription FittingPrescriptionType
        {
            get { return FittingSettings.Prescription; }
            set { FittingSettings.Prescription = value; }
        }

        public Array Prescriptions => Enum.GetValues(typeof(FittingPrescription));

        public Seldavex.MvvmTools.Collections.Interfaces.IObservableCollection<TargetLevel> TargetLevels => m_targetLevelControl.TargetLevels;

        /// <summary>Input level (dB SPL) that AddLevelCommand adds.</summary>
        public int NewLevel
        {
            get { return m_newLevel; }
            set
            {
                if (SetProperty(value, ref m_newLevel))
                {
                    UpdateCommands();
                }
            }
        }

        public ManualCommand AddLevelCommand { get; }

        public GenericManualCommand<TargetLevel> RemoveLevelCommand { get; }

        private void UpdateCommands()
        {
            AddLevelCommand.Update();
            RemoveLevelCommand.Update();
        }

        private void OnFittingSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FittingSettings.Prescription))
            {
                OnPropertyChanged(nameof(FittingPrescriptionType));
                OnPropertyChanged("FittingPrescription");
            }
        }

        private static FrameworkElement CreateView()
        {
            var levels = PlainViews.Bound(new ListBox { DisplayMemberPath = nameof(TargetLevel.Level), Height = 100 },
                ItemsControl.ItemsSourceProperty, nameof(TargetLevels));
            var remove = PlainViews.Button("Remove level", nameof(RemoveLevelCommand));
            remove.SetBinding(ButtonBase.CommandParameterProperty, new Binding(nameof(ListBox.SelectedItem)) { Source = levels });
            return PlainViews.Panel(Orientation.Vertical,
                new TextBlock { Text = "Prescription" },
                PlainViews.Bound(PlainViews.Bound(new ComboBox(), ItemsControl.ItemsSourceProperty, nameof(Prescriptions)),
                    Selector.SelectedItemProperty, nameof(FittingPrescriptionType)),
                new TextBlock { Text = "Target levels (dB SPL)" },
                levels,
                PlainViews.Panel(Orientation.Horizontal,
                    PlainViews.Bound(new TextBox { Width = 50 }, TextBox.TextProperty,
                        new Binding(nameof(NewLevel)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }),
                    PlainViews.Button("Add level", nameof(AddLevelCommand))),
                remove);
        }
    }
}

namespace Modules.RemModule.ViewModels.Sampling
{
    /// <summary>
    /// Samples the sound in the box: Start plays the calibration signal at Level through the core and lists the
    /// levels its microphones measure until the run stops.
    /// </summary>
    public class SamplingTestViewModel : BaseTestViewModel
    {
        private readonly IRemViewModel m_remViewModel;
        private ProbePoint[] m_samples;
        private int m_level = 65;

        public SamplingTestViewModel(IRemViewModel remViewModel)
            : base(remViewModel.ModuleController, TestId.Sampling, "Sampling")
        {
            m_remViewModel = remViewModel;
            StartCommand = new ManualCommand(
                () => Core.StartCalibration(RemHitCalibrationType.SpeakerResponse, Level, 3, m_remViewModel.HitSettings.MeasurementSettings.MaxFrequency),
                () => Core != null && Core.CanStart && !Core.IsRunning);
            StopCommand = new ManualCommand(() => Core.Stop(Earside.Both), () => Core?.IsRunning ?? false);
        }

        public int Level
        {
            get { return m_level; }
            set { SetProperty(value, ref m_level); }
        }

        /// <summary>The latest stable measurement (Input = reference mic, Output = coupler mic).</summary>
        public ProbePoint[] Samples
        {
            get { return m_samples; }
            private set { SetProperty(value, ref m_samples); }
        }

        public bool IsRunning => Core?.IsRunning ?? false;

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        private IRemHitCore Core => m_remViewModel.RemHitCore;

        public override void Activate(bool loadDefaults)
        {
            base.Activate(loadDefaults);
            Core.PropertyChanged += OnCorePropertyChanged;
            Core.OnStableData += OnStableData;
            UpdateCommands();
        }

        public override void Deactivate(bool resetTest)
        {
            Core.PropertyChanged -= OnCorePropertyChanged;
            Core.OnStableData -= OnStableData;
            if (Core.IsRunning)
            {
                Core.Stop(Earside.Both);
            }
            base.Deactivate(resetTest);
        }

        protected override FrameworkElement GenerateView()
        {
            var controls = PlainViews.Panel(Orientation.Horizontal,
                new TextBlock { Text = "Level (dB SPL) ", VerticalAlignment = VerticalAlignment.Center },
                PlainViews.Bound(new TextBox { Width = 50 }, TextBox.TextProperty, nameof(Level)),
                PlainViews.Button("Start", nameof(StartCommand)),
                PlainViews.Button("Stop", nameof(StopCommand)));
            var view = PlainViews.Panel(Orientation.Vertical, controls, PlainViews.Table(nameof(Samples), "Frequency", "Input", "Output"));
            view.DataContext = this;
            return view;
        }

        private void UpdateCommands()
        {
            StartCommand.Update();
            StopCommand.Update();
        }

        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            Samples = points;
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRemHitCore.IsRunning))
            {
                OnPropertyChanged(nameof(IsRunning));
            }
            UpdateCommands();
        }
    }
}
