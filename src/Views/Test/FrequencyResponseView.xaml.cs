/*
 * Code-behind of a WPF user control that loads its XAML. The constructor taking a context sets the
 * DataContext before InitializeComponent, so the bindings resolve against it.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Test
{
    /// <summary>
    /// Interaction logic for FrequencyResponseView.xaml
    /// </summary>
    public partial class FrequencyResponseView : UserControl
    {
        public FrequencyResponseView()
        {
            InitializeComponent();
        }

        public FrequencyResponseView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
