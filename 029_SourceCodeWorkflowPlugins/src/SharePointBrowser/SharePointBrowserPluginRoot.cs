/*
 * Provides the top node of the SharePoint browser. Each SharePointURL environment field under it
 * is turned into a server-level SiteCollectionRoot through CreateNewFieldContainer.
 */
using System;
using SourceCode.Workflow.Design.EnvironmentSettings;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;
using System.Windows.Forms;
using SourceCode.Workflow.Common.Constants;
using SourceCode.Workflow.Plugins.ObjectBrowser.Enums;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class SharePointBrowserPluginRoot : EnvironmentPluginRoot
    {
        private SharePointBrowserPlugin _SharePointPlugin;

        #region "Ctor,Init"
        public SharePointBrowserPluginRoot(SharePointBrowserPlugin Plugin, string fieldType) : base(Plugin, fieldType)
		{
            // Matches the plugin's own ContainedTypes, so SharePointURL is the only field type
            // shown here.
            ContainedTypes = new Type[] { typeof(SharePointURL) }; ;

            this._SharePointPlugin = Plugin;
            this.Text = Resource.labelSharePointBrowser;
            this.AllowDrag = true;
        }

        private void Add_Click(object sender, EventArgs e)
        {
            
        }
        #endregion

        /// <summary>
        /// Fields arrive as SharePointURL, the only contained type; the new SiteCollectionRoot
        /// reads its SiteRegistration and DisplayName.
        /// </summary>
        public override ObjectBrowserItem CreateNewFieldContainer(SourceCode.EnvironmentSettings.Client.EnvironmentField field)
        {
            SharePointURL fieldSharePointURL = field as SharePointURL;
            return new SiteCollectionRoot(_SharePointPlugin, fieldSharePointURL, SPObjectType.Server);
        }
    }
}
