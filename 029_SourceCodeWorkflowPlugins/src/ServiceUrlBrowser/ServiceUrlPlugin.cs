/*
 * Adds the service URL browser plugin, which is always visible and does not need a context. The
 * constructor registers collapsed and expanded root images and an item image, each tied to its
 * item type. It declares ServiceUrlField as the contained type and builds a ServiceUrlRootItem
 * from that type's name. It also creates a resource manager for this browser's resources.
 */
using System;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.Wizards;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Plugins.ServiceUrlBrowser
{
    [PluginDescription("ServiceUrlPluginPlugin")]	
	public sealed class ServiceUrlPlugin : ObjectBrowserPlugin
    {
        /// <summary>
        /// Assigned once in the constructor; ResourceManager returns this same instance.
        /// </summary>
        private Workflow.WizardFramework.Localization.ResManager _resManager=null;

        public Workflow.WizardFramework.Localization.ResManager ResourceManager
        {
            get { return _resManager; }
        }

        public ServiceUrlPlugin()
            : base()
        {
            IsVisible = true;
            // The collapsed image and the open image both apply to ServiceUrlRootItem, so the root
            // shows a different image when collapsed.
            CollapsedImages.Add("ServiceUrlRootCollapsed", new ObjectBrowserImage(Properties.Resources.ServiceUrls_closed, typeof(ServiceUrlRootItem)));
            Images.Add("ServiceUrlRoot", new ObjectBrowserImage(Properties.Resources.ServiceUrls_open, typeof(ServiceUrlRootItem)));
            Images.Add("ServiceUrlItem", new ObjectBrowserImage(Properties.Resources.ServiceUrl_Url, typeof(ServiceUrlItem)));
            ContainedTypes = new Type[] { typeof(ServiceUrlField) };
            string str = typeof(ServiceUrlField).ToString();
            RootItem = new ServiceUrlRootItem(this, str);
            // Lets the plugin work without a context, unlike the service object browser.
            RequiresContext = false;

            _resManager = new Workflow.WizardFramework.Localization.ResManager(@"SourceCode.Workflow.Plugins.ServiceUrlBrowser.Resources.Resources");
        }

        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            // Re-asserts visibility on every context change before the base handler runs, whatever
            // the context is.
            IsVisible = true;
            base.OnContextChanged(sender, e);
        }
	}
}
