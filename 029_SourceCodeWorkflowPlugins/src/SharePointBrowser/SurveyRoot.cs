/*
 * Provides a survey grouping node in the SharePoint browser tree, labelled with the name passed in
 * rather than a fixed resource string. It keeps the plugin and SharePoint Browser, and
 * BrowserInstance exposes that Browser to other code. Its context menu gets no verbs and its load
 * step adds no child nodes; Refresh_Click calls the base Refresh.
 */
using System;
using System.Text;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.SharePoint.SmoWebReference;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class SurveyRoot : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;

        #region "Ctor, Init"
        public SurveyRoot(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, string Name)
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
        /// Adds nothing to the verbs, so no context-menu entries come from this node.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        /// <summary>
        /// Errors during loading are reported through ShowSharePointError with the plugin's
        /// "infoError" title instead of propagating to the tree.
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
