/*
 * Code-behind of a WPF user control that loads its XAML. The second constructor sets the
 * DataContext first, so the bindings built by InitializeComponent find that object.
 */
using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for HitBoxVerificationView.xaml
    /// </summary>
    public partial class HitBoxVerificationView : UserControl
    {
        public HitBoxVerificationView()
        {
            InitializeComponent();
        }

        public HitBoxVerificationView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
