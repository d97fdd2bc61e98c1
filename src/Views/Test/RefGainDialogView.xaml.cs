using System.Windows.Controls;

namespace Modules.HitModule.Views.Test
{
    /// <summary>
    /// Interaction logic for RefGainDialogView.xaml
    /// </summary>
    public partial class RefGainDialogView : UserControl
    {
        /// <summary>
        /// With no context overload, the DataContext has to be set by the caller or inherited.
        /// </summary>
        public RefGainDialogView()
        {
            InitializeComponent();
        }
    }
}
