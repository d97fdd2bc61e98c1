/*
 * Builds the setup dialog tabs for a given test. For HitFitting, and for any test other than
 * Calibration, extra tabs are inserted at the front of the base tab list. Each insert goes to
 * index 0, so the last tab inserted ends up first. The first tab is then selected, and Calibration
 * keeps only the base tabs.
 */
using System.Linq;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SettingsUi.SelviTixComputerSettings;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitTestSetupViewModel : BaseSetupViewModel
    {
        public HitTestSetupViewModel(HitModuleViewModel hitModuleViewModel, ISettings settings, TestId testId = TestId.HitCalibration)
            : base(testId)
        {
            switch (testId)
            {
                case TestId.Calibration:
                    break;
                case TestId.HitFitting:
                    // Because each insert goes to index 0, the final order is Fitting, View,
                    // General, then the base tabs.
                    m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new GlobalSettingsIcon(), hitModuleViewModel.HitSettings.FittingMeasurementSettings));
                    m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.View_Group, "View", new Eye(), hitModuleViewModel.HitSettings.HitFittingSettings));
                    m_setupTabs.Insert(0, new FittingSetupViewModel(hitModuleViewModel.FittingSettings, hitModuleViewModel.ModuleController));
                    break;
                // The default argument, HitCalibration, is not Calibration, so it takes this
                // branch; the final order is HearingAid, Test (using the settings passed in), then
                // the base tabs.
                default:
                    m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.Test_Group, "HitTest", new SettingsIcon(), settings));
                    m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.HearingAid_Group, "HearingAid", new HearingAid2(), new HearingAidSetupViewModel("HIT")));
                    break;
            }
            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }
    }
}
