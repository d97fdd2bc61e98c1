// Stand-in for the suite's settings pages: setup tabs showing a plain form generated over a settings object.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SettingsUi;
using Seldavex.MvvmTools.Services;

namespace Common.SettingsUi
{
    /// <summary>
    /// A setup tab over a settings object: bool → CheckBox, enum → ComboBox, number/string → TextBox (two-way bound),
    /// a read-only list of enum values → a CheckBox per value, a read-only list of numbers → a TextBox ("500, 1000").
    /// A settings object that is itself a tab shows its view.
    /// </summary>
    public class GenericSetupTabViewModel : ISetupTab
    {
        private readonly string m_name;
        private readonly object m_settings;
        private FrameworkElement m_view;

        public GenericSetupTabViewModel(string header, string name, FrameworkElement icon, object settings)
        {
            Header = header;
            Icon = icon;
            m_name = name;
            m_settings = settings;
        }

        public string Header { get; }

        public FrameworkElement Icon { get; }

        public FrameworkElement View => m_view ??= m_settings is ISetupTab tab ? tab.View : CreateForm(m_settings, m_name);

        private static FrameworkElement CreateForm(object source, string name)
        {
            var grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var editor = CreateEditor(source, property);
                if (editor == null)
                {
                    continue;
                }
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new TextBlock { Text = property.Name, Margin = new Thickness(0, 4, 12, 4) };
                editor.Margin = new Thickness(0, 4, 0, 4);
                Grid.SetRow(label, grid.RowDefinitions.Count - 1);
                Grid.SetRow(editor, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(editor, 1);
                grid.Children.Add(label);
                grid.Children.Add(editor);
            }
            return new ScrollViewer { Name = name, Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private static FrameworkElement CreateEditor(object source, PropertyInfo property)
        {
            var type = property.PropertyType;
            if (property.GetIndexParameters().Length > 0 || property.GetMethod == null)
            {
                return null;
            }
            if (property.SetMethod == null || !property.SetMethod.IsPublic)
            {
                var itemType = type.IsGenericType ? type.GetGenericArguments()[0] : null;
                if (!(property.GetValue(source) is IList list) || itemType == null)
                {
                    return null;
                }
                return itemType.IsEnum ? CreateChecklist(list, itemType) : itemType == typeof(int) ? CreateNumberList(list) : null;
            }
            FrameworkElement editor;
            DependencyProperty target;
            if (type == typeof(bool))
            {
                editor = new CheckBox();
                target = ToggleButton.IsCheckedProperty;
            }
            else if (type.IsEnum)
            {
                editor = new ComboBox { ItemsSource = Enum.GetValues(type) };
                target = Selector.SelectedItemProperty;
            }
            else if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
            {
                editor = new TextBox();
                target = TextBox.TextProperty;
            }
            else
            {
                return null;
            }
            editor.SetBinding(target, new Binding(property.Name) { Source = source, Mode = BindingMode.TwoWay });
            return editor;
        }

        /// <summary>A CheckBox per enum value, checked while the list holds it; checking adds, unchecking removes.</summary>
        private static FrameworkElement CreateChecklist(IList list, Type itemType)
        {
            var panel = new WrapPanel();
            foreach (var value in Enum.GetValues(itemType))
            {
                var box = new CheckBox { Content = value.ToString(), IsChecked = list.Contains(value), Margin = new Thickness(0, 0, 12, 4) };
                box.Checked += (s, e) =>
                {
                    if (!list.Contains(value))
                    {
                        list.Add(value);
                    }
                };
                box.Unchecked += (s, e) => list.Remove(value);
                panel.Children.Add(box);
            }
            return panel;
        }

        /// <summary>The numbers separated by commas; leaving the box writes a list of numbers back, other text is refused.</summary>
        private static FrameworkElement CreateNumberList(IList list)
        {
            var box = new TextBox();
            void Show() => box.Text = string.Join(", ", list.Cast<int>());
            Show();
            box.LostKeyboardFocus += (s, e) =>
            {
                var numbers = box.Text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => int.TryParse(part, NumberStyles.Integer, CultureInfo.CurrentCulture, out int number) ? number : (int?)null)
                    .ToList();
                if (numbers.Count > 0 && numbers.All(number => number.HasValue))
                {
                    list.Clear();
                    numbers.ForEach(number => list.Add(number.Value));
                }
                Show();
            };
            return box;
        }
    }
}

namespace Common.SettingsUi.SelviTixComputerSettings
{
    /// <summary>The setup of the hearing aid under test (the settings manager's HearingAidSettings).</summary>
    public class HearingAidSetupViewModel : GenericSetupTabViewModel
    {
        public HearingAidSetupViewModel(string module)
            : base("Hearing aid", module + "HearingAid", null,
                  SeldavexServiceProvider.Resolve<ISettingsManager>()?.GetSetting<HearingAidSettings>() ?? new HearingAidSettings())
        {
        }
    }
}

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>The setup of the fitting prescription.</summary>
    public class FittingSetupViewModel : GenericSetupTabViewModel
    {
        public FittingSetupViewModel(FittingSettings fittingSettings, IModuleController moduleController)
            : base("Fitting", "Fitting", null, fittingSettings)
        {
        }
    }
}
