// Stand-in for the suite's module interfaces: module, creator, controller, settings, setup, earside and playlist contracts.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>A module as the host sees it.</summary>
    public interface IModule
    {
        FrameworkElement View { get; }
        object Parameters { get; set; }
        string HelpFile { get; }
        void Activate();
        void Deactivate();
        bool ExecuteCommand(Commands command);
    }

    public interface IModuleCreator
    {
        IModule CreateModule(IModuleController moduleController);
    }

    /// <summary>What the host hands to a module.</summary>
    public interface IModuleController
    {
        ISettingsManager SettingsManager { get; }
        IKeyboardOverrider KeyboardOverrider { get; }
        IDialogHelper DialogHelper { get; }
        string ModuleTitle { get; set; }
        IHardware GetHardware(ModuleId moduleId);
    }

    /// <summary>Takes the host's keys from the module while set (the HIT module only hands it on).</summary>
    public interface IKeyboardOverrider
    {
    }

    /// <summary>The ear a module or test works on.</summary>
    public interface IEarsideController : INotifyPropertyChanged
    {
        Earside Earside { get; set; }
        void MakeDefaultEarside();
    }
}

namespace Common.Interfaces.Setup
{
    /// <summary>A settings object (notifies its changes).</summary>
    public interface ISettings : INotifyPropertyChanged
    {
    }

    /// <summary>Keeps one instance per settings type.</summary>
    public interface ISettingsManager
    {
        T GetSetting<T>() where T : class, ISettings, new();
    }

    public interface ISetupTab
    {
        string Header { get; }
        FrameworkElement Icon { get; }
        FrameworkElement View { get; }
    }

    /// <summary>A setup page: its tabs, the selected tab and its help file.</summary>
    public interface ISetup
    {
        ObservableCollection<ISetupTab> SetupTabs { get; }
        ISetupTab SelectedSetupTab { get; set; }
        string HelpFile { get; }
    }
}

namespace Common.Interfaces.Playlists
{
    /// <summary>Playlists of sound files (the HIT module offers none).</summary>
    public interface IPlaylistManager
    {
    }
}
