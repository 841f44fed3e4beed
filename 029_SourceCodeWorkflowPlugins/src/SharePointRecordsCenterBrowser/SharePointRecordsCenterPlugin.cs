/*
 * Adds the SharePoint records center browser plugin, which does not need a context. The
 * constructor registers collapsed and expanded root images and a node image, and declares
 * SharePointRecordsCenterField as the contained type. It builds the root item from that type's
 * name and creates a resource manager for this browser. Unlike ServiceUrlPlugin, it never sets
 * IsVisible itself, so visibility stays whatever the base class decides.
 */
using System;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.Wizards;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Plugins.SharePointRecordsCenterBrowser
{
    [PluginDescription("SharePointRecordsCenterPlugin")]
    public sealed class SharePointRecordsCenterPlugin : ObjectBrowserPlugin
    {
        /// <summary>
        /// Assigned once in the constructor; the property exposes the same instance.
        /// </summary>
        private Workflow.WizardFramework.Localization.ResManager _resManager=null;

        public Workflow.WizardFramework.Localization.ResManager ResourceManager
        {
            get { return _resManager; }
        }

        public SharePointRecordsCenterPlugin()
            : base()
        {
            // The collapsed root image is keyed separately from the open one, so the root can show
            // either state.
            CollapsedImages.Add("CollapsedRoot", new ObjectBrowserImage(Properties.Resources.SharePointRecordsCentreClosed, typeof(SharePointRecordsCenterRootItem)));
            Images.Add("SharePointRecordsCenterRootItem", new ObjectBrowserImage(Properties.Resources.SharePointRecordsCentreOpen, typeof(SharePointRecordsCenterRootItem)));
            Images.Add("SharePointRecordsCenterItem", new ObjectBrowserImage(Properties.Resources.SharePointRecordsCentreNode, typeof(SharePointRecordsCenterItem)));
            ContainedTypes = new Type[] { typeof(SharePointRecordsCenterField) };
            string str = typeof(SharePointRecordsCenterField).ToString();
            RootItem = new SharePointRecordsCenterRootItem(this, str);
            // Context changes do not hide or disable this browser.
            RequiresContext = false;

            _resManager = new Workflow.WizardFramework.Localization.ResManager(@"SourceCode.Workflow.Plugins.SharePointRecordsCenterBrowser.Resources.Resources");
        }

        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            // Forwards unchanged, without the visibility override used by ServiceUrlPlugin.
            base.OnContextChanged(sender, e);
        }
    }
}
