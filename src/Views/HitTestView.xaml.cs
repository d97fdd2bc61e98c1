/*
 * Code-behind for a test user control. Passing an object to the constructor assigns it as
 * DataContext ahead of InitializeComponent.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views
{
    /// <summary>
    /// Interaction logic for HitTestView.xaml
    /// </summary>
    public partial class HitTestView : UserControl
    {
        public HitTestView()
        {
            InitializeComponent();
        }

        public HitTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
