/*
 * Builds rules files with Rule and starts an AddOnHost with them, licensed or not. A test makes a
 * record current, shows its detail view and reads the background colour of the view's PanelDetail.
 * The tests check that the first matching rule colours the panel and that changing the current
 * record or editing a trigger field recolours it, while other edits do not. They also cover how
 * each operator compares for each field type, that nothing is recoloured without the licence, and
 * that a rule on an unknown field is dropped when the file is read.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Act.Framework.MutableEntities;
using Act.UI;
using Xunit;

namespace IxviVex.Tests
{
    public class RecolourTests
    {
        /// <summary>
        /// One COLOUR element; tests join several and pass them to AddOnHost, with Red as the
        /// default colour.
        /// </summary>
        static string Rule(string recordType, string field, string op, string value, string colour = "Red") =>
            $"<COLOUR RecordType=\"{recordType}\" Field=\"{field}\" Operator=\"{op}\" Value=\"{value}\" Colour=\"{colour}\" />";

        /// <summary>Shows a detail view with the record as the current one; returns the view's background panel.</summary>
        static Panel Show(AddOnHost host, string viewName, MutableEntity record, out DetailView view)
        {
            var state = host.App.ApplicationState;
            // The record is made current before ShowView so the view loads with it; any view name
            // other than the first three is treated as an opportunity.
            switch (viewName)
            {
                case "Contact Detail": state.CurrentContact = (Act.Framework.Contacts.Contact)record; break;
                case "Company Detail": state.CurrentCompany = (Act.Framework.Companies.Company)record; break;
                case "Group Detail": state.CurrentGroup = (Act.Framework.Groups.Group)record; break;
                default: state.CurrentOpportunity = (Act.Framework.Opportunities.Opportunity)record; break;
            }
            view = new DetailView(viewName);
            host.App.ShowView(view);
            // The coloured panel is the view's PanelDetail member, fetched by name through
            // Reflection.getMember.
            return (Panel)Reflection.getMember(view, "PanelDetail");
        }

        static Act.Framework.Contacts.Contact Contact(AddOnHost host, string field = null, object value = null)
        {
            var contact = host.App.ActFramework.Contacts.CreateContact();
            contact.FullName = "Ann Lee";
            // The field is looked up by display name and set through its descriptor, and Update
            // then saves the record.
            if (field != null) host.App.ActFramework.Contacts.GetContactFieldDescriptor(field).SetValue(contact, value);
            contact.Update();
            return contact;
        }

        [Fact]
        public void The_detail_view_takes_the_colour_of_the_matching_rule()
        {
            using (var host = new AddOnHost(Rule("Contact", "Children", "Greater Than", "2"), licensed: true))
                Assert.Equal(Color.Red, Show(host, "Contact Detail", Contact(host, "Children", 3), out _).BackColor);
        }

        [Fact]
        public void Each_trigger_recolours_and_only_a_trigger_field_edit_does()
        {
            using (var host = new AddOnHost(Rule("Contact", "Children", "Greater Than", "2"), licensed: true))
            {
                var contacts = host.App.ActFramework.Contacts;
                var panel = Show(host, "Contact Detail", Contact(host, "Children", 1), out _);
                // The colour with no match is kept so the test can check it comes back.
                Color original = panel.BackColor;
                Assert.NotEqual(Color.Red, original);

                // Changing only the current contact recolours the panel already shown.
                host.App.ApplicationState.CurrentContact = Contact(host, "Children", 5);
                Assert.Equal(Color.Red, panel.BackColor);

                var current = host.App.ApplicationState.CurrentContact;
                // Children 0 is not greater than 2, so the panel returns to the captured default.
                contacts.GetContactFieldDescriptor("Children").SetValue(current, 0);
                Assert.Equal(original, panel.BackColor);

                // An edit of a field that is no trigger leaves the panel as it is.
                panel.BackColor = Color.Blue;
                contacts.GetContactFieldDescriptor("Title").SetValue(current, "Dr");
                Assert.Equal(Color.Blue, panel.BackColor);

                // A layout change lets the next load capture the new layout's own colour as the default.
                var layout = new ActUI(host.App).GetLayoutInfo(Act.UI.LayoutDesigner.LayoutType.Contact, "Contact Layout - Compact");
                host.App.UILayoutDesignerManager.SetCurrentLayout(layout);
                contacts.GetContactFieldDescriptor("Children").SetValue(current, 3);
                Assert.Equal(Color.Red, panel.BackColor);
                contacts.GetContactFieldDescriptor("Children").SetValue(current, 1);
                // After the layout change the hand-set Blue became the captured default, so 3
                // gives Red and 1 brings back Blue rather than the first default.
                Assert.Equal(Color.Blue, panel.BackColor);
            }
        }

        [Fact]
        public void Companies_groups_and_opportunities_are_recoloured_by_their_own_rules()
        {
            // Each record type is matched only against its own rules; "key" matches "Key
            // Accounts", so Starts With ignores case.
            string rules = Rule("Company", "Industry", "Equal To", "Retail", "Green") + Rule("Group", "Group Name", "Starts With", "key", "Yellow")
                + Rule("Opportunity", "Stage", "Equal To", "Proposal", "Purple");
            using (var host = new AddOnHost(rules, licensed: true))
            {
                var fw = host.App.ActFramework;
                var company = fw.Companies.CreateCompany();
                fw.Companies.GetCompanyFieldDescriptor("Industry").SetValue(company, "Retail");
                var group = fw.Groups.CreateGroup();
                group.Name = "Key Accounts";
                var opportunity = fw.Opportunities.CreateOpportunity();
                Assert.Equal(Color.Green, Show(host, "Company Detail", company, out _).BackColor);
                Assert.Equal(Color.Yellow, Show(host, "Group Detail", group, out _).BackColor);
                var panel = Show(host, "Opportunity Detail", opportunity, out _);
                // The new opportunity does not match yet; setting its Stage is what recolours the
                // open view.
                Assert.NotEqual(Color.Purple, panel.BackColor);
                opportunity.Stage = fw.StageManager.Processes.First().Stages.First(stage => stage.Name == "Proposal");
                Assert.Equal(Color.Purple, panel.BackColor);
            }
        }

        /// <summary>
        /// Text operators ignore case ("OFF" is found in "Chief Officer"). A value list such as
        /// "Gold;Silver" equals "silver". 12.25 is not greater than 12.5, and "Yes" matches a true
        /// flag. Today counts as a future date. Not Equal To matches an empty number field but not
        /// an empty text field.
        /// </summary>
        [Theory]
        [InlineData("Birth Date", "Equal To", "today-3", "today-3", true)]
        [InlineData("Birth Date", "Not Equal To", "today-3", "today-3", false)]
        [InlineData("Birth Date", "On or After", "today-3", "today-4", false)]
        [InlineData("Birth Date", "On or Before", "today-3", "today-3", true)]
        [InlineData("Birth Date", "Today", "", "today+0", true)]
        [InlineData("Birth Date", "Yesterday", "", "today+0", false)]
        [InlineData("Birth Date", "Is Future Date", "", "today+0", true)]
        [InlineData("Birth Date", "Is Past Date", "", "today+1", false)]
        [InlineData("Children", "Equal To", "2", "2", true)]
        [InlineData("Children", "Less Than", "2", "2", false)]
        [InlineData("Children", "Not Equal To", "2", "", true)]
        [InlineData("Credit Limit", "Greater Than", "12.5", "12.25", false)]
        [InlineData("Credit Limit", "Equal To", "12.5", "12.5", true)]
        [InlineData("City", "Contains", "OFF", "Chief Officer", true)]
        [InlineData("City", "Does Not Contain", "off", "Chief Officer", false)]
        [InlineData("City", "Equal To", "dr", "Dr", true)]
        [InlineData("City", "Ends With", "cer", "Chief Officer", true)]
        [InlineData("City", "Starts With", "cer", "Chief Officer", false)]
        [InlineData("City", "Not Equal To", "Dr", "", false)]
        [InlineData("Interests", "Equal To", "silver", "Gold;Silver", true)]
        [InlineData("Interests", "Does Not Contain", "silv", "Gold;Silver", false)]
        [InlineData("Interests", "Not Equal To", "silver", "Gold;Silver", false)]
        [InlineData("Do Not Call", "Equal To", "Yes", "true", true)]
        [InlineData("Do Not Call", "Equal To", "Yes", "", false)]
        public void A_rule_matches_by_its_operator_and_the_field_type(string field, string op, string ruleValue, string recordValue, bool matches)
        {
            // Turns "today-3" into the date three days back as yyyy-MM-dd; Substring(5) leaves
            // "-3" or "+0", which int.Parse accepts with its sign, and other values pass through.
            Func<string, string> date = v => v.StartsWith("today") ? DateTime.Today.AddDays(int.Parse(v.Substring(5))).ToString("yyyy-MM-dd") : v;
            using (var host = new AddOnHost(Rule("Contact", field, op, date(ruleValue)), licensed: true))
            {
                var panel = Show(host, "Contact Detail", Contact(host, field, date(recordValue)), out _);
                // Red is the rule's only colour, so Red means the rule matched.
                Assert.Equal(matches, panel.BackColor == Color.Red);
            }
        }

        [Fact]
        public void The_first_matching_rule_wins_and_no_match_keeps_the_captured_default()
        {
            // With Children 7, the 10 rule fails and the 5 rule matches first, giving Blue even
            // though the 0 rule also matches.
            string rules = Rule("Contact", "Children", "Greater Than", "10", "Red") + Rule("Contact", "Children", "Greater Than", "5", "Blue")
                + Rule("Contact", "Children", "Greater Than", "0", "Green");
            using (var host = new AddOnHost(rules, licensed: true))
            {
                var panel = Show(host, "Contact Detail", Contact(host, "Children", 7), out _);
                Assert.Equal(Color.Blue, panel.BackColor);
                // A contact with no Children value matches no rule and gets SystemColors.Control,
                // the default captured on load.
                host.App.ApplicationState.CurrentContact = Contact(host);
                Assert.Equal(SystemColors.Control, panel.BackColor);
            }
        }

        [Fact]
        public void Without_the_licence_nothing_is_recoloured()
        {
            // The licence flag is left out here, and the panel keeps its own colour.
            using (var host = new AddOnHost(Rule("Contact", "Children", "Greater Than", "2")))
                Assert.NotEqual(Color.Red, Show(host, "Contact Detail", Contact(host, "Children", 3), out _).BackColor);
        }

        [Fact]
        public void A_rule_on_a_field_that_does_not_exist_is_skipped_when_the_file_is_read()
        {
            using (var host = new AddOnHost(Rule("Contact", "No Such Field", "Equal To", "x") + Rule("Contact", "Title", "Equal To", "Dr")))
            {
                // The unknown field's rule is dropped when the file is read, leaving only the
                // Title rule and its trigger.
                ColourMapping rule = Assert.Single(host.Settings.Contact_Mappings);
                Assert.Equal("Title", rule.TriggerField.DisplayName);
                Assert.Single(host.Settings.Contact_Triggers);
            }
        }
    }
}
