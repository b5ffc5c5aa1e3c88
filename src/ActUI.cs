using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Act.UI.PickList;
using Act.UI.Core;
using Act.Framework.Extensibility;
using Act.Framework;
using Act.UI;
using Act.UI.LayoutDesigner;
using Act.UI.Edit;
using System.Reflection;
using Act.Framework.MutableEntities;
using System.IO;
using System.Resources;
using Act.Framework.Entities;
using Act.Framework.QueryDefinition;
using Act.UI.Notification;
using System.Windows.Media;
using Act.Framework.ChangeTracking;
using System.Data;
using System.Text.RegularExpressions;
using Act.Framework.SyncData;
using System.Runtime.Remoting;
using Act.Framework.DataModel;


namespace IxviVex
{
    /// <summary>
    /// Wraps an Act! application for add-on use: menu and toolbar items are looked up by URN in the
    /// "Connected Menus" command bar or in a named toolbar, and tabs are reached through each
    /// view's non-public Tabs field.
    /// </summary>
    public class ActUI : ActLibrary
    {
        /// <summary>
        /// When AppDomain activation is set to AppDomainActivationType.Single - Act! maintains a static reference to the initial instance of the
        /// library and the constructor cannot be called again; but is needed to provide us with access to the library from non-static ( instance ) methods
        /// </summary> 
        public static ActUI CurrentApplication { get; set; }

        /// <summary>
        /// Set once by the constructor; every instance method below dereferences it, so an ActUI
        /// built any other way cannot be used.
        /// </summary>
        public Act.UI.ActApplication actapp = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ActUI(Act.UI.ActApplication actApplication) : base(actApplication.ActFramework)
        {
            actapp = actApplication;
            // The most recent construction wins; static callers reach the instance through this
            // property.
            CurrentApplication = this;
        }

        #region Preset/common URNs

        /// <summary>
        /// Ends with a slash, unlike the other URNs, so GetParentURN on it returns the same text
        /// without the slash rather than a parent.
        /// </summary>
        public static string URN_Menu = "act-ui://com.act/application/menu/";

        public static string URN_GroupMenu = "act-ui://com.act/application/menu/group";
        public static string URN_GroupLookupMenu = "act-ui://com.act/application/menu/grouplookup";
        public static string URN_Lookup_ByExample_Groups = "act-ui://com.act/application/menu/lookup/byexample/group";
        public static string URN_DuplicateGroup = "act-ui://com.act/application/menu/group/duplicate";
        public static string URN_CompanyMenu = "act-ui://com.act/application/menu/group/company";
        public static string URN_ContactFromCompany = "act-ui://com.act/application/menu/group/company/createcontactfrom";
        public static string URN_NewCompany = "act-ui://com.act/application/menu/group/company/newcompany";
        public static string URN_NewDivision = "act-ui://com.act/application/menu/group/company/newsubcompany";
        public static string URN_DuplicateCompany = "act-ui://com.act/application/menu/group/company/duplicate";
        public static string URN_NewContact = "act-ui://com.act/application/menu/contact/new";
        public static string URN_DuplicateContact = "act-ui://com.act/application/menu/contact/duplicate";
        public static string URN_OpportunityMenu = "act-ui://com.act/application/menu/contact/opportunity";
        public static string URN_NewOpportunity = "act-ui://com.act/application/menu/contact/opportunity/newopportunity";

        /// <summary>
        /// This sits under "opportunitylookup" while the product list URN sits under
        /// "contact/opportunity", so the two items have different parent menus.
        /// </summary>
        public static string URN_OpportunityLookupMenu = "act-ui://com.act/application/menu/opportunitylookup";
        public static string URN_OpportunityAddProduct = "act-ui://com.act/application/menu/opportunity/addproduct";
        public static string URN_OpportunityProductList = "act-ui://com.act/application/menu/contact/opportunity/productlist";
        public static string URN_DuplicateOpportunity = "act-ui://com.act/application/menu/opportunity/duplicate";
        public static string URN_ReportsMenu = "act-ui://com.act/application/menu/report";
        public static string URN_ScheduleMenu = "act-ui://com.act/application/menu/schedule";
        public static string URN_ToolsMenu = "act-ui://com.act/application/menu/tools";
        public static string URN_EditReplace = "act-ui://com.act/application/menu/edit/replacedata";
        public static string URN_EditSwap = "act-ui://com.act/application/menu/edit/swapdata";
        public static string URN_EditCopy = "act-ui://com.act/application/menu/edit/copydata";
        public static string URN_WriteMenu = "act-ui://com.act/application/menu/write";
        public static string URN_WriteEmail = "act-ui://com.act/application/menu/write/email";
        public static string URN_LookupMenu = "act-ui://com.act/application/menu/lookup";
        public static string URN_Lookup_ByExample_Contact = "act-ui://com.act/application/menu/lookup/byexample";

        /// <summary>
        /// This is the actual name of the builtin Company Detail Toolbar
        /// </summary>
        public static string CompanyDetailToolbar = "Company Detail Toolbar";
        /// <summary>
        /// Toolbar names are matched exactly against the command bar collection key, so spelling
        /// and spacing must match the toolbar Act! shows.
        /// </summary>
        public static string ContactDetailToolbar = "Contact Detail Toolbar";
        public static string GroupDetailToolbar = "Group Detail Toolbar";
        public static string OpportunityDetailToolbar = "Opportunity Detail Toolbar";

        public static string CompanyListToolbar = "Company List Toolbar";
        public static string ContactListToolbar = "Contact List Toolbar";
        public static string GroupListToolbar = "Group List Toolbar";
        public static string OpportunityListToolbar = "Opportunity List Toolbar";
        #endregion

        #region Email



        public bool IsEmailConfigured()
        {
            // Reports whether email is already set up, without prompting the user.
            return actapp.UIEmailManager.IsSystemsSetup();
        }

        public bool EnsureEmailConfigured()
        {
            // Kept apart from IsEmailConfigured because this call runs Act!'s configuration
            // verification rather than only reading the current state.
            return actapp.UIEmailManager.ConfigurationVerification();
        }

        #endregion

        #region Universal/Generic ActUI extensions

        /// <summary>
        /// Enable / Disable an existing menu item ( by URN )
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="enabled"></param>
        public void EnableMenuItem(string urn, bool enabled = true)
        {
            // Looking the URN up twice costs a second search, but it keeps a missing item a silent
            // no-op instead of a null dereference.
            if (actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null)
                actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn].Enabled = enabled;
        }

        /// <summary>
        /// Hide / Show an existing menu item ( by URN )
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="visible"></param>
        public void HideMenuItem(string urn, bool visible = false)
        {
            if (actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null)
                actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn].IsVisible = visible;
        }

        /// <summary>
        /// Put a check mark beside a menu item ( by URN )
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="isChecked"></param>
        public void TickMenuItem(string urn, bool isChecked = true)
        {
            // The cast assumes the item is a CommandBarButton; any other control type throws
            // InvalidCastException to the caller.
            if (actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null)
                ((CommandBarButton)actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn]).Checked = isChecked;
        }

        /// <summary>
        /// Computes the URN of the parent item
        /// </summary>
        /// <param name="urn"></param>
        /// <returns></returns>
        public string GetParentURN(string urn)
        {
            // Cuts at the last slash, so "…/menu/group/duplicate" gives "…/menu/group". A URN with
            // no slash makes LastIndexOf return -1 and Substring throw; a trailing slash returns
            // the URN without it.
            return urn.Substring(0, urn.LastIndexOf("/"));
        }

        /// <summary>
        /// Proves if a menu item with the specified URN exists
        /// </summary>
        /// <param name="urn"></param>
        /// <returns></returns>
        public bool ExistsMenuItem(string urn)
        {
            // Any lookup failure, including an unknown collection name, is reported as "not
            // present" rather than thrown.
            try
            {
                return actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Create a new root menu ( with any specified handler as onclick )
        /// The position on the menu bar of the new root is probably not the one wished for
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="menuText"></param>
        /// <param name="onClick"></param>
        /// <param name="includeSeparator"></param>
        /// <param name="icon"></param>
        /// <param name="menuCategory"></param>
        public void CreateMenu(string urn, string menuText, CommandHandler onClick = null, bool includeSeparator = false, Image icon = null, string menuCategory = "Contact")
        {
            // Removing first makes creation idempotent: calling again replaces the item instead of
            // adding a duplicate under the same URN.
            if (ExistsMenuItem(urn))
                RemoveMenuItem(urn);

            var collection = actapp.Explorer.CommandBarCollection["Connected Menus"];

            // includeSeparator is accepted but not passed to the button, so it has no effect here.
            CommandBarButton MenuItem_New = new CommandBarButton(menuText, menuText, null, urn, icon, icon, menuCategory)
            {
                DisplayStyle = CommandBarControl.ItemDisplayStyle.TextAndImage,
                ControlType = CommandBarControl.CommandType.Command,
                Checked = false
            };

            // RegisterType.Replace lets a repeat call swap the handler for this URN instead of
            // failing because one is already registered.
            if (onClick != null)
                actapp.RegisterCommand(urn, onClick.Invoke, RegisterType.Replace);

            try
            {
                // Failures are shown to the user, not rethrown, so callers get no signal that the
                // menu was not added.
                collection.ControlCollection.Add(MenuItem_New);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error adding new menu " + urn + Environment.NewLine + Environment.NewLine + ex.Message, "IxviVex", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Create a new menu item below an existing root menu
        /// Optionally would include a handler / command
        /// And/Or a position ( ie 0 would be above all existing menu items
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="text"></param>
        /// <param name="tooltipText"></param>
        /// <param name="onClick"></param>
        /// <param name="hasSeparatorAbove"></param>
        /// <param name="icon"></param>
        /// <param name="isEnabled"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool CreateMenuItem(string urn, string text, string tooltipText = "", CommandHandler onClick = null, bool hasSeparatorAbove = false, System.Drawing.Image icon = null, bool isEnabled = true, int position = -1)
        {
            if (ExistsMenuItem(urn))
                RemoveMenuItem(urn);

            // The parent is found by trimming the last URN segment, so the parent menu must
            // already exist. If it is missing, ParentNode is null and AddSubItem below throws into
            // the catch.
            var ParentNode = actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[GetParentURN(urn)];
            CommandBarButton NewItem;

            CommandBarControl.ItemDisplayStyle displayStyle = CommandBarControl.ItemDisplayStyle.Text;
            if (icon != null)
                displayStyle = CommandBarControl.ItemDisplayStyle.TextAndImage;

            try
            {
                // hasSeparatorAbove maps to the constructor's separator flag; for a menu item that
                // draws the line above it.
                NewItem = new CommandBarButton(text, tooltipText, null, urn, icon, icon, displayStyle, hasSeparatorAbove);

                if (onClick != null)
                    actapp.RegisterCommand(urn, onClick.Invoke, Act.UI.RegisterType.Replace);

                // Any negative position appends the item; 0 puts it first. An index past the end
                // is left to AddSubItem to handle.
                if (position > -1)
                    ParentNode.AddSubItem(NewItem, position);
                else
                    ParentNode.AddSubItem(NewItem);

                // Items start enabled, so only the disabled case needs a second call, made after
                // the item is in the collection and can be found by URN.
                if (!isEnabled)
                    EnableMenuItem(urn, isEnabled);

                return true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, err.GetType().ToString());
            }

            return false;
        }

        /// <summary>
        /// Removes a menu item ( netc ) by URN
        /// Also apply the sane toolbar / command removal as well
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        public void RemoveMenuItem(string urn, string toolbarName = null)
        {
            if (ExistsMenuItem(urn))
            {
                // The command is revoked before the control is removed, so a stale handler cannot
                // stay registered for the URN.
                actapp.RevokeCommand(urn);
                var item = actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn];
                try
                {
                    // The item is normally a sub-item of its parent. If that removal throws, for
                    // example for a root menu whose computed parent is not an item, the catch
                    // falls back to removing it from the top-level collection.
                    actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[GetParentURN(urn)].RemoveSubItem(item);
                }
                catch
                {
                    actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection.Remove(item);
                }

                // Toolbar cleanup happens only when a name is given and only when the menu item
                // existed. RemoveToolbarItem is called with its default, so it does not revoke the
                // command a second time.
                if (!string.IsNullOrWhiteSpace(toolbarName))
                {
                    RemoveToolbarItem(urn, toolbarName);
                }
            }
        }

        /// <summary>
        /// Returns the actual menu object of an existent menu item
        /// </summary>
        /// <param name="urn"></param>
        /// <returns></returns>
        public CommandBarControl GetMenuItemObject(string urn)
        {
            var commandBarControls = actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection;
            // Searches depth-first by Command rather than by collection key. The top level
            // compares the URN as given, while nested levels compare it with trailing slashes
            // removed.
            foreach (CommandBarControl item in commandBarControls)
            {
                if (item.Command == urn)
                    return item;

                // if the user wishes to access a child
                if (item.SubItems is CommandBarControl[] && item.SubItems.Length > 0)
                {
                    var found = GetMenuItemObject(urn, item.SubItems);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        private CommandBarControl GetMenuItemObject(string urn, CommandBarControl[] items)
        {
            // The "is" test already excludes null, so the extra null check never changes the
            // result.
            if (items is CommandBarControl[] && items != null)
            {
                foreach (CommandBarControl item in items)
                {
                    if (item.Command == urn.TrimEnd(new char[] { '/' }))
                        return item;

                    // if the user wishes to access a child
                    if (item.SubItems is CommandBarControl[] && item.SubItems.Length > 0)
                    {
                        var found = GetMenuItemObject(urn, item.SubItems);
                        if (found != null)
                            return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the actual menu object of an existent menu item
        /// </summary>
        /// <param name="urn"></param>
        /// <returns></returns>
        public virtual CommandBarControl GetMenuItem(string urn)
        {
            // This is a direct keyed lookup only; nested items that the collection indexer does
            // not resolve need the array overload or GetMenuItemObject.
            if (actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null)
                return actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn];
            else
                return null;
        }

        /// <summary>
        /// Returns teh UI menu item control associated with a given URN
        /// </summary>
        /// <param name="URN"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public CommandBarControl GetMenuItem(string URN, CommandBarControl[] items)
        {
            if (items is CommandBarControl[] && items != null)
            {
                foreach (CommandBarControl item in items)
                {
                    // Trailing slashes are trimmed before comparing, so "…/menu/tools/" matches a
                    // command stored as "…/menu/tools".
                    if (item.Command == URN.TrimEnd(new char[] { '/' }))
                        return item;

                    // if the user wishes to access a child
                    if (item.SubItems is CommandBarControl[] && item.SubItems.Length > 0)
                    {
                        var found = GetMenuItem(URN, item.SubItems);
                        if (found != null)
                            return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Renames the text of a menu item identified by URN
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="newText"></param>
        public void RenameMenuItem(string urn, string newText)
        {
            if (actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn] != null)
                actapp.Explorer.CommandBarCollection["Connected Menus"].ControlCollection[urn].Text = newText;
        }

        /// <summary>
        /// Proves if a toolbar item with the specified URN and toolbarName exists
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        /// <returns></returns>
        public bool ExistsToolbarItem(string urn, string toolbarName)
        {
            try
            {
                // An unknown toolbar name throws inside the try and reads as false instead of
                // propagating.
                return actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Enable / Disable an existing toolbar button ( by URN - befotr that by toolbarName )
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        /// <param name="isEnabled"></param>
        public void EnableToolBarButton(string urn, string toolbarName, bool isEnabled = true)
        {
            // There is no try here, unlike ExistsToolbarItem, so an unknown toolbar name throws to
            // the caller.
            if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null)
                actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].Enabled = isEnabled;
        }

        /// <summary>
        /// Renames an existing toolbar button
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        /// <param name="newText"></param>
        public void RenameToolBarButton(string urn, string toolbarName, string newText)
        {
            // Every failure, including an unknown toolbar, is silently ignored, so a failed rename
            // leaves no trace.
            try
            {
                if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null)
                    actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].Text = newText;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides / Shows a toolbar button
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        /// <param name="isVisible"></param>
        public void HideToolBarButton(string urn, string toolbarName, bool isVisible = false)
        {
            if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null)
                actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].IsVisible = isVisible;
        }

        /// <summary>
        /// Renames the text of a toolbar item identified by URN
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        /// <param name="newText"></param>
        public virtual void RenameToolbarItem(string urn, string toolbarName, string newText)
        {
            if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null)
            {
                // The text and tooltip are changed between Suspend and ResumeLayout so the toolbar
                // re-lays out once. ResumeLayout is skipped if either assignment throws.
                actapp.Explorer.CommandBarCollection[toolbarName].SuspendLayout();
                actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].Text = newText;
                actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].ToolTip = newText;
                actapp.Explorer.CommandBarCollection[toolbarName].ResumeLayout();
            }
        }

        /// <summary>
        /// Create a new toolbar button ( with or without image )
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        /// <param name="text"></param>
        /// <param name="tooltipText"></param>
        /// <param name="hasSeparatorOnLeft"></param>
        /// <param name="iconFilename"></param>
        /// <param name="displayStyle"></param>
        /// <returns></returns>
        public bool CreateToolBarButton(string urn, string toolbarName, string text, string tooltipText, bool hasSeparatorOnLeft, string iconFilename, CommandBarControl.ItemDisplayStyle displayStyle)
        {
            // A missing icon file falls back to a text-only button, ignoring the requested display
            // style, so the button still shows a label.
            if (File.Exists(iconFilename))
                return CreateToolBarButton(urn, toolbarName, text, tooltipText, hasSeparatorOnLeft, System.Drawing.Image.FromFile(iconFilename), displayStyle);
            else
                return CreateToolBarButton(urn, toolbarName, text, tooltipText, hasSeparatorOnLeft, (Image)null, CommandBarControl.ItemDisplayStyle.Text);
        }

        public bool CreateToolBarButton(string urn, string toolbarName, string text, string tooltipText, bool hasSeparatorOnLeft = false, Image icon = null, CommandBarControl.ItemDisplayStyle displayStyle = CommandBarControl.ItemDisplayStyle.Text)
        {
            var collection = actapp.Explorer.CommandBarCollection[toolbarName];

            // A null result means the toolbar was not found. The existing-URN check done by
            // CreateMenu is absent here, so a repeat call adds a second button with the same URN.
            if (collection == null)
                return false;

            CommandBarButton ToolBarItem_New = new CommandBarButton(text, tooltipText, null,
                urn, icon, icon,
                displayStyle, hasSeparatorOnLeft);

            collection.ControlCollection.Add(ToolBarItem_New);
            return true;
        }

        /// <summary>
        /// Removes the toolbar item identified by URN within Toolbar identified by toolbarName
        /// </summary>
        /// <param name="urn"></param>
        /// <param name="toolbarName"></param>
        public void RemoveToolbarItem(string urn, string toolbarName, bool revokeCommand = false)
        {
            // Errors are swallowed, so removing from a missing toolbar or an absent item is a
            // no-op.
            try
            {
                if (ExistsToolbarItem(urn, toolbarName))
                {
                    // The command is revoked only on request, because a menu item may still share
                    // the same URN and handler.
                    if (revokeCommand)
                        actapp.RevokeCommand(urn);

                    var item = actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn];
                    actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection.Remove(item);
                }
            }
            catch
            {
            }
        }



        /// <summary>
        /// Proves if a specified view is the current view in the UI Explorer
        /// </summary>
        /// <param name="ViewName"></param>
        /// <returns></returns>
        public bool IsCurrentView(string ViewName)
        {
            // Compares against InterfaceDisplayName exactly, so names are case-sensitive and must
            // match the display text, e.g. "Contact Detail".
            return actapp.CurrentView != null && actapp.CurrentView.InterfaceDisplayName() == ViewName;
        }

        public void AddTabTo_CurrentView(TabPage _TabPage, int position = -1, bool setPageActive = false)
        {
            AddTabTo_View(actapp.CurrentView, _TabPage, position, null, setPageActive);
        }

        /// <summary>
        /// Add a TabPage to any View including ones not built using Form and therefore do not include a Tabs property
        /// By default the tabpage is added at the end ; but it is possible and specify the position in the Tabs collecion ( by position index ) or by name
        /// </summary>
        /// <param name="view"></param>
        /// <param name="newTabPage"></param>
        /// <param name="position"></param>
        /// <param name="afterTabNamed"></param>
        /// <param name="setPageActive"></param>
        public void AddTabTo_View(IView view, TabPage newTabPage, int position = -1, string afterTabNamed = null, bool setPageActive = false)
        {
            if (view != null)
            {
                var tabs = GetTabControl(view);

                if (tabs != null)
                {
                    // Inserting after a named tab takes precedence over position. On a match the
                    // method returns early, so setPageActive is not applied in that path. If no
                    // tab has the name, it falls through to the position logic.
                    if (!string.IsNullOrWhiteSpace(afterTabNamed))
                    {
                        if (tabs.TabPages.Count > 0)
                        {
                            for (int i = 0; i < tabs.TabPages.Count; i++)
                            {
                                if (tabs.TabPages[i].Text == afterTabNamed)
                                {
                                    // Puts the page right after the first tab whose text matches.
                                    tabs.TabPages.Insert(i + 1, newTabPage);
                                    return;
                                }
                            }
                        }
                    }

                    // A negative position appends; a position past the current count makes Insert
                    // throw.
                    if (position > -1)
                        tabs.TabPages.Insert(position, newTabPage);
                    else
                        tabs.TabPages.Add(newTabPage);

                    if (setPageActive)
                        tabs.SelectedTab = newTabPage;
                }
            }
        }

        /// <summary>
        /// Same as the above but to remove
        /// </summary>
        /// <param name="view"></param>
        /// <param name="tabPage"></param>
        public void RemoveTabFrom_View(IView view, TabPage tabPage)
        {
            if (view != null)
            {
                var tabs = GetTabControl(view);

                if (tabs != null)
                    tabs.TabPages.Remove(tabPage);
            }
        }

        /// <summary>
        /// Select a given tab ( on the given view )
        /// </summary>
        /// <param name="tabName"></param>
        /// <param name="view"></param>
        public void SetActiveTab(string tabName, IView view)
        {
            // Selects the first tab whose text matches exactly; an unknown name leaves the
            // selection unchanged.
            var tabs = GetTabControl(view);

            if (tabs != null)
            {
                foreach (TabPage tab in tabs.TabPages)
                {
                    if (tab.Text == tabName)
                    {
                        tabs.SelectedTab = tab;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get the name of the active tab ( on the given view )
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public string GetActiveTabName(IView view)
        {
            var tabs = GetTabControl(view);
            // When no tab is selected, SelectedTab is null and reading Text throws, so the null
            // result covers only a view that has no tab control.
            return tabs != null ? tabs.SelectedTab.Text : null;
        }

        /// <summary>
        /// Get the Act! UI TabControl object from the UI view object
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public TabControl GetTabControl(IView view)
        {
            Type type = view.GetType();
            // Reads a non-public instance field named "Tabs" through reflection, because views do
            // not expose their TabControl. A view type without that field makes InvokeMember throw
            // MissingFieldException rather than return null, so the null checks in callers only
            // cover a field that is null or not a TabControl.
            return type.InvokeMember("Tabs", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, view, new object[] { }) as TabControl;
        }

        /// <summary>
        /// Get the TabPage object by asking the UI view object for the TabControl
        /// ; and looping its tabs collection
        /// </summary>
        /// <param name="view"></param>
        /// <param name="tabName"></param>
        /// <returns></returns>
        public TabPage GetTabPage(IView view, string tabName)
        {
            var tabs = GetTabControl(view);

            if (tabs != null)
            {
                foreach (TabPage tab in tabs.TabPages)
                {
                    if (tab.Text == tabName)
                        return tab;
                }
            }

            return null;
        }

        public TabPage GetTabPageAndIndex(IView view, string tabName, out int pageIndex)
        {
            // Stays -1 whenever null is returned.
            pageIndex = -1;
            Type type = view.GetType();
            // Repeats GetTabControl's reflection so the index can be reported as well; it has the
            // same exception behaviour for views without the field.
            var tabs = type.InvokeMember("Tabs", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, view, new object[] { }) as TabControl;

            if (tabs != null)
            {
                for (int i = 0; i < tabs.TabPages.Count; i++)
                {
                    if (tabs.TabPages[i].Text == tabName)
                    {
                        pageIndex = i;
                        return tabs.TabPages[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retreives the LayoutFileInfo object for a layout specified by its layout type and layout name
        /// </summary>
        /// <param name="layoutType"></param>
        /// <param name="layoutName"></param>
        /// <returns></returns>
        public LayoutFileInfo GetLayoutInfo(LayoutType layoutType, string layoutName)
        {
            // Returns the first layout with an exactly matching name. When none matches,
            // default(LayoutFileInfo) is returned, which is null for a class and an empty value
            // for a struct, so callers must check for that.
            var layouts = actapp.UILayoutDesignerManager.GetAvailableLayouts(layoutType);
            foreach (var item in layouts)
            {
                if (item.layoutName == layoutName)
                    return item;
            }
            return default(LayoutFileInfo);
        }

        /// <summary>
        /// Changes the layout for the current view ( only works for Contact, Company, Group and Opportunity details )
        /// </summary>
        /// <param name="newLayoutName"></param>
        public void ChangeLayout(string newLayoutName)
        {
            LayoutType layoutType = LayoutType.None;
            // CurrentView is dereferenced without a null check, unlike IsCurrentView, so calling
            // this with no view open throws.
            string viewName = actapp.CurrentView.InterfaceDisplayName();
            if (!string.IsNullOrEmpty(viewName))
            {
                // Only the four detail views map to a layout type; any other view keeps None and
                // the call does nothing.
                switch (viewName)
                {
                    case ("Contact Detail"):
                        layoutType = LayoutType.Contact;
                        break;
                    case ("Company Detail"):
                        layoutType = LayoutType.Company;
                        break;
                    case ("Group Detail"):
                        layoutType = LayoutType.Group;
                        break;
                    case ("Opportunity Detail"):
                        layoutType = LayoutType.Opportunity;
                        break;
                    default:
                        break;
                }

                if (layoutType != LayoutType.None)
                {
                    var layouts = actapp.UILayoutDesignerManager.GetAvailableLayouts(layoutType);
                    foreach (var layout in layouts)
                    {
                        if (layout.layoutName == newLayoutName)
                        {
                            // The layout is set only when it differs from the current one, so
                            // selecting the layout already in use does not reload the view.
                            if (actapp.UILayoutDesignerManager.GetCurrentLayout(layoutType).layoutName != layout.layoutName)
                                actapp.UILayoutDesignerManager.SetCurrentLayout(layout);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Retrieves the Entity FIeld name from the action field
        /// Relates to UI ( Not Library ) Behaviour
        /// </summary>
        /// <returns></returns>
        public string GetActiveFieldName()
        {
            // Only views that derive from Form have an ActiveControl; any other view yields null.
            Form viewControl = actapp.CurrentView as Form;
            if (viewControl != null)
            {
                Control activeControl = viewControl.ActiveControl;

                if (activeControl != null)
                {
                    MutableEntityFieldDescriptor fieldDescriptor = GetFieldDescriptorFromControl(activeControl);

                    if (fieldDescriptor != null)
                    {
                        // DisplayName is returned, so the result is the field's user-facing name
                        // and can differ from its stored column name.
                        return fieldDescriptor.DisplayName;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Gets the Entity Field name from a UI Control.
        /// Relates to UI ( Not Library ) Behaviour
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public MutableEntityFieldDescriptor GetFieldDescriptorFromControl(Control control)
        {
            if (control == null)
            {
                return null;
            }
            else if (control.GetType().ToString() == "Act.UI.PickList.BasePickListControl")
            {
                // The descriptor is read through reflection by property name; a missing property
                // or a different type gives null.
                return Reflection.getProperty(control, "FieldDescriptor") as MutableEntityFieldDescriptor;
            }
            else
                return GetFieldDescriptorFromControl(control.Parent);
        }

        public ListSortDirection SortOrder_to_ListSortDirection(SortOrder _SortOrder)
        {
            switch (_SortOrder)
            {
                // None is treated as Ascending, so an unsorted column maps to ascending order.
                case SortOrder.None:
                case SortOrder.Ascending:
                    return ListSortDirection.Ascending;

                case SortOrder.Descending:
                    return ListSortDirection.Descending;

                default:
                    return ListSortDirection.Ascending;
            }
        }
        #endregion

    }
}
