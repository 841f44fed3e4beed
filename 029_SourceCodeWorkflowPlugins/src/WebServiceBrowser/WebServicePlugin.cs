/*
 * Adds environment web service fields to the object browser. The constructor registers the root's
 * collapsed and open images and the item image, limits content to WebServiceField, builds the root
 * node from that type's full name, and loads the localized strings exposed through
 * ResourceManager.
 */
using System;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Plugins.WebServiceBrowser
{
    /// <summary>
    /// Web Services Plugin
    /// </summary>
	[PluginDescription("WebServicePlugin")]
	public sealed class WebServicePlugin : ObjectBrowserPlugin
	{
        ResManager _resManager;
        /// <summary>
        /// has an instance of the Resource Manager
        /// </summary>
        public ResManager ResourceManager { get { return _resManager; } }


        /// <summary>
        /// Constructor
        /// </summary>
		public WebServicePlugin()
		{
			// Each image is registered against the item type that uses it, so root nodes and web
			// service nodes get separate icons.
			CollapsedImages.Add("WebServicePluginRootCollapsed", new ObjectBrowserImage(Properties.Resources.WorkflowWebServices_closed, typeof(WebServiceRootItem)));
			Images.Add("WebServicePluginRoot", new ObjectBrowserImage(Properties.Resources.WorkflowWebServices_open, typeof(WebServiceRootItem)));
            Images.Add("WebServiceBrowserItem", new ObjectBrowserImage(Properties.Resources.WorkflowServices, typeof(WebServiceItem)));

            ContainedTypes = new System.Type[] { typeof(WebServiceField) };
            // The root item receives the type's full name as a string rather than the Type itself.
            string fieldType = typeof(WebServiceField).ToString();
			RootItem = new WebServiceRootItem(this, fieldType);
            // The plugin does not require a context.
            RequiresContext = false;
            _resManager = new ResManager("SourceCode.Workflow.Plugins.WebServiceBrowser.Resources.Resources");
        }

        /// <summary>
        /// Handle the context changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            // Adds nothing to the base handling.
            base.OnContextChanged(sender, e);
        }
    }
}
