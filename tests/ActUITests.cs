/*
 * Exercises ActUI, the layer that adds menus, toolbar buttons, view tabs and layout switches to
 * the application, plus its FillComboBox helper, against the application object built by
 * TestSupport.NewUI. Menu and toolbar entries are addressed by URN strings under Root. A URN given
 * a handler becomes a registered command, so removal is checked in three places: the command bar's
 * collection, the Exists lookups and app.HasCommand. Each test builds its own ActUI, so no state
 * carries from one test to the next.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Framework.Companies;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.UI;
using Act.UI.Core;
using Act.UI.LayoutDesigner;
using Act.UI.PickList;
using IxviVex.UI;
using Xunit;

namespace IxviVex.Tests
{
    public class ActUITests
    {
        /// <summary>
        /// Menu URN that every test builds under; children are named by appending "/segment", and
        /// GetParentURN strips the last segment back off.
        /// </summary>
        const string Root = "act-ui://com.act/application/menu/ixvivex";

        /// <summary>
        /// Command bar that holds the top-level menus; tests count its controls to see a root menu
        /// come and go.
        /// </summary>
        static CommandBar Menus(ActUI ui) => ui.actapp.Explorer.CommandBarCollection["Connected Menus"];
        /// <summary>
        /// Looked up with the same ActUI.ContactDetailToolbar constant the tests pass to ActUI, so
        /// buttons created with it are found here.
        /// </summary>
        static CommandBar Toolbar(ActUI ui) => ui.actapp.Explorer.CommandBarCollection[ActUI.ContactDetailToolbar];

        [Fact]
        public void An_add_on_adds_its_menu_toolbar_button_and_tab_then_removes_them()
        {
            var ui = TestSupport.NewUI();
            var app = ui.actapp;
            // ran records the URN the menu handler receives, which shows that RunCommand reached
            // this item's handler.
            string settings = Root + "/settings", ran = null;

            ui.CreateMenu(Root, "IxviVex");
            Assert.True(ui.CreateMenuItem(settings, "Settings", "Open settings", u => ran = u));
            // The button reuses the menu item's URN, so both share one command, and the single
            // RemoveMenuItem call further down takes out both.
            Assert.True(ui.CreateToolBarButton(settings, ActUI.ContactDetailToolbar, "Settings", "Open settings"));
            Assert.True(ui.ExistsMenuItem(settings));
            Assert.True(ui.ExistsToolbarItem(settings, ActUI.ContactDetailToolbar));
            Assert.True(app.RunCommand(settings));
            Assert.Equal(settings, ran);

            // AddTabTo_CurrentView and ChangeLayout act on the view currently shown, so ShowView
            // must come before them.
            var view = new DetailView("Contact Detail");
            app.ShowView(view);
            Assert.True(ui.IsCurrentView("Contact Detail"));
            // setPageActive true makes the new page the selected tab, which GetActiveTabName then
            // reports.
            ui.AddTabTo_CurrentView(new TabPage("IxviVex"), setPageActive: true);
            Assert.Equal("IxviVex", ui.GetActiveTabName(view));
            ui.ChangeLayout("Contact Layout - Compact");
            // On a contact detail view ChangeLayout switches the Contact layout, which is read
            // back from the layout designer manager.
            Assert.Equal("Contact Layout - Compact", app.UILayoutDesignerManager.GetCurrentLayout(LayoutType.Contact).layoutName);

            // Passing the toolbar name removes the button as well, and the command is unregistered
            // along with the menu item.
            ui.RemoveMenuItem(settings, ActUI.ContactDetailToolbar);
            Assert.False(ui.ExistsMenuItem(settings));
            Assert.False(ui.ExistsToolbarItem(settings, ActUI.ContactDetailToolbar));
            Assert.False(app.HasCommand(settings));
        }

        [Fact]
        public void Menus_are_replaced_placed_nested_and_removed_by_urn()
        {
            var ui = TestSupport.NewUI();
            var app = ui.actapp;
            // Baseline count of root menus, so the asserts hold whatever menus the application
            // already has.
            int roots = Menus(ui).ControlCollection.Count;
            string first = null;

            // A second CreateMenu for the same URN replaces the item and its handler.
            ui.CreateMenu(Root, "Old", u => first = "old");
            ui.CreateMenu(Root, "IxviVex", u => first = "new");
            // Only one more root after both CreateMenu calls, not two.
            Assert.Equal(roots + 1, Menus(ui).ControlCollection.Count);
            Assert.Equal("IxviVex", ui.GetMenuItem(Root).Text);
            app.RunCommand(Root);
            Assert.Equal("new", first);

            // Position 0 goes first, -1 appends; separator, disabled state and icon are applied.
            Assert.True(ui.CreateMenuItem(Root + "/b", "B"));
            Assert.True(ui.CreateMenuItem(Root + "/c", "C", hasSeparatorAbove: true, isEnabled: false, icon: new Bitmap(16, 16)));
            Assert.True(ui.CreateMenuItem(Root + "/a", "A", position: 0));
            var root = ui.GetMenuItemObject(Root);
            Assert.Equal(new[] { "A", "B", "C" }, root.SubItems.Select(s => s.Text));
            var c = root.SubItems[2];
            Assert.True(c.BeginGroup);
            Assert.False(c.Enabled);
            Assert.Equal(CommandBarControl.ItemDisplayStyle.TextAndImage, c.DisplayStyle);
            // A had no icon, so it keeps the plain Text style.
            Assert.Equal(CommandBarControl.ItemDisplayStyle.Text, root.SubItems[0].DisplayStyle);

            // Items nest under items; nested ones are found with or without a trailing slash.
            Assert.True(ui.CreateMenuItem(Root + "/b/deep", "Deep"));
            // GetMenuItemObject and the GetMenuItem overload that searches a given control array
            // return the same instance.
            Assert.Same(root.SubItems[1].SubItems[0], ui.GetMenuItemObject(Root + "/b/deep/"));
            Assert.Same(root.SubItems[1].SubItems[0], ui.GetMenuItem(Root + "/b/deep/", Menus(ui).ControlCollection.ToArray()));
            // The trailing slash is accepted for nested URNs only; the root URN with one finds
            // nothing.
            Assert.Null(ui.GetMenuItemObject(Root + "/"));
            Assert.Equal(Root + "/b", ui.GetParentURN(Root + "/b/deep"));
            // GetParentURN works on any URN, the built-in menu URN included, by dropping its last
            // segment.
            Assert.Equal("act-ui://com.act/application/menu", ui.GetParentURN(ActUI.URN_Menu));

            ui.EnableMenuItem(Root + "/c");
            ui.HideMenuItem(Root + "/a");
            ui.TickMenuItem(Root + "/b");
            ui.RenameMenuItem(Root + "/b/deep", "Deeper");
            // A URN with no item is ignored rather than raising, and EnableMenuItem with no flag
            // enables, as item C shows.
            ui.EnableMenuItem(Root + "/missing", false);
            Assert.True(c.Enabled);
            Assert.False(root.SubItems[0].IsVisible);
            // TickMenuItem sets Checked, which lives on CommandBarButton, hence the cast.
            Assert.True(((CommandBarButton)root.SubItems[1]).Checked);
            Assert.Equal("Deeper", ui.GetMenuItem(Root + "/b/deep").Text);

            // A sub-item leaves its parent; a root menu leaves the menu bar, taking its items.
            ui.RemoveMenuItem(Root + "/b");
            Assert.Equal(new[] { "A", "C" }, root.SubItems.Select(s => s.Text));
            // Removing B also removes its nested child.
            Assert.False(ui.ExistsMenuItem(Root + "/b/deep"));
            ui.RemoveMenuItem(Root);
            Assert.Equal(roots, Menus(ui).ControlCollection.Count);
            Assert.False(ui.ExistsMenuItem(Root + "/a"));
            // Removing the root also unregisters the command given to CreateMenu.
            Assert.False(app.HasCommand(Root));
        }

        [Fact]
        public void Toolbar_buttons_are_created_changed_and_removed()
        {
            var ui = TestSupport.NewUI();
            var app = ui.actapp;
            // The icon path is made unique with a Guid and does not exist yet, which the first
            // button relies on.
            string urn = Root + "/export", icon = Path.Combine(Path.GetTempPath(), "ixvivex-" + Guid.NewGuid() + ".png");
            // Registered up front, so the command outlives button removal unless removal is told
            // to unregister it.
            app.RegisterCommand(urn, u => { }, RegisterType.Replace);

            // A toolbar name that matches no command bar, here a plural variant of the real one,
            // makes creation return false and add nothing.
            Assert.False(ui.CreateToolBarButton(urn, "Contact Detail Toolbars", "Export", "Export"));
            Assert.False(ui.ExistsToolbarItem(urn, "Contact Detail Toolbars"));

            // An icon file that is missing gives a text button whatever style was asked for.
            Assert.True(ui.CreateToolBarButton(urn, ActUI.ContactDetailToolbar, "Export", "Export", true, icon, CommandBarControl.ItemDisplayStyle.Image));
            // Toolbar buttons are keyed by URN in the bar's control collection.
            var button = Toolbar(ui).ControlCollection[urn];
            Assert.Null(button.Image);
            Assert.Equal(CommandBarControl.ItemDisplayStyle.Text, button.DisplayStyle);
            // The true argument sets BeginGroup, the toolbar counterpart of a separator.
            Assert.True(button.BeginGroup);
            // Without the third argument the button goes but the command registered above stays.
            ui.RemoveToolbarItem(urn, ActUI.ContactDetailToolbar);
            Assert.True(app.HasCommand(urn));

            try
            {
                // The bitmap exists only for the create call and is deleted in finally; the Image
                // assert afterwards shows the picture was read in while the file was there.
                using (var bmp = new Bitmap(16, 16)) bmp.Save(icon);
                Assert.True(ui.CreateToolBarButton(urn, ActUI.ContactListToolbar, "Export", "Export", false, icon, CommandBarControl.ItemDisplayStyle.Image));
            }
            finally { File.Delete(icon); }
            var bar = app.Explorer.CommandBarCollection[ActUI.ContactListToolbar];
            button = bar.ControlCollection[urn];
            Assert.NotNull(button.Image);
            Assert.Equal(CommandBarControl.ItemDisplayStyle.Image, button.DisplayStyle);

            int changes = 0;
            // Counts Changed events so the rename can be shown to raise exactly one.
            bar.Changed += (s, e) => changes++;
            ui.RenameToolbarItem(urn, ActUI.ContactListToolbar, "Export all");
            Assert.Equal(1, changes);
            // RenameToolbarItem changes the tooltip, while RenameToolBarButton below changes the
            // visible text.
            Assert.Equal("Export all", button.ToolTip);
            ui.RenameToolBarButton(urn, ActUI.ContactListToolbar, "Export now");
            // An unknown toolbar name is ignored without throwing.
            ui.RenameToolBarButton(urn, "No Such Toolbar", "Ignored");
            ui.EnableToolBarButton(urn, ActUI.ContactListToolbar, false);
            ui.HideToolBarButton(urn, ActUI.ContactListToolbar);
            Assert.Equal("Export now", button.Text);
            Assert.False(button.Enabled);
            Assert.False(button.IsVisible);

            // With an unknown toolbar nothing is removed, so the command is kept even though
            // unregistering was asked for.
            ui.RemoveToolbarItem(urn, "No Such Toolbar", true);
            Assert.True(app.HasCommand(urn));
            // On the real toolbar the true flag removes the button and unregisters the command,
            // leaving the bar empty.
            ui.RemoveToolbarItem(urn, ActUI.ContactListToolbar, true);
            Assert.Equal(0, bar.ControlCollection.Count);
            Assert.False(app.HasCommand(urn));
        }

        [Fact]
        public void Tabs_go_after_a_named_tab_or_at_a_position()
        {
            var ui = TestSupport.NewUI();
            // A fresh Company Detail view; its starting tabs are Notes and History, as the first
            // assert shows.
            var view = new DetailView("Company Detail");
            // Reads the tab captions in order, so each assert checks both presence and position.
            Func<string[]> names = () => ui.GetTabControl(view).TabPages.Cast<TabPage>().Select(t => t.Text).ToArray();
            var after = new TabPage("After Notes");
            var first = new TabPage("First");

            // After a named tab the page is inserted but not made active.
            ui.AddTabTo_View(view, after, 0, "Notes", true);
            Assert.Equal(new[] { "Notes", "After Notes", "History" }, names());
            Assert.Equal("Notes", ui.GetActiveTabName(view));
            // Position 0 with no named tab inserts first, and this time setPageActive does make
            // the page active.
            ui.AddTabTo_View(view, first, 0, null, true);
            // A tab name that is not found falls back to the position, and -1 appends.
            ui.AddTabTo_View(view, new TabPage("Last"), -1, "No such tab");
            Assert.Equal(new[] { "First", "Notes", "After Notes", "History", "Last" }, names());
            Assert.Equal("First", ui.GetActiveTabName(view));

            int index;
            // The index is zero-based: First, Notes, After Notes.
            Assert.Same(after, ui.GetTabPageAndIndex(view, "After Notes", out index));
            Assert.Equal(2, index);
            // Lookup by caption is case-sensitive; a miss returns null and sets index to -1.
            Assert.Null(ui.GetTabPageAndIndex(view, "after notes", out index));
            Assert.Equal(-1, index);
            Assert.Same(first, ui.GetTabPage(view, "First"));
            Assert.Null(ui.GetTabPage(view, "Missing"));

            ui.SetActiveTab("History", view);
            // An unknown name leaves the active tab unchanged.
            ui.SetActiveTab("Missing", view);
            Assert.Equal("History", ui.GetActiveTabName(view));
            ui.RemoveTabFrom_View(view, after);
            Assert.Equal(new[] { "First", "Notes", "History", "Last" }, names());
        }

        [Fact]
        public void Layouts_change_only_on_a_detail_view_and_when_different()
        {
            var ui = TestSupport.NewUI();
            var app = ui.actapp;
            var layouts = app.UILayoutDesignerManager;
            int changing = 0;
            // Counts LayoutChanging events to tell real switches from ignored requests.
            app.ApplicationState.LayoutChanging += (l, e) => changing++;

            // Layouts are looked up within a layout type, so a contact layout name under Group
            // gives null.
            Assert.Equal("Group Layout - Compact", ui.GetLayoutInfo(LayoutType.Group, "Group Layout - Compact").layoutName);
            Assert.Null(ui.GetLayoutInfo(LayoutType.Group, "Contact Layout - Compact"));

            app.ShowView(new DetailView("Opportunity Detail"));
            // Asking for the layout that is already current raises no event, and an unknown name
            // is ignored as well.
            ui.ChangeLayout("Opportunity Layout");
            ui.ChangeLayout("No such layout");
            Assert.Equal(0, changing);
            ui.ChangeLayout("Opportunity Layout - Compact");
            Assert.Equal(1, changing);
            Assert.Equal("Opportunity Layout - Compact", layouts.GetCurrentLayout(LayoutType.Opportunity).layoutName);

            // Contact List is not a detail view, so the ChangeLayout below leaves the Contact
            // layout as it was.
            app.ShowView(new DetailView("Contact List"));
            // IsCurrentView compares view names case-sensitively.
            Assert.False(ui.IsCurrentView("contact list"));
            ui.ChangeLayout("Contact Layout - Compact");
            Assert.Equal("Contact Layout", layouts.GetCurrentLayout(LayoutType.Contact).layoutName);
        }

        [Fact]
        public void The_active_field_email_setup_and_sort_order_are_read_from_the_ui()
        {
            var ui = TestSupport.NewUI();
            var view = new DetailView("Contact Detail");
            // The editor sits inside a pick-list control that carries the E-mail field descriptor;
            // the plain TextBox has no such parent.
            var email = ui.Contacts.getFieldDescriptor("E-mail");
            var editor = new TextBox();
            var picker = new BasePickListControl { FieldDescriptor = email };
            var plain = new TextBox();
            picker.Controls.Add(editor);
            view.Controls.Add(picker);
            view.Controls.Add(plain);
            ui.actapp.ShowView(view);

            view.ActiveControl = editor;
            // Focus on the inner editor still yields the field, which comes from the enclosing
            // BasePickListControl's descriptor.
            Assert.Equal("E-mail", ui.GetActiveFieldName());
            view.ActiveControl = plain;
            Assert.Null(ui.GetActiveFieldName());
            Assert.Same(email, ui.GetFieldDescriptorFromControl(picker));
            Assert.Null(ui.GetFieldDescriptorFromControl(null));

            // Both checks follow UIEmailManager.IsSetup; while it is false EnsureEmailConfigured
            // returns false too.
            Assert.False(ui.IsEmailConfigured());
            Assert.False(ui.EnsureEmailConfigured());
            ui.actapp.UIEmailManager.IsSetup = true;
            Assert.True(ui.IsEmailConfigured());
            Assert.True(ui.EnsureEmailConfigured());

            // SortOrder.None maps to Ascending, since ListSortDirection has only Ascending and
            // Descending.
            Assert.Equal(new[] { "Ascending", "Ascending", "Descending" },
                new[] { SortOrder.None, SortOrder.Ascending, SortOrder.Descending }.Select(o => ui.SortOrder_to_ListSortDirection(o).ToString()));
        }

        [Fact]
        public void Combo_boxes_are_filled_and_select_by_exact_value_prefix_or_free_text()
        {
            var ui = TestSupport.NewUI();
            var fill = new FillComboBox(ui);
            // Adds a second process so the combined list holds entries from two processes.
            ui.actfwk.StageManager.AddProcess("Retired", false, "Old");
            var cmb = new ComboBox();

            // Items are "process-stage" captions wrapping the Stage in a ListItem; the Retired
            // process's one stage comes last, at index 5.
            fill.FillWith_OpportunityProcessAndStages(ref cmb, true, "Sales Process-Proposal");
            Assert.Equal(6, cmb.Items.Count);
            Assert.Equal("Sales Process-Proposal", cmb.Text);
            Assert.Equal("Proposal", ((Stage)((ListItem)cmb.SelectedItem).Value).Name);
            Assert.Equal("Retired-Old", cmb.GetItemText(cmb.Items[5]));

            // Stage-only filling holds Stage objects directly, and the prefix Nego selects
            // Negotiation.
            fill.FillWith_OpportunityStages("Sales Process", ref cmb, true, "Nego");
            Assert.Equal("Negotiation", ((Stage)cmb.SelectedItem).Name);
            fill.fillComboBoxWith_OpportunityStages(ui.Opportunities.GetProcess("Sales Process"), ref cmb, true, "Won");
            // A value that matches no stage leaves nothing selected.
            Assert.Equal(-1, cmb.SelectedIndex);

            // Exact value; else, for a drop-down list, the first value starting with it; else the text.
            cmb = new ComboBox();
            // The fourth argument true puts a blank entry first, which is why Prospect lands at
            // index 2.
            fill.fillComboBoxWith_PickListText("ID/Status", ref cmb, true, true, "Prospect");
            Assert.Equal(new object[] { "", "Customer", "Prospect", "Supplier", "Vendor" }, cmb.Items.Cast<object>());
            Assert.Equal(2, cmb.SelectedIndex);
            cmb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            fill.fillComboBoxWith_PickListText("ID/Status", ref cmb, true, false, "Sup");
            Assert.Equal("Supplier", cmb.SelectedItem);
            cmb = new ComboBox();
            fill.fillComboBoxWith_PickListText("ID/Status", ref cmb, true, false, "Partner");
            Assert.Equal(-1, cmb.SelectedIndex);
            Assert.Equal("Partner", cmb.Text);
            // A list name that does not exist leaves the combo as the previous call filled it,
            // four items with no blank.
            fill.fillComboBoxWith_PickListText("No such list", ref cmb, true, false, "Customer");
            Assert.Equal(4, cmb.Items.Count);

            cmb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            fill.fillComboBoxWith_PickListTextAndDescription("States", ref cmb, true, false, "NSW");
            // Text-and-description captions join value and description with " - ", while the
            // wrapped PickListItem keeps the bare value.
            Assert.Equal("NSW - New South Wales", cmb.Text);
            Assert.Equal("NSW", ((PickListItem)((ListItem)cmb.SelectedItem).Value).Value);
            // Value-only captions: the prefix V on a drop-down list picks VIC, whose description
            // is still on the wrapped item.
            fill.fillComboBoxWith_PickListItems("States", ref cmb, true, true, "V");
            Assert.Equal("VIC", cmb.Text);
            Assert.Equal("Victoria", ((PickListItem)((ListItem)cmb.SelectedItem).Value).Description);

            var jo = ui.actfwk.Users.AddUser("jo", "Jo Bloggs", ui.actfwk.Roles.Role_Standard);
            // A ComboBox not placed on a form has no BindingContext, and DataSource binding needs
            // one before items and selection appear.
            cmb = new ComboBox { BindingContext = new BindingContext() };
            fill.fillComboBoxWith_UserRecords(ref cmb, jo);
            Assert.Same(jo, cmb.SelectedItem);
            Assert.Equal("Jo Bloggs", cmb.Text);

            cmb = new ComboBox { BindingContext = new BindingContext() };
            // With no companies saved yet and nothing to select, no data source is set.
            fill.fillComboBoxWith_CompanyRecords(ref cmb, null);
            Assert.Null(cmb.DataSource);
            Company zeta = NewCompany(ui, "Zeta"), alpha = NewCompany(ui, "Alpha");
            fill.fillComboBoxWith_CompanyRecords(ref cmb, zeta);
            // Companies are listed by name rather than in creation order, and the given one is
            // selected.
            Assert.Equal(new[] { "Alpha", "Zeta" }, cmb.Items.Cast<Company>().Select(co => co.Name));
            Assert.Same(zeta, cmb.SelectedItem);
        }

        /// <summary>
        /// Creates a company, names it and saves it with Update so the framework's company lists
        /// include it.
        /// </summary>
        static Company NewCompany(ActUI ui, string name)
        {
            var company = ui.actfwk.Companies.CreateCompany();
            company.Name = name;
            company.Update();
            return company;
        }
    }
}
