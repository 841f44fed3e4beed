/*
 * Represents one SharePoint site in the browser tree: either a server root built from a
 * SharePointURL field or a subsite workspace built from a plain URL. Construction checks the URL
 * and, if it is valid, creates a SharePoint Browser with AD credentials; otherwise querying is
 * turned off and the label is marked not connected. On load a Sites check must pass before the
 * fixed child roots are added, all sharing this node's Browser. Server roots also offer a work
 * offline/online toggle backed by a lazily created offline Cache.
 */
using System;
using System.Text;
using System.ComponentModel.Design;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Framework;
using SourceCode.Configuration;
using SourceCode.EnvironmentSettings.Client;
using System.Windows.Forms;
using SourceCode.Workflow.SharePoint.Offline;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Plugins.ObjectBrowser.Enums;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class SiteCollectionRoot : EnvironmentPluginField
    {
        #region Private variables
        private SharePointBrowserPlugin _sharepointPlugin;
        private ObjectBrowserVerb RefreshMenuItem;
        /// <summary>
        /// Site URL from SiteRegistration or the constructor argument; used both to build the
        /// Browser and for the Sites check on load.
        /// </summary>
        private string _browserURL;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser = null;
        private ObjectBrowserVerb WorkOfflineMenuItem;
        private ObjectBrowserVerb WorkOnlineMenuItem;
        /// <summary>
        /// Server or SiteWorkspace; chooses the image and decides whether the offline/online verbs
        /// appear.
        /// </summary>
        private SPObjectType _rootType;
        /// <summary>
        /// True only when IsValidURL passed and creating the Browser and its credentials did not
        /// throw, so a true value implies _spBrowser is set.
        /// </summary>
        private bool _validURL = false;
        private SourceCode.Workflow.SharePoint.Offline.Cache _spCache = null;
        #endregion

        #region "Ctor,Init"
        /// <summary>
        /// Server-level entry: the URL comes from the field's SiteRegistration and the label from
        /// its DisplayName.
        /// </summary>
        public SiteCollectionRoot(SharePointBrowserPlugin Plugin, SharePointURL BrowserField, SPObjectType RootType)
            : base(Plugin, BrowserField)
        {
            _sharepointPlugin = Plugin;
            _browserURL = BrowserField.SiteRegistration;
            _rootType = RootType;
            Text = BrowserField.DisplayName;
            AllowDrag = true;
            AllowQuery = true;
                      
            if (RootType == SPObjectType.Server)
            {
            this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.SharePointServer);
            }
            else
	{
            this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.Site_instance);
        }
            // Runs after Text is set because an invalid URL appends the not-connected marker to
            // the existing Text.
            InitializeBrowserInstance();

            RefreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(Refresh_Click));
            // Both verbs share one handler, which picks the direction from the cache's current
            // state, not from which verb was clicked.
            WorkOfflineMenuItem = new ObjectBrowserVerb(Resource.labelWorkOffline, new EventHandler(WorkOfflineOnlineClick));
            WorkOnlineMenuItem = new ObjectBrowserVerb(Resource.labelWorkOnline, new EventHandler(WorkOfflineOnlineClick));
        }

        /// <summary>
        /// Built from a bare URL, as SiteCollectionItem does for subsites; the base gets an empty
        /// string and the URL itself becomes the label.
        /// </summary>
        public SiteCollectionRoot(SharePointBrowserPlugin Plugin, string BrowserURL, SPObjectType RootType)
            : base(Plugin, string.Empty)
        {
            _sharepointPlugin = Plugin;
            _browserURL = BrowserURL;
            _rootType = RootType;
            Text = BrowserURL;
            AllowDrag = true;
            AllowQuery = true;

            if (RootType == SPObjectType.Server)
            {
              this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.SharePointServer);
	}
            else
            {
                this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.Site_instance);
            }

            InitializeBrowserInstance();
            RefreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(Refresh_Click));
            WorkOfflineMenuItem = new ObjectBrowserVerb(Resource.labelWorkOffline, new EventHandler(WorkOfflineOnlineClick));
            WorkOnlineMenuItem = new ObjectBrowserVerb(Resource.labelWorkOnline, new EventHandler(WorkOfflineOnlineClick));
        }

        internal SourceCode.Workflow.SharePoint.Common.Browser BrowserInstance
        {
            get
            {
                return _spBrowser;
            }
        }

        /// <summary>
        /// Created on first access from the Browser's SiteURL and reused afterwards. It returns
        /// null while there is no Browser. QueryMenu only reads it when _validURL is true, which
        /// requires a Browser.
        /// </summary>
        public SourceCode.Workflow.SharePoint.Offline.Cache SPCache
        {
            get
            {
                if (_spBrowser != null && _spCache == null)
                {
                    _spCache = new SourceCode.Workflow.SharePoint.Offline.Cache(_spBrowser.SiteURL);
                }
                return _spCache;
            }
        }

        public override string Description
        {
            get
            {
                return EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }

        /// <summary>
        /// A valid URL gets a Browser whose CredCache holds AD credentials looked up for that same
        /// URL.
        /// </summary>
        private void InitializeBrowserInstance()
        {
            try
            {
                if (BrowserHelper.IsValidURL(_browserURL))
                {
                    _validURL = true;
                    SourceCode.Workflow.Common.Authentication.ADCredentials objCreds = new SourceCode.Workflow.Common.Authentication.ADCredentials();
                    _spBrowser = new SourceCode.Workflow.SharePoint.Common.Browser(_browserURL);
                    _spBrowser.CredCache = objCreds.GetCredentials(_browserURL);
                }
                else
                {
                    _validURL = false;
                    this.AllowQuery = false;
                    // A label such as "Portal" becomes "Portal" plus a space and the not-connected
                    // resource text.
                    this.Text = Text + " " + global::SourceCode.Workflow.Plugins.Properties.Resources.lblNotConnected;
                }
            }
            catch (Exception ex)
            {
                // Resets the flag, the Browser and querying together, leaving the node in the same
                // disconnected state as an invalid URL, and shows the error.
                _validURL = false;
                _spBrowser = null;
                this.AllowQuery = false;
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());			
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Toggles the site state: an online cache takes the Browser's site offline, otherwise the
        /// site is brought back online; errors are shown, not thrown.
        /// </summary>
        private void WorkOfflineOnlineClick(object sender, EventArgs e)
        {
            try
            {
                if (SPCache.IsOnline())
                {
                    SPCache.TakeSiteOffline(_spBrowser.K2SPSite);
                }
                else
                {
                    SPCache.TakeSiteOnline(_spBrowser.K2SPSite);
                }
            }
            catch (Exception ex)
            {
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());			
            }
        }

        #endregion
        #region "ObjectBrowserItem Implementation"
        /// <summary>
        /// Base verbs come first, then Refresh. For a server root with a valid URL, one more verb
        /// names the opposite of the current state: an online cache offers Work offline, an offline
        /// one offers Work online.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);
            e.Verbs.Add(RefreshMenuItem);
            if (_rootType == SPObjectType.Server && _validURL)
            {
                if (this.SPCache.IsOnline() == true)
                {
                    e.Verbs.Add(WorkOfflineMenuItem);                    
                }
                else
                {
                    e.Verbs.Add(WorkOnlineMenuItem);
                }
            }
        }

        protected override void OnLoadItems()
        {
            try
            {
                // The Sites object is disposed after the check; IsValid uses the Browser's cached
                // credentials and reports through isAccessDenied why a check failed.
                using (SourceCode.Workflow.SharePoint.Common.Sites siteCheck = new SourceCode.Workflow.SharePoint.Common.Sites(_browserURL))
                {
                    bool isAccessDenied = false;
                    if (siteCheck.IsValid(_spBrowser.CredCache, true, out isAccessDenied))
                    {
                        // Children are added only on a successful check while the node is empty
                        // and the URL is valid, so a Refresh does not duplicate them.
                        if (this.Items.Count <= 0 && _validURL)
                        {
                            AddRootElements();
                        }
                    }
                    else
                    {
                        // Access denied and an unreachable or invalid site get different resource
                        // messages.
                        if (isAccessDenied)
                        {
                            BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), _sharepointPlugin.Resources.GetString("errorAccessDenied"));
                        }
                        else
                        {
                            BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), _sharepointPlugin.Resources.GetString("errorInvalidSiteURL"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is placed into the errorSiteUrl format string.
                string errorMessage = string.Format(Resource.errorSiteUrl, ex.Message);
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), errorMessage);			
            }
        }

        /// <summary>
        /// Adds content types first, then people and groups, then document libraries, picture
        /// libraries, lists and discussions. A failure in the people-and-groups step is shown in a
        /// modal box and skipped, so the later roots are still added.
        /// </summary>
        private void AddRootElements()
        {
            this.Items.Add(new ContentTypeRoot(_sharepointPlugin, _spBrowser));
            PeopleGroupRoot itemPeopleGroup;
            try
            {
                string label;
                string groupProvider;
                // When a group provider exists, its label and provider name are passed to the
                // people-and-groups node.
                if (BrowserHelper.HasGroupProvider(Configuration.ConfigurationManager.HostServer, _spBrowser, out label, out groupProvider))
                {
                    itemPeopleGroup = new PeopleGroupRoot(_sharepointPlugin, _spBrowser, label, groupProvider);
                }
                else
                {
                    itemPeopleGroup = new PeopleGroupRoot(_sharepointPlugin, _spBrowser);
                    // Without a group provider the people-and-groups node is still shown, but
                    // querying is turned off for it.
                    itemPeopleGroup.AllowQuery = false;
                }
                this.Items.Add(itemPeopleGroup);
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, Framework.ModalWindowIconTypes.MSG_ERROR, Properties.Resources.MessageBoxTitle_General, ex.Message, Framework.ModalWindowButtonTypes.MWB_OK);
            }

            this.Items.Add(new DocumentLibraryRoot(_sharepointPlugin, _spBrowser));
            this.Items.Add(new PictureLibraryRoot(_sharepointPlugin, _spBrowser));
            this.Items.Add(new ListRoot(_sharepointPlugin, _spBrowser));
            this.Items.Add(new DiscussionRoot(_sharepointPlugin, _spBrowser));
        }
        #endregion
    }
}
