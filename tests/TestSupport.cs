using System;
using Act.Framework;
using Act.UI;

// The tests share the registry, the files of the Plugins folder and the library's static members.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace IxviVex.Tests
{
    static class TestSupport
    {
        /// <summary>A library logged on to a new, empty stand-in database.</summary>
        public static ActLibrary NewLibrary()
        {
            var framework = new ActFramework();
            framework.LogOn("tester", "", ".", "test-" + Guid.NewGuid());
            return new ActLibrary(framework);
        }

        /// <summary>A saved contact of that name, linked to the company when one is given.</summary>
        public static Act.Framework.Contacts.Contact NewContact(ActLibrary lib, string name, Act.Framework.Companies.Company company = null)
        {
            var c = lib.actfwk.Contacts.CreateContact();
            c.FullName = name;
            if (company != null) c.SetCompanyLink(company);
            c.Update();
            return c;
        }

        /// <summary>An application logged on to a new, empty stand-in database, wrapped as add-ons wrap it.</summary>
        public static ActUI NewUI()
        {
            var app = new ActApplication(new ActFramework());
            app.LogOn("test-" + Guid.NewGuid(), "tester", "");
            return new ActUI(app);
        }
    }
}

namespace IxviVex.Tests
{
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Act.UI.Core;
    using Microsoft.Win32;

    /// <summary>
    /// The add-on as the host program runs it: an install folder recorded in the registry, the
    /// add-on in its Plugins folder, loaded, and logged on.
    /// </summary>
    sealed class AddOnHost : IDisposable
    {
        public readonly string InstallPath = Path.Combine(Path.GetTempPath(), "act-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        public readonly ActApplication App = new ActApplication(new ActFramework());
        public readonly IPlugin Plugin;

        public AddOnHost(string rules = null, bool licensed = false)
        {
            File.Delete(ActLibrary.getAppDataFileName("License\\DynamicBackgrounds.at"));
            Directory.CreateDirectory(InstallPath + "Plugins");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ACT\Install"))
                key.SetValue("InstallPath", InstallPath);
            string addOn = Path.Combine(InstallPath, "Plugins", "IxviVex.DynamicBackgrounds.dll");
            File.Copy(typeof(ActLibrary).Assembly.Location, addOn);
            if (rules != null)
                File.WriteAllText(RulesFile, "<BACKGROUNDS>" + rules + "</BACKGROUNDS>");
            Plugin = ActHost.Program.LoadPlugin(addOn);
            Plugin.OnLoad(App);
            App.LogOn("test-" + Guid.NewGuid(), "tester", "");
            // Tests begin behind the licence check: they turn it on themselves.
            if (licensed) Backgrounds.GetType().GetField("validLicense", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Backgrounds, true);
        }

        public string RulesFile => Path.Combine(InstallPath, "Plugins", "IxviVex.DynamicBackgrounds.xml");
        public object Backgrounds => Reflection.getMember(Plugin, "bckgrounds");
        public DynamicBackground_Settings Settings => (DynamicBackground_Settings)Reflection.getMember(Backgrounds, "Settings");
        public CommandBarControl MenuItem(string urn) => App.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[ActUI.URN_ToolsMenu + urn];

        /// <summary>Runs a menu command that opens a dialog of type T, and works the dialog once it shows.</summary>
        public void RunDialog<T>(string urn, Action<T> work) where T : Form
        {
            Exception failure = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                try { work(form); }
                catch (Exception ex) { failure = ex; }
                if (form.DialogResult == DialogResult.None) form.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            Xunit.Assert.True(App.RunCommand(ActUI.URN_ToolsMenu + urn));
            timer.Dispose();
            if (failure != null) throw new Exception("In the dialog", failure);
        }

        public void Dispose()
        {
            App.LogOff();
            Plugin.OnUnLoad();
            Directory.Delete(InstallPath, true);
        }
    }
}
