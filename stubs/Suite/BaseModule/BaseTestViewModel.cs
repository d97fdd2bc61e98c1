// Stand-in for the suite's test view model base and its small companions: side panels, setups, legends, actions, signals.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels
{
    /// <summary>
    /// A test of a module: its view and setup (made once, on first use), side panels, ear, activation, host commands,
    /// help file and data clearing.
    /// </summary>
    public abstract class BaseTestViewModel : PropertyChangeHelper
    {
        protected readonly IModuleController m_moduleController;
        protected readonly ObservableCollection<BaseSidePanel> m_sidePanels = new ObservableCollection<BaseSidePanel>();
        protected string m_name;
        protected bool m_isActive;
        private TestId m_testId;
        private FrameworkElement m_view;
        private ISetup m_setup;
        private BaseSidePanel m_activeSidePanel;
        private IEarsideController m_observedEarsideController;

        protected BaseTestViewModel(IModuleController moduleController, TestId testId, string name)
        {
            m_moduleController = moduleController;
            m_testId = testId;
            m_name = name;
        }

        /// <param name="parameters">Start parameters of the test (the HIT tests pass none).</param>
        protected BaseTestViewModel(IModuleController moduleController, TestId testId, string name, object parameters)
            : this(moduleController, testId, name)
        {
        }

        public IModuleController ModuleController => m_moduleController;

        public TestId TestId { get => m_testId; set => SetProperty(value, ref m_testId); }

        /// <summary>The given name, else the TestId's readable name.</summary>
        public string Name => m_name ?? EnumLocalizationConverter.Convert(m_testId);

        public FrameworkElement View => m_view ?? (m_view = GenerateView());

        public ISetup Setup => m_setup ?? (m_setup = GenerateSetup());

        public ObservableCollection<BaseSidePanel> SidePanels => m_sidePanels;

        public BaseSidePanel ActiveSidePanel { get => m_activeSidePanel; set => SetProperty(value, ref m_activeSidePanel); }

        public virtual IEarsideController EarsideController => null;

        public virtual Earside Earside
        {
            get { return EarsideController?.Earside ?? Earside.NoEarside; }
            set
            {
                if (EarsideController != null)
                {
                    EarsideController.Earside = value;
                }
            }
        }

        public bool IsActive => m_isActive;

        public virtual string HelpFile => TestId + ".html";

        public virtual bool CanClearData => false;

        public virtual void ClearData()
        {
        }

        public virtual void Activate(bool loadDefaults)
        {
            m_isActive = true;
            m_observedEarsideController = EarsideController;
            if (m_observedEarsideController != null)
            {
                m_observedEarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;
            }
            CreateSidePanels();
            OnPropertyChanged(nameof(IsActive));
        }

        public virtual void Deactivate(bool resetTest)
        {
            m_isActive = false;
            if (m_observedEarsideController != null)
            {
                m_observedEarsideController.PropertyChanged -= OnEarsideControllerPropertyChanged;
                m_observedEarsideController = null;
            }
            OnPropertyChanged(nameof(IsActive));
        }

        /// <summary>Handles a command of the host; returns whether it was handled.</summary>
        public virtual bool CommandExecuter(Commands command) => false;

        protected virtual FrameworkElement GenerateView() => null;

        protected virtual ISetup GenerateSetup() => null;

        /// <summary>Fills m_sidePanels; called on every activation.</summary>
        protected virtual void CreateSidePanels()
        {
        }

        /// <summary>Called while active when the ear changes.</summary>
        protected virtual void OnEarsideChanged()
        {
            OnPropertyChanged(nameof(Earside));
        }

        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IEarsideController.Earside))
            {
                OnEarsideChanged();
            }
        }
    }
}

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>A panel shown beside a test: an icon for its tab and a view.</summary>
    public class BaseSidePanel : PropertyChangeHelper
    {
        public BaseSidePanel(FrameworkElement icon, FrameworkElement view, bool isPinned)
        {
            Icon = icon;
            View = view;
            IsPinned = isPinned;
        }

        public FrameworkElement Icon { get; }

        public FrameworkElement View { get; }

        /// <summary>Whether the creator asked for the panel to stay pinned (the plain module view shows every panel as a tab).</summary>
        public bool IsPinned { get; }
    }

    /// <summary>A setup page of a test: tabs and the selected tab.</summary>
    public class BaseSetupViewModel : PropertyChangeHelper, ISetup
    {
        protected readonly ObservableCollection<ISetupTab> m_setupTabs = new ObservableCollection<ISetupTab>();
        private ISetupTab m_selectedSetupTab;

        public BaseSetupViewModel(TestId testId)
        {
            TestId = testId;
        }

        public TestId TestId { get; }

        public ObservableCollection<ISetupTab> SetupTabs => m_setupTabs;

        public ISetupTab SelectedSetupTab { get => m_selectedSetupTab; set => SetProperty(value, ref m_selectedSetupTab); }

        public virtual string HelpFile => TestId + "Setup.html";
    }

    /// <summary>A legend entry: the curve's legend item and the commands on it (delete).</summary>
    public class BaseLegendViewModel : PropertyChangeHelper
    {
        public BaseLegendViewModel(LegendItemViewModel legendItem, LegendCommands commands)
        {
            LegendItem = legendItem;
            Commands = commands;
        }

        public LegendItemViewModel LegendItem { get; }

        public LegendCommands Commands { get; }
    }

    /// <summary>An extra action of a module, shown by the host as a button.</summary>
    public class BaseAction
    {
        public BaseAction(string name, ICommand command, FrameworkElement icon, object tooltip, BindingBase isEnabledBinding = null)
        {
            Name = name;
            Command = command;
            Icon = icon;
            ToolTip = tooltip;
            IsEnabledBinding = isEnabledBinding;
        }

        public string Name { get; }

        public ICommand Command { get; }

        public FrameworkElement Icon { get; }

        public object ToolTip { get; }

        /// <summary>Binds the button's IsEnabled when given.</summary>
        public BindingBase IsEnabledBinding { get; }
    }
}

namespace Modules.BaseModule.ViewModels.BaseTest
{
    /// <summary>A REM or HIT test that can run with automatic stop.</summary>
    public interface IRemTestViewModel
    {
        bool IsAutoStop { get; }
    }
}

namespace Modules.BaseModule.ViewModels.RemHit
{
    /// <summary>Choice of the test signal of a REM or HIT test (the module only hands it on).</summary>
    public interface ISignalsViewModel : INotifyPropertyChanged
    {
    }

    /// <summary>A player of sound files or CDs (the HIT module has none).</summary>
    public class MediaPlayerViewModel
    {
    }
}
