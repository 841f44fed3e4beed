/*
 * Defines the root node of the service URL browser. The node is labelled from a resource string
 * and can be dragged. Its CreateNewFieldContainer override wraps each environment field it is
 * given in a ServiceUrlItem. The plugin is kept only so those child items can be built, and the
 * reference is cleared on disposal.
 */
using System;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using EnvironmentSettings = SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Workflow.Plugins.ServiceUrlBrowser
{
    public class ServiceUrlRootItem : EnvironmentPluginRoot
    {
        /// <summary>
        /// Passed to every child item; set to null in Dispose.
        /// </summary>
        private ServiceUrlPlugin _serviceUrlPlugin;

        public ServiceUrlRootItem(ServiceUrlPlugin plugin, string fieldType)
            : base(plugin, fieldType)
        {
            ContainedTypes = new Type[] { typeof(WebServiceField) };
            _serviceUrlPlugin = plugin;
            Text = Resources.Resources.labelServiceUrlBrowser;
            AllowDrag = true;
        }

        public override Plugins.ObjectBrowser.ObjectBrowserItem CreateNewFieldContainer(SourceCode.EnvironmentSettings.Client.EnvironmentField field)
        {
            // Each call builds a new item, and all of them share the one plugin.
            return new ServiceUrlItem(_serviceUrlPlugin, field);
        }

        protected override void Dispose(bool disposing)
        {
            _serviceUrlPlugin = null;
            base.Dispose(disposing);
        }
    }
}
