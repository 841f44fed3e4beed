/*
 * Defines the SharePoint browser plugin for the object browser. The constructor creates the
 * resource manager that every node uses for error titles and messages. It then registers tree
 * images for the root and server nodes and declares SharePointURL as the contained environment
 * field type. Finally it installs a SharePointBrowserPluginRoot as the root item. Process is a
 * plain get/set holder, and the context-change override only defers to the base.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;
using SourceCode.Workflow.WizardFramework.Localization;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser.Enums;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
	[PluginDescription("SharePointBrowserPlugin")]
	public class SharePointBrowserPlugin : ObjectBrowserPlugin
	{
        #region"Private members"
        /// <summary>
        /// Resource base name handed to ResManager; ResourcePath returns the same string.
        /// </summary>
        public string _ResourcePath = "SourceCode.Workflow.Plugins.SharePointBrowser.Resources.Resource";
        private ResManager _ResourceManager = null;
        private Process _Process;
        #endregion

		#region Public Properties
        public ResManager Resources
		{
            get { return _ResourceManager; }
		}

        public string ResourcePath
        {
            get { return _ResourcePath; }
        }

        public Process Process
        {
            get { return _Process; }
            set { _Process = value; }
        }
        #endregion

		#region SharePointBrowserPlugin Methods

        public SharePointBrowserPlugin()
            : base()
		{      
            //Initialize the resource manager field.
            _ResourceManager = new ResManager(_ResourcePath);

			// Set up class variables
            this.CollapsedImages.Add("CollapsedRoot", new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.SharePointServers_closed, typeof(SharePointBrowserPluginRoot)));
            // Images are keyed by short type name, for example "SharePointBrowserPluginRoot" and
            // "SiteCollectionRoot", and each image records the type it belongs to.
            this.Images.Add(typeof(SharePointBrowserPluginRoot).Name, new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.SharePointServers_open, typeof(SharePointBrowserPluginRoot)));
            this.Images.Add(typeof(SiteCollectionRoot).Name, new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.SharePointServer, typeof(SiteCollectionRoot)));
            this.ContainedTypes = new Type[] { typeof(SharePointURL) }; ;          

			// Full type name of SharePointURL, passed to the root as the field type it manages.
			string fieldType  = typeof(SharePointURL).ToString();
			this.RootItem = new SharePointBrowserPluginRoot(this, fieldType);
			this.IsVisibleWithNoContext = false;
            this.RequiresContext = false;
        }
		#endregion

        #region implementation to read process context changed
        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
        }
        #endregion
    }
}
