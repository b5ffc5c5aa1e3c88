/*
 * Wires the plugin into the host's session lifecycle: OnLoad subscribes to logon and logoff once,
 * each logon builds a fresh ActUI wrapper and background handler and subscribes to view loads, and
 * logoff removes that subscription. When one of four record detail views loads, the view is
 * refreshed.
 */
using System;
using System.Windows.Forms;
using Act.UI;
using Act.UI.Core;
using Act.Framework;

namespace IxviVex
{
    class ActPluginMain : IPlugin
    {
        private ActUI al = null;

        private ActFramework actfwk;
        private ActApplication actapp;
        private ActClass_DynamicBackgrounds bckgrounds;

        // Following two methods implement IPlugin interface
        public void OnLoad(ActApplication actApp)
        {
            try
            {
                actfwk = actApp.ActFramework;
                actapp = actApp;
                al = null;
                // These two subscriptions are made once per plugin load, while the view
                // subscription below is added and removed per session.
                actapp.AfterLogon += new EventHandler(actapp_AfterLogon);
                actapp.BeforeLogoff += new EventHandler(actapp_BeforeLogoff);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + System.Environment.NewLine + System.Environment.NewLine + ex.StackTrace, "Dynamic Backgrounds - Error in OnLoad");
            }
        }

        private void actapp_BeforeLogoff(object sender, EventArgs e)
        {
            // AfterLogon attaches the view handler again.
            actapp.ViewLoaded -= new ViewEventHandler(actapp_ViewLoaded);
            al = null;
        }

        private void actapp_AfterLogon(object sender, EventArgs e)
        {
            try
            {
                al = new ActUI(actapp);
                bckgrounds = new ActClass_DynamicBackgrounds(al);
                // Added on every logon and removed in actapp_BeforeLogoff; without that removal a
                // second logon would attach the handler twice and refresh each detail view twice.
                actapp.ViewLoaded += new ViewEventHandler(actapp_ViewLoaded);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + System.Environment.NewLine + System.Environment.NewLine + ex.StackTrace, "Dynamic Backgrounds - Error in OnLoad");
            }
        }

        public void OnUnLoad()
        {
            actapp = null;
            actfwk = null;
            al = null;
        }

        private void actapp_ViewLoaded(object sender, ViewEventArgs e)
        {
            // Display names are compared exactly, so any other view, or a detail view with a
            // different name, loads without a refresh.
            if (e.View.InterfaceDisplayName() == "Contact Detail"
                || e.View.InterfaceDisplayName() == "Company Detail"
                || e.View.InterfaceDisplayName() == "Group Detail"
                || e.View.InterfaceDisplayName() == "Opportunity Detail")
 
                e.View.RefreshView();
        }

        private void menuFunction(string urn)
        {
        }
    }

}
