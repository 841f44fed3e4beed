using System;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// Defines a root item for all Xml schemas within an ObjectBrowser.
    /// </summary>
    public class XmlFieldsRootItem : ObjectBrowserItem
    {
        private Process _process;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFieldsRootItem"/> class.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="process">The process.</param>
        public XmlFieldsRootItem(ObjectBrowserPlugin plugin, Process process)
            : base(plugin)
        {
            this.Text = Resources.DataBrowserXMLFields;

            // With no process given, the process is located from the plugin's topmost parent; this
            // assumes the plugin is a DataBrowserPlugin, and a null result leaves the tree empty.
            _process = process != null ? process : DataBrowserPlugin.FindContainer<Process>((plugin as DataBrowserPlugin).TopMostParent);

            // Only XmlFieldPart objects are accepted as contents of this root.
            this.ContainedTypes = new Type[] { typeof(XmlFieldPart) };
        }

        /// <summary>
        /// Loads the items.
        /// </summary>
        protected override void OnLoadItems()
        {
            if (_process != null)
            {
                // Activity fields are listed ahead of process-level fields.
                this.Items.Add(new ActivitiesRootItem(this.ObjectBrowserPlugin, _process, CollectionType.XmlFields));
                this.Items.Add(new ProcessRootItem(this.ObjectBrowserPlugin, _process, CollectionType.XmlFields));
            }
        }

        /// <summary>
        /// Adds the menu verbs of this item.
        /// </summary>
        /// <param name="e">Information about the mouse position at the time of the query.</param>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(new ObjectBrowserVerb(Resources.MenuItemText_Refresh, Refresh_Click));
        }

        private void Refresh_Click(object sender, System.EventArgs e)
        {
            this.Refresh();
        }
    }
}
