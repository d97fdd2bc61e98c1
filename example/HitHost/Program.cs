/*
 * Hosts the HIT module in a WPF window. It reads an optional access level from the arguments and
 * signs in with it, then creates and activates the module with the remaining arguments as its
 * start parameters. A menu forwards commands and the coupler state to the module and its box, and
 * closing the window deactivates the module.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Cores.Hit;
using Modules.BaseModule;
using Modules.HitModule;
using Seldavex.MvvmTools.Converters;

namespace HitHost
{
    /// <summary>
    /// The shortest host of the HIT module: does the suite's part of loading, starting and stopping it.
    /// Usage: HitHost [--access LEVEL] [start parameter, e.g. calibrate]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var controller = new ModuleController();

            var access = AccessLevel.User;
            var accessIndex = Array.FindIndex(args, a => a == "--access");
            // A "--access" with no following value, or one that names no AccessLevel (case is
            // ignored), prints usage and returns 1; without the flag, the level stays User.
            if (accessIndex >= 0 && (accessIndex + 1 >= args.Length || !Enum.TryParse(args[accessIndex + 1], true, out access)))
            {
                Console.Error.WriteLine("Usage: HitHost [--access " + string.Join("|", Enum.GetNames(typeof(AccessLevel))) + "] [calibrate]");
                return 1;
            }
            AccessManager.SignIn(access);

            var module = new ModuleCreator().CreateModule(controller);
            // Drops the flag and its value by index, so "--access L calibrate" leaves only
            // "calibrate"; several leftovers are joined with spaces.
            var parameters = args.Where((a, i) => accessIndex < 0 || (i != accessIndex && i != accessIndex + 1)).ToArray();
            if (parameters.Length > 0)
            {
                module.Parameters = string.Join(" ", parameters);
            }
            module.Activate();

            // The host's commands, as the suite sends them from its menu and keys.
            var commands = new MenuItem { Header = "Commands" };
            // Each value except None gets its own item, and each click lambda captures that item's
            // command.
            foreach (Commands command in Enum.GetValues(typeof(Commands)).Cast<Commands>().Where(c => c != Commands.None))
            {
                var item = new MenuItem { Header = EnumLocalizationConverter.Convert(command) };
                item.Click += (sender, e) => module.ExecuteCommand(command);
                commands.Items.Add(item);
            }
            // Taking the hearing aid out of the box's coupler, e.g. for the HIT box verification.
            var box = (HitBox)controller.GetHardware(ModuleId.Hit);
            // The checkbox starts from the box's current state.
            var inCoupler = new MenuItem { Header = "Hearing aid in the coupler", IsCheckable = true, IsChecked = box.HearingAidInCoupler };
            // A checkable MenuItem toggles IsChecked before Click is raised, so the new state is
            // what gets written.
            inCoupler.Click += (sender, e) => box.HearingAidInCoupler = inCoupler.IsChecked;
            var help = new MenuItem { Header = "Help file" };
            help.Click += (sender, e) => MessageBox.Show(module.HelpFile ?? "No help file for this test.", "Help");

            var panel = new DockPanel();
            var menu = new Menu { Items = { commands, inCoupler, help } };
            DockPanel.SetDock(menu, Dock.Top);
            panel.Children.Add(menu);
            panel.Children.Add(module.View);

            var window = new Window { Content = panel, Width = 1200, Height = 800 };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(ModuleController.ModuleTitle)) { Source = controller });
            // Run returns once this main window closes, after the module has been deactivated.
            window.Closed += (sender, e) => module.Deactivate();
            return application.Run(window);
        }
    }
}
