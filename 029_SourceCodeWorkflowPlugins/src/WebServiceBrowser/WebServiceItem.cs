using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.WebServiceBrowser
{
    /// <summary>
    /// Web service item.
    /// </summary>
    /// <remarks>Represents an environment web service object.</remarks>
	public class WebServiceItem : EnvironmentPluginField
	{
        /// <summary>
        /// Created once per item, so every refresh request reuses the same verb instance.
        /// </summary>
        ObjectBrowserVerb _refreshMenuItem;

        /// <summary>
        /// Contruct an instance of <see cref="WebServiceItem"/>.
        /// </summary>
        /// <param name="plugin">The <see cref="WebServicePlugin"/>.</param>
        /// <param name="BrowserField">The <see cref="EnvironmentField"/>.</param>
		public WebServiceItem(WebServicePlugin plugin, EnvironmentField BrowserField) : base((ObjectBrowserPlugin)plugin, BrowserField)
		{
            // The node caption comes from the environment field's display name, so renaming the
            // field in environment settings changes the tree text.
            Text = BrowserField.DisplayName;
            AllowDrag = true;
            AllowQuery = false;

            // The verb is only offered through QueryMenu; it has no effect until that method adds
            // it to the menu.
            _refreshMenuItem = new ObjectBrowserVerb(Resources.Resources.actionRefresh, new EventHandler(Refresh_Click));
		}

        /// <summary>
        /// Refresh nodes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        #region Overrides

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            // The base verbs are added first so Refresh appears after them in the context menu.
            base.QueryMenu(e);
            e.Verbs.Add(_refreshMenuItem);
        }

        /// <summary>
        /// Gets a description for the plugin item.
        /// </summary>
        public override string Description
        {
            get
            {
                return EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }
        #endregion
    }
}
