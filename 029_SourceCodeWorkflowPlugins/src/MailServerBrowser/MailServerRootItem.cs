/*
 * Root node of the mail server browser, labelled from resources, draggable and holding only
 * SMTPField children. It keeps the owning plugin so that each environment field passed to
 * CreateNewFieldContainer becomes a MailServerItem bound to that plugin. Dispose drops the plugin
 * reference before base cleanup.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.MailServerBrowser
{
    public class MailServerRootItem : EnvironmentPluginRoot
    {
        #region Private vars

        private MailServerPlugin _mailServerPlugin = null;

        #endregion

        public MailServerRootItem(MailServerPlugin plugin, string fieldType) : base(plugin, fieldType)
        {
            _mailServerPlugin = plugin;

            this.ContainedTypes = new Type[]{typeof(SMTPField)};

            //text
            this.Text = MailServerBrowser.Resources.Resources.labelMailServerBrowser;
            this.AllowDrag = true;
        }

        public override ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field)
        {
            return new MailServerItem(_mailServerPlugin, field);
        }

        protected override void Dispose(bool disposing)
        {
            _mailServerPlugin = null;
            base.Dispose(disposing);
        }
    }
}
