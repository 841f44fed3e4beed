/*
 * Exposes SOAP web methods that check, activate and deactivate SharePoint features at the scope
 * their definitions declare, write general settings, create a process portal subsite, apply
 * deployment configuration and report details about a site. Most methods call CheckPermission
 * first, so nothing is read or changed unless the caller is a farm administrator. They then open a
 * K2SPContext elevated to a given URL inside a using block, so the site and web it exposes are
 * released when the method returns. Feature methods look the definition up in the local farm's
 * FeatureDefinitions and branch on its Scope to choose the farm content service, web application,
 * site collection or web feature collection. Settings and deployment work is handed to
 * GeneralSettingsV2, ConfigManagement, K2FeatureManager and related helpers.
 */
using System;
using Microsoft.SharePoint;
using System.Configuration;
using System.Web;
using System.Xml;

using System.Data.SqlClient;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Data;
using System.ComponentModel;
using System.Web.Security;
using Microsoft.SharePoint.Security;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.Workflow;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Diagnostics;

using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;
using SourceCode.ServerManagement;

namespace SourceCode.SharePoint.Administration
{
	[WebService(Namespace = "SourceCode.SharePoint.Administration")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[ToolboxItem(false)]
	public class K2AdminService : WebService
	{

		/// <summary>
		/// Throws UnauthorizedAccessException unless the local farm reports the current user as a
		/// farm administrator; each guarded method calls it before touching any SharePoint object.
		/// </summary>
		private void CheckPermission()
		{
			if (!Microsoft.SharePoint.Administration.SPFarm.Local.CurrentUserIsAdministrator())
				throw new System.UnauthorizedAccessException("You do not have the required permission to execute this method");
		}

		/// <summary>
		/// Returns true when the feature sits in the activated-feature collection that matches its
		/// definition's scope: the farm content service, the web application hosting siteUrl, that
		/// site collection, or that web. A feature that is not activated gives null from the
		/// Features indexer, so the null test yields its state. A scope that is none of the four
		/// falls through to false.
		/// </summary>
		[WebMethod]
		public bool IsFeatureActive(Guid featureId, string siteUrl)
		{
			CheckPermission();
			//get the feature definition
			using (K2SPContext context = new K2SPContext())
			{
				// The elevated context must be initialized before its Site and Web are read,
				// because every scope branch below depends on them.
				context.InitializeElevatedContext(siteUrl);
				Microsoft.SharePoint.Administration.SPFeatureDefinition featureDefinition = Microsoft.SharePoint.Administration.SPFarm.Local.FeatureDefinitions[featureId];

				if (featureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Farm)
				{
					return Microsoft.SharePoint.Administration.SPWebService.ContentService.Features[featureId] != null;
				}
				if (featureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.WebApplication)
				{
					return context.Site.WebApplication.Features[featureId] != null;
				}
				if (featureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Site)
				{
					return context.Site.Features[featureId] != null;
				}

				if (featureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Web)
				{
					return context.Web.Features[featureId] != null;
				}
			}
			return false;
		}

		/// <summary>
		/// Takes no URL, so the target is the site the service request was addressed to, read from
		/// SPContext.Current. Web-application scope uses SPContext.Current.Site directly, while
		/// site and web scope use the elevated context. The true argument forces activation, and an
		/// unknown feature id does nothing.
		/// </summary>
		[WebMethod]
		public void ActivateFeature(Guid featureId)
		{
			//get the feature definition
			CheckPermission();
			Microsoft.SharePoint.Administration.SPFeatureDefinition FeatureDefinition = Microsoft.SharePoint.Administration.SPFarm.Local.FeatureDefinitions[featureId];

			if (FeatureDefinition != null)
			{
				using (K2SPContext context = new K2SPContext())
				{
					context.InitializeElevatedContext(SPContext.Current.Web.Url);
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Farm)
					{
						Microsoft.SharePoint.Administration.SPWebService.ContentService.Features.Add(featureId, true);
					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.WebApplication)
					{
                        SPContext.Current.Site.WebApplication.Features.Add(featureId, true);
					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Site)
					{
						context.Site.Features.Add(featureId, true);
					}
					//if the scope of the feature is web site, then check whether the FeatureDefinition exists in the web site Feature.
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Web)
					{
						context.Web.Features.Add(featureId, true);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors ActivateFeature, but each branch first looks the feature up in its scope's
		/// collection and removes it, with force, only when it is activated, so an inactive feature
		/// is skipped.
		/// </summary>
		[WebMethod]
		public void DeactivateFeature(Guid featureId)
		{
			CheckPermission();
			//get the feature definition
			Microsoft.SharePoint.Administration.SPFeatureDefinition FeatureDefinition = Microsoft.SharePoint.Administration.SPFarm.Local.FeatureDefinitions[featureId];

			if (FeatureDefinition != null)
			{
				using (K2SPContext context = new K2SPContext())
				{
					context.InitializeElevatedContext(SPContext.Current.Web.Url);
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Farm)
					{
						if (Microsoft.SharePoint.Administration.SPWebService.ContentService.Features[featureId] != null)
							Microsoft.SharePoint.Administration.SPWebService.ContentService.Features.Remove(featureId, true);						
					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.WebApplication)
					{
                        if (SPContext.Current.Site.WebApplication.Features[featureId] != null)
                        {
                            SPContext.Current.Site.WebApplication.Features.Remove(featureId, true);
                        }

					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Site)
					{
						if (context.Site.Features[featureId] != null)
							context.Site.Features.Remove(featureId, true);						
					}
					//if the scope of the feature is web site, then check whether the FeatureDefinition exists in the web site Feature.
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Web)
					{
						if (context.Web.Features[featureId] != null)
							context.Web.Features.Remove(featureId, true);						
					}
				}
			}
		}

		/// <summary>
		/// Returns the definition's XML, localized to the current thread's UI culture.
		/// </summary>
		[WebMethod]
		public XmlNode GetFeatureDetail(Guid featureId)
		{
			//get the feature definition
			Microsoft.SharePoint.Administration.SPFeatureDefinition FeatureDefinition = Microsoft.SharePoint.Administration.SPFarm.Local.FeatureDefinitions[featureId];

			return FeatureDefinition.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentUICulture);
		}

		/// <summary>
		/// Same scope switch as ActivateFeature, but aimed at destinationSiteUrl. For a web-scoped
		/// feature with applyToSubWebs set, after activating on the context web it also activates
		/// on every web in the site collection's AllWebs, root included, with force set.
		/// </summary>
		[WebMethod]
		public void ActivateFeatureToSite(string destinationSiteUrl, Guid featureId, bool applyToSubWebs)
		{
			CheckPermission();

			//get the feature definition
			Microsoft.SharePoint.Administration.SPFeatureDefinition FeatureDefinition = Microsoft.SharePoint.Administration.SPFarm.Local.FeatureDefinitions[featureId];

			if (FeatureDefinition != null)
			{

				using (K2SPContext context = new K2SPContext())
				{
					context.InitializeElevatedContext(destinationSiteUrl);
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Farm)
					{
						Microsoft.SharePoint.Administration.SPWebService.ContentService.Features.Add(featureId, true);
					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.WebApplication)
					{
						context.Site.WebApplication.Features.Add(featureId, true);
					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Site)
					{
						context.Site.Features.Add(featureId, true);
					}
					//if the scope of the feature is web site, then check whether the FeatureDefinition exists in the web site Feature.
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Web)
					{
						context.Web.Features.Add(featureId, true);
						if (applyToSubWebs)
						{
							foreach (SPWeb web in context.Web.Site.AllWebs)
							{
								web.Features.Add(featureId, true);
							}
						}
					}
				}

			}
		}

		/// <summary>
		/// Removes the feature, with force, from the collection its scope selects at
		/// destinationSiteUrl; unlike DeactivateFeature, no lookup comes before each Remove call.
		/// </summary>
		[WebMethod]
		public void DeactivateFeatureFromSite(string destinationSiteUrl, Guid featureId)
		{
			CheckPermission();
			//get the feature definition
			Microsoft.SharePoint.Administration.SPFeatureDefinition FeatureDefinition = Microsoft.SharePoint.Administration.SPFarm.Local.FeatureDefinitions[featureId];

			if (FeatureDefinition != null)
			{

				using (K2SPContext context = new K2SPContext())
				{
					context.InitializeElevatedContext(destinationSiteUrl);
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Farm)
					{
							Microsoft.SharePoint.Administration.SPWebService.ContentService.Features.Remove(featureId, true);
					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.WebApplication)
					{
							context.Site.WebApplication.Features.Remove(featureId, true);
					}
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Site)
					{
							context.Site.Features.Remove(featureId, true);
					}
					//if the scope of the feature is web site, then check whether the FeatureDefinition exists in the web site Feature.
					if (FeatureDefinition.Scope == Microsoft.SharePoint.SPFeatureScope.Web)
					{
							context.Web.Features.Remove(featureId, true);
					}
				}

			}
		}

		/// <summary>
		/// Hands the work to K2FeatureManager and returns its string result unchanged.
		/// </summary>
		[WebMethod]
		public string ActivateK2Features(string targetSiteUrl, bool addToSubSites)
		{
			CheckPermission();
			K2FeatureManager featureManager = new K2FeatureManager();

			return featureManager.ActivateK2Features(targetSiteUrl, addToSubSites);
		}

		[WebMethod]
		public string UpdateK2SPWorkflowIntegrationFeature()
		{
			CheckPermission();
			K2FeatureManager featureManager = new K2FeatureManager();

			return featureManager.UpdateK2SPWorkflowIntegrationFeature();
		}

		/// <summary>
		/// Reports the account that the application pool of the web application hosting
		/// destinationSiteUrl runs as.
		/// </summary>
		[WebMethod]
		public string GetApplicationPoolUsername(string destinationSiteUrl)
		{
			CheckPermission();
			using (K2SPContext context = new K2SPContext())
			{
				context.InitializeElevatedContext(destinationSiteUrl);
				return context.Site.WebApplication.ApplicationPool.Username;
			}

		}

		/// <summary>
		/// Updates the key only when overwrite is set and the key already exists; in every other
		/// case, including overwrite false on an existing key, AddSetting is called. Any failure
		/// comes back as a new plain Exception carrying only the original message, and the finally
		/// block always disposes the settings context.
		/// </summary>
		[WebMethod]
		public void CreateSetting(string group, string key, string value, bool overwrite)
		{
			CheckPermission();
			GeneralSettingsV2 config = new GeneralSettingsV2();
			try
			{
				if (overwrite && config.ItemExists(@group, key))
				{
					config.UpdateSetting(@group, key, value);
				}
				else
				{
					config.AddSetting(@group, key, value);
				}
			}
			catch (System.Exception Err)
			{
				throw new System.Exception(Err.Message);
			}
			finally
			{
				if (config != null)
				{
					config.Context.Dispose();
					config = null;
				}
			}
		}

		/// <summary>
		/// parameters is a semicolon-separated list of name=value pairs; for example "a=1;b=2"
		/// writes a as 1 and b as 2 under the group, each pair following the same update-or-add
		/// rule as CreateSetting. Text after a second '=' in a pair is dropped. A pair without '=',
		/// including the empty one a trailing ';' produces, makes GetValue(1) throw, and that
		/// surfaces as a plain Exception with its message.
		/// </summary>
		[WebMethod]
		public void CreateSettings(string group, string parameters, bool overwrite)
		{
			CheckPermission();
			GeneralSettingsV2 config = new GeneralSettingsV2();
			try
			{
				string[] settings = parameters.Split(';');
				foreach (string setting in settings)
				{
					string[] nameValues = setting.Split('=');
					if (overwrite && config.ItemExists(@group, nameValues.GetValue(0).ToString()))
						config.UpdateSetting(@group, nameValues.GetValue(0).ToString(), nameValues.GetValue(1).ToString());
					else
						config.AddSetting(@group, nameValues.GetValue(0).ToString(), nameValues.GetValue(1).ToString());
				}
			}
			catch (System.Exception Err)
			{
				throw new System.Exception(Err.Message);
			}
			finally
			{
				if (config != null)
				{
					config.Context.Dispose();
					config = null;
				}
			}
		}

		/// <summary>
		/// The plain password is wrapped in a K2SecureString before ConfigManagement configures the
		/// deployment account and application pool for the site.
		/// </summary>
		[WebMethod]
		public void CreateDeploymentApplicationPool(string siteUrl, string appPoolName, string userName, string password)
		{
			CheckPermission();
			SourceCode.SharePoint.Configuration.ConfigManagement config = new SourceCode.SharePoint.Configuration.ConfigManagement();
			config.ConfigureDeploymentAccountAccessForInstaller(siteUrl, appPoolName, userName,
				SourceCode.Web.Utilities.K2SecureString.FromString(password));
		}

		#region " Process Portal Management "

		/// <summary>
		/// Creates or refreshes a subsite of the root web built from the process portal template,
		/// then links it from the root web's navigation.
		/// </summary>
		[WebMethod]
		public void CreateProcessPortal(string siteUrl, string siteName, bool updateIfExist)
		{
			CheckPermission();
			using (K2SPContext sharePointContext = new K2SPContext())
			{
				sharePointContext.InitializeElevatedContext(siteUrl);

				SPWeb willBeEnumedWebToNav = null;

				// The current UI culture's LCID is used both for the template lookup and for
				// creating the web, so the two agree.
				uint lcid = (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

                bool notFoundNav;
				// Tries the names siteName, siteName1 up to siteName19. With updateIfExist set,
				// the first try always ends the loop, either reapplying the template to an
				// existing web or adding a new one. Without it, existing names are skipped; for
				// example, if Portal and Portal1 exist, Portal2 is created. If all twenty names
				// exist, no web is chosen and the navigation step below throws on the null web.
				for (int i = 0; i < 20; i++)
				{
					string designIteratebleWebName = siteName;
					if (i > 0)
						designIteratebleWebName = designIteratebleWebName + i.ToString();

					if (sharePointContext.Site.RootWeb.Webs[designIteratebleWebName].Exists & updateIfExist)
					{
						willBeEnumedWebToNav = sharePointContext.Site.RootWeb.Webs[designIteratebleWebName];

						SPWebTemplate template = null;
						try
						{
							// A lookup failure is rethrown with a deployment hint, keeping the
							// original as the inner exception.
							template = sharePointContext.Site.GetWebTemplates(lcid)["K2ProcessPortals"];
						}
						catch (System.Exception Err)
						{
							throw new System.Exception("K2 Process Portal web template could not be found. Please ensure that the K2 for SharePoint - Process Portals.wsp solution has been deployed", Err);
						}

						// apply template
						try
						{
							// Any exception from reapplying the template is swallowed, so the
							// existing web is still linked into navigation.
							willBeEnumedWebToNav.ApplyWebTemplate(template);
						}
						catch
						{
						}
						break;
					}
					else if (!(sharePointContext.Site.RootWeb.Webs[designIteratebleWebName].Exists) || updateIfExist)
					{
						// Url and title are both the candidate name, with an empty description, no
						// unique permissions and no conversion of an existing folder.
						willBeEnumedWebToNav =
							sharePointContext.Site.RootWeb.Webs.Add(designIteratebleWebName, designIteratebleWebName, "", lcid, "K2ProcessPortals", false, false);

						break;
					}
				}


				// checking
				notFoundNav = true;
				// Makes the portal web share its parent's top navigation.
				willBeEnumedWebToNav.Navigation.UseShared = true;
				if (!(sharePointContext.Site.RootWeb.WebTemplateId.Equals(20)) && !(sharePointContext.Site.RootWeb.WebTemplateId.Equals(53))) //don't add process portals url to top nav if web is my site host
				{
					// Matches existing tabs by title only, so a tab with the portal's title blocks
					// adding another.
					foreach (SPNavigationNode navNode in sharePointContext.Site.RootWeb.Navigation.TopNavigationBar)
					{
						if (navNode.Title == willBeEnumedWebToNav.Title)
							notFoundNav = false;
					}

					if (notFoundNav)
					{
						// The same node object is added to both the top navigation bar and the
						// quick launch.
						SPNavigationNode node = new SPNavigationNode(willBeEnumedWebToNav.Title, willBeEnumedWebToNav.ServerRelativeUrl);
						sharePointContext.Site.RootWeb.Navigation.TopNavigationBar.AddAsLast(node);
                        sharePointContext.Site.RootWeb.Navigation.QuickLaunch.AddAsLast(node);
					}
				}
			}
		}


		#endregion

		#region " Deploy Settings Management "

		/// <summary>
		/// Applies core settings first, then process designer settings, to the same site.
		/// </summary>
		[WebMethod]
		public void ApplySettingsToSite(string siteUrl)
		{
			CheckPermission();
			SourceCode.SharePoint.Configuration.ConfigManagement config = new SourceCode.SharePoint.Configuration.ConfigManagement();
			config.AddCoreSettingsToSite(siteUrl);
			config.AddProcDesignerSettings(siteUrl);
		}

		[WebMethod]
		public void ApplyCoreSettingsToSite(string siteUrl)
		{
			CheckPermission();
			SourceCode.SharePoint.Configuration.ConfigManagement config = new SourceCode.SharePoint.Configuration.ConfigManagement();
			config.AddCoreSettingsToSite(siteUrl);
		}

		[WebMethod]
		public void ApplyDesignerSettingsToSite(string siteUrl)
		{
			CheckPermission();
			SourceCode.SharePoint.Configuration.ConfigManagement config = new SourceCode.SharePoint.Configuration.ConfigManagement();
			config.AddProcDesignerSettings(siteUrl);
		}

		#endregion

		[WebMethod]
		/// <summary>
		/// Gets the connection string for the Content Db.
		/// Assumes that we only have one content database
		/// </summary>
		/// <param name="destinationSiteUrl">Site machine name</param>
		/// <returns>connection string</returns>
		public string GetSPContentDBConnectionString(string destinationSiteUrl)
		{
			CheckPermission();
			using (K2SPContext context = new K2SPContext())
			{
				context.InitializeElevatedContext(destinationSiteUrl);
				// Only the first content database of the web application hosting
				// destinationSiteUrl is read.
				return context.Site.WebApplication.ContentDatabases[0].DatabaseConnectionString;
			}
		}

		/// <summary>
		/// Reports whether destinationSiteUrl is a My Site host or personal site. It first compares
		/// the URL, given a trailing slash if it lacks one, with the profile manager's
		/// MySiteHostUrl, ignoring case. Any exception there is ignored, and the web's template
		/// name is then checked against the two personal and host templates, using the
		/// slash-terminated URL.
		/// </summary>
		[WebMethod]
		public bool IsMySite(string destinationSiteUrl)
		{
			/*changed to remove dependency on user having permission to web.manage*/
			//One possible reason, is that perhaps the admin user-interface only has reference to the site providing the service. For any site we wish to install workflows, the admin 
			//service may need to talk to this site to find out more information, hence having to specific the specific site URL you want to work with.

			try
			{
				Microsoft.Office.Server.UserProfiles.UserProfileManager profileManager = new Microsoft.Office.Server.UserProfiles.UserProfileManager(Microsoft.Office.Server.ServerContext.Current);
				if (!(destinationSiteUrl.EndsWith("/")))
				{
					destinationSiteUrl += "/";
				}
				if (destinationSiteUrl.ToLower().Equals(profileManager.MySiteHostUrl.ToLower(), System.StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			catch (System.Exception)
			{
				//Probably user profiles are not enabled
			}

			using (K2SPContext context = new K2SPContext())
			{
				context.InitializeElevatedContext(destinationSiteUrl);
				if (context.Web.WebTemplate.Equals("SPSPERS") || context.Web.WebTemplate.Equals("SPSMSITEHOST"))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the template name of the web at destinationWebUrl.
		/// </summary>
		[WebMethod]
		public string GetWebTemplate(string destinationWebUrl)
		{
			using (K2SPContext context = new K2SPContext())
			{
				context.InitializeElevatedContext(destinationWebUrl);
				return context.Web.WebTemplate;
			}
		}
 
		/// <summary>
		/// Uses the admin context rather than a URL and looks for a top navigation tab whose title
		/// matches exactly, with case counted.
		/// </summary>
		[WebMethod]
		public bool DoesK2ForSPTabExist()
		{
			using (K2SPContext context = new K2SPContext())
			{
				context.InitializeAdminContext();
				foreach (SPNavigationNode tab in context.Web.Navigation.TopNavigationBar)
				{
					if (tab.Title.Equals("K2 for SharePoint"))
						return true;
				}
			}
			return false;

		}

		/// <summary>
		/// Delegates the check to Security, which is disposed when the using block ends.
		/// </summary>
		[WebMethod]
		public bool IsUserSiteCollectionAdministratorOnSite(string destinationSiteUrl, string username)
		{
			using (Security security = new Security(destinationSiteUrl))
			{
				return security.UserIsSiteAdministrator(username);
			}
		}
		
		/// <summary>
		/// Loads the connection settings once the elevated context is set up, builds the workflow
		/// management connection string from their host server and port, and registers or updates
		/// the label provider with the URL, label name and the title of the web opened from the
		/// context's site.
		/// </summary>
		[WebMethod]
		public void AddOrUpdateLabelSecurityProvider(string destinationSiteUrl, string securityLabelName)
		{
			CheckPermission();
			ConnectionHelper connHelper = new ConnectionHelper();
			SourceCode.SharePoint.Settings.ConnectionSettings settings = new SourceCode.SharePoint.Settings.ConnectionSettings();
			using (K2SPContext spContext = new K2SPContext())
			{
				spContext.InitializeElevatedContext(destinationSiteUrl);
				settings.LoadCurrentSettings();
				GroupProviderManagement gpManage = new GroupProviderManagement(connHelper.GetWorkflowManagementConnectionString(settings.HostServer, settings.HostServerPort));
				gpManage.AddOrUpdateLabelSecurityProvider(destinationSiteUrl, securityLabelName, spContext.Site.OpenWeb().Title);
			}
		}

		/// <summary>
		/// Returns the title of the web at destinationSiteUrl, read through the elevated context.
		/// </summary>
		[WebMethod]
		public string GetSiteTitle(string destinationSiteUrl)
		{
			using (K2SPContext context = new K2SPContext())
			{
				context.InitializeElevatedContext(destinationSiteUrl);
				return context.Web.Title;
			}
		}

		/// <summary>
		/// Delegates to ConfigManagement to create or update the site's virtual folders and assign
		/// appPoolName to them.
		/// </summary>
		[WebMethod]
		public void CreateOrUpdateVirtualFoldersAndSetAppPool(string siteUrl, string appPoolName)
		{
			CheckPermission();
			SourceCode.SharePoint.Configuration.ConfigManagement config = new SourceCode.SharePoint.Configuration.ConfigManagement();
			config.CreateOrUpdateVirtualFoldersAndSetAppPool(siteUrl, appPoolName);
		}
	}
}
