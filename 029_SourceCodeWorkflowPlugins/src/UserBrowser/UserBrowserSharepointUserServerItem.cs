/*
 * Represents one SharePoint site URL in the user browser. On expansion it adds a single
 * PeopleGroupRoot that holds the site's people and groups. It builds a Browser for the URL with
 * credentials looked up for that URL. It also builds a separate SharePointBrowserPlugin that
 * shares the host plugin's Site and WindowHandle. If the host server reports a group provider, the
 * root is given the provider's smart object and method; otherwise the root cannot be expanded.
 */
using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Plugins.SharePointBrowser;
using SourceCode.Configuration;
using SourceCode.Workflow.Plugins.Properties;
using System.Windows.Threading;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserSharepointUserServerItem: ObjectBrowserItem
    {
        private string _sharepointUrl;

        public UserBrowserSharepointUserServerItem(ObjectBrowserPlugin plugin, string displayText, string sharepointUrl)
            : base(plugin)
        {
            this.AllowQuery = true;
            this.AllowDrag = false;
            this.Text = displayText;
            this.Image = this.ObjectBrowserPlugin.Images[Resources.String_Userbrowser_SharePointServer];
            this._sharepointUrl = sharepointUrl;
        }

        protected override void OnLoadItems()
        {
            base.OnLoadItems();
            try
            {
                // The same URL is used both to create the browser and to look up its credentials.
                Browser browser = new Browser(_sharepointUrl);
                ADCredentials adCredentials = new ADCredentials();
                browser.CredCache = adCredentials.GetCredentials(_sharepointUrl);

                // The new plugin takes the host's Site and WindowHandle, so the people tree it
                // owns resolves services through the same site and parents its dialogs to the same
                // window.
                SharePointBrowserPlugin plugin = new SharePointBrowserPlugin();
                plugin.Site = this.ObjectBrowserPlugin.Site;
                plugin.WindowHandle = this.ObjectBrowserPlugin.WindowHandle;

                //peopleGroupRoot is the root of the whole sharepoint users tree
                PeopleGroupRoot peopleGroupRoot = null;
                string smartObjectName = null;
                string methodName = null;
                //check if hasgroupprovider
                if (BrowserHelper.HasGroupProvider(ConfigurationManager.HostServer,browser, out smartObjectName,out methodName))
                {
                    // The smartObjectName and methodName set by HasGroupProvider are passed to the
                    // root.
                    peopleGroupRoot = new PeopleGroupRoot(plugin, browser, smartObjectName, methodName);
                }
                else
                {
                    peopleGroupRoot = new PeopleGroupRoot(plugin, browser);
                    // With no group provider, query is turned off so the people root shows no
                    // children.
                    peopleGroupRoot.AllowQuery = false;                    
                }
                Items.Add(peopleGroupRoot);
            }
            catch (Exception ex)
            {
                // BeginInvoke queues the message on the current thread's dispatcher, so it is
                // shown after OnLoadItems returns instead of during the load.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action<IntPtr, Exception>(UserBrowserHelper.ShowErrorMessage), new object[] { this.ObjectBrowserPlugin.WindowHandle, ex });
            }
        }

    }
}
