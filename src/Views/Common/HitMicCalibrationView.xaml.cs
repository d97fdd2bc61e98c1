/*
 * Code-behind of a WPF user control that loads its XAML. One constructor sets the DataContext
 * before InitializeComponent, so the XAML's bindings find the given object.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitMicCalibrationView.xaml
    /// </summary>
    public partial class HitMicCalibrationView : UserControl
    {
        public HitMicCalibrationView()
        {
            InitializeComponent();
        }

        public HitMicCalibrationView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
