/*
 * Puts a hit curve view model into a legend: the base gets a legend item built from the curve,
 * plus delete commands only when a delete command is passed. The curve remains available through
 * HitCurveViewModel.
 */
using System.Windows.Input;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitLegendViewModel : BaseLegendViewModel
    {
        protected readonly IHitCurveViewModel m_hitCurveViewModel;

        public HitLegendViewModel(IHitCurveViewModel hitCurveViewModel, ICommand deleteCurveCommand = null)
            : base(new LegendItemViewModel(hitCurveViewModel), deleteCurveCommand != null ? new LegendCommands(deleteCurveCommand) : null)
        {
            m_hitCurveViewModel = hitCurveViewModel;
        }

        public IHitCurveViewModel HitCurveViewModel => m_hitCurveViewModel;
    }
}
