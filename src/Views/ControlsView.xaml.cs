/*
 * Code-behind for a user control whose second constructor sets any supplied object as DataContext
 * before it loads the markup.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views
{
    /// <summary>
    /// Interaction logic for ControlsView.xaml
    /// </summary>
    public partial class ControlsView : UserControl
    {
        public ControlsView()
        {
            InitializeComponent();
        }

        public ControlsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
