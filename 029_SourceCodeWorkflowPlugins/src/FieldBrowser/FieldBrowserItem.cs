/*
 * Represents one environment field as a draggable, non-queryable node in the field browser,
 * captioned with the field's display name and described by its value through
 * EnvironmentPluginHelper.GetFieldDescription. Its context menu adds a Refresh verb, which reloads
 * the plugin that owns the field's type and then refreshes this node.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;

namespace SourceCode.Workflow.Plugins.FieldBrowser
{
    public class FieldBrowserItem : EnvironmentPluginField
    {
        private ObjectBrowserVerb _refreshMenuItem;

        public FieldBrowserItem(FieldBrowserPlugin plugin, EnvironmentField BrowserField)
            : base(plugin, BrowserField)
        {
            Text = BrowserField.DisplayName;
            AllowDrag = true;
            AllowQuery = false;

            // Built once, then added to the menu on every QueryMenu call.
            _refreshMenuItem = new ObjectBrowserVerb(Resources.Resources.actionRefresh, new EventHandler(this.Refresh_Click));
        }

        private void Refresh_Click(object sender, System.EventArgs e)
        {
            // The owning plugin is refreshed only when the plugin, the field and its type id are
            // all present; this node is refreshed regardless.
            if (this.EnvironmentPlugin != null && EnvironmentFieldInstance != null && EnvironmentFieldInstance.FieldTypeId != null)
            {
                ObjectBrowserPlugin plugin = EnvironmentPlugin.GetPlugin(EnvironmentFieldInstance.FieldTypeId);
                if (plugin != null)
                {
                    // Roots derived from EnvironmentPluginRoot reload their field list first, so
                    // the tree refresh that follows works on the reloaded fields.
                    if (plugin.RootItem is EnvironmentPluginRoot)
                    {
                        (plugin.RootItem as EnvironmentPluginRoot).RefreshRootFields(plugin.RootItem);
                    }
                    plugin.RootItem.Refresh();
                }
            }

            this.Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);

            e.Verbs.Add(_refreshMenuItem);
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
