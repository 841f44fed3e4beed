using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client
{
    // SourceCode.Web (the password helper) would hide the SharePoint web here.
    using Web = Microsoft.SharePoint.Client.Web;

    /// <summary>
    /// Contains client object model functions related to uploading CALRELIO webparts and setting them as auto-deployed webparts for home pages
    /// </summary>
    public partial class WebPartFunctions
    {
        /// <summary>
        /// Webpart group name
        /// </summary>
        private const string _webPartGroupName = "CALRELIO";

        /// <summary>
        /// Webpart zone id
        /// </summary>
        private const string _webPartZoneId = "Left";

        /// <summary>
        /// Webpart zone index
        /// </summary>
        private const int _webPartZoneIndex = 1;

        /// <summary>
        /// Context 
        /// </summary>
        private Context _context;

        /// <summary>
        /// Initializes WebPartFunctions
        /// </summary>
        public WebPartFunctions()
        {
        }

        /// <summary>
        /// Initializes WebPartFunctions
        /// </summary>
        /// <param name="context">Context</param>
        public WebPartFunctions(Context context)
        {
            // The parameterless constructor leaves the context null, so the home page methods need
            // this constructor. UploadK2WebPart uses the plan context instead.
            _context = context;
        }

        /// <summary>
        /// Uploads a CALRELIO webpart in the web part catalog
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context</param>
        /// <exception cref="System.ArgumentException">name, displayName or contentLink not populated in plan data when calling UploadK2WebPart</exception>
        public void UploadK2WebPart(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            dynamic name = planData.Name;
            dynamic displayName = planData.DisplayName;
            dynamic contentLink = planData.ContentLink;

            // Declared outside the try so the finally block can unsubscribe it; if an exception
            // comes before it is assigned, removing a null handler does nothing.
            EventHandler<WebRequestEventArgs> webRequestHandler = null;

            // Simple retry policy
            var retryPolicy = new SourceCode.Net.TransientFaultRecovery.FixedIntervalStrategy { RetryCount = 5, Interval = TimeSpan.FromMilliseconds(10000) };
            var retryCheck = retryPolicy.GetShouldRetry();

            // Leaves only through the break after the group is set or through a rethrow; every
            // WebException the retry check accepts restarts the whole upload.
            while (true)
            {
                try
                {
                    // Chained values are read again on each attempt and replace the plan data's
                    // own name, display name and content link.
                    if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("IsChained"))
                    {
                        if ((bool)planData.IsChained)
                        {
                            int chainedPosition = planData.ChainPosition;
                            SPClientCommandChain chain = planData.UploadK2WebPartChain;
                            // A chain position outside the chain throws here, and that exception
                            // is not retried.
                            dynamic chainedCommand = chain.ChainedCommands.ElementAt(chainedPosition).Value;
                            name = chainedCommand.Name;
                            displayName = chainedCommand.DisplayName;
                            contentLink = chainedCommand.ContentLink;
                        }
                    }

                    var webpartCatalog = clientExecutionPlanContext.Context.ClientContext.Web.GetCatalog((int)ListTemplateType.WebPartCatalog);
                    clientExecutionPlanContext.Context.ClientContext.Load(webpartCatalog, w => w.Id, w => w.RootFolder.ServerRelativeUrl);

                    // This adds Expect100Continue parameter of WebRequest to false because SharePoint has a problem handling it.
                    webRequestHandler = (oSender, webRequestEventArgs) =>
                    {
                        webRequestEventArgs.WebRequestExecutor.WebRequest.ServicePoint.Expect100Continue = false;
                        webRequestEventArgs.WebRequestExecutor.WebRequest.KeepAlive = false;
                    };
                    clientExecutionPlanContext.Context.ClientContext.ExecutingWebRequest += webRequestHandler;
                    // Loads the catalog Id and root folder URL; the file URL and the REST query in
                    // SetWebPartGroup both need them.
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                    // Overwrite lets a retry replace a file that an earlier attempt already
                    // uploaded. A name of "Worklist" gives "<catalog root>/Worklist.dwp".
                    var fci = new FileCreationInformation { Content = this.GetK2WebpartXmlAsByteArray(name, displayName, contentLink), Url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}.dwp", webpartCatalog.RootFolder.ServerRelativeUrl, name), Overwrite = true };

                    var uploadFile = webpartCatalog.RootFolder.Files.Add(fci);
                    clientExecutionPlanContext.Context.ClientContext.Load(uploadFile);
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                    // Runs after the upload because the catalog item is looked up by Title. A
                    // WebException from here also restarts the upload.
                    this.SetWebPartGroup(webpartCatalog, name, clientExecutionPlanContext);
                    break;
                }
                catch (WebException webEx)
                {
                    if (retryCheck(webEx))
                    {
                        clientExecutionPlanContext.Logger.LogWarningMessage("UploadK2WebPart", String.Format(Resources.error_UploadingWebpart, webEx.ToString()));
                        continue;
                    }
                    // Exceptions other than WebException are not caught here and are never
                    // retried.
                    throw;
                }
                finally
                {
                    // Cleaning event handler
                    clientExecutionPlanContext.Context.ClientContext.ExecutingWebRequest -= webRequestHandler;
                }
            }
        }

        /// <summary>
        /// Sets the CALRELIO webpart assigned group to CALRELIO, via REST
        /// </summary>
        /// <param name="webpartCatalog">The webpart catalog list</param>
        /// <param name="webPartName">The webpart name</param>
        /// <param name="clientExecutionPlanContext">The client execution plan context</param>
        private void SetWebPartGroup(List webpartCatalog, string webPartName, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var restQuery = new StringBuilder();
            var oDataOperations = new Shared.REST.ODataOperations(clientExecutionPlanContext.Context.ServiceTimeOut, clientExecutionPlanContext.Context.SiteUrl);
            restQuery.Append(oDataOperations.PrepareListItemsBaseQuery(clientExecutionPlanContext.Context.SiteUrl, webpartCatalog.Id));
            // Single quotes are doubled for the OData literal, so O'Brien becomes 'O''Brien'. A
            // null name filters on an empty Title.
            restQuery.Append(string.Format(CultureInfo.InvariantCulture, "?$filter=Title eq '{0}'", (webPartName ?? string.Empty).Replace("'", "''")));

            var itemList = oDataOperations.ExecuteRESTMultiResultQuery(restQuery.ToString(), Shared.REST.HTTPMethodType.GET, clientExecutionPlanContext.Context.OAuthToken);
            // When no item matches, the group is left unset and no error is raised.
            if (itemList.Count == 0)
            {
                // Item not found.
                return;
            }

            // Only the first matching item is updated.
            var wpItem = itemList[0];
            if (!wpItem.ContainsKey("Id"))
            {
                // Item does not contains Id.
                return;
            }

            // Updating item
            var restQueryItem = new StringBuilder();
            restQueryItem.Append(oDataOperations.PrepareListItemsBaseQuery(clientExecutionPlanContext.Context.SiteUrl, webpartCatalog.Id));
            restQueryItem.Append(string.Format(CultureInfo.InvariantCulture, "({0})", wpItem["Id"]));
            var setWebPartGroupPayload = "{ '__metadata': { 'type': 'SP.ListItem' }, Group: 'CALRELIO' }";

            oDataOperations.ExecuteRESTQuery(restQueryItem.ToString(), Shared.REST.HTTPMethodType.POST, clientExecutionPlanContext.Context.OAuthToken, setWebPartGroupPayload);
        }

        /// <summary>
        /// Creates CALRELIO webpart in the web part collection of root site home page and sets the assigned group to CALRELIO, via REST.
        /// </summary>
        /// <param name="name">the part name</param>
        /// <param name="displayName">the disaplay name for webpart on UI</param>
        /// <param name="contentLink">relative url of CALRELIO worklist aspx page</param>
        public void AddK2WebPartToHomePage(string name, string displayName, string contentLink)
        {
            // No need to retry, since even SharePoint dev provisioning templates use ProvisionFileWebPart which is synchronous.
            this._context.ClientContext.Load(
                this._context.ClientContext.Web,
                w => w.RootFolder.ServerRelativeUrl, w => w.RootFolder.WelcomePage);
            // The root folder URL and welcome page are loaded before the web is passed to
            // AddWebPart.
            this._context.ClientContext.ExecuteQuery();

            this.AddWebPart(this._context.ClientContext.Web, name, displayName, contentLink);
        }

        /// <summary>
        /// Creates CALRELIO webparts in the web part collection of root site and all it's subsites' home pages, and sets the assigned group to CALRELIO, via REST.
        /// </summary>
        /// <param name="name">the part name</param>
        /// <param name="displayName">the disaplay name for webpart on UI</param>
        /// <param name="contentLink">relative url of CALRELIO worklist aspx page</param>
        public void AddK2WebPartToHomePages(string name, string displayName, string contentLink)
        {
            this._context.ClientContext.Load(
                this._context.ClientContext.Web,
                w => w.RootFolder.ServerRelativeUrl, w => w.RootFolder.WelcomePage);
            this._context.ClientContext.ExecuteQuery();

            this.AddWebPart(this._context.ClientContext.Web, name, displayName, contentLink);
            // The root web is handled before any subsite.
            this.AddWebPartToSubsites(this._context.ClientContext.Web, name, displayName, contentLink);
        }

        /// <summary>
        /// Recursively adds webpart to web home page.
        /// </summary>
        /// <param name="web">The web</param>
        /// <param name="name">the part name</param>
        /// <param name="displayName">the disaplay name for webpart on UI</param>
        /// <param name="contentLink">relative url of CALRELIO worklist aspx page</param>
        /// <exception cref="System.ArgumentNullException">web cannot be null</exception>
        internal void AddWebPartToSubsites(Web web, string name, string displayName, string contentLink)
        {
            if (web == null)
            {
                throw new System.ArgumentNullException("web");
            }

            // Only subsites where the user has ManageLists are loaded. A subsite without it is
            // skipped along with all its descendants, because recursion only descends through
            // loaded webs.
            var basePermissions = new BasePermissions();
            basePermissions.Set(PermissionKind.ManageLists);
            var webCollection = this._context.ClientContext.LoadQuery(
                web.Webs.Where(w => w.DoesUserHavePermissions(basePermissions).Value).Include(
                    w => w.RootFolder.ServerRelativeUrl, w => w.RootFolder.WelcomePage, w => w.WebTemplate));
            // One round trip for each web whose children are listed.
            this._context.ClientContext.ExecuteQuery();

            foreach (var subWeb in webCollection)
            {
                // App webs get no web part, and their children are not visited.
                if (!StringComparer.OrdinalIgnoreCase.Equals(subWeb.WebTemplate, "app"))
                {
                    this.AddWebPart(subWeb, name, displayName, contentLink);
                    this.AddWebPartToSubsites(subWeb, name, displayName, contentLink);
                }
            }
        }

        /// <summary>
        /// Returns CALRELIO webpart xml as string.
        /// </summary>
        /// <param name="name">the part name</param>
        /// <param name="displayName">the disaplay name for webpart on UI</param>
        /// <param name="contentLink">relative url of CALRELIO worklist aspx page</param>
        /// <returns>Webpart xml as string</returns>
        /// <exception cref="System.ArgumentNullException">name, displayName or contentLink cannot be null</exception>
        internal string GetK2WebPartXmlAsString(string name, string displayName, string contentLink)
        {
            // An empty string is rejected as well as null, and both throw ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(displayName))
            {
                throw new System.ArgumentNullException("displayName");
            }

            if (string.IsNullOrEmpty(contentLink))
            {
                throw new System.ArgumentNullException("contentLink");
            }

            var strWebpart = new StringBuilder(Resources.K2WebPart);
            strWebpart.Replace("[WebPart_Title]", name)
                        .Replace("[WebPart_DisplayName]", displayName)
                        .Replace("[WebPart_ContentLink]", contentLink);

            return strWebpart.ToString();
        }

        /// <summary>
        /// Returns CALRELIO webpart xml as a byte array
        /// </summary>
        /// <param name="name">the part name</param>
        /// <param name="displayName">the disaplay name for webpart on UI</param>
        /// <param name="contentLink">relative url of CALRELIO worklist aspx page</param>
        /// <returns>CALRELIO webpart xml as byte array</returns>
        private byte[] GetK2WebpartXmlAsByteArray(string name, string displayName, string contentLink)
        {
            var strWebpart = this.GetK2WebPartXmlAsString(name, displayName, contentLink);

            // Copies the characters directly to prevent an uncommon out of memory issue seen when using GetBytes on hosted instances of CALRELIO.
            var bWebPart = new byte[strWebpart.Length * sizeof(char)];
            // The bytes are the string's UTF-16 code units in memory order, with no byte order
            // mark, so a 1,000-character definition becomes 2,000 bytes.
            Buffer.BlockCopy(strWebpart.ToCharArray(), 0, bWebPart, 0, bWebPart.Length);
            return bWebPart;
        }
    }
}
