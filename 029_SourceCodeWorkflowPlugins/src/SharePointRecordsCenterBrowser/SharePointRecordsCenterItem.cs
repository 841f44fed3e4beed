/*
 * Defines the tree node for one SharePoint records center environment field. It follows the same
 * pattern as ServiceUrlItem: the display name becomes the text, and the node can be dragged but
 * not queried. A Refresh verb is appended to the base menu verbs. The description comes from
 * EnvironmentPluginHelper. This item has no Dispose override, so the verb stays referenced for the
 * item's lifetime.
 */
using System;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using ComponentModel = System.ComponentModel;
using DesignComponentModel = System.ComponentModel.Design;
using ComponentModelDesign = System.ComponentModel.Design;
using Drawing = System.Drawing;
using IO = System.IO;
using WinForms = System.Windows.Forms;

namespace SourceCode.Workflow.Plugins.SharePointRecordsCenterBrowser
{
    public class SharePointRecordsCenterItem : Plugins.EnvironmentSettings.EnvironmentPluginField
    {
        /// <summary>
        /// Built once in the constructor and reused for every menu query.
        /// </summary>
        private ObjectBrowserVerb _refreshMenuItem;


        public SharePointRecordsCenterItem(SharePointRecordsCenterPlugin plugin, SourceCode.EnvironmentSettings.Client.EnvironmentField BrowserField)
            : base(plugin, BrowserField)
        {
            Text = BrowserField.DisplayName;
            AllowDrag = true;
            AllowQuery = false;
            _refreshMenuItem = new ObjectBrowserVerb(Resources.Resources.actionRefresh, new EventHandler(Refresh_Click));
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            // Appended after the base verbs.
            e.Verbs.Add(_refreshMenuItem);
        }

        public override string Description
        {
            get
            {
                // Computed by the shared helper each time the property is read.
                return EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }
    }
}
