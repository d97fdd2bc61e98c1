/*
 * Code-behind of a WPF user control that only loads its XAML. The constructor taking a context
 * assigns the DataContext before InitializeComponent, so bindings resolve against it.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitMicCalibrationEntryView.xaml
    /// </summary>
    public partial class HitMicCalibrationEntryView : UserControl
    {
        public HitMicCalibrationEntryView()
        {
            InitializeComponent();
        }

        public HitMicCalibrationEntryView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
