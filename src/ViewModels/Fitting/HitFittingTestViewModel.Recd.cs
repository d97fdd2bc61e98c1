using Common.Interfaces.Enums;
using Common.TargetCalculator;

namespace Modules.HitModule.ViewModels.Fitting {
    internal partial class HitFittingTestViewModel {
        /// <summary>
        /// The RECD calculator over the session's data of the given ear.
        /// </summary>
        private RecdCalculator GetRecd(Earside earside) {
            // A new calculator is built on every call, over the session entry chosen by
            // Earside.Index().
            return new RecdCalculator(m_hitModuleViewModel.Session[earside.Index()]);
        }
    }
}
