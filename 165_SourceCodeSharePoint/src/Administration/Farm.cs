using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml;
using System.Net;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using SourceCode.SharePoint.Utilities;
using System.Web.Configuration;
using System.IO;
using System.Security.Principal;
using SourceCode.SharePoint.Proxies;
using System.Xml.Linq;

namespace SourceCode.SharePoint.Administration
{
	/// <summary>
	/// Management function for performing activity at a farm level
	/// </summary>
	/// <remarks>This class exposes many wrapper methods for functionality provided under SPFarm, SPWebApplication, etc.</remarks>
    public class Farm : IDisposable
    {
        private SPFarm _spFarm;
        private SPWebService _contentService;
        private SPWebService _adminService;

        #region Constructors
        /// <summary>
        /// Create a new instance of an object for administrative control over a local farm as the current user.
        /// </summary>
        public Farm()
        {
            // Obtained as the calling user; members that need farm-level rights fail here if the
            // caller lacks them.
            _spFarm = SPFarm.Local;
            _adminService = SPWebService.AdministrationService;
            _contentService = SPWebService.ContentService;
        }

        /// <summary>
        /// Create a new instance of an object for administrative control over a local farm as elevated user.
        /// </summary>
        /// <param name="elevatePermissions">Elevate the permissions to full control to access all SharePoint data.</param>
        public Farm(bool elevatePermissions)
        {
            // The three handles are captured inside the elevated delegate, so later calls use
            // objects obtained under the application pool identity rather than the caller's.
            SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    _spFarm = SPFarm.Local;
                    _adminService = SPWebService.AdministrationService;
                    _contentService = SPWebService.ContentService;
                });
        }
        #endregion

        /// <summary>
        /// Get SharePoint version from farm
        /// </summary>
        public Version SPVersion
        {
            get
            {
                // Reads SPFarm.Local directly rather than the stored farm handle, so this still
                // works after Dispose has cleared that handle.
                return SPFarm.Local.BuildVersion;
            }
        }

        /// <summary>
        /// Get all servers in farm
        /// </summary>
        /// <returns></returns>
        public SPServer[] GetServers()
        {
            // Temp list pointers
            List<SPServer> servers = new List<SPServer>(this._spFarm.Servers.Count);

            // Populate the list
            servers.AddRange(this._spFarm.Servers);

            return servers.ToArray();
        }

        /// <summary>
        /// Get all web applications in a farm
        /// </summary>
        /// <returns></returns>
        public Collection<SPWebApplication> GetWebApplications(bool includeAdminWebApps)
        {
            Collection<SPWebApplication> webApps = new Collection<SPWebApplication>();

            // Loop through the ContentService
            foreach (SPWebApplication webApp in _contentService.WebApplications)
            {
                // Exclude web apps without site collections, or without IIS settings
                if (webApp.Sites.Count > 0 && webApp.IisSettings.Count > 0)
                {
                    // If we reach this point, add it.
                    webApps.Add(webApp);
                }
            }

            // Loop through the central admin content service
            if (includeAdminWebApps)
            {
                foreach (SPWebApplication webApp in _adminService.WebApplications)
                {
                    // If we reach this point, add it.
                    webApps.Add(webApp);
                }
            }

            return webApps;
        }

        public Collection<SPWebApplication> GetWebApplications(bool includeAdminWebApps, bool includeSSPSites)
        {
            Collection<SPWebApplication> webApps = new Collection<SPWebApplication>();

            foreach (SPWebApplication webApp in _contentService.WebApplications)
            {
                // Exclude web apps without site collections, or without IIS settings
                if (webApp.Sites.Count > 0 && webApp.IisSettings.Count > 0)
                {
                    // If includeSSPSites is false, then exclude these sites
                    if (includeSSPSites == false && webApp.Properties != null && webApp.Properties.Count > 0 && webApp.Properties.ContainsKey("Microsoft.Office.Server.SharedResourceProvider"))
                    {
                        // Ignore this web application
                    }
                    else
                    {
                        // If we reach this point, add it.
                        webApps.Add(webApp);
                    }
                }
            }

            // Loop through the central admin content service
            if (includeAdminWebApps)
            {
                foreach (SPWebApplication webApp in _adminService.WebApplications)
                {
                    // If we reach this point, add it.
                    webApps.Add(webApp);
                }
            }

            return webApps;
        }

        /// <summary>
        /// Get all site collections in a farm
        /// </summary>
        /// <param name="includeAdminSites">Specifies whether to include or exclude central admin sites
        /// <example>
        /// <code lang="cs" title="C# Example">
        /// using ( Farm farmObject = new Farm() )
        /// {
        ///     SPSite[] siteArray = farmObject.GetSiteCollections(true);
        /// }
        /// </code>
        /// </example>
        /// </param>
        /// <returns></returns>
        public SPSite[] GetSiteCollections(bool includeAdminSites)
        {
            // SPSiteCollection doesn't support ordinal access anymore in 2007 (url would have been
            // the best index to use, so we've got to go the long route of building an array.
            List<SPSite> siteCollections = new List<SPSite>();

            // Loop through all web applications
            foreach (SPWebApplication webApp in this.GetWebApplications(includeAdminSites))
            {
                // Make sure there is at least 1 site collection in this web app
                if (webApp.Sites != null)
                {
                    // Loop through the site collections in the web app
                    foreach (SPSite site in webApp.Sites)
                    {
                        // Add the site collection to our temporary collection
                        siteCollections.Add(site);
                    }
                }
            }

            // Convert the list of site collections to an array
            return siteCollections.ToArray();
        }

        public SPSite[] GetSiteCollections(bool includeAdminSites, bool includeSSPSites)
        {
            // SPSiteCollection doesn't support ordinal access anymore in 2007 (url would have been
            // the best index to use, so we've got to go the long route of building an array.
            List<SPSite> siteCollections = new List<SPSite>();

            // Loop through all web applications
            foreach (SPWebApplication webApp in this.GetWebApplications(includeAdminSites, includeSSPSites))
            {
                // Make sure there is at least 1 site collection in this web app
                if (webApp.Sites != null)
                {
                    // Loop through the site collections in the web app
                    foreach (SPSite site in webApp.Sites)
                    {
                        // Add the site collection to our temporary collection
                        siteCollections.Add(site);
                    }
                }
            }

            // Convert the list of site collections to an array
            return siteCollections.ToArray();
        }

        /// <summary>
        /// Get all site collections in a farm
        /// </summary>
        /// <param name="includeAdminSites"></param>
        /// <param name="includeSSPSites"></param>
        /// <param name="maxItems">Maximum items that can be returned.</param>
        /// <returns></returns>
        public SPSite[] GetSiteCollections(bool includeAdminSites, bool includeSSPSites, int maxItems)
        {
            // SPSiteCollection doesn't support ordinal access anymore in 2007 (url would have been
            // the best index to use, so we've got to go the long route of building an array.
            List<SPSite> siteCollections = new List<SPSite>();

            //counter for limiting the max items
            int i = 0;

            // Loop through all web applications
            foreach (SPWebApplication webApp in this.GetWebApplications(includeAdminSites, includeSSPSites))
            {
                // Make sure there is at least 1 site collection in this web app
                if (webApp.Sites != null)
                {
                    // Loop through the site collections in the web app
                    foreach (SPSite site in webApp.Sites)
                    {
                        // Add the site collection to our temporary collection
                        siteCollections.Add(site);
                        // Counts across all web applications, not per web application, so the
                        // limit applies to the whole result.
                        i++;

                        // Equals is checked right after each add, so the inner loop stops at
                        // exactly maxItems; with maxItems of zero or less it never matches and
                        // every site is returned.
                        if (i.Equals(maxItems))
                        {
                            break;
                        }
                    }
                }

                // The outer loop needs its own check because the inner break only leaves the
                // current web application. Example: maxItems 5, first web app with 3 sites, second
                // with 10 gives 3 + 2 = 5 sites.
                if (maxItems > 0 && i >= maxItems)
                {
                    break;
                }
            }

            // Convert the list of site collections to an array
            return siteCollections.ToArray();
        }

        public string[] GetAllWebsWitAppliedTemplate(string webTemplate)
        {
            List<string> webList = new List<string>();
            // Admin sites are included, so Central Administration site collections are searched
            // too.
            foreach (SPSite site in this.GetSiteCollections(true))
            {
                try
                {
                    // The root web is compared separately and again inside AllWebs, which also
                    // yields the root web, so a matching root web URL can appear twice in the
                    // result.
                    if (site.RootWeb.WebTemplate.Equals(webTemplate, StringComparison.InvariantCultureIgnoreCase))
                    {
                        webList.Add(site.Url);
                    }

                    foreach (SPWeb web in site.AllWebs)
                    {
                        try
                        {
                            if (web.WebTemplate.Equals(webTemplate, StringComparison.InvariantCultureIgnoreCase))
                            {
                                webList.Add(web.Url);
                            }
                        }
                        finally
                        {
                            // Each SPWeb from AllWebs is disposed as soon as it has been checked,
                            // so only one web is held open at a time even for large site
                            // collections.
                            if (web != null) web.Dispose();
                        }
                    }
                }
                finally
                {
                    // Site collections built by GetSiteCollections are owned here and disposed
                    // after use; the returned list holds only URL strings.
                    if (site != null) site.Dispose();
                }
            }

            return webList.ToArray();
        }

        /// <summary>
        /// Gets the current SPServer object
        /// </summary>
        /// <returns></returns>
        public SPServer GetCurrentServer()
        {
            // Get each SPServer object in the farm
            foreach (SPServer server in this._spFarm.Servers)
            {
                // See if its a match based on name
                if (server.Name.Equals(Dns.GetHostName(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // We found a match. Return it.
                    return server;
                }
            }

            // No matching server found
            return null;
        }

        /// <summary>
        /// Determines whether or not the current server in the farm has the central administration web application.
        /// </summary>
        /// <returns></returns>
        public bool CurrentServerHasCentralAdminWebApp()
        {
            // Throws NullReferenceException when GetCurrentServer returns null, i.e. when this
            // machine is not a farm server.
            if (this.GetCurrentServer().ServiceInstances.GetValue<SPWebServiceInstance>("WSS_Administration").Status == SPObjectStatus.Online)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the current SPWebApplication object. Only applicable if CurrentServerHasCentralAdminWebApp() method equals true
        /// </summary>
        /// <returns></returns>
        public string GetCurrentServerCentralAdminUrl()
        {
            // Single out the WSS_Administration
            SPWebApplicationCollection webAppCollection = (this.GetCurrentServer().ServiceInstances.GetValue<SPWebServiceInstance>("WSS_Administration").Service as SPWebService).WebApplications;

            // Loop through web applications
            foreach (SPWebApplication webApp in webAppCollection)
            {
                if (webApp.IsAdministrationWebApplication)
                {
                    // Returns the Default zone URL of the first administration web application; an
                    // empty string means none was found.
                    return webApp.GetResponseUri(SPUrlZone.Default).ToString();
                }
            }

            // No administration web application found
            return string.Empty;
        }

        /// <summary>
        /// Determines whether or not the current machine is part of the farm or is the only server in the SharePoint Farm.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Method returned incorrect results and thus cannot be used.")]
        public bool IsCurrentServerFarm()
        {
            // Compares only the host name of the first Central Administration site collection
            // against this machine name, case-sensitively.
            if (SPAdministrationWebApplication.Local.Sites[0].HostName.Equals(Environment.MachineName, StringComparison.InvariantCulture))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the current server is just a Web Front End server. This simply returns the opposite of IsCurrentServerFarm().
        /// </summary>
        /// <returns></returns>
        [Obsolete("Method returned incorrect results and thus cannot be used.")]
        public static bool CurrentServerIsWFE()
        {
            using (Farm farm = new Farm())
            {
                return !farm.IsCurrentServerFarm();
            }
        }

        /// <summary>
        /// Attempts to retrieve the feature definition object from the SharePoint farm
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <returns>The feature defiition object from the farm</returns>
        public SPFeatureDefinition GetFeatureDefintion(Guid featureId)
        {
            return this._spFarm.FeatureDefinitions[featureId];
        }

        /// <summary> 
        /// Adds a feature to all site collections 
        /// </summary>   
        [Obsolete]
        public void AddFeatureToAllSiteCollections(Guid featureId, Utilities.Logger logger)
        {
            // Save the "catch access denied" property
            bool temp = SPSecurity.CatchAccessDeniedException;
            // Access-denied errors are made to throw instead of redirecting, so the catch blocks
            // below can log them and continue with the next site collection.
            SPSecurity.CatchAccessDeniedException = false;

            // Loop through each site collection in the server
            foreach (SPSite site in this.GetSiteCollections(false))
            {
                try
                {
                    // Only add the feature if it doesn't exist
                    if (site.Features[featureId] == null)
                    {
                        site.Features.Add(featureId, true);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    logger.LogError(LogSourceTypes.K2SharePointAdministration, "Unable to add the K2 Settings feature to the following site collecton: " + site.Url + Environment.NewLine + Environment.NewLine + "Error details: " + ex.Message);
                    // Per-site failures are logged and skipped so one inaccessible site collection
                    // does not stop the rest.
                    continue;
                }
                catch (Exception ex)
                {
                    logger.LogError(LogSourceTypes.K2SharePointAdministration, "Unable to add the K2 Settings feature to the following site collecton: " + site.Url + Environment.NewLine + Environment.NewLine + "Error details: " + ex.Message);
                    continue;
                }
                finally
                {
                    // The finally block runs even on continue, so each site collection is disposed
                    // whether or not adding the feature succeeded.
                    if (site != null)
                        site.Dispose();
                }
            }

            // Set the property back to its original value
            SPSecurity.CatchAccessDeniedException = temp;
        }

        /// <summary>
        /// Gets the K2 management features from the feature collection.
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public SPFeatureDefinition[] GetK2ManagementFeatures()
        {
            List<SPFeatureDefinition> features = new List<SPFeatureDefinition>();
            XmlNode node = null;

            foreach (SPFeatureDefinition featureDefinition in this._spFarm.FeatureDefinitions)
            {
                // Feature definitions are read in the current thread culture; a definition without
                // the K2FeatureGroup property yields no node and is skipped.
                node = XMLUtil.GetPropertyNode(featureDefinition.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture), "K2FeatureGroup");
                if (node != null)
                {
                    // Assumes a matching property node always carries a Value attribute; without
                    // it this line throws.
                    if (node.Attributes["Value"].InnerText == "K2ManagementFeatures")
                    {
                        features.Add(featureDefinition);
                    }
                }
            }

            return features.ToArray();
        }

        /// <summary>
        /// Gets the K2 workflow integration features.
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public SPFeatureDefinition[] GetK2WorkflowIntegrationFeatures()
        {
            List<SPFeatureDefinition> features = new List<SPFeatureDefinition>();
            XmlNode node = null;

            foreach (SPFeatureDefinition featureDefinition in this._spFarm.FeatureDefinitions)
            {
                node = null;

                try
                {
                    // Failures reading a definition's XML are swallowed, so a single unreadable
                    // feature does not stop the scan; it is simply left out.
                    node = XMLUtil.GetPropertyNode(featureDefinition.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture), "K2Feature");
                }
                catch { }

                if (node != null)
                {
                    if (node.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        features.Add(featureDefinition);
                    }
                }
            }

            return features.ToArray();
        }

        /// <summary>
        /// Applies the folder level application content to application and invokes a WSS IISReset.
        /// </summary>
        public void ApplyApplicationContent(bool includeAdministration)
        {
            foreach (SPWebApplication webapp in GetWebApplications(includeAdministration))
            {
                // Applies to the local server only, once per web application in the list; the same
                // web service may be applied more than once.
                webapp.WebService.ApplyApplicationContentToLocalServer();
            }
        }

        /// <summary>
        /// Determines whether a site collection is valid for deployment.
        /// </summary>
        /// <param name="siteUrl">The site collection URL.</param>
        /// <returns>
        /// 		<c>true</c> if the specified site URL is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidSiteCollection(string siteUrl)
        {
            using (K2SPContext k2Ctx = new K2SPContext())
            {
                // Elevated context lets the template be read even when the caller has no access to
                // the site.
                k2Ctx.InitializeElevatedContext(siteUrl);

                // For MySite host, Unknown hierarchical status, and MySite site collections, ignore it.
                if (k2Ctx.Site.RootWeb.WebTemplate.Equals("SPSPERS")
                    || k2Ctx.Site.RootWeb.WebTemplate.Equals("SPSMSITEHOST")
                    || k2Ctx.Site.RootWeb.WebTemplate.Equals("OSRV"))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Determines whether a site collection is valid for deployment, based on the site's UI version.
        /// </summary>
        /// <param name="siteUrl">The site collection URL.</param>
        /// <param name="maxAllowedUIVersion">The maximum allowed UI version.</param>
        /// <returns>
        /// 		<c>true</c> if the specified site URL is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidSiteCollectionBasedOnUIVersion(string siteUrl, int maxAllowedUIVersion)
        {
            using (K2SPContext k2Ctx = new K2SPContext())
            {
                k2Ctx.InitializeElevatedContext(siteUrl);

                // The site is valid when its UI version does not exceed the maximum allowed UI version.
                if (k2Ctx.Site.RootWeb.UIVersion <= maxAllowedUIVersion)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Determines whether a site collection is based on forms.
        /// </summary>
        /// <param name="siteUrl">The site collection URL.</param>
        /// <returns>
        ///   <c>true</c> if the specified site URL claims based; otherwise, <c>false</c>.
        /// </returns>
        public bool IsClaimsBasedSite(string siteUrl)
        {
            using (K2SPContext k2Ctx = new K2SPContext())
            {
                k2Ctx.InitializeElevatedContext(siteUrl);

                // Only Forms mode counts; the claims check uses the web application's
                // authentication mode, not the individual site.
                if (k2Ctx.Site.WebApplication.Policies.AuthenticationMode == AuthenticationMode.Forms)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this is a single server farm
        /// </summary>
        /// <returns></returns>
        public bool IsSingleServerFarm()
        {
            // A farm with one registered server is treated as single-server without looking at
            // roles.
            if (SPFarm.Local.Servers.Count == 1)
            {
                return true;
            }

            int i = 0;

            foreach (SPServer server in _spFarm.Servers)
            {
                // Servers with other roles, such as Invalid or dedicated database servers, are not
                // counted, so a farm with one web or application server plus a database server
                // still counts as single-server.
                if (server.Role == SPServerRole.Application || server.Role == SPServerRole.WebFrontEnd || server.Role == SPServerRole.SingleServerFarm)
                {
                    i++;
                }
            }

            // Two or more counted servers, or none at all, make this false.
            if (i == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the solution deployment job status.
        /// </summary>
        /// <param name="solutionDeploymentJobId">The solution deployment job id.</param>
        /// <returns></returns>
        public XElement GetSolutionDeploymentJobStatus(Guid solutionDeploymentJobId)
        {
            SPServerCollection servers = SPFarm.Local.Servers;

            Dictionary<string, string> serverStatusDictionary = new Dictionary<string, string>(servers.Count);

            XElement xmlResults = new XElement("spfarm",
                                            new XElement("servers"));

            try
            {
                //Prefill the dictionary of servers
                foreach (SPServer server in servers)
                {
                    // Every farm server starts as Unknown, so servers without a matching running
                    // job still appear in the output.
                    serverStatusDictionary.Add(server.Name, "Unknown");
                }

                foreach (SPService service in SPFarm.Local.Services)
                {
                    // Try to find the SolutionDeploymentJobId in the list of running jobs for the timer services
                    if (service.GetType().Equals(typeof(SPTimerService)))
                    {
                        foreach (SPRunningJob job in service.RunningJobs)
                        {
                            // Jobs reported for server names not in the farm server list are
                            // ignored rather than added.
                            if (serverStatusDictionary.ContainsKey(job.ServerName))
                            {
                                if (job.JobDefinitionId.Equals(solutionDeploymentJobId))
                                {
                                    // If several running jobs match on the same server, the last
                                    // one enumerated wins.
                                    serverStatusDictionary[job.ServerName] = job.Status.ToString();
                                }
                            }
                        }
                    }
                }

                //Loop through all all modified server status entries and record them in xml
                foreach (string server in serverStatusDictionary.Keys)
                {
                    // Output shape: spfarm/servers/server elements, each with name and status
                    // attributes, one per farm server.
                    xmlResults.Element("servers").Add(
                        new XElement("server",
                            new XAttribute("name", server.ToUpper()),
                            new XAttribute("status", serverStatusDictionary[server])
                            )
                        );
                }

                return xmlResults;
            }
            finally
            {
                // These assignments do not affect the returned element, which the caller already
                // holds.
                servers = null;
                serverStatusDictionary = null;
                xmlResults = null;
            }
        }

        public void Dispose()
        {
            if (_spFarm != null)
            {
                // Only drops the farm reference; the web service handles are kept and nothing is
                // disposed, so methods using _spFarm throw NullReferenceException after this.
                _spFarm = null;
            }
        }

        #region Farm Admin related methods

        /// <summary>
        /// Determines whether the current Windows user has Farm Administrator (Full Control / administrative access) rights for the SharePoint farm.
        /// </summary>
        /// <returns><c>true</c> if the current identity is a farm administrator; otherwise, <c>false</c>.</returns>
        /// <value></value>
        /// <remarks>SharePoint 2007 will not indicate whether a user has been given 'Site
        /// Collection Permissions' to any other site collections.</remarks>
        public bool IsCurrentUserFarmAdministrator()
        {
            // Captured before any elevation so the name is the caller's Windows identity, not the
            // application pool account.
            var account = WindowsIdentity.GetCurrent().Name;

            // First check relies on the caller's own rights; the group lookup and web service call
            // are fallbacks only when this returns false.
            bool isFarmAdmin = SPFarm.Local.CurrentUserIsAdministrator();
            //If we cannot determine whether the user has farm admin rights locally, check the farm administrators group
            if (!isFarmAdmin)
            {
                try
                {
                    isFarmAdmin = IsUserFarmAdministrator(account);
                }
                catch (SqlException)
                {
                    isFarmAdmin = false;
                }
            }
            //If we still cannot determine whether the user has farm admin rights locally, query the server using the web service
            if (!isFarmAdmin)
            {
                // A false from the group lookup also leads to this web service check, so the group
                // may be queried twice.
                return this.IsUserFarmAdministratorUsingWebSvc(account);
            }
            return isFarmAdmin;
        }

        /// <summary>
        /// Determines whether the specified user / username has Farm Administrator (Full Control / administrative access) rights for the SharePoint farm.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns>
        /// 	<c>true</c> if the user has farm admin rights; otherwise, <c>false</c>.
        /// </returns>
        /// <value></value>
        public bool IsUserFarmAdministrator(string username)
        {
            try
            {
                // Uses the first Central Administration site collection; the group is looked up by
                // its display name.
                SPGroup farmAdminGroup = SPAdministrationWebApplication.Local.Sites[0].RootWeb.SiteGroups["Farm Administrators"];
                
                //First, we evaluate if the user is part of the farm administrators group and if the user is not 
                // a domain group
                foreach (SPUser user in farmAdminGroup.Users)
                {
                    // Domain groups are resolved through directory membership; plain users are
                    // compared by login name.
                    if(user.IsDomainGroup)
                    {
                        //As an AD group is also considered as a SPUser in SharePoint,
                        //We extract the list of users in the group first
                        bool retValue = false;
                        // Directory lookup runs elevated so the query uses the application pool
                        // identity instead of the caller's.
                        SPSecurity.RunWithElevatedPrivileges(delegate
                        {
                            using (AccountManagement am = new AccountManagement())
                            {
                                retValue = am.IsUserPartOfGroup(user.LoginName, username);
                            }
                        });
                        if(retValue)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        //Check to see if the user is part of the SPGroup - "Farm Administrators"
                        if (user.LoginName.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Login names are compared case-insensitively and must match in full,
                            // including any domain prefix.
                            return true;
                        }
                    }
                }
            }
            catch (System.UnauthorizedAccessException)
            {
                //This occurs ONLY IN THE CASE where the NTLM hash provided with the 
                //credentials does not match hashing criteria on the SQL. Make a web service
                //request
                return IsUserFarmAdministratorUsingWebSvc(username);
            }
            catch (SqlException )
            {
                return IsUserFarmAdministratorUsingWebSvc(username);
            }

            // Reached only when no member of the group matched the user.
            return false;
        }

        /// <summary>
        /// Determines whether username / account is part of the Farm Administrators group using 
        /// SharePoint's web service, UserGroup.asmx
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private bool IsUserFarmAdministratorUsingWebSvc(string userName)
        {
            try
            {
                string siteUrl = SPAdministrationWebApplication.Local.Sites[0].Url;
                // Uses the default credentials of the running process for the web service call.
                CredentialCache credCache = Utils.GetDefaultCredentialCache(siteUrl);

                //Retrive the node
                XmlNode usersNode = this.GetUsersFromWebService(siteUrl, credCache);

                // Fails into the catch below, returning false, when the web service returned no
                // node.
                XmlTextReader reader = new XmlTextReader(new StringReader(usersNode.InnerXml));
                // External entity resolution is turned off while reading the returned XML.
                reader.XmlResolver = null;

                List<string> domainGroups = new List<string>();

                while (reader.Read())
                {
                    bool isDomainGrp = false;
                    if (reader.HasAttributes)
                    {
                        if (reader.MoveToAttribute("IsDomainGroup"))
                        {
                            // IsDomainGroup is read before LoginName on the same element, so the
                            // flag applies to that element's login.
                            isDomainGrp = Convert.ToBoolean(reader.Value);
                        }
                        if (reader.MoveToAttribute("LoginName"))
                        {
                            if (reader.Value.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A direct login match returns at once without resolving any
                                // domain groups.
                                return true;
                            }
                            else
                            {
                                if (isDomainGrp)
                                {
                                    domainGroups.Add(reader.Value);
                                }
                            }
                        }
                    }
                }

                bool isFarmAdminAsPartOfGroup = false;
                // Domain groups are checked only after the whole XML has been read and no direct
                // match was found; the first group containing the user ends the search.
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    using (AccountManagement am = new AccountManagement())
                    {
                        foreach(var group in domainGroups)
                        {
                            if(am.IsUserPartOfGroup(group, userName))
                            {
                                isFarmAdminAsPartOfGroup = true;
                                break;
                            }
                        }
                    }
                });

                return isFarmAdminAsPartOfGroup;
            }
            catch
            {
                // Any failure, including from directory lookups, is reported as not an
                // administrator.
                return false;
            }

        }

        /// <summary>
        /// Takes a stab at retrieving the user's list from SharePoint 2010's web service.
        /// In cases where anonymous users are disabled and the logged on user has NULL 
        /// SPContext object, it always assumes that the user will be using integrated 
        /// authentication and hence, makes a request using the default credentials.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="credCache"></param>
        /// <returns></returns>
        private XmlNode GetUsersFromWebService(string siteUrl, CredentialCache credCache)
        {
            XmlNode usersNode = null;
            try
            {
                usersNode = GetUsersInGroupXmlFromWebSvc(siteUrl, "Farm Administrators", credCache);
            }
            catch (WebException httpEx)
            {
                // On an Unauthorized response the same request is sent once more with the same
                // credentials; a second Unauthorized becomes UnauthorizedAccessException.
                if ((httpEx.Response != null) && ((httpEx.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized))
                {
                    try
                    {
                        usersNode = GetUsersInGroupXmlFromWebSvc(siteUrl, "Farm Administrators", credCache);
                    }
                    catch (WebException httpEx2)
                    {
                        // Other web errors on either attempt are swallowed and null is returned,
                        // which the caller turns into false.
                        if ((httpEx2.Response != null) && ((httpEx2.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized))
                        {
                            throw new UnauthorizedAccessException("The current user does not have the required permission to verify rights of the specified user.");
                        }
                    }
                }
            }
            return usersNode;
        }

        /// <summary>
        /// Gets the current users in the "Farm Admin" group from UserGroup.asmx
        /// </summary>
        /// <param name="siteUrl">The site url.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns></returns>
        private XmlNode GetUsersInGroupXmlFromWebSvc(string siteUrl, string groupName, CredentialCache credCache)
        {
            // The service is addressed relative to the given site URL, which should have no
            // trailing slash.
            string url = siteUrl + "/_vti_bin/usergroup.asmx";
            return new UserGroup()
            {
                Url = url,
                Credentials = credCache
            }.GetUserCollectionFromGroup(groupName);
        }

        /// <summary>
        /// Adds the specified user to "Farm Administrators" group in SharePoint Admin content DB
        /// </summary>
        /// <param name="username">The username.</param>
        /// <exception cref="System.Exception">Thrown if an error occured trying to add the user to the group.</exception>
        /// <remarks>
        /// The central administration site collection is opened with the system account token,
        /// the user is ensured in the root web and added to the "Farm Administrators" group
        /// if not already a member.
        /// </remarks>
        public void AddUserToFarmAdministratorsGroup(string username)
        {
            //Verify if the user exists
            SPSite site = SPAdministrationWebApplication.Local.Sites[0];
            // Reopened with the system account token so the group can be changed regardless of the
            // caller's rights.
            using (SPSite ownerSite = new SPSite(site.ID, K2SPContext.GetSystemToken(site)))
            {
                using (SPWeb ownerWeb = ownerSite.OpenWeb(site.RootWeb.ID))
                {
                    SPGroup farmAdmin = ownerWeb.SiteGroups["Farm Administrators"];
                    // EnsureUser adds the account to the site if needed and throws if it cannot be
                    // resolved.
                    SPUser user = ownerWeb.EnsureUser(username);
                    //If the user exists, skip, otherwise add the user
                    try
                    {
                        // If the user exists in the farm group, don't bother ... leave it ...
                        farmAdmin.Users.GetByID(user.ID);
                    }
                    catch
                    {
                        // Add the user ... don't get the farm admins group again or we'll loose our name binding.
                        try
                        {
                            // Uses the same group object that was used for the membership check,
                            // as noted above.
                            farmAdmin.AddUser(user);
                        }
                        catch (Exception ex)
                        {
                            // The wrapped message names both the calling identity and the target
                            // user.
                            throw new Exception(String.Format(resources.FarmSecurity_AddUserToFarmAdminGroup_Error, WindowsIdentity.GetCurrent().Name, username), ex);
                        }
                    }
                }
            }
        }

        #endregion

        #region DeploymentHelper.wsp related methods
        /// <summary>
        /// Determines whether the solution is already installed in the farm
        /// </summary>
        /// <param name="solutionName">Name of the solution.</param>
        /// <returns></returns>
        public bool SolutionExists(string solutionName)
        {
            // The solutions collection indexer returns null for an unknown solution.
            if (_spFarm.Solutions[solutionName] == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the solution is already installed in the farm
        /// </summary>
        /// <param name="solutionId"></param>
        /// <returns></returns>
        public bool SolutionExists(Guid solutionId)
        {
            if (_spFarm.Solutions[solutionId] == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified solution is deployed
        /// </summary>
        /// <param name="solutionName">Name of the solution.</param>
        /// <returns></returns>
        public bool IsSolutionDeployed(string solutionName)
        {
            // Throws NullReferenceException when the solution is not installed; call
            // SolutionExists first.
            return _spFarm.Solutions[solutionName].Deployed;
        }

        /// <summary>
        /// Determines whether the specified solution is deployed
        /// </summary>
        /// <param name="solutionId"></param>
        /// <returns></returns>
        public bool IsSolutionDeployed(Guid solutionId)
        {
            return _spFarm.Solutions[solutionId].Deployed;
        }

        /// <summary>
        /// Determines whether the solution is in a state to perform an action
        /// </summary>
        /// <param name="solutionName">Name of the solution.</param>
        /// <param name="action">The action that will take place on the solution (deploy,retract,delete)</param>
        /// <returns></returns>
        public bool IsSolutionReady(string solutionName, string action)
        {
            // An unknown solution gives null here, which the shared check dereferences.
            SPSolution solution = this._spFarm.Solutions[solutionName];
            return IsSolutionReady(solution, action);
        }

        /// <summary>
        /// Determines whether the solution is in a state to perform an action
        /// </summary>
        /// <param name="solutionId"></param>
        /// <param name="action">The action that will take place on the solution (deploy,retract,delete)</param>
        /// <returns></returns>
        public bool IsSolutionReady(Guid solutionId, string action)
        {
            SPSolution solution = this._spFarm.Solutions[solutionId];
            return IsSolutionReady(solution, action);
        }

        /// <summary>
        /// Action names are case-sensitive; any value other than deploy, retract or delete throws.
        /// </summary>
        private bool IsSolutionReady(SPSolution solution, string action)
        {
            //Verify we can perform the action based on the state of the solution
            switch (action)
            {
                case "deploy":
                    if (solution.DeploymentState == SPSolutionDeploymentState.NotDeployed)
                    {
                        return true;
                    }
                    break;
                case "retract":
                    if (solution.DeploymentState == SPSolutionDeploymentState.GlobalAndWebApplicationDeployed ||
                        solution.DeploymentState == SPSolutionDeploymentState.GlobalDeployed ||
                        solution.DeploymentState == SPSolutionDeploymentState.WebApplicationDeployed)
                    {
                        return true;
                    }
                    break;
                // Deletion is allowed only from NotDeployed, the same state required for
                // deploying.
                case "delete":
                    if (solution.DeploymentState == SPSolutionDeploymentState.NotDeployed)
                    {
                        return true;
                    }
                    break;
                default:
                    throw new Exception("Incorrect action specified.");
            }

            return false;
        }

        /// <summary>
        /// Installs the specified solution.
        /// </summary>
        /// <param name="solutionPath"></param>
        public void InstallSolution(string solutionPath)
        {
            // Adds the package at this file path to the farm's solution store; it is not deployed
            // yet.
            this._spFarm.Solutions.Add(solutionPath);
        }

        /// <summary>
        /// Deploys the specified solution.
        /// </summary>
        /// <param name="solutionName">Name of the solution.</param>
        /// <param name="time">The time at which the solution should be deployed.</param>
        /// <param name="force">if set to <c>true</c> [force the deployment of solution ignoring conflicts].</param>
        public void DeploySolution(string solutionName, DateTime time, bool force)
        {
            // Throws NullReferenceException when no solution by this name is installed.
            SPSolution solution = this._spFarm.Solutions[solutionName];
            DeploySolution(solution.Id, time, force);
        }

        /// <summary>
        /// Deploys the specified solution.
        /// </summary>
        /// <param name="solutionId"></param>
        /// <param name="time">The time at which the solution should be deployed.</param>
        /// <param name="force">if set to <c>true</c> [force the deployment of solution ignoring conflicts].</param>
        public void DeploySolution(Guid solutionId, DateTime time, bool force)
        {
            bool isGlobalResource = false;
            bool isWebAppResource = false;

            SPSolution solution = this._spFarm.Solutions[solutionId];

            // If the solution contains a global assembly, set the flag
            if (solution.ContainsGlobalAssembly)
            {
                isGlobalResource = true;
            }

            // If the solution contains a web application resource, set the flag
            if (solution.ContainsWebApplicationResource)
            {
                isWebAppResource = true;
            }

            // If web app resources exist, get the web apps that could be contained and pass them through
            if (isWebAppResource)
            {
                // Targets only content web applications that have site collections and IIS
                // settings; Central Administration is not included.
                solution.Deploy(time, isGlobalResource, this.GetWebApplications(false), force);
            }
            else // No web app resources
            {
                // Without web application resources the package is deployed globally only.
                solution.Deploy(time, isGlobalResource, force);
            }
        }

        /// <summary>
        /// Retracts the specified solution.
        /// </summary>
        /// <param name="solutionName">Name of the solution.</param>
        /// <param name="time">The time at which the solution is to be retracted</param>
        public void RetractSolution(string solutionName, DateTime time)
        {
            SPSolution solution = this._spFarm.Solutions[solutionName];
            RetractSolution(solution.Id, time);
        }


        /// <summary>
        /// Retracts the specified solution.
        /// </summary>
        /// <param name="solutionId"></param>
        /// <param name="time">The time at which the solution is to be retracted</param>
        public void RetractSolution(Guid solutionId, DateTime time)
        {
            bool containsWebApp = false;

            // Retraction is skipped silently when the solution is not deployed; an unknown id
            // throws.
            SPSolution solution = this._spFarm.Solutions[solutionId];
            if (solution.Deployed)
            {
                if (solution.ContainsWebApplicationResource)
                {
                    containsWebApp = true;
                }

                if (containsWebApp)
                {
                    //Call the overloaded Retract overload passing the Web Applications being a parameter of the call
                    //If they are not passed, the solution will throw an exception
                    solution.Retract(time, solution.DeployedWebApplications);
                }
                else
                {
                    solution.Retract(time);
                }
            }
        }

        /// <summary>
        /// Deletes the specified solution and optionally tells the solution whether to 
        /// delete the solution even if deployed in SharePoint.
        /// </summary>
        /// <param name="solutionName">Name of the solution.</param>
        /// <param name="deleteDeployedSolution">if set to <c>true</c> [delete deployed solution].</param>
        public void DeleteSolution(string solutionName, bool deleteDeployedSolution)
        {
            SPSolution solution = this._spFarm.Solutions[solutionName];

            // A missing name is ignored rather than treated as an error.
            if (solution != null)
            {
                DeleteSolution(solution.Id, deleteDeployedSolution);
            }
        }

        /// <summary>
        /// Deletes the specified solution and optionally tells the solution whether to 
        /// delete the solution even if deployed in SharePoint.
        /// </summary>
        /// <param name="solutionId"></param>
        /// <param name="deleteDeployedSolution">if set to <c>true</c> [delete deployed solution].</param>
        public void DeleteSolution(Guid solutionId, bool deleteDeployedSolution)
        {
            SPSolution solution = this._spFarm.Solutions[solutionId];

            if (solution != null)
            {
                // Deletes when not deployed, or when deployed and deleteDeployedSolution is true;
                // otherwise nothing happens.
                if (solution.Deployed == false || (solution.Deployed & deleteDeployedSolution == true))
                {
                    solution.Delete();
                }
            }
        }
        #endregion
    }
}
