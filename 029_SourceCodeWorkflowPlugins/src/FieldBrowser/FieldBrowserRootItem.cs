/*
 * Acts as the field browser's root node, accepting MiscellaneousField items and taking its caption
 * from the resources. CreateNewFieldContainer is the factory that wraps each EnvironmentField in a
 * FieldBrowserItem bound to the owning plugin.
 */
using System;
using System.Windows.Forms;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;

namespace SourceCode.Workflow.Plugins.FieldBrowser
{
    public class FieldBrowserRootItem : EnvironmentPluginRoot
    {
        /// <summary>
        /// Kept with its concrete type because the FieldBrowserItem constructor needs a
        /// FieldBrowserPlugin.
        /// </summary>
        private FieldBrowserPlugin _fieldBrowserPlugin = null;

        public FieldBrowserRootItem(FieldBrowserPlugin plugin, string fieldType)
            : base(plugin, fieldType)
        {
            _fieldBrowserPlugin = plugin;
            Type[] containedTypes = new Type[] { typeof(MiscellaneousField) };

            this.ContainedTypes = containedTypes;
            this.Text = Resources.Resources.labelFieldBrowser;
            this.AllowDrag = true;
        }

        public override ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field)
        {
            return new FieldBrowserItem(_fieldBrowserPlugin, field);
        }
    }
}
