// Example of the simulator host's part: loads each plug-in assembly named on the command line,
// creates its IPlugin, shows each plug-in's Content in a tab under its DisplayName and calls
// PrepareToClose on every plug-in when the window closes.
// Usage (Windows): PluginHost.exe path\to\PluginASLMonitor.dll [more plug-in dlls]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using LaerdalSimulatorAPI;

namespace PluginHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The application exists before the plug-ins are created, as plug-ins use its dispatcher.
            var app = new Application();
            var plugins = new List<IPlugin>();
            var tabs = new TabControl();

            foreach (string path in args)
            {
                // LoadFrom also resolves the plug-in's own dependencies from its folder; the
                // LaerdalSimulatorAPI it references is the host's, so IPlugin is the same type.
                Assembly assembly = Assembly.LoadFrom(path);
                Type type = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
                var plugin = (IPlugin)Activator.CreateInstance(type);
                plugin.Create();
                plugin.SetupParameters();
                plugins.Add(plugin);
                tabs.Items.Add(new TabItem { Header = plugin.DisplayName, Content = plugin.Content });
            }

            var window = new Window { Title = "Plug-in host", Width = 1024, Height = 768, Content = tabs };
            window.Closing += (s, e) => plugins.ForEach(p => p.PrepareToClose());
            app.Run(window);
        }
    }
}
