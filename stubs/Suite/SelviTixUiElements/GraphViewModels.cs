// Stand-in for the suite's HIT graph view models: which curves a graph shows and how its axes are set.
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>The test controls (wrapper) a HIT test reads its level, frequency and signal from.</summary>
    public interface IHitTestViewModel : INotifyPropertyChanged
    {
        int Level { get; }

        int Frequency { get; }

        SignalType HitSignalType { get; }

        bool IsBatchRunning { get; }

        bool UsePrecalibration { get; }

        Earside Earside { get; }

        void Stop();
    }

    public interface IHitDataViewModel
    {
        IObservableCollection<IHitCurveViewModel> VisibleHitCurves { get; }

        IObservableCollection<IHitCurveViewModel> LiveHitCurves { get; }
    }

    public interface IHitTargetViewModel
    {
        IObservableCollection<ITargetCurveViewModel> Targets { get; }
    }

    public interface IHitGraphViewModel : INotifyPropertyChanged
    {
        Earside Earside { get; set; }

        int MaxFrequency { get; }

        double? OverrideStartY { get; }

        /// <summary>The test frequency to mark while the tone frequency is enabled, else null.</summary>
        int? ToneFrequency { get; }

        bool IsReport { get; }

        IHitDataViewModel DataViewModel { get; }

        IHitTargetViewModel TargetViewModel { get; }
    }

    public abstract class BaseHitGraphViewModel : PropertyChangeHelper, IHitGraphViewModel
    {
        private readonly IHitTestViewModel m_testViewModel;
        private Earside m_earside;
        private int m_maxFrequency = 8000;
        private double? m_overrideStartY;
        private bool m_isToneFrequencyEnabled;

        protected BaseHitGraphViewModel(Earside earside, IHitDataViewModel dataViewModel, IHitTestViewModel testViewModel,
            IHitTargetViewModel targetViewModel, bool isReport)
        {
            m_earside = earside;
            DataViewModel = dataViewModel;
            TargetViewModel = targetViewModel;
            IsReport = isReport;
            m_testViewModel = testViewModel;
            if (m_testViewModel != null)
            {
                m_testViewModel.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(IHitTestViewModel.Frequency) && m_isToneFrequencyEnabled)
                    {
                        OnPropertyChanged(nameof(ToneFrequency));
                    }
                };
            }
        }

        public IHitDataViewModel DataViewModel { get; }

        public IHitTargetViewModel TargetViewModel { get; }

        public bool IsReport { get; }

        public Earside Earside { get => m_earside; set => SetProperty(value, ref m_earside); }

        public int MaxFrequency { get => m_maxFrequency; set => SetProperty(value, ref m_maxFrequency); }

        /// <summary>Fixes the bottom of the y axis (otherwise taken from the curves).</summary>
        public double? OverrideStartY { get => m_overrideStartY; set => SetProperty(value, ref m_overrideStartY); }

        public bool IsToneFrequencyEnabled
        {
            get { return m_isToneFrequencyEnabled; }
            set
            {
                if (SetProperty(value, ref m_isToneFrequencyEnabled))
                {
                    OnPropertyChanged(nameof(ToneFrequency));
                }
            }
        }

        public int? ToneFrequency => m_isToneFrequencyEnabled ? m_testViewModel?.Frequency : null;
    }

    public class HitGraphViewModel : BaseHitGraphViewModel
    {
        public HitGraphViewModel(Earside earside, IHitDataViewModel dataViewModel, IHitTestViewModel testViewModel,
            IHitTargetViewModel targetViewModel = null)
            : base(earside, dataViewModel, testViewModel, targetViewModel, false)
        {
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.BatteryCurrent
{
    /// <summary>Battery current against frequency; the current axis starts at zero.</summary>
    public class BatteryCurrentGraphViewModel : BaseHitGraphViewModel
    {
        public BatteryCurrentGraphViewModel(Earside earside, IHitDataViewModel dataViewModel, IHitTestViewModel testViewModel)
            : base(earside, dataViewModel, testViewModel, null, false)
        {
            OverrideStartY = 0;
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput
{
    public class InputOutputGraphViewModel : BaseHitGraphViewModel
    {
        public InputOutputGraphViewModel(Earside earside, IHitDataViewModel dataViewModel, bool isReport)
            : base(earside, dataViewModel, null, null, isReport)
        {
        }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease
{
    public interface IAttackReleaseDataViewModel : IHitDataViewModel
    {
        IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels { get; }
    }

    public class AttackReleaseGraphViewModel : BaseHitGraphViewModel
    {
        public AttackReleaseGraphViewModel(Earside earside, IAttackReleaseDataViewModel dataViewModel, bool isReport)
            : base(earside, dataViewModel, null, null, isReport)
        {
        }
    }
}
