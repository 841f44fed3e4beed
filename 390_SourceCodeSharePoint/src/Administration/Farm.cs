using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.IO;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.Administration
{
	public class Farm : IDisposable
	{
		Microsoft.SharePoint.Administration.SPFarm _spFarm = null;
        Microsoft.SharePoint.Administration.SPWebService _contentService = null;
        Microsoft.SharePoint.Administration.SPWebService _adminService = null;

        #region Constructors

        public Farm()
        {
            _spFarm = Microsoft.SharePoint.Administration.SPFarm.Local;
            _adminService = Microsoft.SharePoint.Administration.SPWebService.AdministrationService;
            _contentService = Microsoft.SharePoint.Administration.SPWebService.ContentService;
        }

        public Farm(bool elevatePermissions)
        {
            // The farm and web service objects are read under the elevated identity. Only the
            // reads happen inside the delegate, and later calls on the fields run under the
            // caller's identity.
            SPSecurity.RunWithElevatedPrivileges(
                delegate()
                {
                    _spFarm = Microsoft.SharePoint.Administration.SPFarm.Local;
                    _adminService = Microsoft.SharePoint.Administration.SPWebService.AdministrationService;
                    _contentService = Microsoft.SharePoint.Administration.SPWebService.ContentService;
                }
            );
        }
		#endregion

        /// <summary>
        /// Returns the build version of the SharePoint farm.
        /// </summary>
        public System.Version SPVersion
        {
            // This reads the local farm directly and does not go through the stored farm field.
            get { return SPFarm.Local.BuildVersion; }
        }

		#region Farm level lists

		public SPServer[] GetServers()
		{
			// The list is sized to the server count and then filled from the collection, giving a
			// detached array.
			List<Microsoft.SharePoint.Administration.SPServer>list = new List<Microsoft.SharePoint.Administration.SPServer>(_spFarm.Servers.Count);
			list.AddRange(_spFarm.Servers);
			return list.ToArray();
		}

        /// <summary>
        /// Returns a Collection object of all Web applications with sites.
        /// </summary>
        public Collection<Microsoft.SharePoint.Administration.SPWebApplication> GetWebApplications(bool includeAdminWebApps)
        {
            Collection<Microsoft.SharePoint.Administration.SPWebApplication> webAppCol = new Collection<Microsoft.SharePoint.Administration.SPWebApplication>();

            foreach (Microsoft.SharePoint.Administration.SPWebApplication webApp in _contentService.WebApplications)
            {
                // Only web applications with at least one site collection and at least one IIS
                // setting are kept. Administration web applications are appended without this
                // filter.
                if (webApp.Sites.Count > 0)
                {
                    if(webApp.IisSettings.Count > 0)
                    {
                        webAppCol.Add(webApp);
                    }
                }
            }

            if (includeAdminWebApps)
            {
                foreach (Microsoft.SharePoint.Administration.SPWebApplication webApp in _adminService.WebApplications)
                {
                    webAppCol.Add(webApp);
                }
            }

            return webAppCol;
        }

        /// <summary>
        /// Returns a Collection object of all Web applications with sites.
        /// </summary>
        public Collection<Microsoft.SharePoint.Administration.SPWebApplication> GetWebApplications(bool includeAdminWebApps, bool includeSSPSites)
        {
            Collection<Microsoft.SharePoint.Administration.SPWebApplication> webAppCol = new Collection<Microsoft.SharePoint.Administration.SPWebApplication>();

            foreach (Microsoft.SharePoint.Administration.SPWebApplication webApp in _contentService.WebApplications)
            {
                if (webApp.Sites.Count > 0)
                {
                    if (webApp.IisSettings.Count > 0)
                    {
                        if (!includeSSPSites)
                        {
                           if(webApp.Properties != null && webApp.Properties.Count > 0)
                           {
                                // A web application carrying this property key is treated as a
                                // shared resource provider application and is skipped unless
                                // includeSSPSites is true.
                                if (webApp.Properties.ContainsKey("Microsoft.Office.Server.SharedResourceProvider"))
                                {
                                    continue;
                                }
                           }
                        }
                        webAppCol.Add(webApp);
                    }
                }
            }

            if (includeAdminWebApps)
            {
                foreach (Microsoft.SharePoint.Administration.SPWebApplication webApp in _adminService.WebApplications)
                {
                    webAppCol.Add(webApp);
                }
            }

            return webAppCol;
        }

		public SPSite[] GetSiteCollections(bool includeAdminSites)
		{
			// List to track and return site collections
			System.Collections.Generic.List<Microsoft.SharePoint.SPSite> siteList = new System.Collections.Generic.List<Microsoft.SharePoint.SPSite>();
			// Get all web applications
			foreach (SPWebApplication webApp in GetWebApplications(includeAdminSites))
			{
				// Move to next if sites collection has no items
				if (webApp.Sites == null)
					continue;

				foreach (SPSite siteCol in webApp.Sites)
				{
					// Add site to list
					siteList.Add(siteCol);
				}
			}

			return siteList.ToArray();
		}

        public SPSite[] GetSiteCollections(bool includeAdminSites, bool includeSSPSites)
        {
            // List to track and return site collections
            System.Collections.Generic.List<Microsoft.SharePoint.SPSite> siteList = new System.Collections.Generic.List<Microsoft.SharePoint.SPSite>();
            // Get all web applications
            foreach (SPWebApplication webApp in GetWebApplications(includeAdminSites, includeSSPSites))
            {
                // Move to next if sites collection has no items
                if (webApp.Sites == null)
                    continue;

                foreach (SPSite siteCol in webApp.Sites)
                {
                    // Add site to list
                    siteList.Add(siteCol);
                }
            }

            return siteList.ToArray();
        }

        public SPSite[] GetSiteCollections(bool includeAdminSites, bool includeSSPSites, int maxItems)
        {
            // List to track and return site collections
            System.Collections.Generic.List<Microsoft.SharePoint.SPSite> siteList = new System.Collections.Generic.List<Microsoft.SharePoint.SPSite>();
            int counter = 0;

            // Get all web applications
            foreach (SPWebApplication webApp in GetWebApplications(includeAdminSites, includeSSPSites))
            {
                // Move to next if sites collection has no items
                if (webApp.Sites == null)
                    continue;

                foreach (SPSite siteCol in webApp.Sites)
                {
                    // Add site to list
                    siteList.Add(siteCol);

                    counter++;

                    // The counter runs on across web applications rather than restarting for each
                    // one. Equals needs an exact match, so a maxItems of zero or less never stops
                    // the loop.
                    if (counter.Equals(maxItems))
                    {
                        break;
                    }
                }

                if (maxItems > 0 && counter.Equals(maxItems))
                {
                    break;
                }
            }

            return siteList.ToArray();
        }

        public string[] GetAllWebsWitAppliedTemplate(string webTemplate)
        {
            System.Collections.Generic.List<string> webUrlList = new System.Collections.Generic.List<string>();

            foreach (SPSite siteCol in GetSiteCollections(true))
            {
                // Each SPSite in the returned array is disposed here, so the caller owns the site
                // collections that GetSiteCollections hands out.
                using (siteCol)
                {
                    // The root web is checked here and also comes up again in AllWebs. A matching
                    // root web can therefore add its URL twice, once as the site collection URL
                    // and once as the web URL.
                    if (siteCol.RootWeb.WebTemplate.Equals(webTemplate, StringComparison.InvariantCultureIgnoreCase))
                    {
                        webUrlList.Add(siteCol.Url);
                    }

                    foreach (SPWeb web in siteCol.AllWebs)
                    {
                        // Every SPWeb from AllWebs is disposed after its template check, so no web
                        // stays open during the loop.
                        using (web)
                        {
                            if (web.WebTemplate.Equals(webTemplate, StringComparison.InvariantCultureIgnoreCase))
                            {
                                webUrlList.Add(web.Url);
                            }
                        }
                    }
                }
            }

            return webUrlList.ToArray();
        }

        #endregion

		#region Farm level information

        /// <summary>
        /// Returns the current server configuration
        /// </summary>
        public SPServer GetCurrentServer()
        {
            // Check the server collection
            foreach (SPServer s in _spFarm.Servers)
            {
                // Compare to local server
                if (s.Name.Equals(Dns.GetHostName(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return s;
                }
            }

            // Returns null when no farm server name matches the DNS host name, case-insensitively.
            // Callers that dereference the result depend on a match.
            return null;
        }

        /// <summary>
        /// Determines if the current server has the Central Administration Web Application
        /// </summary>
        public bool CurrentServerHasCentralAdminWebApp()
        {
            // Get the current server configuration
            SPServer server = GetCurrentServer();

            // The WSS_Administration instance must be Online. Any other status, such as Disabled
            // or Provisioning, returns false.
            if (server.ServiceInstances.GetValue<SPWebServiceInstance>("WSS_Administration").Status == SPObjectStatus.Online)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the Central Administration Web Application URL
        /// </summary>
        public string GetCurrentServerCentralAdminUrl()
        {
            // Get the current server configuration
            SPWebServiceInstance serviceInstance = GetCurrentServer().ServiceInstances.GetValue<SPWebServiceInstance>("WSS_Administration");

            SPWebService webService = serviceInstance.Service as SPWebService;

            // Find the right web application
            foreach (SPWebApplication webApp in webService.WebApplications)
            {
                if (webApp.IsAdministrationWebApplication)
                {
                    // Only the first administration web application found is used, and its Default
                    // zone URL is returned.
                    return webApp.GetResponseUri(SPUrlZone.Default).ToString();
                }
            }

            return string.Empty;
        }

		/// <summary>
		/// Determines if the current server is running a standalone install of SPS
		/// </summary>
		[Obsolete("Method returned incorrect results and thus cannot be used.")]
		public bool IsCurrentServerFarm()
		{
			// check the collection of sites in Admin
			if (((Microsoft.SharePoint.Administration.SPWebApplication)(Microsoft.SharePoint.Administration.SPAdministrationWebApplication.Local)).Sites[0].HostName.Equals(System.Environment.MachineName, System.StringComparison.InvariantCulture))
			{
				return true;
			}
			return false;
		}

		[Obsolete("Method returned incorrect results and thus cannot be used.")]
		public static bool CurrentServerIsWFE()
		{
			// A new farm object is created and disposed here because the method is static.
			using (Farm farm = new Farm())
			{
				bool currentServerIsAppServer = farm.IsCurrentServerFarm();

				return !currentServerIsAppServer;
			}
		}

		public Microsoft.SharePoint.Administration.SPFeatureDefinition GetFeatureDefintion(Guid featureId)
		{
			return _spFarm.FeatureDefinitions[featureId];
		}

		[Obsolete]
        public void AddFeatureToAllSiteCollections(Guid featureId, SourceCode.SharePoint.Utilities.Logger logger)
		{
            bool originalSetting = SPSecurity.CatchAccessDeniedException;

            // With this switched off, an access-denied error reaches the catch blocks below as an
            // exception instead of being handled by SharePoint itself. The original value is put
            // back after the loop.
            SPSecurity.CatchAccessDeniedException = false;

			foreach (Microsoft.SharePoint.SPSite site in GetSiteCollections(false))
			{
                using (site)
                {
                    try
                    {
                        // The feature is only added when it is not already active, and force is
                        // passed as true.
                        if (site.Features[featureId] == null)
                        {
                            site.Features.Add(featureId, true);
                        }
                    }
                    catch (UnauthorizedAccessException uaex)
                    {
                        // Access-denied failures and all other failures are both logged, and the
                        // loop moves on to the next site collection.
                        logger.LogError(LogSourceTypes.Farm, "Unable to add the CALRELIO Settings feature to the following site collecton: " + site.Url + Environment.NewLine + Environment.NewLine + "Error details: " + uaex.Message);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(LogSourceTypes.Farm, "Unable to add the CALRELIO Settings feature to the following site collecton: " + site.Url + Environment.NewLine + Environment.NewLine + "Error details: " + ex.Message);
                    }
                }
			}

            SPSecurity.CatchAccessDeniedException = originalSetting;
		}

		[Obsolete]
		public Microsoft.SharePoint.Administration.SPFeatureDefinition[] GetK2ManagementFeatures()
		{
            System.Collections.Generic.List<Microsoft.SharePoint.Administration.SPFeatureDefinition> featureList = new System.Collections.Generic.List<Microsoft.SharePoint.Administration.SPFeatureDefinition>();

            System.Xml.XmlNode testNode = null;
            foreach (Microsoft.SharePoint.Administration.SPFeatureDefinition feature in _spFarm.FeatureDefinitions)
            {
                // Get the XML definition of the Feature.
                System.Xml.XmlNode node = feature.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture);

                // Get the property element node.
                testNode = XMLUtil.GetPropertyNode(node, "K2FeatureGroup");

                // Check that we have found the correct node
                if (testNode != null)
                {
                    // Check if the node is part of our solution by comparing the string value of the property
                    if (testNode.Attributes["Value"].InnerText == "K2ManagementFeatures")
                    {
                        featureList.Add(feature);
                    }
                }
            }

            return featureList.ToArray();
		}

		[Obsolete]
		public Microsoft.SharePoint.Administration.SPFeatureDefinition[] GetK2WorkflowIntegrationFeatures()
		{
            System.Collections.Generic.List<Microsoft.SharePoint.Administration.SPFeatureDefinition> featureList = new System.Collections.Generic.List<Microsoft.SharePoint.Administration.SPFeatureDefinition>();

            System.Xml.XmlNode testNode = null;
            System.Xml.XmlNode node = null;
            foreach (Microsoft.SharePoint.Administration.SPFeatureDefinition feature in _spFarm.FeatureDefinitions)
            {
                // Both nodes are reset on every pass so that a value from an earlier feature
                // cannot carry over after a failure.
                testNode = null;
                node = null;

                try
                {
                    // Get the XML definition of the Feature. This throws an exception for some and returns null for others.
                    node = feature.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture);
                    // Get the property element node.
                    testNode = XMLUtil.GetPropertyNode(node, "K2Feature");
                }
                catch { }
                // Check that we have found the correct node
                if (testNode != null)
                {
                    // Check if the node is part of our solution by comparing the string value of the property
                    if (testNode.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        featureList.Add(feature);
                    }
                }
            }

            return featureList.ToArray();
		}

        public void ApplyApplicationContent(bool includeAdministration)
        {

            // retrieve the collection of web applications
            foreach (SPWebApplication webApp in GetWebApplications(includeAdministration))
            {
                // This applies application content to the local server once per web application,
                // so a web service shared by several applications is applied several times.
                webApp.WebService.ApplyApplicationContentToLocalServer();
            }
        }

        public bool IsValidSiteCollection(string siteUrl)
        {
            // The context is initialised elevated for the given URL, so the check does not depend
            // on the caller's rights on that site.
            using (K2SPContext ctx = new K2SPContext())
            {
                ctx.InitializeElevatedContext(siteUrl);

                // Site collections built on these three templates are reported as not valid. Every
                // other template is valid.
                if (ctx.Site.RootWeb.WebTemplate.Equals("SPSPERS")
                    || ctx.Site.RootWeb.WebTemplate.Equals("SPSMSITEHOST")
                    || ctx.Site.RootWeb.WebTemplate.Equals("OSRV"))
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsClaimsBasedSite(string siteUrl)
        {
            return false;
        }

        /// <summary>
        /// Checks if the SP farm has only 1 server. Returns true if no WFEs and the app server is the 
        /// only server
        /// </summary>
        public bool IsSingleServerFarm()
        {
            // Check if there are any WFE servers. If there are none, we know there is only one 
            // server in the farm
            if (SPFarm.Local.Servers.Count == 1)
            {
                return true;
            }
            else
            {
                int validServerCount = 0;
                foreach (SPServer s in _spFarm.Servers)
                {
                    // Check the role is not invalid and there are server available to load SharePoint
                    if (s.Role == SPServerRole.Application || s.Role == SPServerRole.WebFrontEnd || s.Role == SPServerRole.SingleServer)
                    {
                        validServerCount++;
                    }
                }
                if (validServerCount == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public XElement GetSolutionDeploymentJobStatus(Guid solutionDeploymentJobId)
        {
            Microsoft.SharePoint.Administration.SPServerCollection serverList = Microsoft.SharePoint.Administration.SPFarm.Local.Servers;
            Dictionary<string, string> serverStatus = new Dictionary<string, string>(serverList.Count);

            // Define the XML output object for the status
            XElement jobResult = new XElement("spfarm", new XElement("servers"));

            try
            {
                // Add all servers to the status list
                foreach (SPServer server in serverList)
                {
                    // Every farm server starts as Unknown and keeps that status unless a running
                    // job with the given id is found on it.
                    serverStatus.Add(server.Name, "Unknown");
                }

                // Get timer service for running jobs
                foreach (SPService timerSvc in Microsoft.SharePoint.Administration.SPFarm.Local.Services)
                {
                    // This is an exact type comparison, so a service whose type only derives from
                    // SPTimerService is not inspected.
                    if (timerSvc.GetType().Equals(typeof(SPTimerService)))
                    {
                        // Get running jobs for Timer service
                        foreach (SPRunningJob runningJob in timerSvc.RunningJobs)
                        {
                            // Check that the job server is in the server list
                            if (serverStatus.ContainsKey(runningJob.ServerName))
                            {
                                // Check the job id
                                if (runningJob.JobDefinitionId.Equals(solutionDeploymentJobId))
                                {
                                    // Update the status for the job
                                    serverStatus[runningJob.ServerName] = runningJob.Status.ToString();
                                }
                            }
                        }
                    }
                }


                // Define the XML serverObject
                foreach (string server in serverStatus.Keys)
                {
                    // Server names are upper-cased in the output, for example "web01" becomes
                    // "WEB01", while the status keeps the job status text as is.
                    jobResult.Element("servers").Add(new XElement("server", new XAttribute("name", server.ToUpper()), new XAttribute("status", serverStatus[server])));
                }

                return jobResult;
            }
            finally
            {
                // cleanup
                serverList = null;
                serverStatus = null;
                jobResult = null;
            }
        }

		public void Dispose()
		{
			if (_spFarm != null)
			{
				// Disposing only drops the farm reference. The web service fields are left as they
				// are.
				_spFarm = null;
			}
		}

        public bool IsCurrentUserFarmAdministrator()
        {
            string currentUserName = WindowsIdentity.GetCurrent().Name;

            bool isFarmAdmin = SPFarm.Local.CurrentUserIsAdministrator();

            // The checks run from cheapest to most tolerant: the farm's own check first, then the
            // group members read through the object model, then the web service. A SQL error at
            // the second step falls through to the web service.
            if (!isFarmAdmin)
            {
                try
                {
                    isFarmAdmin = IsUserFarmAdministrator(currentUserName);
                }
                catch(System.Data.SqlClient.SqlException)
                {
                    isFarmAdmin = false;
                }
            }

            if (!isFarmAdmin)
            {
                return IsUserFarmAdministratorUsingWebSvc(currentUserName);
            }

            return isFarmAdmin;
        }

        public bool IsUserFarmAdministrator(string username)
        {
            try
            {  

				// The group is read from the root web of the first site collection of the Central
				// Administration web application.
				SPGroup PSPointFarmAdmin = ((Microsoft.SharePoint.Administration.SPWebApplication)(Microsoft.SharePoint.Administration.SPAdministrationWebApplication.Local)).Sites[0].RootWeb.SiteGroups["Farm Administrators"];

				foreach (SPUser user in PSPointFarmAdmin.Users)
				{
					// A domain group entry matches when the user belongs to that group. A plain
					// entry matches only on an exact login name, compared case-insensitively.
					if (user.IsDomainGroup)
					{
						bool retValue = false;

						// The directory lookup runs elevated, and the result is carried out of the
						// delegate through retValue.
						SPSecurity.RunWithElevatedPrivileges(delegate()
						{

							using (AccountManagement am = new AccountManagement())
							{
								// The group login comes first and the user name second.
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
						if (user.LoginName.Equals(username, StringComparison.InvariantCultureIgnoreCase))
						{
							// user is an administrator
							return true;
						}
					}
				}
            }
            catch (UnauthorizedAccessException)
            {
                // this scenario would occur when the current user has reader access and is therefore

                // not able to read the configuration databases [normal user accounts would not be able 

                // to have Reader access to the configuration databases as the permissions are intentionally 

                // not given. e.g. a normal account as its account is unknown in the configuration database]

                return IsUserFarmAdministratorUsingWebSvc(username);
            }
            catch (System.Data.SqlClient.SqlException)
            {
                // this scenario would occur when the current user is part of the local administrators but not

                // a farm administrator as they continue to have communication with the configuration database.

                // the WebSvcs SharePoint Web Sites/Users service can be used.

                return IsUserFarmAdministratorUsingWebSvc(username);
            }

            // user is not an administrator
            return false;
        }

        private bool IsUserFarmAdministratorUsingWebSvc(string userName)
        {
            try
            {
                string adminSiteUrl = ((Microsoft.SharePoint.Administration.SPWebApplication)(Microsoft.SharePoint.Administration.SPAdministrationWebApplication.Local)).Sites[0].Url;

                // build our credential cache
                CredentialCache credCache = Utils.GetDefaultCredentialCache(adminSiteUrl);

                XmlNode userNode = GetUsersFromWebService(adminSiteUrl, credCache);

                StringReader stringReader = new StringReader(userNode.InnerXml);
                XmlTextReader xmlReader = new XmlTextReader(stringReader);
                // With no resolver, the reader does not fetch external DTDs or entities referenced
                // by the returned XML.
                xmlReader.XmlResolver = null;
                List<string> domainGroups = new List<string>();

                while (xmlReader.Read())
                {
                    bool isDomainGroup = false;

                    if (xmlReader.HasAttributes)
                    {
                        if (xmlReader.MoveToAttribute("IsDomainGroup"))
                        {
                            // bool.Parse accepts only "True" or "False", in any case. Any other
                            // value throws, and the catch below turns that into false.
                            isDomainGroup = bool.Parse(xmlReader.Value);
                        }

                        if (xmlReader.MoveToAttribute("LoginName"))
                        {
                            // we have found that the user is one of the administrators
                            if (xmlReader.Value.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                                return true;

                            // The FarmAdmin group member can contain domain groups. In the case where we do not 
                            // find the user directly part of the farm admin group, we must check all the domain groups
                            // to validate of the user is a member of the domain group
                            if (isDomainGroup)
                            {
                                domainGroups.Add(xmlReader.Value);
                            }
                        }
                    }
                }

                bool isFarmAdminAsPartOfGroup = false;

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (AccountManagement am = new AccountManagement())
                    {
                        // Domain groups are checked in the order they appeared in the XML, and the
                        // search stops at the first group that contains the user.
                        foreach (string group in domainGroups)
                        {
                            if (am.IsUserPartOfGroup(group, userName))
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
                // An xception signifies that the current user does not have access to the required element.
                return false;
            }
        }

        /// <summary>
        /// Gets web service that provides a method to return the users in a SharePoint group.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="credCache"></param>
        /// <returns></returns>
        private System.Xml.XmlNode GetUsersFromWebService(string siteUrl, System.Net.CredentialCache credCache)
        {
            System.Xml.XmlNode userNode = null;

            try
            {
                // The UserGroup service is what returns the current users in a group
                userNode = GetUsersInGroupXmlFromWebSvc(siteUrl, "Farm Administrators", credCache);
            }
            catch (System.Net.WebException webEx)
            {
                // Only an HTTP 401 response is retried, and only once. A second 401 becomes
                // UnauthorizedAccessException, while other web errors leave userNode null.
                if (webEx.Response != null)
                {
                    // A WebException whose Response is not an HttpWebResponse makes this cast
                    // yield null.
                    if ((webEx.Response as System.Net.HttpWebResponse).StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        try
                        {
                            // Make 1 more attempt at the service
                            userNode = GetUsersInGroupXmlFromWebSvc(siteUrl, "Farm Administrators", credCache);
                        }
                        catch (System.Net.WebException webEx2)
                        {
                            if (webEx2.Response != null)
                            {
                                if ((webEx2.Response as System.Net.HttpWebResponse).StatusCode == System.Net.HttpStatusCode.Unauthorized)
                                {
                                    throw new UnauthorizedAccessException("The current user does not have the required permission to verify rights of the specified user.");
                                }
                            }
                        }
                    }
                }
            }

            return userNode;
        }

        /// <summary>
        /// Gets a list of users in the specified SharePoint group.
        /// </summary>
        private XmlNode GetUsersInGroupXmlFromWebSvc(string siteUrl, string groupName, CredentialCache credCache)
        {
            string userGroupUrl = siteUrl + "/_vti_bin/usergroup.asmx";
            Proxies.UserGroup userGroup = new SourceCode.SharePoint.Proxies.UserGroup();
            userGroup.Url = userGroupUrl;
            userGroup.Credentials = credCache;

            return userGroup.GetUserCollectionFromGroup(groupName);
        }

        public void AddUserToFarmAdministratorsGroup(string username)
        {
			SPSite webAppRootSite = ((Microsoft.SharePoint.Administration.SPWebApplication)(Microsoft.SharePoint.Administration.SPAdministrationWebApplication.Local)).Sites[0];
			// The site is reopened with the system token so that EnsureUser and AddUser run as the
			// system account rather than as the caller.
			using (SPSite site = new SPSite(webAppRootSite.ID, K2SPContext.GetSystemToken(webAppRootSite)))
			{
				using (SPWeb web = site.OpenWeb(webAppRootSite.RootWeb.ID))
				{
					SPGroup group = web.SiteGroups["Farm Administrators"];

					// EnsureUser adds the login to the web's users if it is not there yet, before
					// group membership is checked.
					SPUser newUser = web.EnsureUser(username);

					try
					{
						// GetByID throws when the user is not in the group, so the catch below
						// acts as the "not a member" branch.
						group.Users.GetByID(newUser.ID);
					}
					catch
					{
						// User is not a part of the specified group
						try
						{
							group.AddUser(newUser);
						}
						catch (Exception ex)
						{
							// The message names the current Windows identity and the requested
							// user, and the original exception is kept as the inner exception.
							string exMessage = String.Format(resources.FarmSecurity_AddUserToFarmAdminGroup_Error, WindowsIdentity.GetCurrent().Name, username);
							throw new Exception(exMessage, ex);
						}
					}
				}
			}
        }

		#endregion

		#region Solution management

		public bool SolutionExists(string solutionName)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionName];

			// The solutions indexer gives null for an unknown name or id, which is what these
			// checks rely on.
			if (solution == null) return false;
			else return true;
		}

		public bool SolutionExists(System.Guid solutionId)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionId];

			if (solution == null) return false;
			else return true;
		}

		public bool IsSolutionDeployed(string solutionName)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionName];

			return solution.Deployed;
		}

		public bool IsSolutionDeployed(System.Guid solutionId)
		{

			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionId];

			return solution.Deployed;
		}

		public bool IsSolutionReady(string solutionName, string action)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionName];

			return IsSolutionReady(solution, action);
		}

		public bool IsSolutionReady(System.Guid solutionId, string action)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionId];

			return IsSolutionReady(solution, action);
		}

		private bool IsSolutionReady(Microsoft.SharePoint.Administration.SPSolution solution, string action)
		{
			// Action names are matched exactly and case-sensitively. Anything other than "deploy",
			// "retract" or "delete" throws.
			switch (action)
			{
				// we are deploying the solution
				case "deploy":
					// check the DeploymentState
                    if (solution.DeploymentState == SPSolutionDeploymentState.NotDeployed)
					{
						return true;
					}
                    else
					{
						return false;
					}

				// we are retracting the solution
				case "retract":
					// check the DeploymentState
                    if (solution.DeploymentState == SPSolutionDeploymentState.NotDeployed)
					{
						return false;
					}
                    else
					{
						return true;
					}

				// we are deleting the solution
				case "delete":
                    // Deletion counts as ready only when the solution is not deployed anywhere.
                    if (solution.DeploymentState == SPSolutionDeploymentState.NotDeployed)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

				default:
					throw new System.Exception("Incorrect action specified.");
			}
		}

		public void InstallSolution(string solutionPath)
		{
			_spFarm.Solutions.Add(solutionPath);
		}

		public void DeploySolution(string solutionName, System.DateTime time, bool force)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionName];

			DeploySolution(solution.Id, time, force);
		}

		public void DeploySolution(System.Guid solutionId, System.DateTime time, bool force)
		{
			// GAC deployment is requested only when the package holds a global assembly.
			bool deployInGAC = false;
			bool webAppResource = false;

			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionId];

			// Check if solution contains global assembly to determine GAC deployment
			if (solution.ContainsGlobalAssembly)
			{
				deployInGAC = true;
			}

			// Check if solution contains webApplication resource to determine how to deploy
			if (solution.ContainsWebApplicationResource)
			{
				webAppResource = true;
			}

			// Determine if a web application resource is contained within the solution
			if (webAppResource)
			{
				// Web application resources are deployed to content web applications only, because
				// administration web applications are left out here.
				solution.Deploy(time, deployInGAC, GetWebApplications(false), force);
			}
            else
			{
				solution.Deploy(time, deployInGAC, force);
			}
		}

		public void RetractSolution(string solutionName, System.DateTime time)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionName];

			RetractSolution(solution.Id, time);
		}

		public void RetractSolution(System.Guid solutionId, System.DateTime time)
		{
			bool webAppResource = false;

			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionId];

			// A solution that is not deployed is left alone, with no retraction scheduled.
			if (solution.Deployed)
			{
				// Check if solution contains webApplication resource to determine how to retract
				if (solution.ContainsWebApplicationResource)
				{
					webAppResource = true;
				}

				// Determine if a web application resource is contained within the solution
				if (webAppResource)
				{
					// Retraction targets the web applications the solution is deployed to.
					solution.Retract(time, solution.DeployedWebApplications);
				}
                else
				{
					solution.Retract(time);
				}
			}
		}

		public void DeleteSolution(string solutionName, bool deleteDeployedSolution)
		{
			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionName];

			// An unknown solution name is silently ignored.
			if (solution != null)
			{
				DeleteSolution(solution.Id, deleteDeployedSolution);
			}
		}

		public void DeleteSolution(System.Guid solutionId, bool deleteDeployedSolution)
		{

			Microsoft.SharePoint.Administration.SPSolution solution = _spFarm.Solutions[solutionId];

			if (solution != null)
			{
                // If the solution has not been deployed, or if it has been deployed
                // but we want to remove regardless, delete the WSP
                if (!(solution.Deployed && (solution.Deployed && !deleteDeployedSolution)))
                {
                    solution.Delete();
                }
            }
        }

		#endregion
	}
}
