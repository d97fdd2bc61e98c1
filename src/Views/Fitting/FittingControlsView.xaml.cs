/*
 * Code-behind for the fitting controls. The overload that takes an object makes it the DataContext
 * before InitializeComponent runs.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Fitting
{
    /// <summary>
    /// Interaction logic for FittingControlsView.xaml
    /// </summary>
    public partial class FittingControlsView : UserControl
    {
        public FittingControlsView()
        {
            InitializeComponent();
        }

        public FittingControlsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
