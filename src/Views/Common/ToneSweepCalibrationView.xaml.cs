/*
 * Code-behind of a WPF user control that only loads its XAML. The second constructor sets the
 * DataContext first, so the bindings InitializeComponent builds see that object.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for ToneSweepCalibrationView.xaml
    /// </summary>
    public partial class ToneSweepCalibrationView : UserControl
    {
        public ToneSweepCalibrationView()
        {
            InitializeComponent();
        }

        public ToneSweepCalibrationView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
