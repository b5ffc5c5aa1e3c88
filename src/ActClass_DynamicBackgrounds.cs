/*
 * Tints the detail-view background panel of Act contacts, companies, groups and opportunities
 * according to user-defined colour rules read from an XML file, provided a saved activation token
 * is valid. The constructor loads the token and settings, wires application events and adds Tools
 * menu items. When a detail view or layout loads, its panel and original background colour are
 * captured once; record switches and changes to configured trigger fields then re-run the rule
 * list. The first matching rule supplies the colour, otherwise the captured original is restored.
 * Layout changes clear the captured colours, and logoff detaches every handler.
 */
using Act.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

using Act.UI.MainUI;
using Act.UI.Components;

using System.Drawing;
using System.Drawing.Drawing2D;

using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.MutableEntities;
using Act.Framework.Database;
using Act.Framework.ComponentModel;
using Act.Framework.Groups;

using IxviVex.Register;
using IxviVex.UI;

namespace IxviVex
{
    /// <summary>
    /// Holds, for each of the four record kinds, the captured panel and its original colour, and
    /// recolours that panel whenever the current record or one of its trigger fields changes.
    /// </summary>
    class ActClass_DynamicBackgrounds
    {
        /// <summary>
        /// The host wrapper through which the application, framework, menus and install path are
        /// reached.
        /// </summary>
        private ActUI ac;
        /// <summary>
        /// Parsed colour rules and trigger fields; replaced wholesale when the Preferences dialog
        /// returns OK.
        /// </summary>
        private DynamicBackground_Settings Settings;

        private IxviVex.Register.Token activationToken;
        /// <summary>
        /// Gates every recolouring in updateBackgroundColour; recomputed only in the constructor
        /// and after a successful registration.
        /// </summary>
        bool validLicense = false;

        /// <summary>
        /// Each panel is paired with the BackColor it had when first captured. Color.Empty in the
        /// colour field means "not captured yet for this layout", which lets the view and layout
        /// handlers capture again.
        /// </summary>
        private Panel Contact_PanelDetail = null;
        private Color DefaultBackgroundColour_Contact = Color.Empty;
        private Panel Company_PanelDetail = null;
        private Color DefaultBackgroundColour_Company = Color.Empty;
        private Panel Group_PanelDetail = null;
        private Color DefaultBackgroundColour_Group = Color.Empty;
        private Panel Opportunity_PanelDetail = null;
        private Color DefaultBackgroundColour_Opportunity = Color.Empty;
        /// <summary>
        /// Runs once per logon: license check, settings load, event wiring, then the menu entries.
        /// Settings must be loaded before InitialEventHandlers, which decides from them which
        /// events to attach.
        /// </summary>
        public ActClass_DynamicBackgrounds(ActUI actLibrary)
        {
            ac = actLibrary;

            this.activationToken = IxviVex.Register.Token.LoadToken("DynamicBackgrounds");
            // Valid only when a token exists and IsValid returns exactly true; a missing token
            // leaves the license invalid without any message.
            this.validLicense = activationToken != null && activationToken.IsValid() == true;
            // The stop message appears only for a token that exists but fails validation.
            if (!validLicense && activationToken != null)
            {
                MessageBox.Show(this.activationToken.registrationStatus, "IxviVex | Dynamic Backgrounds", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            // The file is read from the Plugins folder under the install path; a null result
            // leaves InitialEventHandlers attaching nothing.
            Settings = DynamicBackground_XML.readXmlConfiguration(ac, ac.installpath + "Plugins\\IxviVex.DynamicBackgrounds.xml");

            InitialEventHandlers();
            // A parent entry with no handler, followed by its two children, Preferences and
            // Register, whose paths sit under it.
            ac.CreateMenuItem(ActUI.URN_ToolsMenu + "/atDynamicBackgrounds", "Dynamic Backgrounds", "", null, false, null, true);
            ac.CreateMenuItem(ActUI.URN_ToolsMenu + "/atDynamicBackgrounds/atDBPreferences", "Preferences...", "", mnu_Preferences, true, null, true);
            ac.CreateMenuItem(ActUI.URN_ToolsMenu + "/atDynamicBackgrounds/atDBRegister", "Register", "", mnu_Activate, false, null, true);
            ac.actapp.BeforeLogoff += new EventHandler(actapp_BeforeLogoff);
        }

        /// <summary>
        /// Undoes everything the constructor set up, so handlers do not keep firing on this
        /// instance after logoff.
        /// </summary>
        private void actapp_BeforeLogoff(object sender, EventArgs e)
        {
            ac.RemoveMenuItem(ActUI.URN_ToolsMenu + "/atDynamicBackgrounds", null);
            // The next logon makes a new instance, which attaches its own handlers.
            ac.actapp.BeforeLogoff -= new EventHandler(actapp_BeforeLogoff);
            // Removing a handler that was never attached, such as one for a kind with null
            // mappings, is harmless for .NET events.
            ac.actapp.CurrentContactChanged -= new EventHandler(actapp_CurrentContactChanged);
            ac.actapp.CurrentCompanyChanged -= new EventHandler(actapp_CurrentCompanyChanged);
            ac.actapp.CurrentGroupChanged -= new EventHandler(actapp_CurrentGroupChanged);
            ac.actapp.CurrentOpportunityChanged -= new EventHandler(actapp_CurrentOpportunityChanged);
            ac.actapp.ViewLoaded -= new ViewEventHandler(actapp_ViewLoaded);
            ac.actapp.ApplicationState.LayoutChanging -= new ActApplicationState.LayoutChangingHandler(ApplicationState_LayoutChanging);
            ac.actapp.ApplicationState.LayoutLoaded -= new ActApplicationState.LayoutChangeHandler(ApplicationState_LayoutLoaded);
        }
        /// <summary>
        /// Handlers are attached once here; replacing Settings later through Preferences neither
        /// attaches nor detaches any.
        /// </summary>
        private void InitialEventHandlers()
        {
            if (Settings != null)
            {
                // A record-change handler is attached only for kinds whose mapping list is not
                // null. The view and layout handlers below are attached whenever Settings exists.
                if (Settings.Contact_Mappings != null) ac.actapp.CurrentContactChanged += new EventHandler(actapp_CurrentContactChanged);
                if (Settings.Company_Mappings != null) ac.actapp.CurrentCompanyChanged += new EventHandler(actapp_CurrentCompanyChanged);
                if (Settings.Group_Mappings != null) ac.actapp.CurrentGroupChanged += new EventHandler(actapp_CurrentGroupChanged);
                if (Settings.Opportunity_Mappings != null) ac.actapp.CurrentOpportunityChanged += new EventHandler(actapp_CurrentOpportunityChanged);

                ac.actapp.ViewLoaded += new ViewEventHandler(actapp_ViewLoaded);
                ac.actapp.ApplicationState.LayoutChanging += new ActApplicationState.LayoutChangingHandler(ApplicationState_LayoutChanging); 
                ac.actapp.ApplicationState.LayoutLoaded += new ActApplicationState.LayoutChangeHandler(ApplicationState_LayoutLoaded);
            }
        }
        /// <summary>
        /// Captures the panel when a layout of one of the four kinds loads while its detail view is
        /// current, mirroring actapp_ViewLoaded for layout switches that do not raise a view load.
        /// </summary>
        private void ApplicationState_LayoutLoaded(Act.UI.LayoutDesigner.LayoutFileInfo layoutFileInfo)
        {
            if (layoutFileInfo.layoutType == Act.UI.LayoutDesigner.LayoutType.Contact)
            {
                // The display name is compared as literal English text, and capture happens only
                // while the stored default is still Empty, so the first BackColor read after a
                // reset is the one kept.
                if (ac.actapp.CurrentView.InterfaceDisplayName() == "Contact Detail" && DefaultBackgroundColour_Contact == Color.Empty)
                {
                    // A lookup that returns null or something other than a Panel leaves the panel
                    // null, and then nothing is captured or coloured.
                    Contact_PanelDetail = Reflection.getMember(ac.actapp.CurrentView, "PanelDetail") as Panel;
                    if (Contact_PanelDetail != null)
                    {
                        // The colour read here is what getBackgroundColour falls back to when no
                        // rule matches, so the panel returns to its original look.
                        DefaultBackgroundColour_Contact = Contact_PanelDetail.BackColor;
                        // Colours the already-current record straight away, without waiting for a
                        // record change.
                        updateBackgroundColour(ac.actapp.ApplicationState.CurrentContact, Contact_PanelDetail, Settings.Contact_Mappings, DefaultBackgroundColour_Contact);
                    }
                }
            }
            else if (layoutFileInfo.layoutType == Act.UI.LayoutDesigner.LayoutType.Company)
            {
                if (ac.actapp.CurrentView.InterfaceDisplayName() == "Company Detail" && DefaultBackgroundColour_Company == Color.Empty)
                {
                    Company_PanelDetail = Reflection.getMember(ac.actapp.CurrentView, "PanelDetail") as Panel;
                    if (Company_PanelDetail != null)
                    {
                        DefaultBackgroundColour_Company = Company_PanelDetail.BackColor;
                        updateBackgroundColour(ac.actapp.ApplicationState.CurrentCompany, Company_PanelDetail, Settings.Company_Mappings, DefaultBackgroundColour_Company);
                    }
                }
            }
            else if (layoutFileInfo.layoutType == Act.UI.LayoutDesigner.LayoutType.Group)
            {
                if (ac.actapp.CurrentView.InterfaceDisplayName() == "Group Detail" && DefaultBackgroundColour_Group == Color.Empty)
                {
                    Group_PanelDetail = Reflection.getMember(ac.actapp.CurrentView, "PanelDetail") as Panel;
                    if (Group_PanelDetail != null)
                    {
                        DefaultBackgroundColour_Group = Group_PanelDetail.BackColor;
                        updateBackgroundColour(ac.actapp.ApplicationState.CurrentGroup, Group_PanelDetail, Settings.Group_Mappings, DefaultBackgroundColour_Group);
                    }
                }
            }
            else if (layoutFileInfo.layoutType == Act.UI.LayoutDesigner.LayoutType.Opportunity)
            {
                if (ac.actapp.CurrentView.InterfaceDisplayName() == "Opportunity Detail" && DefaultBackgroundColour_Opportunity == Color.Empty)
                {
                    Opportunity_PanelDetail = Reflection.getMember(ac.actapp.CurrentView, "PanelDetail") as Panel;
                    if (Opportunity_PanelDetail != null)
                    {
                        DefaultBackgroundColour_Opportunity = Opportunity_PanelDetail.BackColor;
                        updateBackgroundColour(ac.actapp.ApplicationState.CurrentOpportunity, Opportunity_PanelDetail, Settings.Opportunity_Mappings, DefaultBackgroundColour_Opportunity);
                    }
                }
            }
        }
        /// <summary>
        /// Clearing all four defaults makes the next view or layout load capture the new layout's
        /// panel and colour. The cancel argument is never touched, so the change is never blocked.
        /// </summary>
        private void ApplicationState_LayoutChanging(Act.UI.LayoutDesigner.LayoutFileInfo layoutFileInfo, CancelEventArgs cea)
        {
            DefaultBackgroundColour_Contact = Color.Empty;
            DefaultBackgroundColour_Company = Color.Empty;
            DefaultBackgroundColour_Group = Color.Empty;
            DefaultBackgroundColour_Opportunity = Color.Empty;
        }
        /// <summary>
        /// Same capture as in ApplicationState_LayoutLoaded, keyed on the view's display name; at
        /// most one branch runs per view.
        /// </summary>
        private void actapp_ViewLoaded(object sender, ViewEventArgs e)
        {
            if (e.View.InterfaceDisplayName() == "Contact Detail" && DefaultBackgroundColour_Contact == Color.Empty)
            {
                Contact_PanelDetail = Reflection.getMember(e.View, "PanelDetail") as Panel;
                if (Contact_PanelDetail != null)
                {
                    DefaultBackgroundColour_Contact = Contact_PanelDetail.BackColor;
                    updateBackgroundColour(ac.actapp.ApplicationState.CurrentContact, Contact_PanelDetail, Settings.Contact_Mappings, DefaultBackgroundColour_Contact);
                }
            }
            else if (e.View.InterfaceDisplayName() == "Company Detail" && DefaultBackgroundColour_Company == Color.Empty)
            {
                Company_PanelDetail = Reflection.getMember(e.View, "PanelDetail") as Panel; 
                if (Company_PanelDetail != null)
                {
                    DefaultBackgroundColour_Company = Company_PanelDetail.BackColor;
                    updateBackgroundColour(ac.actapp.ApplicationState.CurrentCompany, Company_PanelDetail, Settings.Company_Mappings, DefaultBackgroundColour_Company);
                }
            }
            else if (e.View.InterfaceDisplayName() == "Group Detail" && DefaultBackgroundColour_Group == Color.Empty)
            {
                Group_PanelDetail = Reflection.getMember(e.View, "PanelDetail") as Panel;
                if (Group_PanelDetail != null)
                {
                    DefaultBackgroundColour_Group = Group_PanelDetail.BackColor;
                    updateBackgroundColour(ac.actapp.ApplicationState.CurrentGroup, Group_PanelDetail, Settings.Group_Mappings, DefaultBackgroundColour_Group);
                }
            }
            else if (e.View.InterfaceDisplayName() == "Opportunity Detail" && DefaultBackgroundColour_Opportunity == Color.Empty)
            {
                Opportunity_PanelDetail = Reflection.getMember(e.View, "PanelDetail") as Panel;
                if (Opportunity_PanelDetail != null)
                {
                    DefaultBackgroundColour_Opportunity = Opportunity_PanelDetail.BackColor;
                    updateBackgroundColour(ac.actapp.ApplicationState.CurrentOpportunity, Opportunity_PanelDetail, Settings.Opportunity_Mappings, DefaultBackgroundColour_Opportunity);
                }
            }
        }
        /// <summary>
        /// Recolours for the newly current contact, then watches its fields so edits to trigger
        /// fields recolour live. A null current contact leaves the panel as it was.
        /// </summary>
        private void actapp_CurrentContactChanged(object sender, EventArgs e)
        {
            if (ac.actapp.ApplicationState.CurrentContact != null)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentContact, Contact_PanelDetail, Settings.Contact_Mappings, DefaultBackgroundColour_Contact);
                // Removing before adding keeps at most one subscription on this record when it
                // becomes current again.
                ac.actapp.ApplicationState.CurrentContact.Fields.FieldChanged -= new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Contact);
                ac.actapp.ApplicationState.CurrentContact.Fields.FieldChanged += new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Contact);
            }
        }
        private void actapp_CurrentCompanyChanged(object sender, EventArgs e)
        {
            if (ac.actapp.ApplicationState.CurrentCompany != null)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentCompany, Company_PanelDetail, Settings.Company_Mappings, DefaultBackgroundColour_Company);
                ac.actapp.ApplicationState.CurrentCompany.Fields.FieldChanged -= new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Company);
                ac.actapp.ApplicationState.CurrentCompany.Fields.FieldChanged += new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Company);
            }
        }
        private void actapp_CurrentGroupChanged(object sender, EventArgs e)
        {
            if (ac.actapp.ApplicationState.CurrentGroup != null)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentGroup, Group_PanelDetail, Settings.Group_Mappings, DefaultBackgroundColour_Group);
                ac.actapp.ApplicationState.CurrentGroup.Fields.FieldChanged -= new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Group);
                ac.actapp.ApplicationState.CurrentGroup.Fields.FieldChanged += new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Group);
            }
        }
        private void actapp_CurrentOpportunityChanged(object sender, EventArgs e)
        {
            if (ac.actapp.ApplicationState.CurrentOpportunity != null)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentOpportunity, Opportunity_PanelDetail, Settings.Opportunity_Mappings, DefaultBackgroundColour_Opportunity);
                ac.actapp.ApplicationState.CurrentOpportunity.Fields.FieldChanged -= new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Opportunity);
                ac.actapp.ApplicationState.CurrentOpportunity.Fields.FieldChanged += new MutableEntity.FieldCollection.FieldChangedHandler(Fields_FieldChanged_Opportunity);
            }
        }
        /// <summary>
        /// Called with the name of a changed field; only fields listed in the contact triggers
        /// cause a recolour, so edits to other fields leave the panel unchanged.
        /// </summary>
        private void Fields_FieldChanged_Contact(string fieldName)
        {
            // An unknown field name gives a null descriptor, which the guard below treats as not a
            // trigger.
            ContactFieldDescriptor cfd = ac.actfwk.Contacts.GetContactFieldDescriptor(fieldName);
            if (cfd != null && Settings != null && Settings.Contact_Triggers != null && Settings.Contact_Triggers.Contains(cfd) == true)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentContact, Contact_PanelDetail, Settings.Contact_Mappings, DefaultBackgroundColour_Contact);
            }
        }
        private void Fields_FieldChanged_Company(string fieldName)
        {
            CompanyFieldDescriptor cfd = ac.actfwk.Companies.GetCompanyFieldDescriptor(fieldName);
            if (cfd != null && Settings != null && Settings.Company_Triggers != null && Settings.Company_Triggers.Contains(cfd) == true)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentCompany, Company_PanelDetail, Settings.Company_Mappings, DefaultBackgroundColour_Company);
            }
        }
        private void Fields_FieldChanged_Group(string fieldName)
        {
            GroupFieldDescriptor cfd = ac.actfwk.Groups.GetGroupFieldDescriptor(fieldName);
            if (cfd != null && Settings != null && Settings.Group_Triggers != null && Settings.Group_Triggers.Contains(cfd) == true)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentGroup, Group_PanelDetail, Settings.Group_Mappings, DefaultBackgroundColour_Group);
            }
        }
        /// <summary>
        /// Same trigger check as for the other kinds, but descriptors come from the host's
        /// opportunity wrapper instead of the framework managers.
        /// </summary>
        private void Fields_FieldChanged_Opportunity(string fieldName)
        {
            MutableEntityFieldDescriptor cfd = ac.Opportunities.getFieldDescriptor(fieldName);
            // A descriptor whose display name is "Stage" is swapped for the one looked up under
            // the name "Stage", so the trigger list is searched with that descriptor instead of
            // the one found under the changed field's name.
            if (cfd != null && cfd.DisplayName == "Stage") cfd = ac.Opportunities.getFieldDescriptor("Stage");
            if (cfd != null && Settings != null && Settings.Opportunity_Triggers != null && Settings.Opportunity_Triggers.Contains(cfd) == true)
            {
                updateBackgroundColour(ac.actapp.ApplicationState.CurrentOpportunity, Opportunity_PanelDetail, Settings.Opportunity_Mappings, DefaultBackgroundColour_Opportunity);
            }
        }
        /// <summary>
        /// Common endpoint of every handler. It does nothing without a valid license, without a
        /// record or captured panel, or with no rules; otherwise it applies the colour picked by
        /// getBackgroundColour.
        /// </summary>
        private void updateBackgroundColour(Object RECORD, Panel LAYOUTPANEL, List<ColourMapping> MAPPINGS, Color DEFAULTBGCOLOR)
        {
            if (validLicense == true)
            {
                if (RECORD != null && LAYOUTPANEL != null)
                {
                    if (Settings != null && MAPPINGS != null && MAPPINGS.Count > 0)
                    {
                        Color ReCalc_BgColour = getBackgroundColour(MAPPINGS, RECORD, DEFAULTBGCOLOR);
                        // An Empty result comes back only when the default passed in was Empty,
                        // and in that case the panel is left untouched.
                        if (ReCalc_BgColour != Color.Empty) LAYOUTPANEL.BackColor = ReCalc_BgColour;
                    }
                }
            }
        }
        /// <summary>
        /// Walks the rules in list order and returns the colour of the first one that matches, so
        /// an earlier rule overrides a later one for the same record. With no match it returns
        /// DEFAULTCOLOUR.
        /// </summary>
        private Color getBackgroundColour(List<ColourMapping> MAPPINGS, Object RECORD, Color DEFAULTCOLOUR)
        {
            Color RETURN_Colour = DEFAULTCOLOUR;
            Object triggerFieldValue = null;
            // Rules with a null trigger field, an operator their type does not handle, or a field
            // type outside the cases below are skipped.
            foreach (ColourMapping s in MAPPINGS)
            {
                if (s.TriggerField != null)
                {
                    // The value is read from the record, and its handling depends on the field's
                    // data type.
                    triggerFieldValue = s.TriggerField.GetValue(RECORD);
                    switch (s.TriggerField.ACTFieldType)
                    {
                        case FieldDataType.Date:
                        case FieldDataType.Timestamp:

                            // A null value stays null and then fails every date operator. A value
                            // that is not a DateTime is parsed from its text, so text
                            // DateTime.Parse rejects throws out of this method.
                            DateTime? tempDate = triggerFieldValue != null ? (triggerFieldValue is DateTime ? ((DateTime)triggerFieldValue) : DateTime.Parse(triggerFieldValue.ToString())) : (DateTime?)null;
                            switch (s.Operator)
                            {
                                // Only the date part is compared, so a timestamp of 14:30 on a
                                // given day equals a rule date of that day.
                                case "Equal To":
                                    if (s.DateFieldValue != null && tempDate != null && tempDate.Value.Date == s.DateFieldValue.Value.Date) return s.Colour; break;
                                case "Is Future Date":
                                    // "Is Future Date" counts today as matching, and so does "Is
                                    // Past Date", so with both rules present a date of today takes
                                    // whichever comes first.
                                    if (tempDate != null && tempDate.Value.Date >= DateTime.Today.Date) return s.Colour; break;    
                                case "Is Past Date":
                                    if (tempDate != null && tempDate.Value.Date <= DateTime.Today.Date) return s.Colour; break;
                                case "Not Equal To":
                                    if (s.DateFieldValue != null && tempDate != null && tempDate.Value.Date != s.DateFieldValue.Value.Date) return s.Colour; break;
                                case "On or After":
                                    if (s.DateFieldValue != null && tempDate != null && tempDate.Value.Date >= s.DateFieldValue.Value.Date) return s.Colour; break;
                                case "On or Before":
                                    if (s.DateFieldValue != null && tempDate != null && tempDate.Value.Date <= s.DateFieldValue.Value.Date) return s.Colour; break;
                                case "Today":
                                    if (tempDate != null && tempDate.Value.Date == DateTime.Today.Date) return s.Colour; break;
                                case "Yesterday":
                                    if (tempDate != null && tempDate.Value.Date == DateTime.Today.AddDays(-1).Date) return s.Colour; break;
                            }
                            break;
                        case FieldDataType.Float:
                        case FieldDataType.Money:
                            // A null value counts as 0, so with a rule "Less Than" 5 an empty
                            // money field matches. Non-decimal values are parsed from text, and
                            // unparsable text throws.
                            decimal thisDecimal = triggerFieldValue != null ? (triggerFieldValue is decimal ? ((decimal)triggerFieldValue) : decimal.Parse(triggerFieldValue.ToString())) : 0;
                            switch (s.Operator)
                            {
                                case "Equal To":
                                    if (thisDecimal == s.DecimalFieldValue) return s.Colour; break;
                                case "Greater Than":
                                    if (thisDecimal > s.DecimalFieldValue) return s.Colour; break;
                                case "Less Than":
                                    if (thisDecimal < s.DecimalFieldValue) return s.Colour; break;
                                case "Not Equal To":
                                    if (thisDecimal != s.DecimalFieldValue) return s.Colour; break;
                            }
                            break;
                        case FieldDataType.Integer:
                            // Same null-to-0 rule for integers; for example an empty field matches
                            // "Equal To" 0 and "Not Equal To" 3.
                            int thisInt = triggerFieldValue != null ? (triggerFieldValue is int ? ((int)triggerFieldValue) : (int.Parse(triggerFieldValue.ToString()))) : 0;
                            switch (s.Operator)
                            {
                                case "Equal To":
                                    if (thisInt == s.IntFieldValue) return s.Colour; break;
                                case "Greater Than":
                                    if (thisInt > s.IntFieldValue) return s.Colour; break;
                                case "Less Than":
                                    if (thisInt < s.IntFieldValue) return s.Colour; break;
                                case "Not Equal To":
                                    if (thisInt != s.IntFieldValue) return s.Colour; break;
                            }
                            break;
                        case FieldDataType.PickList:
                        case FieldDataType.State:
                        case FieldDataType.String:
                        case FieldDataType.Text:
                        case FieldDataType.Email:
                        case FieldDataType.Multi_Select_Picklist:
                        case FieldDataType.URLField:
                            // Lowercasing here and on the rule value makes every text comparison
                            // case-insensitive.
                            String fieldValueText = (triggerFieldValue != null ? triggerFieldValue.ToString().ToLower() : String.Empty);
                            // Multi-select values are split on semicolons into separate entries.
                            // An empty or null field yields no entries, so no text rule matches it
                            // at all, including "Does Not Contain" and "Not Equal To".
                            String[] triggerValues = fieldValueText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            if (triggerValues != null && triggerValues.Length > 0)
                            {
                                // Example: the field "Gold;Silver" becomes the entries "gold" and
                                // "silver", and a rule "Contains" with "SIL" is compared as "sil"
                                // and matches the second entry.
                                String ruleValue = !String.IsNullOrEmpty(s.FieldValue) ? s.FieldValue.ToLower() : s.FieldValue;
                                foreach (String triggerValue in triggerValues)
                                {
                                    switch (s.Operator)
                                    {
                                        case "Contains":
                                            // A rule with an empty value never matches.
                                            // "Does Not Contain" and "Not Equal To" look at every
                                            // entry, so they fail when any one entry has the text.
                                            if (!String.IsNullOrEmpty(ruleValue) && !String.IsNullOrEmpty(triggerValue) && triggerValue.Contains(ruleValue)) return s.Colour; break;
                                        case "Does Not Contain":
                                            // Checks the whole entry array, so with the entries
                                            // "gold" and "silver" a rule "Does Not Contain" with
                                            // "old" fails because of "gold".
                                            if (!String.IsNullOrEmpty(ruleValue) && !Array.Exists(triggerValues, v => v.Contains(ruleValue))) return s.Colour; break;
                                        case "Equal To":
                                            if (!String.IsNullOrEmpty(ruleValue) && !String.IsNullOrEmpty(triggerValue) && triggerValue == ruleValue) return s.Colour; break;
                                        case "Ends With":
                                            if (!String.IsNullOrEmpty(ruleValue) && !String.IsNullOrEmpty(triggerValue) && triggerValue.EndsWith(ruleValue)) return s.Colour; break;
                                        case "Not Equal To":
                                            if (!String.IsNullOrEmpty(ruleValue) && !Array.Exists(triggerValues, v => v == ruleValue)) return s.Colour; break;
                                        case "Starts With":
                                            if (!String.IsNullOrEmpty(ruleValue) && !String.IsNullOrEmpty(triggerValue) && triggerValue.StartsWith(ruleValue)) return s.Colour; break;
                                    }
                                }
                            }
                            break;
                        case FieldDataType.Boolean:
                            // A null value gives "No"; other non-bool values are parsed with
                            // bool.Parse, which throws on text other than true or false.
                            String booleanString = (triggerFieldValue != null && (triggerFieldValue is bool ? (bool)triggerFieldValue : bool.Parse(triggerFieldValue.ToString())) ? "Yes" : "No");
                            switch (s.Operator)
                            {
                                case "Equal To":
                                    // Compared exactly, without lowercasing, so the rule value
                                    // must be spelled "Yes" or "No" to match.
                                    if (s.FieldValue == booleanString) return s.Colour; break;
                            }
                            break;
                    }
                }
            }
            // Reached only when no rule matched.
            return RETURN_Colour;
        }

        /// <summary>
        /// Opens the settings dialog with the current rules and registration status. Settings are
        /// swapped only on OK, and nothing is recoloured here; the new rules take effect on the
        /// next view load, record change or trigger edit.
        /// </summary>
        private void mnu_Preferences(String urn)
        {
            RegisterViewModel registerViewModel = new RegisterViewModel
            {
                emailAddress = RegisterViewModel.GetUsername(ac.actfwk.CurrentUser.DisplayName),
                currentRegistration = this.activationToken,
                productId = ac.Plugin.Id.ToString("d")
            };
            // The view model is built only to supply registrationStatus to the dialog.
            frmConfigure configureForm = new frmConfigure(ac, Settings, registerViewModel.registrationStatus);
            if (configureForm.ShowDialog() == DialogResult.OK)
            {
                Settings = configureForm.UpdatedSettings;
            }
        }

        /// <summary>
        /// Shows the registration dialog and, when it is confirmed, stores and validates the new
        /// token so recolouring can start without logging on again.
        /// </summary>
        private void mnu_Activate(String urn)
        {
            try
            {
                RegisterViewModel registerViewModel = new RegisterViewModel
                {
                    emailAddress = RegisterViewModel.GetUsername(ac.actfwk.CurrentUser.DisplayName),
                    currentRegistration = this.activationToken,
                    productId = ac.Plugin.Id.ToString("d"),
                    productName = "Dynamic Backgrounds",
                    installedVersion = ac.Plugin.Version
                };

                RegisterForm registerForm = new RegisterForm(registerViewModel);
                // The dialog returns a nullable bool; false or null leaves the current token and
                // license state untouched.
                bool? dr = registerForm.ShowDialog();
                bool tmpvalid = (this.activationToken != null && this.activationToken.IsValid() == true);
                if (dr == true)
                {
                    // The token is saved under the same name the constructor loads, so the
                    // registration persists to the next logon.
                    this.activationToken = IxviVex.Register.Token.DecryptToken(registerForm.newRegistrationToken);
                    IxviVex.Register.Token.SaveToken("DynamicBackgrounds", registerForm.newRegistrationToken);
                    this.validLicense = this.activationToken.IsValid() == true;
                }
            }
            catch (Exception ex)
            {
                // Failures in building the model, the dialog, decrypting or saving are shown to
                // the user instead of being passed to the host.
                MessageBox.Show(ex.Message, "IxviVex - Registration Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
    }
    /// <summary>
    /// One colour rule: a field, an operator and a value to compare against. Which value field is
    /// read depends on the trigger field's type.
    /// </summary>
    class ColourMapping
    {
        public String TriggerFieldName = String.Empty;
        /// <summary>
        /// A null descriptor makes getBackgroundColour skip this rule.
        /// </summary>
        public MutableEntityFieldDescriptor TriggerField = null;
        public Color Colour = Color.Empty;
        public String Operator = String.Empty;
        public String FieldValue = String.Empty;
        /// <summary>
        /// Used by Date and Timestamp rules; a null value fails every operator that needs a
        /// comparison date, while "Today", "Yesterday", "Is Future Date" and "Is Past Date" ignore
        /// it.
        /// </summary>
        public DateTime? DateFieldValue = null;
        /// <summary>
        /// Used by Integer rules; DecimalFieldValue serves Float and Money rules, and FieldValue
        /// serves text and Boolean rules.
        /// </summary>
        public int IntFieldValue = 0;
        public decimal DecimalFieldValue = 0;
        public ColourMapping() { }
    }

    /// <summary>
    /// Per-kind configuration. Each Triggers list names the fields whose edits cause a recolour,
    /// and each Mappings list holds the ordered rules that choose the colour.
    /// </summary>
    class DynamicBackground_Settings
    {
        /// <summary>
        /// Every list starts empty rather than null, so a kind is left without a record-change
        /// handler only if something sets its mapping list to null.
        /// </summary>
        public List<ContactFieldDescriptor> Contact_Triggers = new List<ContactFieldDescriptor>();
        public List<ColourMapping> Contact_Mappings = new List<ColourMapping>();

        public List<CompanyFieldDescriptor> Company_Triggers = new List<CompanyFieldDescriptor>();
        public List<ColourMapping> Company_Mappings = new List<ColourMapping>();

        public List<GroupFieldDescriptor> Group_Triggers = new List<GroupFieldDescriptor>();
        public List<ColourMapping> Group_Mappings = new List<ColourMapping>();

        /// <summary>
        /// Opportunity triggers use the general descriptor type, matching the descriptors returned
        /// by the opportunity wrapper in Fields_FieldChanged_Opportunity.
        /// </summary>
        public List<MutableEntityFieldDescriptor> Opportunity_Triggers = new List<MutableEntityFieldDescriptor>();
        public List<ColourMapping> Opportunity_Mappings = new List<ColourMapping>();

        public DynamicBackground_Settings() { }
    }
}
