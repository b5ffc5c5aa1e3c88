/*
 * Drives the frmConfigure dialog through its named controls inside an AddOnHost, then reads the
 * rules file back with DynamicBackground_XML to check what was saved. The helpers select a tab
 * before clicking, so a shared button acts on that tab's page. They also fill a new row's field,
 * operator, value and colour. The tests cover saving and reopening rules, showing a saved rule in
 * its row, removing and moving rows, and Cancel writing nothing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Framework.MutableEntities;
using Xunit;

namespace IxviVex.Tests
{
    public class PreferencesTests
    {
        const string Preferences = "/atDynamicBackgrounds/atDBPreferences";

        /// <summary>
        /// Controls.Find searches every level below parent, and Single fails the test if the name
        /// is missing or used twice.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// A page's rows are the ctrlColourConfig controls in panel "flp" plus the page name, in
        /// display order; the cast throws if the panel holds any other control.
        /// </summary>
        static ctrlColourConfig[] Rows(frmConfigure form, string page) => Find<FlowLayoutPanel>(form, "flp" + page).Controls.Cast<ctrlColourConfig>().ToArray();

        static void Click(frmConfigure form, string page, string button)
        {
            // There is only one btnAdd, btnUp and btnRemove in the form (Single would throw
            // otherwise), so the selected tab decides which page a click acts on.
            var tabs = Find<TabControl>(form, "tabRecords");
            tabs.SelectedTab = tabs.TabPages["tab" + page];
            Find<Button>(form, button).PerformClick();
        }

        static ctrlColourConfig AddRow(frmConfigure form, string page, string field, string op, string value, Color colour)
        {
            Click(form, page, "btnAdd");
            // The new row is taken as the last one, which relies on btnAdd appending.
            var row = Rows(form, page).Last();
            var fields = Find<ComboBox>(row, "cmbField");
            // The field is picked by display name among the combo's descriptors, so two fields
            // with the same display name would fail here.
            fields.SelectedItem = fields.Items.Cast<MutableEntityFieldDescriptor>().Single(f => f.DisplayName == field);
            Find<ComboBox>(row, "cmbOperator").SelectedItem = op;
            // A null value leaves the value combo untouched.
            if (value != null) Find<ComboBox>(row, "cmbValue").Text = value;
            Find<Panel>(row, "pnlColour").BackColor = colour;
            return row;
        }

        /// <summary>
        /// Reads the rules file from disk, not host.Settings, and flattens each mapping to field,
        /// operator, value and colour name, for example "Children Greater Than 2 Red".
        /// </summary>
        static string[] Saved(AddOnHost host, Func<DynamicBackground_Settings, System.Collections.Generic.List<ColourMapping>> page) =>
            page(DynamicBackground_XML.readXmlConfiguration(new ActUI(host.App), host.RulesFile))
                .Select(m => m.TriggerFieldName + " " + m.Operator + " " + m.FieldValue + " " + m.Colour.Name).ToArray();

        [Fact]
        public void Rules_added_in_the_dialog_are_saved_to_the_rules_file_and_shown_again()
        {
            using (var host = new AddOnHost())
            {
                host.RunDialog<frmConfigure>(Preferences, form =>
                {
                    // The host here has no licence, and the status label says so.
                    Assert.Contains("unregistered", Find<Label>(form, "lblStatus").Text);
                    AddRow(form, "Contact", "Children", "Greater Than", "2", Color.Red);
                    AddRow(form, "Contact", "City", "Contains", "Syd", Color.Blue);
                    AddRow(form, "Company", "Industry", "Equal To", "Retail", Color.Green);
                    Find<Button>(form, "btnOK").PerformClick();
                });

                // Each page's rules go to their own list in the order the rows were added.
                Assert.Equal(new[] { "Children Greater Than 2 Red", "City Contains Syd Blue" }, Saved(host, s => s.Contact_Mappings));
                Assert.Equal(new[] { "Industry Equal To Retail Green" }, Saved(host, s => s.Company_Mappings));
                Assert.Equal(2, host.Settings.Contact_Mappings.Count);
                // Two rules on two different fields give two triggers.
                Assert.Equal(2, host.Settings.Contact_Triggers.Count);

                // Reopening the dialog rebuilds one row per saved rule.
                host.RunDialog<frmConfigure>(Preferences, form =>
                {
                    Assert.Equal(new[] { "Children", "City" }, Rows(form, "Contact").Select(r => r.GetColourMapping().TriggerFieldName));
                    Assert.Single(Rows(form, "Company"));
                });
            }
        }

        [Fact]
        public void A_saved_rule_shows_in_its_row_and_a_new_row_offers_its_field_s_operators()
        {
            string date = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
            // One colour is a name and one is a #AARRGGBB value, compared below as ARGB 255, 16,
            // 32, 48; the date is two days back so it can be checked against DateTime.Today.
            string rules = $"<COLOUR RecordType=\"Contact\" Field=\"Address 1\" Operator=\"Starts With\" Value=\"1 Main\" Colour=\"Red\" />"
                + $"<COLOUR RecordType=\"Contact\" Field=\"Birth Date\" Operator=\"On or Before\" Value=\"{date}\" Colour=\"#FF102030\" />";
            using (var host = new AddOnHost(rules))
                host.RunDialog<frmConfigure>(Preferences, form =>
                {
                    var rows = Rows(form, "Contact");
                    Assert.Equal("Address 1", ((MutableEntityFieldDescriptor)Find<ComboBox>(rows[0], "cmbField").SelectedItem).DisplayName);
                    Assert.Equal("Starts With", Find<ComboBox>(rows[0], "cmbOperator").Text);
                    Assert.Equal("1 Main", Find<ComboBox>(rows[0], "cmbValue").Text);
                    Assert.Equal(Color.Red, Find<Panel>(rows[0], "pnlColour").BackColor);
                    ColourMapping dateRule = rows[1].GetColourMapping();
                    Assert.Equal(DateTime.Today.AddDays(-2), dateRule.DateFieldValue);
                    Assert.Equal("On or Before", dateRule.Operator);
                    Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), dateRule.Colour.ToArgb());

                    // The field list's first field is selected in a new row, with its operators ready.
                    Click(form, "Contact", "btnAdd");
                    Assert.Equal("Equal To", Find<ComboBox>(Rows(form, "Contact").Last(), "cmbOperator").Text);
                });
        }

        [Fact]
        public void Remove_and_move_change_the_saved_rules_and_Cancel_saves_nothing()
        {
            using (var host = new AddOnHost())
            {
                host.RunDialog<frmConfigure>(Preferences, form =>
                {
                    AddRow(form, "Group", "Group Name", "Contains", "a", Color.Red);
                    AddRow(form, "Group", "Description", "Contains", "b", Color.Blue);
                    AddRow(form, "Group", "Group Name", "Contains", "c", Color.Green);
                    // Rows are a, b, c after adding; two Up clicks on the new row c give c, a, b.
                    Click(form, "Group", "btnUp");
                    Click(form, "Group", "btnUp");
                    var rows = Rows(form, "Group");
                    // The selection is cleared first so only b, now rows[2], is removed, leaving c
                    // then a.
                    form.ClearSelection((FlowLayoutPanel)rows[2].Parent);
                    rows[2].IsSelected = true;
                    Click(form, "Group", "btnRemove");
                    Find<Button>(form, "btnOK").PerformClick();
                });
                Assert.Equal(new[] { "Group Name Contains c Green", "Group Name Contains a Red" }, Saved(host, s => s.Group_Mappings));
                // Both remaining rules use Group Name, so they share a single trigger.
                Assert.Single(host.Settings.Group_Triggers);

                // Deleting the file lets the Cancel check tell whether anything was written.
                File.Delete(host.RulesFile);
                host.RunDialog<frmConfigure>(Preferences, form =>
                {
                    AddRow(form, "Opportunity", "Stage", "Equal To", "Proposal", Color.Red);
                    Find<Button>(form, "btnCancel").PerformClick();
                });
                Assert.False(File.Exists(host.RulesFile));
                // The earlier two group rules are still in host.Settings, so Cancel changed
                // neither the file nor the settings in memory.
                Assert.Equal(2, host.Settings.Group_Mappings.Count);
            }
        }
    }
}
