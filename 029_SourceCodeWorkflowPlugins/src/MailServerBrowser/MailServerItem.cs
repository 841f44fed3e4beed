/*
 * Shows one environment field as a node in the mail server browser, labelled with the field's
 * display name, draggable, and with AllowQuery off. The node builds one Refresh verb in its
 * constructor and adds it after the base verbs each time its context menu is queried. Clicking
 * that verb refreshes the node.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.MailServerBrowser
{
    public class MailServerItem : EnvironmentPluginField
    {
        private ObjectBrowserVerb _refreshMenuItem;

        public MailServerItem(MailServerPlugin plugin, EnvironmentField BrowserField)
            : base(plugin, BrowserField)
        {
            this.Text = BrowserField.DisplayName;
            this.AllowDrag = true;
            this.AllowQuery = false;

            // This one instance is reused, so every menu query adds the same verb object.
            _refreshMenuItem = new ObjectBrowserVerb(MailServerBrowser.Resources.Resources.actionRefresh, Refresh_Click);
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            e.Verbs.Add(_refreshMenuItem);
        }

        protected override void Dispose(bool disposing)
        {
            _refreshMenuItem = null;
            base.Dispose(disposing);
        }

        public override string Description
        {
            get
            {
                return EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }
    }
}
