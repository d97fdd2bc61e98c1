// Stand-in for the suite's module view model base and its plain module view (tests, test view, side panels, actions, setup).
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Common.Config.TestSettings.Hit.Common;
using Common.Icons;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SettingsUi;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels
{
    /// <summary>
    /// A module's view model: its tests and the selected one, a session per ear, the ear, extra actions, setups,
    /// activation and the host's commands.
    /// </summary>
    public abstract class BaseModuleViewModel : PropertyChangeHelper
    {
        protected readonly IModuleController m_moduleController;
        protected readonly ObservableCollection<BaseAction> m_extraActions = new ObservableCollection<BaseAction>();
        private readonly ObservableCollection<BaseTestViewModel> m_tests = new ObservableCollection<BaseTestViewModel>();
        private readonly FilteredObservableCollection<BaseTestViewModel> m_shownTests;
        private readonly ISession[] m_session = { new Session(), new Session() };
        private BaseTestViewModel m_selectedTest;
        private ISetup m_selectedSetup;
        private ShownTestSettings m_shownTestSettings;
        private IEarsideController m_observedEarsideController;
        private FrameworkElement m_view;
        private bool m_isActive;

        protected BaseModuleViewModel(Module module)
        {
            m_moduleController = module.ModuleController;
            m_shownTests = new FilteredObservableCollection<BaseTestViewModel>(m_tests,
                t => m_shownTestSettings == null || m_shownTestSettings.TestsToShow.Contains(t.TestId));
            foreach (var session in m_session)
            {
                session.CollectionChanged += (s, e) =>
                {
                    foreach (var dataSet in e.NewItems?.OfType<INotifyPropertyChanged>() ?? Enumerable.Empty<INotifyPropertyChanged>())
                    {
                        dataSet.PropertyChanged += (d, a) => UpdateHasData();
                    }
                    UpdateHasData();
                };
            }
            ShowSetupCommand = new ManualCommand(() => SelectedSetup = GenerateGeneralSetup());
            ShowTestSetupCommand = new ManualCommand(() => SelectedSetup = SelectedTest?.Setup, () => SelectedTest?.Setup != null);
            CloseSetupCommand = new ManualCommand(() => SelectedSetup = null, () => IsShowingSetup);
            ClearDataCommand = new ManualCommand(() => SelectedTest?.ClearData(), () => SelectedTest?.CanClearData ?? false);
        }

        public IModuleController ModuleController => m_moduleController;

        /// <summary>The suite holds data while any data set of a session holds data.</summary>
        private void UpdateHasData() => DatabaseManager.HasData = m_session.Any(session => session.Any(dataSet => dataSet.HasData));

        public ObservableCollection<BaseTestViewModel> Tests => m_tests;

        /// <summary>The tests whose TestId is in ShownTestSettings.TestsToShow.</summary>
        public FilteredObservableCollection<BaseTestViewModel> ShownTests => m_shownTests;

        public ShownTestSettings ShownTestSettings
        {
            get { return m_shownTestSettings; }
            set
            {
                m_shownTestSettings = value;
                m_shownTestSettings.TestsToShow.CollectionChanged += (s, e) => m_shownTests.Update();
                m_shownTests.Update();
                OnPropertyChanged();
            }
        }

        /// <summary>The selected test; while the module is active the old one is deactivated and the new one activated.</summary>
        public BaseTestViewModel SelectedTest
        {
            get { return m_selectedTest; }
            set
            {
                if (value == m_selectedTest)
                {
                    return;
                }
                Attach(m_selectedTest, false);
                m_selectedTest = value;
                Attach(m_selectedTest, true);
                SelectedSetup = null;
                UpdateCommands();
                OnPropertyChanged();
            }
        }

        public virtual ISession[] Session => m_session;

        public ISession LeftSession => Session[Earside.Left.Index()];

        public ISession RightSession => Session[Earside.Right.Index()];

        public abstract IEarsideController EarsideController { get; }

        public virtual Earside Earside { get => EarsideController.Earside; set => EarsideController.Earside = value; }

        public virtual IHardware Hardware { get; protected set; }

        public ObservableCollection<BaseAction> ExtraActions => m_extraActions;

        public bool IsActive => m_isActive;

        public ISetup SelectedSetup
        {
            get { return m_selectedSetup; }
            set
            {
                if (SetProperty(value, ref m_selectedSetup))
                {
                    OnPropertyChanged(nameof(IsShowingSetup));
                    UpdateCommands();
                }
            }
        }

        public bool IsShowingSetup => m_selectedSetup != null;

        public ManualCommand ShowSetupCommand { get; }

        public ManualCommand ShowTestSetupCommand { get; }

        public ManualCommand CloseSetupCommand { get; }

        public ManualCommand ClearDataCommand { get; }

        /// <summary>The help file of what is shown (for the host's help key).</summary>
        public string CurrentHelpFile => HelpFile;

        public FrameworkElement View => m_view ?? (m_view = new ModuleView(this));

        /// <summary>Shows a setup with one tab: a form over the given settings.</summary>
        public void ShowSetup(ISettings settings)
        {
            if (settings == null)
            {
                return;
            }
            var setup = new BaseSetupViewModel(SelectedTest?.TestId ?? TestId.None);
            setup.SetupTabs.Add(new GenericSetupTabViewModel(settings.GetType().Name, settings.GetType().Name, new SettingsIcon(), settings));
            setup.SelectedSetupTab = setup.SetupTabs[0];
            SelectedSetup = setup;
        }

        public virtual void Activate()
        {
            if (m_isActive)
            {
                return;
            }
            m_isActive = true;
            m_observedEarsideController = EarsideController;
            m_observedEarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;
            m_selectedTest?.Activate(true);
            OnPropertyChanged(nameof(IsActive));
        }

        public virtual void Deactivate()
        {
            if (!m_isActive)
            {
                return;
            }
            m_selectedTest?.Deactivate(true);
            m_observedEarsideController.PropertyChanged -= OnEarsideControllerPropertyChanged;
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
        }

        /// <summary>Runs a command of the host (keys, menu); returns whether it was handled.</summary>
        public bool ExecuteCommand(Commands command) => CommandExecuter(command);

        protected virtual bool CommandExecuter(Commands command) => m_selectedTest?.CommandExecuter(command) ?? false;

        protected virtual string HelpFile => IsShowingSetup ? SelectedSetup.HelpFile : SelectedTest?.HelpFile;

        protected virtual ISetup GenerateGeneralSetup() => null;

        private void UpdateCommands()
        {
            ShowTestSetupCommand.Update();
            CloseSetupCommand.Update();
            ClearDataCommand.Update();
        }

        /// <summary>Follows the test's changes and, while the module is active, (de)activates it.</summary>
        private void Attach(BaseTestViewModel test, bool attach)
        {
            if (test == null)
            {
                return;
            }
            test.PropertyChanged -= OnSelectedTestPropertyChanged;
            if (attach)
            {
                test.PropertyChanged += OnSelectedTestPropertyChanged;
            }
            if (m_isActive && attach)
            {
                test.Activate(true);
            }
            else if (m_isActive)
            {
                test.Deactivate(true);
            }
        }

        private void OnSelectedTestPropertyChanged(object sender, PropertyChangedEventArgs args) => ClearDataCommand.Update();

        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IEarsideController.Earside))
            {
                OnPropertyChanged(nameof(Earside));
            }
        }
    }

    /// <summary>
    /// The plain module view: the shown tests, buttons for the extra actions, setups and data clearing, and either
    /// the selected test's view with its side panels as tabs or the tabs of the shown setup.
    /// </summary>
    internal class ModuleView : DockPanel
    {
        private readonly BaseModuleViewModel m_viewModel;
        private readonly StackPanel m_actions = new StackPanel { Orientation = Orientation.Horizontal };

        public ModuleView(BaseModuleViewModel viewModel)
        {
            m_viewModel = viewModel;
            DataContext = viewModel;
            var tests = new ComboBox { DisplayMemberPath = nameof(BaseTestViewModel.Name), ItemsSource = viewModel.ShownTests };
            tests.SelectionChanged += (s, e) =>
            {
                if (tests.SelectedItem is BaseTestViewModel test)
                {
                    viewModel.SelectedTest = test;
                }
            };
            m_actions.Children.Add(tests);
            AddDocked(m_actions, Dock.Top);
            viewModel.ExtraActions.CollectionChanged += (s, e) => BuildActions();
            BuildActions();

            var sidePanels = Tabs("SelectedTest.SidePanels", "SelectedTest.ActiveSidePanel", "Icon");
            AddDocked(sidePanels, Dock.Right);
            var testView = new ContentControl();
            testView.SetBinding(ContentControl.ContentProperty, new Binding("SelectedTest.View"));
            var setupView = Tabs("SelectedSetup.SetupTabs", "SelectedSetup.SelectedSetupTab", nameof(ISetupTab.Header));
            var content = new ContentControl { Content = testView };
            Children.Add(content);
            // No selection while the selected test is not among the shown tests, so that picking any shown test returns to it.
            void ShowSelection() => tests.SelectedItem = viewModel.ShownTests.Contains(viewModel.SelectedTest) ? viewModel.SelectedTest : null;
            viewModel.PropertyChanged += (s, e) =>
            {
                ShowSelection();
                content.Content = viewModel.IsShowingSetup ? setupView : testView;
            };
            ShowSelection();
        }

        private void BuildActions()
        {
            while (m_actions.Children.Count > 1)
            {
                m_actions.Children.RemoveAt(1);
            }
            foreach (var action in m_viewModel.ExtraActions)
            {
                (action.Icon?.Parent as Panel)?.Children.Remove(action.Icon);
                var content = new StackPanel { Orientation = Orientation.Horizontal };
                content.Children.Add(action.Icon ?? new TextBlock());
                content.Children.Add(new TextBlock { Text = action.Name, Margin = new Thickness(4, 0, 0, 0) });
                var button = AddButton(content, action.Command);
                button.ToolTip = action.ToolTip;
                if (action.IsEnabledBinding != null)
                {
                    button.SetBinding(IsEnabledProperty, action.IsEnabledBinding);
                }
            }
            AddButton("Setup", m_viewModel.ShowSetupCommand);
            AddButton("Test setup", m_viewModel.ShowTestSetupCommand);
            AddButton("Close setup", m_viewModel.CloseSetupCommand);
            AddButton("Clear data", m_viewModel.ClearDataCommand);
        }

        private Button AddButton(object content, System.Windows.Input.ICommand command)
        {
            var button = new Button { Content = content, Command = command, Margin = new Thickness(2) };
            m_actions.Children.Add(button);
            return button;
        }

        private void AddDocked(UIElement element, Dock dock)
        {
            SetDock(element, dock);
            Children.Add(element);
        }

        /// <summary>Tabs over a list of items with a header and a View, the selection bound both ways.</summary>
        private static TabControl Tabs(string items, string selected, string header)
        {
            var tabs = new TabControl { ItemTemplate = Template(header), ContentTemplate = Template("View") };
            tabs.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(items));
            tabs.SetBinding(Selector.SelectedItemProperty, new Binding(selected) { Mode = BindingMode.TwoWay });
            return tabs;
        }

        private static DataTemplate Template(string path)
        {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(path));
            return new DataTemplate { VisualTree = presenter };
        }
    }
}
