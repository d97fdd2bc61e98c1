/*
 * Connects the Hit module to the host's module framework: ModuleCreator builds a HitModule, which
 * creates its view model and icon lazily on first access and then reuses them. Activate reads
 * ViewModel, which creates the view model, and then activates it. When the startup parameter asks
 * for calibration, Activate also queues the microphone-corrections screen to open once. Deactivate
 * forwards to the view model only if one exists.
 */
using System.Windows;
using System.Windows.Threading;
using Common.Icons;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.HitModule.ViewModels;
using Common.Interfaces.Enums;

namespace Modules.HitModule
{
    public class HitModule : Module
    {
        private HitModuleViewModel m_viewModel;
        private FrameworkElement m_icon;

        public HitModule(IModuleController moduleController)
            : base(moduleController, ModuleId.Hit, null)
        {
        }
        
        public override Modules.BaseModule.ViewModels.BaseModuleViewModel ViewModel
        {
            get { return m_viewModel ?? (m_viewModel = new HitModuleViewModel(this)); }
        }

        public override FrameworkElement Icon
        {
            get { return m_icon ?? (m_icon = new HitIcon()); }
        }

        public override FrameworkElement View
        {
            // Reads the field rather than the ViewModel property, so this returns null until
            // something, such as Activate, has created the view model.
            get { return m_viewModel?.View; }
        }

        public override bool IsAvailable => true;

        public override void Activate()
        {
            ViewModel.Activate();

            // Matches any non-empty string parameter that contains "calibrate" in any letter case,
            // for example "AutoCalibrate". A non-string parameter skips the block.
            if (  Parameters is string strParam && !string.IsNullOrEmpty(strParam) && strParam.IndexOf("calibrate", System.StringComparison.OrdinalIgnoreCase) >= 0 )
            {
                // Consume the startup parameter to prevent this block from being triggered 
                // the second time this module instance is activated later on.
                Parameters = null;

                // BeginInvoke queues the call on the current thread's dispatcher, so
                // ShowMicCorrections runs after Activate has returned, not during it.
                Dispatcher.CurrentDispatcher?.BeginInvoke(new System.Action(() =>
                {
                    // m_viewModel is non-null here because the ViewModel getter called at the
                    // start of Activate created it.
                    m_viewModel.ShowMicCorrections();
                }));
            }
        }

        public override void Deactivate()
        {
            // The null check makes deactivating a module whose view model was never created a
            // no-op.
            m_viewModel?.Deactivate();
        }
    }

    public class ModuleCreator : IModuleCreator
    {
        public IModule CreateModule(IModuleController moduleController)
        {
            return new HitModule(moduleController);
        }
    }
}
