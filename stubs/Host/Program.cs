// A short host program that stands in for Act!: it does Act!'s part for the add-on, on the
// in-memory Act! stand-in. It records its install folder as Act!'s installer does, loads the
// add-on from its Plugins folder, logs on, and shows a menu bar and the four detail views.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.UI;
using Microsoft.Win32;

namespace ActHost
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ACT\Install"))
                key.SetValue("InstallPath", folder);

            Application.EnableVisualStyles();
            var app = new ActApplication(new ActFramework());
            IPlugin plugin = LoadPlugin(Path.Combine(folder, "Plugins", "IxviVex.DynamicBackgrounds.dll"));
            plugin.OnLoad(app);
            app.LogOn("Demo", Environment.UserName, "");

            var window = new MainWindow(app);
            window.FormClosed += (s, e) => { app.LogOff(); plugin.OnUnLoad(); };
            Application.Run(window);
        }

        /// <summary>Creates the add-on's class that implements IPlugin, as Act! does.</summary>
        public static IPlugin LoadPlugin(string path)
        {
            var assembly = System.Reflection.Assembly.LoadFrom(path);
            Type[] types;
            // Types that cannot be loaded here (the WPF dialog, under Mono) are passed over.
            try { types = assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            Type type = types.First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            return (IPlugin)Activator.CreateInstance(type, true);
        }
    }
}
