/*
 * Top node of the SmartObject browser. A server node is created for each environment field through
 * CreateNewFieldContainer. After the base class loads those nodes, a local project node is
 * inserted first unless a subclass turns ShowLocalItemNode off.
 */
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using ComponentDesign = System.ComponentModel.Design;
using System.Windows.Forms;
using Forms = System.Windows.Forms;
using ComponentModel = System.ComponentModel;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class RootItem : EnvironmentPluginRoot
    {
        protected abstract LocalItem CreateLocalItemInstance(ObjectBrowserPlugin plugin);
        protected abstract ServerItem CreateServerItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield);

        public RootItem(ObjectBrowserPlugin plugin, string fieldType)
            : base(plugin, fieldType)
        {
            this.CollapsedImage = plugin.CollapsedImages["RootCollapsedItem"];
            this.Image = plugin.Images["RootItem"];
            this.Text = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources.Resource.PluginName_SmartObjectBrowser;
            this.AllowDrag = false;
            this.AllowQuery = true;
        }

        protected override void OnLoadItems()
        {
            base.OnLoadItems();

            if (this.ShowLocalItemNode) //Loading the Root Local Node so they can work local or Live depending on the current project settings
            {
                // Index 0 places the local node above the server nodes, so this must run after
                // base.OnLoadItems adds them.
                this.Items.Insert(0, this.CreateLocalItemInstance(this.ObjectBrowserPlugin));
            }
        }

        public override ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field)
        {
            // The field is cast with as, so a field of another type reaches the factory as null.
            return this.CreateServerItemInstance(this.ObjectBrowserPlugin,field as SmartObjectField);
        }

        /// <summary>
        /// Subclasses override this to hide the local project node.
        /// </summary>
        protected virtual bool ShowLocalItemNode
        {
            get
            {
                return true;
            }
        }
    }
}
