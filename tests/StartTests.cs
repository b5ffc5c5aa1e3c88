/*
 * Checks that loading and logging on the add-on builds its Tools menu entries and their commands
 * and reads one colour rule from the rules file. It also checks that logging off removes the menu
 * and that logging on again restores it without adding a second view handler.
 */
using Xunit;

namespace IxviVex.Tests
{
    public class StartTests
    {
        [Fact]
        public void Logon_adds_the_menu_and_reads_the_rules_and_logoff_removes_the_menu()
        {
            // The host wraps this rule in BACKGROUNDS and writes it to the rules file in the
            // Plugins folder before the add-on loads.
            using (var host = new AddOnHost("<COLOUR RecordType=\"Contact\" Field=\"Children\" Operator=\"Greater Than\" Value=\"2\" Colour=\"Red\" />"))
            {
                Assert.Equal("Dynamic Backgrounds", host.MenuItem("/atDynamicBackgrounds").Text);
                Assert.Equal("Preferences...", host.MenuItem("/atDynamicBackgrounds/atDBPreferences").Text);
                Assert.Equal("Register", host.MenuItem("/atDynamicBackgrounds/atDBRegister").Text);
                Assert.True(host.App.HasCommand(ActUI.URN_ToolsMenu + "/atDynamicBackgrounds/atDBPreferences"));
                Assert.True(host.App.HasCommand(ActUI.URN_ToolsMenu + "/atDynamicBackgrounds/atDBRegister"));

                // Assert.Single fails unless exactly one contact mapping was read.
                ColourMapping rule = Assert.Single(host.Settings.Contact_Mappings);
                Assert.Equal("Children", rule.TriggerField.DisplayName);
                Assert.Equal(System.Drawing.Color.Red, rule.Colour);

                // ViewLoaded is non-public, so it is read by reflection; its handler count before
                // log-off is the baseline checked after logging on again.
                var viewLoaded = typeof(Act.UI.ActApplication).GetField("ViewLoaded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                int handlers = ((System.Delegate)viewLoaded.GetValue(host.App)).GetInvocationList().Length;
                host.App.LogOff();
                Assert.Null(host.MenuItem("/atDynamicBackgrounds"));

                // Logging on again adds the menu back, and no view handler twice.
                host.App.LogOn("again", "tester", "");
                Assert.Equal("Preferences...", host.MenuItem("/atDynamicBackgrounds/atDBPreferences").Text);
                Assert.Equal(handlers, ((System.Delegate)viewLoaded.GetValue(host.App)).GetInvocationList().Length);
            }
        }
    }
}
