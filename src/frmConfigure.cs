/*
 * Edits colour rules for contacts, companies, groups and opportunities, with one tab page of
 * ctrlColourConfig rows per record type. The constructor loads and sorts each type's field
 * descriptors, stores them in Fields by panel, then builds rows from any saved mappings. Add,
 * Remove, Up and Down act on the panel of the selected tab. The order of rows in a panel is the
 * order in which OK saves them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;

namespace IxviVex
{
    /// <summary>
    /// The Preferences dialog: one page of rule rows per record type. OK saves the rules to the
    /// rules file in the Plugins folder and hands them back in UpdatedSettings.
    /// </summary>
    internal class frmConfigure : Form
    {
        #region variables and properties
        /// <summary>
        /// Null until OK succeeds. Cancel leaves it null, so callers should check DialogResult
        /// before reading it.
        /// </summary>
        public DynamicBackground_Settings UpdatedSettings { get; private set; }

        private ActUI ac;
        // The field list of each page, sorted by display name, shared by every row on the page.
        private Dictionary<FlowLayoutPanel, MutableEntityFieldDescriptor[]> Fields = new Dictionary<FlowLayoutPanel, MutableEntityFieldDescriptor[]>();
        #endregion

        #region constructor
        /// <summary>
        /// A null settings object gives four empty pages. The field lists are still loaded, so Add
        /// works on every page.
        /// </summary>
        public frmConfigure(ActUI actUI, DynamicBackground_Settings settings, string registrationStatus)
        {
            InitializeComponent();
            ac = actUI;
            lblStatus.Text = "Registration: " + registrationStatus;

            ContactFieldDescriptor[] contactFields = ac.actfwk.Contacts.GetContactFieldDescriptors();
            Array.Sort(contactFields, new SortContactFD());
            CompanyFieldDescriptor[] companyFields = ac.actfwk.Companies.GetCompanyFieldDescriptors();
            Array.Sort(companyFields, new SortCompanyFD());
            GroupFieldDescriptor[] groupFields = ac.actfwk.Groups.GetGroupFieldDescriptors();
            Array.Sort(groupFields, new SortGroupFD());
            MutableEntityFieldDescriptor[] opportunityFields = ac.actfwk.Opportunities.GetMutableEntityFieldDescriptors();
            Array.Sort(opportunityFields, new SortMutableEntityFD());

            AddRows(flpContact, contactFields, settings?.Contact_Mappings);
            AddRows(flpCompany, companyFields, settings?.Company_Mappings);
            AddRows(flpGroup, groupFields, settings?.Group_Mappings);
            AddRows(flpOpportunity, opportunityFields, settings?.Opportunity_Mappings);
        }
        #endregion

        /// <summary>
        /// The field list is stored even when there are no mappings, because btnAdd_Click looks it
        /// up by panel. Rows built from saved mappings pass false where btnAdd_Click passes true.
        /// </summary>
        private void AddRows(FlowLayoutPanel panel, MutableEntityFieldDescriptor[] fields, List<ColourMapping> mappings)
        {
            Fields[panel] = fields;
            if (mappings != null)
                foreach (ColourMapping map in mappings)
                    panel.Controls.Add(new ctrlColourConfig(ac, fields, map, false));
        }

        /// <summary>
        /// Relies on each tab page holding its FlowLayoutPanel as its first control, as
        /// InitializeComponent sets up. The cast throws otherwise.
        /// </summary>
        private FlowLayoutPanel CurrentPanel { get { return (FlowLayoutPanel)tabRecords.SelectedTab.Controls[0]; } }

        /// <summary>
        /// Gives the first flagged row on the current page, or null. Because the foreach casts
        /// every control, the panel may hold only ctrlColourConfig controls.
        /// </summary>
        private ctrlColourConfig SelectedRow
        {
            get
            {
                foreach (ctrlColourConfig row in CurrentPanel.Controls)
                    if (row.IsSelected) return row;
                return null;
            }
        }

        public void ClearSelection(FlowLayoutPanel panel)
        {
            foreach (ctrlColourConfig row in panel.Controls)
                row.IsSelected = false;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            FlowLayoutPanel panel = CurrentPanel;
            // Clears the flag on every existing row first, so SelectedRow no longer returns any
            // older row.
            ClearSelection(panel);
            panel.Controls.Add(new ctrlColourConfig(ac, Fields[panel], null, true));
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            ctrlColourConfig row = SelectedRow;
            if (row != null)
            {
                CurrentPanel.Controls.Remove(row);
                // A control removed from its parent is no longer disposed along with the form, so
                // it is disposed here.
                row.Dispose();
            }
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            MoveSelectedRow(-1);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            MoveSelectedRow(1);
        }

        /// <summary>
        /// An offset of -1 moves the row up and +1 moves it down; a target outside the panel is
        /// ignored. For example, the top row (index 0) with -1 gives -1, so nothing moves. With
        /// three rows, the middle row (1) with +1 gives 2, so it becomes the last row and is saved
        /// last.
        /// </summary>
        private void MoveSelectedRow(int offset)
        {
            ctrlColourConfig row = SelectedRow;
            if (row != null)
            {
                int index = CurrentPanel.Controls.GetChildIndex(row) + offset;
                if (index >= 0 && index < CurrentPanel.Controls.Count)
                    CurrentPanel.Controls.SetChildIndex(row, index);
            }
        }

        /// <summary>
        /// The rows are read while the dialog is still shown: a row reads its date only while its
        /// date picker is visible.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The settings are built afresh, so rules removed in the dialog drop out. Its four
            // mapping lists and four trigger lists must already exist, since rows are appended to
            // them.
            DynamicBackground_Settings settings = new DynamicBackground_Settings();
            ReadRows(flpContact, settings.Contact_Mappings, settings.Contact_Triggers);
            ReadRows(flpCompany, settings.Company_Mappings, settings.Company_Triggers);
            ReadRows(flpGroup, settings.Group_Mappings, settings.Group_Triggers);
            ReadRows(flpOpportunity, settings.Opportunity_Mappings, settings.Opportunity_Triggers);

            // The file is written before UpdatedSettings and DialogResult are set. If writing
            // throws, the dialog stays open and UpdatedSettings keeps its earlier value.
            DynamicBackground_XML.writeXmlConfiguration(ac.getPluginsFileName("IxviVex.DynamicBackgrounds.xml"), settings);
            UpdatedSettings = settings;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Appends each row's mapping in panel order. A TriggerField is added only once, so two
        /// rules on one field give a single trigger. The cast to T throws if a row's trigger field
        /// is not of the page's descriptor type.
        /// </summary>
        private static void ReadRows<T>(FlowLayoutPanel panel, List<ColourMapping> mappings, List<T> triggers) where T : MutableEntityFieldDescriptor
        {
            foreach (ctrlColourConfig row in panel.Controls)
            {
                ColourMapping map = row.GetColourMapping();
                mappings.Add(map);
                if (!triggers.Contains((T)map.TriggerField)) triggers.Add((T)map.TriggerField);
            }
        }

        #region designer
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.TabControl tabRecords;
        private System.Windows.Forms.TabPage tabContact;
        private System.Windows.Forms.TabPage tabCompany;
        private System.Windows.Forms.TabPage tabGroup;
        private System.Windows.Forms.TabPage tabOpportunity;
        private System.Windows.Forms.FlowLayoutPanel flpContact;
        private System.Windows.Forms.FlowLayoutPanel flpCompany;
        private System.Windows.Forms.FlowLayoutPanel flpGroup;
        private System.Windows.Forms.FlowLayoutPanel flpOpportunity;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// Closes the dialog through its DialogResult, with no click handler, so nothing is written
        /// and UpdatedSettings stays null.
        /// </summary>
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.tabRecords = new System.Windows.Forms.TabControl();
            this.tabContact = new System.Windows.Forms.TabPage();
            this.tabCompany = new System.Windows.Forms.TabPage();
            this.tabGroup = new System.Windows.Forms.TabPage();
            this.tabOpportunity = new System.Windows.Forms.TabPage();
            this.flpContact = new System.Windows.Forms.FlowLayoutPanel();
            this.flpCompany = new System.Windows.Forms.FlowLayoutPanel();
            this.flpGroup = new System.Windows.Forms.FlowLayoutPanel();
            this.flpOpportunity = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tabRecords.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Padding = new System.Windows.Forms.Padding(4);
            this.lblStatus.Size = new System.Drawing.Size(1000, 24);
            this.lblStatus.TabIndex = 0;
            // 
            // flpContact, flpCompany, flpGroup, flpOpportunity
            // 
            foreach (System.Windows.Forms.FlowLayoutPanel flp in new System.Windows.Forms.FlowLayoutPanel[] { this.flpContact, this.flpCompany, this.flpGroup, this.flpOpportunity })
            {
                flp.AutoScroll = true;
                flp.Dock = System.Windows.Forms.DockStyle.Fill;
                flp.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
                flp.WrapContents = false;
            }
            this.flpContact.Name = "flpContact";
            this.flpCompany.Name = "flpCompany";
            this.flpGroup.Name = "flpGroup";
            this.flpOpportunity.Name = "flpOpportunity";
            // 
            // tabContact, tabCompany, tabGroup, tabOpportunity
            // 
            this.tabContact.Controls.Add(this.flpContact);
            this.tabContact.Name = "tabContact";
            this.tabContact.Text = "Contact";
            this.tabCompany.Controls.Add(this.flpCompany);
            this.tabCompany.Name = "tabCompany";
            this.tabCompany.Text = "Company";
            this.tabGroup.Controls.Add(this.flpGroup);
            this.tabGroup.Name = "tabGroup";
            this.tabGroup.Text = "Group";
            this.tabOpportunity.Controls.Add(this.flpOpportunity);
            this.tabOpportunity.Name = "tabOpportunity";
            this.tabOpportunity.Text = "Opportunity";
            // 
            // tabRecords
            // 
            this.tabRecords.Controls.Add(this.tabContact);
            this.tabRecords.Controls.Add(this.tabCompany);
            this.tabRecords.Controls.Add(this.tabGroup);
            this.tabRecords.Controls.Add(this.tabOpportunity);
            this.tabRecords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabRecords.Name = "tabRecords";
            this.tabRecords.SelectedIndex = 0;
            this.tabRecords.TabIndex = 1;
            // 
            // btnAdd, btnRemove, btnUp, btnDown
            // 
            this.btnAdd.Image = global::IxviVex.Properties.Resources.add;
            this.btnAdd.Location = new System.Drawing.Point(8, 8);
            this.btnAdd.Text = "Add";
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.btnRemove.Image = global::IxviVex.Properties.Resources.remove;
            this.btnRemove.Location = new System.Drawing.Point(84, 8);
            this.btnRemove.Text = "Remove";
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            this.btnUp.Image = global::IxviVex.Properties.Resources.up;
            this.btnUp.Location = new System.Drawing.Point(160, 8);
            this.btnUp.Text = "Up";
            this.btnUp.Name = "btnUp";
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            this.btnDown.Image = global::IxviVex.Properties.Resources.down;
            this.btnDown.Location = new System.Drawing.Point(236, 8);
            this.btnDown.Text = "Down";
            this.btnDown.Name = "btnDown";
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            foreach (System.Windows.Forms.Button btn in new System.Windows.Forms.Button[] { this.btnAdd, this.btnRemove, this.btnUp, this.btnDown })
            {
                btn.Size = new System.Drawing.Size(72, 26);
                btn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            }
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(832, 8);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 26);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(913, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 26);
            this.btnCancel.Text = "Cancel";
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnAdd);
            this.pnlButtons.Controls.Add(this.btnRemove);
            this.pnlButtons.Controls.Add(this.btnUp);
            this.pnlButtons.Controls.Add(this.btnDown);
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(1000, 42);
            // 
            // frmConfigure
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(1000, 420);
            this.Controls.Add(this.tabRecords);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.lblStatus);
            this.Name = "frmConfigure";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dynamic Backgrounds - Preferences";
            this.tabRecords.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
