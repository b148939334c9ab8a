// Stands in for the host security console, and plays its part for the plug-in and no more: it creates
// the plug-in's entry tbmgrplugin.tbmgrMainPlugin as the console does, shows the Page of its Node in a
// window with the node's Icon and name, and runs the node's ShowHelp from a Help button. WPF: Windows only.
using System;
using System.Windows;
using System.Windows.Controls;
using DigitalPersona.Application.SDK.Plugin;

namespace ConsoleExample
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application app = new Application();
            tbmgrplugin.tbmgrMainPlugin plugin = new tbmgrplugin.tbmgrMainPlugin();
            IConsolePage node = plugin.Node;

            Button help = new Button { Content = "Help", Command = node.ShowHelp };
            DockPanel.SetDock(help, Dock.Bottom);
            DockPanel panel = new DockPanel();
            panel.Children.Add(help);
            panel.Children.Add(new Frame { Content = node.Page });
            app.Run(new Window { Title = node.FormalName + " - " + node.FriendlyName, Icon = node.Icon, Content = panel });
        }
    }
}
