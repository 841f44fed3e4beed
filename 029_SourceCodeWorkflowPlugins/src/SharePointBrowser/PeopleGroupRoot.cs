/*
 * Builds the "People and Groups" node of the SharePoint browser tree. The node keeps the plugin
 * and a SharePoint Browser, plus an optional label and group provider. On first load, OnLoadItems
 * fetches one SmartObject through GetGroupUserSmartObject and creates two PeopleGroupItem
 * children, a people root and a group root. Both children share that SmartObject, the Browser and
 * the provider settings. A Refresh verb on the context menu calls the base Refresh, and load
 * errors are shown to the user rather than thrown.
 */
using System;
using System.Text;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.SharePoint.SmoWebReference;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class PeopleGroupRoot : ObjectBrowserItem
    {
        /// <summary>
        /// Owning plugin; supplies the window handle and resource strings for error messages and is
        /// handed to each child node.
        /// </summary>
        private SharePointBrowserPlugin _sharepointPlugin;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;
        private ObjectBrowserVerb _refreshMenuItem;
        /// <summary>
        /// Stays null when the two-argument constructor is used; passed through unchanged to both
        /// PeopleGroupItem children.
        /// </summary>
        private string _label = null;
        private string _groupProvider = null;

        #region "Ctor,Init"
        /// <summary>
        /// Used when no group provider is known, so label and provider stay null;
        /// SiteCollectionRoot then also sets AllowQuery to false on this node.
        /// </summary>
        public PeopleGroupRoot(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _refreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(this.Refresh_Click));
            this.Text = Resource.labelPeopleAndGroups;
            this.CollapsedImage = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.People_and_Groups_closed);
            this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.People_and_Groups_open);
        }

        /// <summary>
        /// Same set-up as the shorter constructor, plus the label and provider stored for the
        /// children; Text is still the fixed resource label, not the label passed in.
        /// </summary>
        public PeopleGroupRoot(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, string label, string groupProvider)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _refreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(this.Refresh_Click));
            _label  = label;
            _groupProvider = groupProvider;
            this.Text = Resource.labelPeopleAndGroups;
            this.CollapsedImage = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.People_and_Groups_closed);
            this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.People_and_Groups_open);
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
        /// Adds the single refresh verb built in the constructor, so the same verb object is reused
        /// each time the menu opens.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(_refreshMenuItem);
        }

        protected override void OnLoadItems()
        {
            try
            {
                // Children are created only while the node is empty, so later loads do not add a
                // second pair of people and group roots.
                if (this.Items.Count <= 0)
                {
                    // Fetched once and shared by both children; it is null if
                    // GetGroupUserSmartObject caught an error, and the children are still created
                    // with that null.
                    SourceCode.SmartObjects.Client.SmartObject groupUserSO = GetGroupUserSmartObject();
                    PeopleGroupItem itemPeopleRoot = new PeopleGroupItem(_sharepointPlugin, _spBrowser, PeopleGroupType.PeopleRoot, groupUserSO, _label, _groupProvider);
                    this.Items.Add(itemPeopleRoot);
                    PeopleGroupItem itemGroupRoot = new PeopleGroupItem(_sharepointPlugin, _spBrowser, PeopleGroupType.GroupRoot, groupUserSO, _label, _groupProvider);
                    this.Items.Add(itemGroupRoot);
                }
            }
            catch (Exception ex)
            {
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());			
            }
        }
        #endregion

        /// <summary>
        /// Opens a hosted-server SmartObjects connection to the configured host server and looks up
        /// the SmartObject named by UserBrowserHelper.cGetUsersName. A failure is shown in a modal
        /// error box and null is returned. The connection is disposed in finally whether or not the
        /// lookup succeeded, and only the returned SmartObject outlives the call.
        /// </summary>
        private SourceCode.SmartObjects.Client.SmartObject GetGroupUserSmartObject()
        {
            SourceCode.SmartObjects.Client.SmartObject groupUserSO = null;
            SourceCode.Workflow.Common.HostedServers.SmartObjects hostedSmartObjects = null;
            try
            {
                hostedSmartObjects = new SourceCode.Workflow.Common.HostedServers.SmartObjects(Configuration.ConfigurationManager.HostServer);
                groupUserSO = hostedSmartObjects.GetSmartObject(UserBrowser.UserBrowserHelper.cGetUsersName);
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, Framework.ModalWindowIconTypes.MSG_ERROR, Properties.Resources.MessageBoxTitle_General, ex.Message, Framework.ModalWindowButtonTypes.MWB_OK);
            }
            finally
            {
                if (hostedSmartObjects != null)
                {
                    hostedSmartObjects.Dispose();
                    hostedSmartObjects = null;
                }
            }
            return groupUserSO;
        }
    }
}
