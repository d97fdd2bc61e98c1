/*
 * Sets up the HIT module's settings dialog. It adds a General, a Measurement and a View tab to the
 * base class's tab list and preselects the first of them.
 */
using System.Linq;
using Common.Config.TestSettings.Hit.Common;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SettingsUi;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitGeneralSetupViewModel : BaseSetupViewModel
    {
        public HitGeneralSetupViewModel(ShownTestSettings shownTestSettings, HitModuleViewModel hitModuleViewModel)
            : base(TestId.Hit)
        {
            // Tabs appear in the order they are added. The first two edit setting objects held by
            // the module view model, and the View tab edits the shown test settings passed in.
            m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new GlobalSettingsIcon(), hitModuleViewModel.GeneralHitSettings));
            m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.Measurement_Group, "Measurement", new SettingsIcon(), hitModuleViewModel.MeasurementSettings));
            m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.View_Group, "View", new Eye(), shownTestSettings));
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }
    }
}
