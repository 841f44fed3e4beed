using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.WebServiceBrowser
{
    /// <summary>
    /// The Root Node for the Web Services plugin
    /// </summary>
    public class WebServiceRootItem : EnvironmentPluginRoot
	{
        /// <summary>
        /// The typed plugin is kept so new children can be given a WebServicePlugin rather than the
        /// base plugin type.
        /// </summary>
        WebServicePlugin _webServicePlugin;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="plugin">the plugin</param>
        /// <param name="fieldType">The EnvironmentField type - i.e. this is the Web Services plugin node</param>
        public WebServiceRootItem(WebServicePlugin plugin, string fieldType) : base(plugin, fieldType)
		{
            // This restricts the children to web service fields, matching the plugin's
            // ContainedTypes.
            ContainedTypes = new System.Type[] { typeof(SourceCode.Workflow.Design.EnvironmentSettings.WebServiceField) };

            _webServicePlugin = plugin;
            this.Text = Resources.Resources.labelWebServiceBrowser;
			// The root itself can be dragged, not only the individual web service items.
			AllowDrag = true;
		}

        /// <summary>
        /// Create a new container to store a EnvironmentField - a Web Service.
        /// </summary>
        /// <param name="field">The EnvironmentField to create the container for</param>
        /// <returns>The EnvironmentField container in the form of an ObjectBrowserItem</returns>
        public override ObjectBrowserItem CreateNewFieldContainer(SourceCode.EnvironmentSettings.Client.EnvironmentField field)
        {
            // create the web service container.
            return new WebServiceItem(this._webServicePlugin, field);
        }

    }
}
