// A stand-in for the Act! SDK, written for this project from src's calls: the Act! application
// an add-on is handed (events, current records and view, menus and toolbars, commands, layouts)
// and its detail views. Plain and in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.UI.Core;
using Act.UI.LayoutDesigner;

namespace Act.UI
{
    /// <summary>The interface an add-on implements; Act! creates it and calls OnLoad.</summary>
    public interface IPlugin
    {
        void OnLoad(ActApplication actApplication);
        void OnUnLoad();
    }

    public interface IView
    {
        string InterfaceDisplayName();
        void RefreshView();
    }

    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(IView view) { View = view; }
        public IView View { get; }
    }

    public delegate void ViewEventHandler(object sender, ViewEventArgs e);

    public delegate void CommandHandler(string urn);

    public enum RegisterType { Add, Replace }

    /// <summary>
    /// A detail view: a form whose background panel and tab control sit in non-public fields, as
    /// in Act!.
    /// </summary>
    public class DetailView : Form, IView
    {
        readonly string name;
        Panel PanelDetail;
        TabControl Tabs;

        public DetailView(string name)
        {
            this.name = name;
            Text = name;
            TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;
            Tabs = new TabControl { Dock = DockStyle.Bottom, Height = 120 };
            Tabs.TabPages.Add(new TabPage("Notes"));
            Tabs.TabPages.Add(new TabPage("History"));
            PanelDetail = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.Control };
            Controls.Add(PanelDetail);
            Controls.Add(Tabs);
        }

        /// <summary>Shows the record's fields on the panel; an edit is written to the record when the box is left.</summary>
        public void ShowRecord(MutableEntity record, MutableEntityFieldDescriptor[] fields)
        {
            PanelDetail.Controls.Clear();
            if (record == null) return;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, BackColor = Color.Transparent };
            foreach (var field in fields)
            {
                var box = new TextBox { Text = field.GetValue(record)?.ToString() ?? "", ReadOnly = field.IsReadOnly, Width = 300, Tag = field };
                box.Validated += (s, e) =>
                {
                    var fd = (MutableEntityFieldDescriptor)box.Tag;
                    if (fd.IsReadOnly || box.Text == (fd.GetValue(record)?.ToString() ?? "")) return;
                    try { fd.SetValue(record, box.Text); }
                    catch (Exception ex) { MessageBox.Show(ex.Message, fd.DisplayName); }
                };
                table.Controls.Add(new Label { Text = field.DisplayName, AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(box);
            }
            PanelDetail.Controls.Add(table);
        }

        public string InterfaceDisplayName() => name;

        /// <summary>Redraws the view.</summary>
        public void RefreshView() => Refresh();
    }

    public class ActApplicationState
    {
        readonly ActApplication app;
        Contact contact; Company company; Group group; Opportunity opportunity;
        internal ActApplicationState(ActApplication app) { this.app = app; }

        public delegate void LayoutChangingHandler(LayoutFileInfo layout, CancelEventArgs e);
        public delegate void LayoutChangeHandler(LayoutFileInfo layout);
        public event LayoutChangingHandler LayoutChanging;
        public event LayoutChangeHandler LayoutLoaded;

        /// <summary>Raises LayoutChanging; false when a handler cancels the change.</summary>
        internal bool OnLayoutChanging(LayoutFileInfo layout)
        {
            var e = new CancelEventArgs();
            LayoutChanging?.Invoke(layout, e);
            return !e.Cancel;
        }
        internal void OnLayoutLoaded(LayoutFileInfo layout) => LayoutLoaded?.Invoke(layout);

        public Contact CurrentContact { get { return contact; } set { contact = value; app.Raise("Contact"); } }
        public Company CurrentCompany { get { return company; } set { company = value; app.Raise("Company"); } }
        public Group CurrentGroup { get { return group; } set { group = value; app.Raise("Group"); } }
        public Opportunity CurrentOpportunity { get { return opportunity; } set { opportunity = value; app.Raise("Opportunity"); } }
    }

    public class EmailManager
    {
        /// <summary>Whether an e-mail system has been set up.</summary>
        public bool IsSetup { get; set; }
        public bool IsSystemsSetup() => IsSetup;
        /// <summary>Checks the e-mail set-up; there is no set-up wizard to offer here.</summary>
        public bool ConfigurationVerification() => IsSetup;
    }

    public class Explorer
    {
        readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>();

        internal Explorer()
        {
            var menus = new CommandBar("Connected Menus");
            foreach (var menu in new[] { "File", "Edit", "View", "Lookup", "Contacts", "Groups", "Companies", "Schedule", "Write", "Reports", "Tools", "Help" })
                menus.ControlCollection.Add(new CommandBarButton(menu, menu, null, "act-ui://com.act/application/menu/" + menu.ToLowerInvariant(), null, null, "Menu"));
            bars[menus.Name] = menus;
            foreach (var record in new[] { "Contact", "Company", "Group", "Opportunity" })
                foreach (var kind in new[] { " Detail Toolbar", " List Toolbar" })
                    bars[record + kind] = new CommandBar(record + kind);
        }

        /// <summary>The command bars by name; null for a name Act! does not have.</summary>
        public IndexedBars CommandBarCollection => new IndexedBars(bars);

        public class IndexedBars
        {
            readonly Dictionary<string, CommandBar> bars;
            internal IndexedBars(Dictionary<string, CommandBar> bars) { this.bars = bars; }
            public CommandBar this[string name] { get { CommandBar bar; return bars.TryGetValue(name, out bar) ? bar : null; } }
        }
    }

    /// <summary>
    /// The running Act! application as an add-on sees it. The host program logs on, shows views
    /// and runs commands through the members marked for it.
    /// </summary>
    public class ActApplication
    {
        readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>(StringComparer.OrdinalIgnoreCase);

        public ActApplication(ActFramework framework)
        {
            ActFramework = framework;
            ApplicationState = new ActApplicationState(this);
            UILayoutDesignerManager = new UILayoutDesignerManager(this);
        }

        public ActFramework ActFramework { get; }
        public ActApplicationState ApplicationState { get; }
        public IView CurrentView { get; private set; }
        public EmailManager UIEmailManager { get; } = new EmailManager();
        public Explorer Explorer { get; } = new Explorer();
        public UILayoutDesignerManager UILayoutDesignerManager { get; }

        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;
        public event ViewEventHandler ViewLoaded;
        public event EventHandler CurrentContactChanged;
        public event EventHandler CurrentCompanyChanged;
        public event EventHandler CurrentGroupChanged;
        public event EventHandler CurrentOpportunityChanged;

        void Raise(EventHandler handler) => handler?.Invoke(this, EventArgs.Empty);

        internal void Raise(string currentRecord)
        {
            switch (currentRecord)
            {
                case "Contact": Raise(CurrentContactChanged); break;
                case "Company": Raise(CurrentCompanyChanged); break;
                case "Group": Raise(CurrentGroupChanged); break;
                default: Raise(CurrentOpportunityChanged); break;
            }
        }

        public void RegisterCommand(string urn, CommandHandler handler, RegisterType type)
        {
            if (type == RegisterType.Add && commands.ContainsKey(urn)) throw new InvalidOperationException("A command is already registered for " + urn);
            commands[urn] = handler;
        }

        public void RevokeCommand(string urn) => commands.Remove(urn);

        // For the host program

        public bool HasCommand(string urn) => commands.ContainsKey(urn);

        /// <summary>Runs the command registered for the URN; false when there is none.</summary>
        public bool RunCommand(string urn)
        {
            CommandHandler handler;
            if (!commands.TryGetValue(urn, out handler)) return false;
            handler(urn);
            return true;
        }

        /// <summary>Logs on to the database, then raises AfterLogon.</summary>
        public void LogOn(string database, string user, string password)
        {
            ActFramework.LogOn(user, password, ".", database);
            Raise(AfterLogon);
        }

        /// <summary>Raises BeforeLogoff, then logs off.</summary>
        public void LogOff()
        {
            Raise(BeforeLogoff);
            CurrentView = null;
            ActFramework.LogOff();
        }

        /// <summary>Makes the view current, then raises ViewLoaded.</summary>
        public void ShowView(IView view)
        {
            CurrentView = view;
            ViewLoaded?.Invoke(this, new ViewEventArgs(view));
        }
    }
}

namespace Act.UI.Core
{
    public class CommandBarControl
    {
        internal CommandBar Bar;
        readonly List<CommandBarControl> subItems = new List<CommandBarControl>();
        bool enabled = true, visible = true;
        string text, toolTip;

        internal CommandBarControl(string text, string toolTip, string urn, Image image, ItemDisplayStyle style, bool beginGroup, string category)
        {
            this.text = text;
            this.toolTip = toolTip;
            Command = urn;
            Image = image;
            DisplayStyle = style;
            BeginGroup = beginGroup;
            Category = category;
        }

        public enum ItemDisplayStyle { Text, Image, TextAndImage }
        public enum CommandType { Command, Popup }

        public string Command { get; }
        public Image Image { get; }
        public string Category { get; }
        /// <summary>A separator goes before this item.</summary>
        public bool BeginGroup { get; }
        public ItemDisplayStyle DisplayStyle { get; set; }
        public CommandType ControlType { get; set; }
        public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
        public bool IsVisible { get { return visible; } set { visible = value; Changed(); } }
        public string Text { get { return text; } set { text = value; Changed(); } }
        public string ToolTip { get { return toolTip; } set { toolTip = value; Changed(); } }
        public CommandBarControl[] SubItems => subItems.ToArray();

        public void AddSubItem(CommandBarButton item) => AddSubItem(item, subItems.Count);

        public void AddSubItem(CommandBarButton item, int position)
        {
            subItems.Insert(Math.Min(position, subItems.Count), item);
            item.Attach(Bar);
            Changed();
        }

        public void RemoveSubItem(CommandBarControl item)
        {
            if (!subItems.Remove(item)) throw new ArgumentException(item.Command + " is not a sub-item of " + Command);
            Changed();
        }

        internal void Attach(CommandBar bar)
        {
            Bar = bar;
            foreach (var s in subItems) s.Attach(bar);
        }

        internal void Changed() => Bar?.OnChanged();

        /// <summary>This item or the sub-item, at any depth, with the URN.</summary>
        internal CommandBarControl Find(string urn)
        {
            if (string.Equals(Command, urn, StringComparison.OrdinalIgnoreCase)) return this;
            return subItems.Select(s => s.Find(urn)).FirstOrDefault(f => f != null);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        bool isChecked;

        public CommandBarButton(string text, string toolTip, object shortcut, string urn, Image image, Image largeImage, string category)
            : base(text, toolTip, urn, image, ItemDisplayStyle.Text, false, category) { }

        public CommandBarButton(string text, string toolTip, object shortcut, string urn, Image image, Image largeImage, ItemDisplayStyle style, bool beginGroup)
            : base(text, toolTip, urn, image, style, beginGroup, null) { }

        public bool Checked { get { return isChecked; } set { isChecked = value; Changed(); } }
    }

    public class CommandBarControlCollection : IEnumerable<CommandBarControl>
    {
        readonly CommandBar bar;
        readonly List<CommandBarControl> items = new List<CommandBarControl>();
        internal CommandBarControlCollection(CommandBar bar) { this.bar = bar; }

        /// <summary>The item with the URN at any depth; null when there is none.</summary>
        public CommandBarControl this[string urn] => items.Select(i => i.Find(urn)).FirstOrDefault(f => f != null);

        public int Count => items.Count;

        public void Add(CommandBarControl item)
        {
            items.Add(item);
            item.Attach(bar);
            bar.OnChanged();
        }

        public void Remove(CommandBarControl item)
        {
            if (!items.Remove(item)) throw new ArgumentException(item.Command + " is not on " + bar.Name);
            bar.OnChanged();
        }

        public IEnumerator<CommandBarControl> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A menu bar or toolbar. Changed is raised whenever its items change, unless layout is suspended.</summary>
    public class CommandBar
    {
        int suspended;
        bool pending;

        internal CommandBar(string name)
        {
            Name = name;
            ControlCollection = new CommandBarControlCollection(this);
        }

        public string Name { get; }
        public CommandBarControlCollection ControlCollection { get; }
        public event EventHandler Changed;

        public void SuspendLayout() => suspended++;

        public void ResumeLayout()
        {
            if (suspended > 0) suspended--;
            if (suspended == 0 && pending) OnChanged();
        }

        internal void OnChanged()
        {
            pending = suspended > 0;
            if (!pending) Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Act.UI.LayoutDesigner
{
    public enum LayoutType { Contact, Company, Group, Opportunity, None }

    public class LayoutFileInfo
    {
        internal LayoutFileInfo(LayoutType type, string name) { layoutType = type; layoutName = name; }
        public LayoutType layoutType { get; }
        public string layoutName { get; }
        public override string ToString() => layoutName;
    }

    public class UILayoutDesignerManager
    {
        readonly ActApplication app;
        readonly List<LayoutFileInfo> layouts = new List<LayoutFileInfo>();
        readonly Dictionary<LayoutType, LayoutFileInfo> current = new Dictionary<LayoutType, LayoutFileInfo>();

        internal UILayoutDesignerManager(ActApplication app)
        {
            this.app = app;
            foreach (var type in new[] { LayoutType.Contact, LayoutType.Company, LayoutType.Group, LayoutType.Opportunity })
            {
                layouts.Add(current[type] = new LayoutFileInfo(type, type + " Layout"));
                layouts.Add(new LayoutFileInfo(type, type + " Layout - Compact"));
            }
        }

        public IEnumerable<LayoutFileInfo> GetAvailableLayouts(LayoutType type) => layouts.Where(l => l.layoutType == type).ToList();
        public LayoutFileInfo GetCurrentLayout(LayoutType type) => current[type];

        /// <summary>Raises LayoutChanging, then, unless cancelled, makes the layout current and raises LayoutLoaded.</summary>
        public void SetCurrentLayout(LayoutFileInfo layout)
        {
            if (!app.ApplicationState.OnLayoutChanging(layout)) return;
            current[layout.layoutType] = layout;
            app.ApplicationState.OnLayoutLoaded(layout);
        }
    }
}

namespace Act.UI.PickList
{
    /// <summary>A field editor on a detail view, bound to its field.</summary>
    public class BasePickListControl : UserControl
    {
        public MutableEntityFieldDescriptor FieldDescriptor { get; set; }
    }
}
