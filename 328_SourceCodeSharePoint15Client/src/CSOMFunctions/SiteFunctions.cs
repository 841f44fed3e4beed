/*
 * Manages SharePoint sites and the K2 ribbon and item-menu custom actions on them. Site creation
 * and deletion go through the admin SOAP web service, and only run when the server's major version
 * is 14 or lower. The ribbon entry points read the app site URL from the execution plan's data.
 * They load the target user custom action collections and the subwebs where the user can manage
 * lists, then call RemoveActions before AddActions so earlier copies are cleared. Subwebs are
 * walked recursively, skipping webs built from the "app" template. RemoveActions commits its own
 * deletions only when the plan context is terminal; otherwise they go out with the caller's next
 * ExecuteQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint.Client;
using System.Web.Services.Protocols;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public class SiteFunctions
    {
        /// <summary>
        /// Set only by the one-argument constructor. After the parameterless constructor it stays
        /// null, yet CreateSite, DeleteSite and LoadSite dereference it. The ribbon methods use the
        /// plan context's own Context instead.
        /// </summary>
        private Context _context;
        public Context Context
        {
            get { return _context; }
        }

        public SiteFunctions(Context context)
        {
            _context = context;
        }

        public SiteFunctions()
        {
        }

        /// <summary>
        /// Resolves the template by id or name, then asks the admin service to create the site with
        /// that template's Name. SOAP faults are reduced to the text of their first detail node.
        /// </summary>
        public void CreateSite(string url, string title, string description, int lcid, string webTemplateIdOrName, string ownerLogin, string ownerName, string ownerEmail, string portalUrl, string portalName)
        {
            // A major version of 15 or higher throws NotImplementedException before any service
            // call; 14 or lower takes the web service path.
            if (Context.ClientContext.ServerVersion.Major > 14)
            {
                throw new NotImplementedException();
            }
            else
            {
                WebTemplateFunctions w = new WebTemplateFunctions(this._context);

                SourceCode.SharePoint15.Client.AdminService.Admin adminService = new SourceCode.SharePoint15.Client.AdminService.Admin();
                // The proxy is handed to CreateWsClient with this Context and the AdminWebService
                // resource before any call is made on it.
                SourceCode.SharePoint15.Client.Shared.ServiceFunctions.CreateWsClient(adminService, this.Context, SourceCode.SharePoint15.Client.Properties.Resources.AdminWebService);

                // Called outside the try, so a failure to find the template reaches the caller
                // unwrapped.
                WebTemplate webTemplate = w.GetWebTemplate(webTemplateIdOrName);

                try
                {
                    adminService.CreateSite(url, title, description, lcid, webTemplate.Name, ownerLogin, ownerName, ownerEmail, portalUrl, portalName);
                }
                catch (SoapException soapEx)
                {
                    //since the web service is throwing a generic general server error exception, get the inner message only
                    throw new Exception(soapEx.Detail.FirstChild.InnerText);
                }
                catch (Exception ex)
                {
                    // Keeps only the message; the original exception type and stack trace are
                    // dropped.
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same version gate as CreateSite, but exceptions from the service call are passed on
        /// without rewrapping.
        /// </summary>
        public void DeleteSite(string url)
        {
            if (Context.ClientContext.ServerVersion.Major > 14)
            {
                throw new NotImplementedException();
            }
            else
            {
                SourceCode.SharePoint15.Client.AdminService.Admin adminService = new SourceCode.SharePoint15.Client.AdminService.Admin();
                SourceCode.SharePoint15.Client.Shared.ServiceFunctions.CreateWsClient(adminService, this.Context, SourceCode.SharePoint15.Client.Properties.Resources.AdminWebService);

                adminService.DeleteSite(url);
            }
        }

        /// <summary>
        /// Fetches only the listed Site properties, in one round trip; other Site properties stay
        /// unloaded.
        /// </summary>
        public void LoadSite()
        {
            this._context.ClientContext.Load(this._context.ClientContext.Site,
                s => s.AllowDesigner,
                s => s.Features,
                s => s.Id,
                s => s.RootWeb,
                s => s.Url,
                s => s.ServerRelativeUrl);

            this._context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Puts the ribbon action on the root web and, recursively, on each manageable non-app
        /// subweb. Each key is the server-relative URL of a web that got the action, and every
        /// value is Context.SiteUrl. Because keys go in through Dictionary.Add, a repeated URL
        /// throws ArgumentException.
        /// </summary>
        public Dictionary<string, string> AddSiteCollRibbonUserCustomActions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();

            dynamic data = clientExecutionPlanContext.PlanData;
            string k2AppSiteURL = data.K2AppSiteURL;
            try
            {
                // This ArgumentException is not caught by the unauthorized-access handler below,
                // so it reaches the caller.
                if (string.IsNullOrEmpty(k2AppSiteURL))
                {
                    throw new ArgumentException(Properties.Resources.error_Empty_K2AppSiteURL, "k2AppSiteURL");
                }

                UserCustomActionCollection collUCA = clientExecutionPlanContext.Context.ClientContext.Web.UserCustomActions;

                BasePermissions managePermissions = new BasePermissions();
                managePermissions.Set(PermissionKind.ManageLists);

                string ribbonXML = GetRibbonXML(k2AppSiteURL);

                // LoadQuery only queues the filtered subweb query. The result is filled by the
                // ExecuteQuery below, which shares that single round trip with the collection
                // load.
                IEnumerable<Microsoft.SharePoint.Client.Web> subSites =
                    clientExecutionPlanContext.Context.ClientContext.LoadQuery<Microsoft.SharePoint.Client.Web>(
                        clientExecutionPlanContext.Context.ClientContext.Web.Webs.Where(w => w.DoesUserHavePermissions(managePermissions).Value)
                    );

                clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
                
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                // Removing before adding keeps a repeated run from leaving two copies of the
                // action on the web.
                this.RemoveActions(collUCA, clientExecutionPlanContext);
                this.AddActions(collUCA, ribbonXML, clientExecutionPlanContext);
                results.Add(clientExecutionPlanContext.Context.ClientContext.Web.ServerRelativeUrl, clientExecutionPlanContext.Context.SiteUrl);

                if (subSites.Any())
                {
                    // Subweb results are merged into the same dictionary, so a key that is already
                    // present throws here.
                    IEnumerable<KeyValuePair<string, string>> subSitesResults = this.AddSitesRibbonUserCustomActions(subSites, ribbonXML, clientExecutionPlanContext);

                    foreach (KeyValuePair<string, string> result in subSitesResults)
                    {
                        results.Add(result.Key, result.Value);
                    }
                }
            }
            catch (ServerUnauthorizedAccessException saEx)
            {
                // On an access failure, the error text and stack become a key, with the exception
                // name as its value. Entries added before the failure are still returned.
                results.Add(saEx.Message + Environment.NewLine + saEx.StackTrace, "ServerUnauthorizedAccessException");
            }
            return results;
        }

        /// <summary>
        /// Clears K2 actions from the site collection and from the current web, then adds them to
        /// the web. Returns label_Success, or the fixed marker string when access is denied. An
        /// empty app site URL throws rather than returning.
        /// </summary>
        public string AddWebRibbonUserCustomActions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;
            string k2AppSiteURL = data.K2AppSiteURL;
            try
            {
                UserCustomActionCollection collUCA = null;

                if (string.IsNullOrEmpty(k2AppSiteURL))
                {
                    throw new ArgumentException(Properties.Resources.error_Empty_K2AppSiteURL, "k2AppSiteURL");
                }

                try
                {
                    collUCA = clientExecutionPlanContext.Context.ClientContext.Site.UserCustomActions;

                    clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                }
                catch (ServerException ex) when (ex.ServerErrorTypeName.Equals("System.InvalidOperationException", StringComparison.OrdinalIgnoreCase))
                {
                    //Web part exist, but user custom actions do not.
                    clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                }
                this.RemoveActions(collUCA, clientExecutionPlanContext);

                try
                {

                    // collUCA now points at the web's collection, so the AddActions call below
                    // targets the web, not the site collection.
                    collUCA = clientExecutionPlanContext.Context.ClientContext.Web.UserCustomActions;

                    clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                }
                catch (ServerException ex) when (ex.ServerErrorTypeName.Equals("System.InvalidOperationException", StringComparison.OrdinalIgnoreCase))
                {
                    //Web part exist, but user custom actions do not.
                    clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                }
                this.RemoveActions(collUCA, clientExecutionPlanContext);

                // AddActions loads and cleans the site collection's actions again before adding
                // the ribbon and item-menu actions.
                this.AddActions(collUCA, GetRibbonXML(k2AppSiteURL), clientExecutionPlanContext);
            }
            catch (ServerUnauthorizedAccessException)
            {
                //silently swallow this exception and continue
                return "SERVERUNAUTHORIZEDACCESSEXCEPTION";
            }
            return Properties.Resources.label_Success;
        }

        public void RemoveSiteCollRibbonUserCustomActions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            BasePermissions managePermissions = new BasePermissions();
            managePermissions.Set(PermissionKind.ManageLists);

            // Removal covers the site collection's item-menu action, the root web and then,
            // recursively, every manageable subsite that is not an app web.
            UserCustomActionCollection siteUCA = clientExecutionPlanContext.Context.ClientContext.Site.UserCustomActions;
            UserCustomActionCollection collUCA = clientExecutionPlanContext.Context.ClientContext.Web.UserCustomActions;
            IEnumerable<Microsoft.SharePoint.Client.Web> subSites =
                clientExecutionPlanContext.Context.ClientContext.LoadQuery<Microsoft.SharePoint.Client.Web>(
                    clientExecutionPlanContext.Context.ClientContext.Web.Webs.Where(w => w.DoesUserHavePermissions(managePermissions).Value)
                );

            // Both collections and the subweb query are queued, then fetched together by the
            // single ExecuteQuery.
            clientExecutionPlanContext.Context.ClientContext.Load(siteUCA);
            clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
            
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            this.RemoveActions(siteUCA, clientExecutionPlanContext);
            this.RemoveActions(collUCA, clientExecutionPlanContext);
            if (subSites.Any())
            {
                this.RemoveSitesRibbonUserCustomActions(subSites, clientExecutionPlanContext);
            }
        }

        /// <summary>
        /// Touches only the current web's collection. Subwebs and the site collection's actions are
        /// left as they are.
        /// </summary>
        public void RemoveSiteRibbonUserCustomActions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            BasePermissions managePermissions = new BasePermissions();
            managePermissions.Set(PermissionKind.ManageLists);

            UserCustomActionCollection collUCA = clientExecutionPlanContext.Context.ClientContext.Web.UserCustomActions;

            clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
            
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            this.RemoveActions(collUCA, clientExecutionPlanContext);
        }

        /// <summary>
        /// Fills each bracketed placeholder in the ribbon XML resource with its matching resource
        /// text, then puts in the app site URL. An empty or null URL throws ArgumentException
        /// before any substitution.
        /// </summary>
        internal string GetRibbonXML(string k2AppSiteURL)
        {
            if (String.IsNullOrEmpty(k2AppSiteURL))
            {
                throw new ArgumentException(Properties.Resources.error_Empty_K2AppSiteURL, "k2AppSiteURL");
            }

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(Properties.Resources.K2AppRibbonCustomActionXML);
            stringBuilder.Replace("[Group_Title]", Properties.Resources.K2AppRibbonCustomActionGroup_Title);
            stringBuilder.Replace("[GroupApplicationButton_Alt]", Properties.Resources.K2AppRibbonCustomActionGroupApplicationButton_Alt);
            stringBuilder.Replace("[GroupApplicationButton_LabelText]", Properties.Resources.K2AppRibbonCustomActionGroupApplicationButton_LabelText);
            stringBuilder.Replace("[GroupApplicationButton_ToolTipTitle]", Properties.Resources.K2AppRibbonCustomActionGroupApplicationButton_ToolTipTitle);
            stringBuilder.Replace("[GroupLibraryApplicationButton_ToolTipDesc]", Properties.Resources.K2AppRibbonCustomActionGroupLibraryApplicationButton_ToolTipDesc);
            stringBuilder.Replace("[GroupLibraryReportButton_Alt]", Properties.Resources.K2AppRibbonCustomActionGroupLibraryReportButton_Alt);
            stringBuilder.Replace("[GroupReportButton_LabelText]", Properties.Resources.K2AppRibbonCustomActionGroupReportButton_LabelText);
            stringBuilder.Replace("[GroupReportButton_ToolTipTitle]", Properties.Resources.K2AppRibbonCustomActionGroupReportButton_ToolTipTitle);
            stringBuilder.Replace("[GroupLibraryReportButton_ToolTipDesc]", Properties.Resources.K2AppRibbonCustomActionGroupLibraryReportButton_ToolTipDesc);
            stringBuilder.Replace("[GroupListApplicationButton_ToolTipDesc]", Properties.Resources.K2AppRibbonCustomActionGroupListApplicationButton_ToolTipDesc);
            stringBuilder.Replace("[GroupListReportButton_Alt]", Properties.Resources.K2AppRibbonCustomActionGroupListReportButton_Alt);
            stringBuilder.Replace("[GroupListReportButton_ToolTipDesc]", Properties.Resources.K2AppRibbonCustomActionGroupListReportButton_ToolTipDesc);
            stringBuilder.Replace("[GroupCalendarApplicationButton_ToolTipDesc]", Properties.Resources.K2AppRibbonCustomActionGroupCalendarApplicationButton_ToolTipDesc);
            stringBuilder.Replace("[GroupCalendarReportButton_Alt]", Properties.Resources.K2AppRibbonCustomActionGroupCalendarReportButton_Alt);
            stringBuilder.Replace("[GroupCalendarReportButton_ToolTipDesc]", Properties.Resources.K2AppRibbonCustomActionGroupCalendarReportButton_ToolTipDesc);
            stringBuilder.Replace("[GroupWorklistButton_Alt]", Properties.Resources.K2AppRibbonCustomActionGroupWorklistButton_Alt);
            stringBuilder.Replace("[GroupWorklistButton_LabelText]", Properties.Resources.K2AppRibbonCustomActionGroupWorklistButton_LabelText);
            stringBuilder.Replace("[GroupWorklistButton_ToolTipTitle]", Properties.Resources.K2AppRibbonCustomActionGroupWorklistButton_ToolTipTitle);
            stringBuilder.Replace("[GroupWorklistButton_ToolTipDesc]", Properties.Resources.K2AppRibbonCustomActionGroupWorklistButton_Alt_ToolTipDesc);

            // Since [AppWebURL] is replaced last, any copy of that token inside the text
            // substituted above is also filled with the URL.
            return stringBuilder.Replace("[AppWebURL]", k2AppSiteURL).ToString();
        }

        /// <summary>
        /// Title given to every ribbon action AddActions creates. RemoveActions matches it ignoring
        /// case, so "k2.ribbon.unspecified.customaction" also counts.
        /// </summary>
        private const string _ribbonUserCustomActionTitle = "K2.Ribbon.Unspecified.CustomAction";

        /// <summary>
        /// Depth-first over the given webs. For each non-app web it clears and re-adds the actions,
        /// records its server-relative URL, then recurses into that web's manageable subwebs.
        /// </summary>
        private Dictionary<string,string> AddSitesRibbonUserCustomActions(IEnumerable<Microsoft.SharePoint.Client.Web> subSites, string ribbonXML, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            BasePermissions managePermissions = new BasePermissions();
            Dictionary<string, string> results = new Dictionary<string, string>();

            // A null sequence is treated as empty, so the recursion stops without error.
            foreach (Microsoft.SharePoint.Client.Web subSite in subSites ?? Enumerable.Empty<Microsoft.SharePoint.Client.Web>())
            {
                // Webs whose template is "app", in any case, are skipped along with all their
                // descendants.
                if (!subSite.WebTemplate.Equals("app", System.StringComparison.OrdinalIgnoreCase))
                {
                    UserCustomActionCollection collUCA = subSite.UserCustomActions;

                    // The permission object is shared across iterations. Setting ManageLists again
                    // leaves it unchanged.
                    managePermissions.Set(PermissionKind.ManageLists);
                    IEnumerable<Microsoft.SharePoint.Client.Web> subSubSites =
                        clientExecutionPlanContext.Context.ClientContext.LoadQuery<Microsoft.SharePoint.Client.Web>(
                            subSite.Webs.Where(w => w.DoesUserHavePermissions(managePermissions).Value)
                    );

                    clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
                    
                    // One round trip per subweb brings in its action collection and its child web
                    // list.
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                    this.RemoveActions(collUCA, clientExecutionPlanContext);
                    this.AddActions(collUCA, ribbonXML, clientExecutionPlanContext);
                    results.Add(subSite.ServerRelativeUrl, clientExecutionPlanContext.Context.SiteUrl);

                    if (subSubSites.Any())
                    {
                        IEnumerable<KeyValuePair<string, string>> subSitesResults = this.AddSitesRibbonUserCustomActions(subSubSites, ribbonXML, clientExecutionPlanContext);
                        foreach (KeyValuePair<string, string> result in subSitesResults)
                        {
                            results.Add(result.Key, result.Value);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Mirrors AddSitesRibbonUserCustomActions: same skipping of app webs and same recursion,
        /// but it only removes actions and returns nothing.
        /// </summary>
        private void RemoveSitesRibbonUserCustomActions(IEnumerable<Microsoft.SharePoint.Client.Web> subSites, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            BasePermissions managePermissions = new BasePermissions();

            foreach (Microsoft.SharePoint.Client.Web subSite in subSites ?? Enumerable.Empty<Microsoft.SharePoint.Client.Web>())
            {
                if (!subSite.WebTemplate.Equals("app", System.StringComparison.OrdinalIgnoreCase))
                {
                    UserCustomActionCollection collUCA = subSite.UserCustomActions;

                    managePermissions.Set(PermissionKind.ManageLists);
                    IEnumerable<Microsoft.SharePoint.Client.Web> subSubSites =
                        clientExecutionPlanContext.Context.ClientContext.LoadQuery<Microsoft.SharePoint.Client.Web>(
                            subSite.Webs.Where(w => w.DoesUserHavePermissions(managePermissions).Value)
                    );

                    clientExecutionPlanContext.Context.ClientContext.Load(collUCA);
                    
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                    this.RemoveActions(collUCA, clientExecutionPlanContext);
                    if (subSubSites.Any())
                    {
                        this.RemoveSitesRibbonUserCustomActions(subSubSites, clientExecutionPlanContext);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a ribbon action to the given collection and an item-menu action to the site
        /// collection. The site collection's old K2 actions are cleared first. Nothing is saved
        /// until the final ExecuteQuery, which also carries any deletions RemoveActions left
        /// pending.
        /// </summary>
        private void AddActions(UserCustomActionCollection collUCA, string ribbonXML, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            if (collUCA == null)
            {
                throw new ArgumentException(Properties.Resources.remoteEventReceiverFunctions_ArgumentException_Default, "collUCA");
            }

            // The item-menu link is built from the plan's URL, not from the ribbonXML argument.
            dynamic data = clientExecutionPlanContext.PlanData;
            string k2AppSiteURL = data.K2AppSiteURL;

            // Fetching and cleaning the site collection here means every call leaves at most one
            // item-menu action with the K2 title there.
            UserCustomActionCollection siteUCA = clientExecutionPlanContext.Context.ClientContext.Site.UserCustomActions;
            clientExecutionPlanContext.Context.ClientContext.Load(siteUCA);
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            this.RemoveActions(siteUCA, clientExecutionPlanContext);

            UserCustomAction ribbonUserCustomAction = collUCA.Add();
            BasePermissions reportRights = new BasePermissions();
            ribbonUserCustomAction.Location = "CommandUI.Ribbon";
            // "0x01" is SharePoint's base Item content type, so the action applies to items of
            // every content type derived from it.
            ribbonUserCustomAction.RegistrationId = "0x01";
            ribbonUserCustomAction.RegistrationType = UserCustomActionRegistrationType.ContentType; //0 = None; 1 = List; 2 = ContentType; 3 = ProgId; 4 = FileType;
            // Shows the action only to users who can edit list items.
            reportRights.Set(PermissionKind.EditListItems);
            ribbonUserCustomAction.Rights = reportRights;
            // Sequence 1000 for the ribbon action. The item-menu action below uses 899, which
            // orders them within their own locations.
            ribbonUserCustomAction.Sequence = 1000;
            ribbonUserCustomAction.Title = _ribbonUserCustomActionTitle;
            ribbonUserCustomAction.CommandUIExtension = ribbonXML;
            ribbonUserCustomAction.Update();

            // Each call adds an item-menu action to the site collection. The earlier one was
            // removed by title from the site collection above, so only one remains.
            UserCustomAction k2CustomAction = clientExecutionPlanContext.Context.ClientContext.Site.UserCustomActions.Add();
            k2CustomAction.Title = Properties.Resources.K2AppCustomActionTitle;
            k2CustomAction.Location = "EditControlBlock";
            k2CustomAction.RegistrationType = UserCustomActionRegistrationType.ContentType;
            k2CustomAction.RegistrationId = "0x01";
            k2CustomAction.Sequence = 899;
            // The form URL is already percent-encoded. Tokens such as {SiteUrl} and {ItemId} are
            // left in braces for the server to fill in per item. The parameter separators are
            // written as the entity "&amp;".
            k2CustomAction.Url = k2AppSiteURL + "/Pages/Application.aspx?formUrl=/Runtime/Form/K2+Workflow+Manual%3FSPSiteURL%3D{SiteUrl}&amp;SPListId%3D{ListId}&amp;SPItemId%3D{ItemId}&amp;SPItemUrl%3D{ItemUrl}&amp;Source%3D{Source}";
            k2CustomAction.Update();

            // Sends both new actions, and any pending deletions, in one request.
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Queues deletion of the K2 actions found in an already loaded collection. It matches
        /// untitled actions whose ribbon XML has all three K2 group ids, and actions titled with
        /// either K2 title. Other actions are kept. An empty collection does nothing.
        /// </summary>
        private void RemoveActions(UserCustomActionCollection collUCA, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            if (collUCA == null)
            {
                throw new ArgumentException(Properties.Resources.remoteEventReceiverFunctions_ArgumentException_Default, "collUCA");
            }

            bool updateQuery = false;
            if (collUCA.Count > 0)
            {
                // Walks from the last index down to 0, so removing an entry cannot shift the items
                // not yet visited.
                for (int i = collUCA.Count - 1; i >= 0; i--)
                {
                    UserCustomAction existingRibbonUserCustomAction = collUCA[i];
                    // Untitled actions are matched only by the content of their ribbon XML; the
                    // title tests below are not reached for them.
                    if (String.IsNullOrEmpty(existingRibbonUserCustomAction.Title))
                    {
                        if (!String.IsNullOrEmpty(existingRibbonUserCustomAction.CommandUIExtension))
                        {
                            string commandUIExtension = existingRibbonUserCustomAction.CommandUIExtension.ToUpperInvariant();
                            // Upper-casing makes the match case-blind. XML containing the library
                            // and list groups but not the calendar group is kept.
                            if (commandUIExtension.Contains("K2.RIBBON.LIBRARY.CUSTOMGROUP") && commandUIExtension.Contains("K2.RIBBON.LIST.CUSTOMGROUP") && commandUIExtension.Contains("K2.RIBBON.CALENDAR.CUSTOMGROUP"))
                            {
                                existingRibbonUserCustomAction.DeleteObject();
                                updateQuery = true;
                            }
                        }
                    }
                    else if (existingRibbonUserCustomAction.Title.Equals(_ribbonUserCustomActionTitle, StringComparison.OrdinalIgnoreCase))
                    {
                        existingRibbonUserCustomAction.DeleteObject();
                        updateQuery = true;
                    }
                    else if (existingRibbonUserCustomAction.Title.Equals(Client.Properties.Resources.K2AppCustomActionTitle, StringComparison.OrdinalIgnoreCase))
                    {
                        existingRibbonUserCustomAction.DeleteObject();
                        updateQuery = true;
                    }
                }

                // When the context is not terminal, the queued deletions wait for the caller's
                // next ExecuteQuery, such as the one AddActions ends with.
                if (updateQuery && clientExecutionPlanContext.IsTerminal)
                {
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                }
            }
        }

    }
}
