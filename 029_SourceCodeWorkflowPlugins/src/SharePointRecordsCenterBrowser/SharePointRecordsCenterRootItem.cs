/*
 * Defines the root node of the SharePoint records center browser. The node is labelled from a
 * resource string, declares SharePointRecordsCenterField as its contained type and can be dragged.
 * CreateNewFieldContainer turns each given environment field into a SharePointRecordsCenterItem.
 * The plugin is kept only to pass to those child items.
 */
using System;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using EnvironmentSettings = SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Workflow.Plugins.SharePointRecordsCenterBrowser
{
    public class SharePointRecordsCenterRootItem : EnvironmentPluginRoot
    {
        /// <summary>
        /// Shared by all child items; unlike the service URL root, it is not cleared on disposal.
        /// </summary>
        private SharePointRecordsCenterPlugin _sharePointRecordsCenterPlugin;

        public SharePointRecordsCenterRootItem(SharePointRecordsCenterPlugin plugin, string fieldType)
            : base(plugin, fieldType)
        {
            ContainedTypes = new Type[] { typeof(SharePointRecordsCenterField) };
            _sharePointRecordsCenterPlugin = plugin;
            Text = Resources.Resources.labelSharePointRecordsCenterBrowser;
            AllowDrag = true;
        }

        public override Plugins.ObjectBrowser.ObjectBrowserItem CreateNewFieldContainer(SourceCode.EnvironmentSettings.Client.EnvironmentField field)
        {
            // A new item per call, each linked to the same plugin.
            return new SharePointRecordsCenterItem(_sharePointRecordsCenterPlugin, field);
        }
    }
}
