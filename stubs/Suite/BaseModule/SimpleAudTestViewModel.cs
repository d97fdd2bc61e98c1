// Stand-in for the suite's audiometry test as a module offers it: hearing thresholds typed per ear and frequency.
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;

namespace Modules.BaseModule.ViewModels.Aud
{
    /// <summary>
    /// The audiogram test: its DataSet holds the thresholds typed into the view. "DataSet" is notified whenever the
    /// set is replaced or a threshold in it changes, so that targets computed from it follow.
    /// </summary>
    public class SimpleAudTestViewModel : BaseTestViewModel
    {
        private AudiogramDataSet m_dataSet;

        public SimpleAudTestViewModel(IModuleController moduleController)
            : base(moduleController, TestId.Aud, "Audiogram")
        {
            DataSet = new AudiogramDataSet();
        }

        public IDataSet DataSet
        {
            get { return m_dataSet; }
            private set
            {
                if (m_dataSet != null)
                {
                    m_dataSet.PropertyChanged -= OnDataSetPropertyChanged;
                }
                m_dataSet = (AudiogramDataSet)value;
                m_dataSet.PropertyChanged += OnDataSetPropertyChanged;
                OnPropertyChanged(nameof(DataSet));
            }
        }

        public override bool CanClearData => m_dataSet.HasData;

        public override void ClearData()
        {
            DataSet = new AudiogramDataSet();
            OnPropertyChanged(nameof(CanClearData));
        }

        private void OnDataSetPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Thresholds")
            {
                OnPropertyChanged(nameof(DataSet));
                OnPropertyChanged(nameof(CanClearData));
            }
        }

        /// <summary>A grid: one column per frequency, one row of threshold boxes (dB HL) per ear.</summary>
        protected override FrameworkElement GenerateView()
        {
            var grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int row = 0; row < 3; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            Add(grid, new TextBlock { Text = "dB HL" }, 0, 0);
            Add(grid, new TextBlock { Text = "Left" }, 1, 0);
            Add(grid, new TextBlock { Text = "Right" }, 2, 0);
            for (int i = 0; i < AudiogramDataSet.Frequencies.Length; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56) });
                Add(grid, new TextBlock { Text = AudiogramDataSet.Frequencies[i] + " Hz" }, 0, i + 1);
                Add(grid, ThresholdBox(Earside.Left, i), 1, i + 1);
                Add(grid, ThresholdBox(Earside.Right, i), 2, i + 1);
            }
            return grid;
        }

        private TextBox ThresholdBox(Earside earside, int frequencyIndex)
        {
            int index = (earside == Earside.Right ? AudiogramDataSet.Frequencies.Length : 0) + frequencyIndex;
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, new Binding($"DataSet.Points[{index}].Threshold")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                TargetNullValue = string.Empty,
                ConverterCulture = CultureInfo.CurrentCulture,
            });
            return box;
        }

        private static void Add(Grid grid, FrameworkElement element, int row, int column)
        {
            element.Margin = new Thickness(2);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }
    }
}
