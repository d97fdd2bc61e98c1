// Stand-in for the suite's tools: service registry, dialogs and message boxes, data state, sign-in level and hearing aids.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Common.SuiteTools
{
    public static class SuiteProps
    {
        public static T Resolve<T>() where T : class => SeldavexServiceProvider.Resolve<T>();

        /// <summary>Registers the instance as the service of type T and returns it.</summary>
        public static T Register<T>(T instance) where T : class => SeldavexServiceProvider.Register(instance);

        /// <summary>Shows dialogs; the ModuleController sets it.</summary>
        public static IDialogHelper Dialog { get; set; }

        public static ButtonType ShowDialog(BaseDialogViewModel viewModel) => Dialog.ShowDialog(viewModel);

        public static MessageBoxResult MessageBox(string text, object caption, MessageBoxButton button) =>
            System.Windows.MessageBox.Show(text, caption?.ToString() ?? string.Empty, button);

        public static MessageBoxResult MessageBox(string text, MessageBoxButton button, object caption) =>
            MessageBox(text, caption, button);

        public static void WarningMessageBox(string text) =>
            System.Windows.MessageBox.Show(text, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

        public static void ErrorMessageBox(string text) =>
            System.Windows.MessageBox.Show(text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// Shows a dialog view model in a modal window: its title, its view and a row of its buttons. The window closes
    /// when the view model's IsShown turns false; closing the window sets IsShown to false.
    /// </summary>
    public class DialogHelper : IDialogHelper
    {
        public ButtonType ShowDialog(BaseDialogViewModel viewModel)
        {
            var buttons = new DockPanel { LastChildFill = false, Margin = new Thickness(4) };
            foreach (var dialogButton in viewModel.Buttons)
            {
                var button = new Button { Content = dialogButton.Type.ToString(), Command = dialogButton.Command, MinWidth = 75, Margin = new Thickness(4) };
                bool left = dialogButton.HorizontalAlignment == HorizontalAlignment.Left;
                DockPanel.SetDock(button, left ? Dock.Left : Dock.Right);
                buttons.Children.Insert(left ? buttons.Children.Count : 0, button);
            }
            var content = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            content.Children.Add(buttons);
            content.Children.Add(new ContentControl { Content = viewModel.View, Margin = new Thickness(8) });

            var owner = Application.Current?.MainWindow;
            var window = new Window
            {
                Title = viewModel.Title,
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = owner != null && owner.IsVisible ? owner : null,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            PropertyChangedEventHandler onChanged = (s, e) =>
            {
                if (e.PropertyName == nameof(BaseDialogViewModel.IsShown) && !viewModel.IsShown && window.IsVisible)
                {
                    window.Close();
                }
            };
            viewModel.PropertyChanged += onChanged;
            window.Closed += (s, e) => viewModel.IsShown = false;
            viewModel.IsShown = true;
            if (viewModel.IsShown)
            {
                window.ShowDialog();
            }
            viewModel.PropertyChanged -= onChanged;
            content.Children.Clear();
            return viewModel.Result;
        }
    }

    /// <summary>Whether the suite's database holds data of the current client.</summary>
    public static class DatabaseManager
    {
        private static bool s_hasData;

        public static event PropertyChangedEventHandler DatabaseManagerPropertyChanged;

        public static bool HasData
        {
            get { return s_hasData; }
            set
            {
                if (s_hasData == value)
                {
                    return;
                }
                s_hasData = value;
                DatabaseManagerPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(HasData)));
            }
        }
    }

    public enum AccessLevel { User, Dispenser, Service, Factory }

    public static class AccessLevelExtensions
    {
        /// <summary>Calibrating the box is for service staff and above.</summary>
        public static bool CanCalibrate(this AccessLevel level) => level >= AccessLevel.Service;

        /// <summary>Loading and entering calibration values is for dispensers and above.</summary>
        public static bool CanLoadCalibration(this AccessLevel level) => level >= AccessLevel.Dispenser;
    }

    /// <summary>The signed-in access level (the suite's sign-in service is not part of this stand-in: the host calls SignIn).</summary>
    public static class AccessManager
    {
        public static event PropertyChangedEventHandler PropertyChanged;

        public static AccessLevel CurrentAccessLevel { get; private set; } = AccessLevel.User;

        public static void SignIn(AccessLevel level)
        {
            CurrentAccessLevel = level;
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(CurrentAccessLevel)));
        }
    }

    /// <summary>The hearing aid fitted on each ear: the selected one at first; a change of its settings is that ear's change.</summary>
    public class HearingAidManager : PropertyChangeHelper
    {
        private HearingAidSettings m_leftHearingAid;
        private HearingAidSettings m_rightHearingAid;

        public HearingAidManager()
        {
            var selected = new HearingAidViewModel().SelectedHearingAid;
            m_leftHearingAid = m_rightHearingAid = selected;
            selected.PropertyChanged += (sender, e) =>
            {
                if (sender == m_leftHearingAid)
                {
                    OnPropertyChanged(nameof(LeftHearingAid));
                }
                if (sender == m_rightHearingAid)
                {
                    OnPropertyChanged(nameof(RightHearingAid));
                }
            };
        }

        public HearingAidSettings LeftHearingAid { get => m_leftHearingAid; set => SetProperty(value, ref m_leftHearingAid); }

        public HearingAidSettings RightHearingAid { get => m_rightHearingAid; set => SetProperty(value, ref m_rightHearingAid); }
    }

    /// <summary>The hearing aid under test: the suite's hearing-aid settings kept by the settings manager.</summary>
    public class HearingAidViewModel : PropertyChangeHelper
    {
        private HearingAidSettings m_selectedHearingAid;

        public HearingAidViewModel()
        {
            m_selectedHearingAid = SuiteProps.Resolve<ISettingsManager>()?.GetSetting<HearingAidSettings>()
                ?? new HearingAidSettings();
        }

        public HearingAidSettings SelectedHearingAid { get => m_selectedHearingAid; set => SetProperty(value, ref m_selectedHearingAid); }
    }

    /// <summary>What is recorded of the hearing aid tested on one ear.</summary>
    public class HearingAidInfo
    {
        public string Name { get; set; }
        public double Voltage { get; set; }
        public string Serial { get; set; }
    }
}
