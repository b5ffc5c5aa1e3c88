// Part of the short host program that stands in for Act!: its main window, with a menu bar
// built from the "Connected Menus" command bar and the four detail views, one shown at a time.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.MutableEntities;
using Act.UI;
using Act.UI.Core;
using Act.UI.LayoutDesigner;

namespace ActHost
{
    class MainWindow : Form
    {
        readonly ActApplication app;
        readonly MenuStrip menu = new MenuStrip();
        readonly ToolStrip views = new ToolStrip();
        readonly Panel host = new Panel { Dock = DockStyle.Fill };
        readonly Dictionary<string, DetailView> detailViews = new Dictionary<string, DetailView>();

        public MainWindow(ActApplication app)
        {
            this.app = app;
            Text = "Act! (stand-in) - " + app.ActFramework.CurrentUser.DisplayName;
            Size = new Size(1000, 700);
            Controls.Add(host);
            Controls.Add(views);
            Controls.Add(menu);
            MainMenuStrip = menu;

            var bar = app.Explorer.CommandBarCollection["Connected Menus"];
            bar.Changed += (s, e) => BuildMenu(bar);
            BuildMenu(bar);

            ActFramework fw = app.ActFramework;
            var contact = fw.Contacts.CreateContact();
            contact.FullName = "Ann Lee";
            contact.Update();
            var company = fw.Companies.CreateCompany();
            company.Name = "Example Pty Ltd";
            company.Update();
            contact.SetCompanyLink(company);
            contact.Update();
            var group = fw.Groups.CreateGroup();
            group.Name = "Key Accounts";
            group.Update();
            var opportunity = fw.Opportunities.CreateOpportunity();
            opportunity.Name = "New Fitout";
            opportunity.Update();
            app.ApplicationState.CurrentContact = contact;
            app.ApplicationState.CurrentCompany = company;
            app.ApplicationState.CurrentGroup = group;
            app.ApplicationState.CurrentOpportunity = opportunity;

            AddView("Contact Detail", contact, fw.Contacts.GetContactFieldDescriptors(), LayoutType.Contact);
            AddView("Company Detail", company, fw.Companies.GetCompanyFieldDescriptors(), LayoutType.Company);
            AddView("Group Detail", group, fw.Groups.GetGroupFieldDescriptors(), LayoutType.Group);
            AddView("Opportunity Detail", opportunity, fw.Opportunities.GetMutableEntityFieldDescriptors(), LayoutType.Opportunity);
            Shown += (s, e) => ShowView("Contact Detail");
        }

        void AddView(string name, MutableEntity record, MutableEntityFieldDescriptor[] fields, LayoutType layoutType)
        {
            var view = new DetailView(name) { Dock = DockStyle.Fill };
            view.ShowRecord(record, fields);
            detailViews[name] = view;
            var button = new ToolStripSplitButton(name);
            button.ButtonClick += (s, e) => ShowView(name);
            foreach (var layout in app.UILayoutDesignerManager.GetAvailableLayouts(layoutType))
                button.DropDownItems.Add(layout.layoutName, null, (s, e) => { ShowView(name); app.UILayoutDesignerManager.SetCurrentLayout(layout); });
            views.Items.Add(button);
        }

        void ShowView(string name)
        {
            host.Controls.Clear();
            host.Controls.Add(detailViews[name]);
            detailViews[name].Show();
            app.ShowView(detailViews[name]);
        }

        void BuildMenu(CommandBar bar)
        {
            menu.Items.Clear();
            foreach (var control in bar.ControlCollection.Where(c => c.IsVisible))
                menu.Items.Add(MenuItem(control));
        }

        ToolStripItem MenuItem(CommandBarControl control)
        {
            var item = new ToolStripMenuItem(control.Text, control.Image) { Enabled = control.Enabled, Checked = (control as CommandBarButton)?.Checked ?? false, ToolTipText = control.ToolTip };
            foreach (var sub in control.SubItems.Where(c => c.IsVisible))
            {
                if (sub.BeginGroup) item.DropDownItems.Add(new ToolStripSeparator());
                item.DropDownItems.Add(MenuItem(sub));
            }
            if (control.SubItems.Length == 0)
                item.Click += (s, e) =>
                {
                    // A command that cannot run here (the WPF Register dialog, under Mono) says why.
                    try { app.RunCommand(control.Command); }
                    catch (Exception ex) { MessageBox.Show(ex.Message, control.Text); }
                };
            return item;
        }
    }
}
