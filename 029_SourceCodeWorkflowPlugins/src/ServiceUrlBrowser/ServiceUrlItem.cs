/*
 * Defines the tree node for one service URL environment field. The node takes the field's display
 * name as its text and can be dragged but not queried. Its context menu adds a Refresh verb that
 * calls the item's own Refresh. The description comes from EnvironmentPluginHelper.
 */
using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using ComponentModel = System.ComponentModel;
using DesignComponentModel = System.ComponentModel.Design;
using ComponentModelDesign = System.ComponentModel.Design;
using Drawing = System.Drawing;
using IO = System.IO;
using WinForms = System.Windows.Forms;

namespace SourceCode.Workflow.Plugins.ServiceUrlBrowser
{
    public class ServiceUrlItem : EnvironmentPluginField
    {
        /// <summary>
        /// Created once in the constructor and handed out again on every menu query.
        /// </summary>
        private ObjectBrowserVerb _refreshMenuItem;

        public ServiceUrlItem(ServiceUrlPlugin plugin, SourceCode.EnvironmentSettings.Client.EnvironmentField field)
            : base(plugin, field)
        {
            Text = field.DisplayName;
            AllowDrag = true;
            AllowQuery = false;
            _refreshMenuItem = new ObjectBrowserVerb(UddiServerBrowser.Resources.Resources.actionRefresh, new EventHandler(Refresh_Click));
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            // Added after the base verbs, so Refresh follows them in the menu.
            e.Verbs.Add(_refreshMenuItem);
        }

        protected override void Dispose(bool disposing) 
        {
            // Drops the verb and its handler reference before base disposal.
            _refreshMenuItem = null;
            base.Dispose(disposing);
        }

        public override string Description
        {
            get
            {
                // Built from this item by the shared helper, not stored on the item.
                return EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }
    }
}
