/*
 * Code-behind for a calibration user control. The constructor that takes an object sets it as
 * DataContext before InitializeComponent runs.
 */
using System.Windows;
using System.Windows.Controls;
using Modules.HitModule.ViewModels;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Interaction logic for CouplerResponseCalibrationView.xaml
    /// </summary>
    public partial class CouplerResponseCalibrationView : UserControl
    {
        public CouplerResponseCalibrationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves DataContext unset, so it can be inherited or
        /// assigned later.
        /// </summary>
        public CouplerResponseCalibrationView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
