/*
 * Represents one named survey entry in the SharePoint browser tree, labelled with the name passed
 * in. It keeps the plugin and SharePoint Browser, and BrowserInstance exposes that Browser to
 * other code. Its context menu gets no verbs and its load step adds no child nodes; Refresh_Click
 * calls the base Refresh.
 */
using System;
using System.Text;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.SharePoint.SmoWebReference;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class SurveyItem : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;

        #region "Ctor, Init"
        public SurveyItem(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, string Name)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            this.Text = Name;
        }

        internal SourceCode.Workflow.SharePoint.Common.Browser BrowserInstance
        {
            get
            {
                return _spBrowser;
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        #endregion
        #region "ObjectBrowserItem Implementation"
        /// <summary>
        /// Adds nothing to the verbs, so this node contributes no context-menu entries of its own.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        /// <summary>
        /// Any exception raised here is shown through ShowSharePointError with the plugin's
        /// "infoError" title rather than rethrown.
        /// </summary>
        protected override void OnLoadItems()
        {
            try
            {
                if (this.Items.Count <= 0)
                {
                }
            }
            catch (Exception ex)
            {
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());			
            }
        }
        #endregion

    }
}
