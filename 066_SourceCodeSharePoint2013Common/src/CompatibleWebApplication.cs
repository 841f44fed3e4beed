/*
 * Holds one SharePoint web application that has an app catalog, with the catalog site URL, the
 * installed app's version state and whether the catalog could be read.
 */
using System;

namespace SourceCode.SharePoint2013.Common
{
	public class CompatibleWebApplication
	{
		public string WebApplicationUrl { get; set; }
		public string WebApplicationName { get; set; }
		public string AppCatalogSiteUrl { get; set; }	
		public InstallState K2AppInstallState { get; set; }
		public Boolean HasAppCatalogAccess { get; private set; } 

		public CompatibleWebApplication(string webApplicationUrl, string webApplicationName, string appCatalogSiteUrl, InstallState appInstalled, Boolean hasAppCatalogAccess)
		{
			WebApplicationUrl = webApplicationUrl;
			WebApplicationName = webApplicationName;
			AppCatalogSiteUrl = appCatalogSiteUrl;
			K2AppInstallState = appInstalled;
			HasAppCatalogAccess = hasAppCatalogAccess;
		}

		/// <summary>
		/// True only for NotInstalled or OlderInstalled; SameInstalled and NewerInstalled both mean
		/// the catalog is left as it is.
		/// </summary>
		public bool ShouldInstall()
		{
			return K2AppInstallState == InstallState.NotInstalled || K2AppInstallState == InstallState.OlderInstalled;
		}

	}
}
