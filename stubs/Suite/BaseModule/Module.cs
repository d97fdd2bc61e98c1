// Stand-in for the suite's module base and for the host side of a module: the ModuleController with settings, hardware, dialogs and title.
using System;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Cores.Hit;
using Modules.BaseModule.ViewModels;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Modules.BaseModule
{
    public abstract class Module : IModule
    {
        protected Module(IModuleController moduleController, ModuleId moduleId, object parameters)
        {
            ModuleController = moduleController;
            ModuleId = moduleId;
            Parameters = parameters;
        }

        public IModuleController ModuleController { get; }

        public ModuleId ModuleId { get; }

        /// <summary>The start parameters the host passed (e.g. "calibrate").</summary>
        public object Parameters { get; set; }

        public abstract BaseModuleViewModel ViewModel { get; }

        public abstract FrameworkElement Icon { get; }

        public abstract FrameworkElement View { get; }

        public abstract bool IsAvailable { get; }

        public string HelpFile => ViewModel.CurrentHelpFile;

        public abstract void Activate();

        public abstract void Deactivate();

        public bool ExecuteCommand(Commands command) => ViewModel.ExecuteCommand(command);
    }

    /// <summary>Keeps one instance of each settings type.</summary>
    public class SettingsManager : ISettingsManager
    {
        private readonly Dictionary<Type, ISettings> m_settings = new Dictionary<Type, ISettings>();

        public T GetSetting<T>() where T : class, ISettings, new()
        {
            if (!m_settings.TryGetValue(typeof(T), out ISettings settings))
            {
                m_settings[typeof(T)] = settings = new T();
            }
            return (T)settings;
        }
    }

    public class KeyboardOverrider : IKeyboardOverrider
    {
    }

    /// <summary>
    /// The host's side of a module: settings (registered as the ISettingsManager service), the test box as hardware,
    /// the dialog helper (also set as SuiteProps.Dialog), the keyboard overrider and the module title shown by the host.
    /// </summary>
    public class ModuleController : PropertyChangeHelper, IModuleController
    {
        private IHardware m_hardware;
        private string m_moduleTitle;

        public ModuleController()
        {
            SuiteProps.Register<ISettingsManager>(SettingsManager);
            SuiteProps.Dialog = DialogHelper;
        }

        public ISettingsManager SettingsManager { get; } = new SettingsManager();

        public IKeyboardOverrider KeyboardOverrider { get; } = new KeyboardOverrider();

        public IDialogHelper DialogHelper { get; } = new DialogHelper();

        public string ModuleTitle { get => m_moduleTitle; set => SetProperty(value, ref m_moduleTitle); }

        /// <summary>The HIT test box (one instance, shared by every module that asks).</summary>
        public IHardware GetHardware(ModuleId moduleId)
        {
            return m_hardware ?? (m_hardware = new HitBox());
        }
    }
}
