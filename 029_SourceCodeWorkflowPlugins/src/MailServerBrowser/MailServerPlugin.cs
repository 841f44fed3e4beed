/*
 * Registers the mail server browser as an object browser plugin whose only contained type is
 * SMTPField. The constructor first fills the image tables and declares SMTPField, so the base
 * filter logic can hide the plugin when a filter leaves that type out. It then creates the root
 * node with SMTPField's type name and turns RequiresContext off. The resource manager it opens
 * lives until disposal.
 */
using System;
using SourceCode.Design.SmartObjects;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Plugins.MailServerBrowser
{
    [PluginDescription( "MailServerPlugin" )]
    public sealed class MailServerPlugin : ObjectBrowserPlugin
    {
        #region Private Members

        private ResManager _resManager;

        #endregion

        #region public properties

        public ResManager ResourceManager
        {
            get { return _resManager; }
        }

        #endregion

        #region Constructors and Destructors

        public MailServerPlugin()
        {
            // Images are keyed by name and tied to the node type they draw; only the root node
            // gets a collapsed image.
            this.CollapsedImages.Add( "MailServerBrowserPluginRootCollapsed", new ObjectBrowserImage( SourceCode.Workflow.Plugins.Properties.Resources.MailServers_closed, typeof( MailServerRootItem ) ) );
            this.Images.Add( "MailServerBrowserPluginRoot", new ObjectBrowserImage( SourceCode.Workflow.Plugins.Properties.Resources.MailServers_open, typeof( MailServerRootItem ) ) );
            this.Images.Add( "MailServerBrowserItem", new ObjectBrowserImage( SourceCode.Workflow.Plugins.Properties.Resources.MailServer, typeof( MailServerItem ) ) );

            this.ContainedTypes = new Type[] { typeof(SMTPField) };

            string mailServerBrowserPluginType = typeof(SMTPField).ToString();
            this.RootItem = new MailServerRootItem(this, mailServerBrowserPluginType);

            RequiresContext = false;

            _resManager = new ResManager("SourceCode.Workflow.Plugins.MailServerBrowser.Resources.Resources");
        }

        /// <summary>
        /// algorithm for gaining context in the plugin
        /// </summary>

        protected override void OnContextChanged( object sender, ContextChangedEventArgs e )
        {
            // Adds no behaviour: the base passes the new context to the root node, raises
            // ContextChanged and then stores it as the previous context.
            base.OnContextChanged( sender, e );
        }

        protected override void Dispose( Boolean disposing )
        {
            // The resource manager is disposed only on an explicit Dispose. The reference is
            // dropped on both paths, before the base disposes the images and the root node.
            if( disposing && _resManager != null )
            {
                _resManager.Dispose();
            }

            _resManager = null;

            base.Dispose( disposing );
        }

        #endregion
    }
}
