/*
 * Tracks activation and uninstallation state for each site in a site collection, held as general
 * settings rows with SiteURL, Key, Type and Value columns, and returns the answers as DataTables.
 * Most methods read their inputs from the first service object, load the settings with
 * ListGeneralSettings, and link each site to its collection through 'RootSiteUrl' rows and to its
 * state through 'ActivationState' rows. Writes go back through ManageGeneralSettings with UPDATE
 * or DELETE. None of these methods calls ListGeneralSettings again after writing, so later selects
 * in the same call run against the table loaded at the start. Other methods resolve the server and
 * runtime URL for a site, repair management SmartObjects for a tenant's activated collections in
 * parallel, remove settings and security providers for collections that no longer resolve, read a
 * site's server-relative URL over REST, and report a feature status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
	public partial class Execute
	{
		/// <summary>
		/// Get uninstallation status for residual sites.
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>DataTable of site uninstallation status for residual sites.</returns>
		public DataTable GetSiteUninstallationStatus(ServiceInstance Service)
		{
			// Calling ToString on Value throws NullReferenceException when the SiteCollURL
			// property has no value.
			string siteCollURL = Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString();
			
			DataTable variableSettingsTable = this.ListGeneralSettings();
			DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
			resultTable.Columns.Add("SiteURL", typeof(string));
			resultTable.Columns.Add("SiteUninstallationStatus", typeof(string));

			// With case sensitivity off, the string comparisons inside Select ignore case, so
			// stored URLs that differ from the input only in letter case still match.
			variableSettingsTable.CaseSensitive = false;
			
			// Each 'RootSiteUrl' row whose Value is this collection's formatted URL holds, in its
			// SiteURL column, one site recorded under the collection. The loop visits every such
			// site.
			foreach (DataRow rootSiteRow in variableSettingsTable.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollURL) + "'"))
			{
				// A site with no 'ActivationState' row is left out of the result entirely.
				DataRow[] rows = variableSettingsTable.Select("Type = 'ActivationState' AND SiteURL = '" + FormatSiteUrl(rootSiteRow["SiteURL"].ToString()) + "'");

				if (rows.Length > 0)
				{
					// If a site has more than one state row, only the first one selected is used.
					string activationStatus = rows.FirstOrDefault()["Value"].ToString();

					DataRow resultRow = resultTable.NewRow();
					resultRow["SiteURL"] = rootSiteRow["SiteURL"];
					// The four activation-phase labels all map to the active uninstallation label,
					// so the site reads as still installed. Any other stored value passes through
					// unchanged. For example, a stored Activating becomes the active label, while
					// the uninstall-failed label is returned as it is.
					resultRow["SiteUninstallationStatus"] = activationStatus.Equals(Resources.label_SiteActivationActivated) || activationStatus.Equals(Resources.label_SiteActivationToActivate) || activationStatus.Equals(Resources.label_SiteActivationActivating) || activationStatus.Equals(Resources.label_SiteActivationNotActivated) ? Resources.label_UninstallationStatusActive : activationStatus;
					resultTable.Rows.Add(resultRow);
				}
			}

			return resultTable;
		}

		/// <summary>
		/// The number of sites to activate for the tenant
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		public DataTable GetSiteCountForActivation(ServiceInstance Service)
		{
			string siteCollURL = Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString();
			DataTable sitesToActivate = this.ListGeneralSettings();
			DataTable resultTable = new DataTable("resultTable");
			DataRow resultRow;
			// The residual check below looks up FormatSiteUrl output as a key, so a match depends
			// on this dictionary's keys having that same form.
			Dictionary<string, string> siteList = GetRecursiveSiteList(siteCollURL, string.Empty);

			sitesToActivate.CaseSensitive = false;

			//Remove residual SPSites
			foreach (DataRow rootSiteRow in sitesToActivate.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollURL) + "'"))
			{
				string actualRootSiteCollectionUrl = FormatSiteUrl(rootSiteRow["SiteURL"].ToString());

				// A site recorded under this collection but missing from the live list is
				// residual, and every settings row it has is deleted.
				if (!siteList.ContainsKey(actualRootSiteCollectionUrl))
				{					
					// rootSiteRow.Table is the same sitesToActivate table. The select matches on
					// SiteURL alone, so rows of every type for that site are removed.
					foreach (DataRow residualSite in rootSiteRow.Table.Select("SiteURL = '" + actualRootSiteCollectionUrl + "'"))
					{
						// All four column values are passed, so each delete targets that exact
						// row.
						this.ManageGeneralSettings(residualSite["SiteURL"].ToString(), residualSite["Key"].ToString(), residualSite["Type"].ToString(), residualSite["Value"].ToString(), SettingSyncType.DELETE);
					}
				}
			}
			
			resultTable.Locale = CultureInfo.InvariantCulture;
			resultTable.Columns.Add("k2_Int_Result", typeof(string));
			resultRow = resultTable.NewRow();
			// The value is the size of the live site list, not only the sites still waiting for
			// activation. The column is typed string, so the number is stored as text.
			resultRow["k2_Int_Result"] = siteList.Count;
			resultTable.Rows.Add(resultRow);

			return resultTable;
		}
		
		/// <summary>
		/// The number of sites to uninstall for the tenant
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		public DataTable GetSiteCountForUninstallation(ServiceInstance Service)
		{
			string siteCollURL = Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString();
			DataTable sitesToActivate = this.ListGeneralSettings();
			DataTable resultTable = new DataTable("resultTable");
			DataRow resultRow;
			int uninstallingSiteCount = 0;

			resultTable.Locale = CultureInfo.InvariantCulture;
			resultTable.Columns.Add("k2_Int_Result", typeof(string));
			resultRow = resultTable.NewRow();

			sitesToActivate.CaseSensitive = false;
			// The count covers sites under the collection that have any 'ActivationState' row,
			// whatever its value. For example, three member sites of which two have a state row
			// gives 2.
			foreach (DataRow rootSiteRow in sitesToActivate.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollURL) + "'"))
			{
				if (sitesToActivate.Select("Type = 'ActivationState' AND SiteURL = '" + FormatSiteUrl(rootSiteRow["SiteURL"].ToString()) + "'").Length > 0)
				{
					uninstallingSiteCount++;
				}
			}

			resultRow["k2_Int_Result"] = uninstallingSiteCount;
			resultTable.Rows.Add(resultRow);

			return resultTable;
		}

		/// <summary>
		/// Reset the SiteColl activation state
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		public DataTable ResetSiteCollActivationState(ServiceInstance Service)
		{
			// When a value is present, bool.Parse accepts only "true" or "false" in any letter
			// case. Any other text throws FormatException before any setting is touched.
			bool resetAlltoToActivate = ((Service.ServiceObjects[0].Properties["ResetAlltoToActivate"].Value != null) && bool.Parse(Service.ServiceObjects[0].Properties["ResetAlltoToActivate"].Value.ToString()));  // optional set default to false

			DataTable generalSettings = this.ListGeneralSettings();
			DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
			resultTable.Columns.Add("k2_Int_Result", typeof(string));
			DataRow resultRow = resultTable.NewRow();

			string siteCollURL = Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString();

			generalSettings.CaseSensitive = false;
			foreach (DataRow rootSiteRow in generalSettings.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollURL) + "'"))
			{
				DataRow[] rows = null;

				// With the flag set, every state row of the site is reset to ToActivate, including
				// rows that are already Activated.
				if (resetAlltoToActivate)
				{
					rows = generalSettings.Select("Type = 'ActivationState' AND SiteURL = '" + FormatSiteUrl(rootSiteRow["SiteURL"].ToString()) + "'");
				}
				else
				{
					// Without the flag, only the NotActivated, Activating, server-mismatch and
					// uninstall-failed states are reset. Rows in ToActivate or Activated stay as
					// they are.
					rows = generalSettings.Select("Type = 'ActivationState' AND SiteURL = '" + FormatSiteUrl(rootSiteRow["SiteURL"].ToString()) + "' AND (Value = '" + Resources.label_SiteActivationNotActivated + "' OR Value = '" + Resources.label_SiteActivationActivating + "' OR Value = '" + Resources.label_K2ServerMismatch + "' OR Value = '" + Resources.label_SiteUninstallFailed + "')");
				}

				foreach (DataRow row in rows)
                {
					// The key is passed empty, and the row is addressed by site URL and type.
					ManageGeneralSettings(row["SiteURL"].ToString(), string.Empty, row["Type"].ToString(), Resources.label_SiteActivationToActivate, SettingSyncType.UPDATE);	
				}	
			}

			// Success is reported even when no rows matched and nothing was written.
			resultRow["k2_Int_Result"] = "Success";
			resultTable.Rows.Add(resultRow);

			return resultTable;
		}
		
		/// <summary>
		/// Reset the SiteColl uninstall state
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		public DataTable ResetSiteCollUninstallState(ServiceInstance Service)
		{
			DataTable generalSettings = this.ListGeneralSettings();
			DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
			resultTable.Columns.Add("k2_Int_Result", typeof(string));
			DataRow resultRow = resultTable.NewRow();

			string siteCollURL = Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString();

			generalSettings.CaseSensitive = false;
			foreach (DataRow rootSiteRow in generalSettings.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollURL) + "'"))
			{
				// Only the Uninstalling, server-mismatch and uninstall-failed states are moved
				// back to the active label. The activation-phase states are left untouched.
				foreach (DataRow row in generalSettings.Select("Type = 'ActivationState' AND SiteURL = '" + FormatSiteUrl(rootSiteRow["SiteURL"].ToString()) + "' AND (Value = '" + Resources.label_UninstallationStatusUninstalling + "' OR Value = '" + Resources.label_K2ServerMismatch + "' OR Value = '" + Resources.label_SiteUninstallFailed + "')"))
				{
					ManageGeneralSettings(row["SiteURL"].ToString(), string.Empty, row["Type"].ToString(), Resources.label_UninstallationStatusActive, SettingSyncType.UPDATE);
				}
			}
			resultRow["k2_Int_Result"] = "Success";
			resultTable.Rows.Add(resultRow);

			return resultTable;
		}

		/// <summary>
		/// Check whether k2 servers are registered on the e5 app site
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		public DataTable GetK2ServerCount(ServiceInstance Service)
		{
			DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { "k2_Int_Result", typeof(string) } } };
			DataRow resultRow = resultTable.NewRow();
			string k2_Int_K2_App_Site_URL = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(); //URL of the e5 app site
			string k2_Int_K2_App_Cat_Site_URL = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"].Value.ToString(); //URL of the e5 app cat site

			// The result is the number of server rows registered for the app site and its catalog
			// site, so 0 means none are registered.
			resultRow["k2_Int_Result"] = GetK2Servers(k2_Int_K2_App_Site_URL, k2_Int_K2_App_Cat_Site_URL, "").Rows.Count;

			resultTable.Rows.Add(resultRow);

			return resultTable;
		}

        /// <summary>
        /// Get K2Server mapped to the input site
        /// </summary>
        /// <param name="Service">CALRELIO Service</param>
        /// <returns>Output record as DataTable</returns>
		public DataTable GetK2ServerUrlForSite(ServiceInstance Service)
		{
			DataTable resultTable = new DataTable("resultTable");
			// The caller's principal is saved here and restored in the finally block.
			IPrincipal currentPrincipal = Thread.CurrentPrincipal;

			try
			{
				resultTable.Locale = CultureInfo.InvariantCulture;
				resultTable.Columns.Add("K2ServerUrl", typeof(string));
				resultTable.Columns.Add("SmartForms_Runtime_URL", typeof(string));

				// Impersonating IntPtr.Zero reverts the thread to the process identity for this
				// block. Disposing the context at the end of the block restores the previous
				// Windows identity.
				using (WindowsIdentity.Impersonate(IntPtr.Zero))
				{
					// Thread.CurrentPrincipal is set to match the process identity, so role checks
					// made inside the block see that identity.
					Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

					string k2AppSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
					string siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
					// The catalog site path is looked up with the URL-decoded app site URL. An
					// empty path means the app has not been set up, so the method stops with an
					// error.
					string k2AppCatSitePath = GetGeneralSetting(HttpUtility.UrlDecode(k2AppSiteUrl), string.Empty, "AppCatSiteUrl").Value;
					
					if (string.IsNullOrEmpty(k2AppCatSitePath))
					{
						throw new Exception(Resources.error_UpdateApp);
					}

					string smartFormsRuntimeUrl = string.Empty;

					// The site's own app settings are tried first. An exception whose inner
					// exception is SmartObjectNotFoundException or KeyNotFoundException leaves the
					// URL empty, and any other exception propagates.
					try
					{
						smartFormsRuntimeUrl = new K24SPAppSettings(k2AppSiteUrl, this, siteUrl, K2SPVersion, false, false).SmartFormsRuntimeURL;
					}
					catch (Exception ex) when (ex.InnerException is SmartObjectNotFoundException || ex.InnerException is KeyNotFoundException)
					{
						// No app settings for the site; fall back to the root site.
					}

					if (string.IsNullOrEmpty(smartFormsRuntimeUrl))
					{
						// The second attempt uses the settings of the site's root site, with the
						// same filtered catch.
						string rootSiteUrl = GetRootSiteUrl(siteUrl);

						try
						{
							smartFormsRuntimeUrl = new K24SPAppSettings(k2AppSiteUrl, this, rootSiteUrl, K2SPVersion, false, false).SmartFormsRuntimeURL;
						}
						catch (Exception ex) when (ex.InnerException is SmartObjectNotFoundException || ex.InnerException is KeyNotFoundException)
						{
							// No app settings for the root site; fall back to the registered servers.
						}
					}

					// The last fallback uses the registered servers. Exactly one server supplies
					// both URLs. More than one produces a row of empty strings, leaving the choice
					// to the caller. None raises the not-found error.
					if (string.IsNullOrEmpty(smartFormsRuntimeUrl))
					{
						DataTable resultData = GetK2Servers(k2AppSiteUrl, k2AppCatSitePath, "");

						if (resultData.Rows.Count > 0)
						{
							if (resultData.Rows.Count > 1)
							{
								DataRow newRow = resultTable.NewRow();
								newRow["K2ServerUrl"] = string.Empty;
								newRow["SmartForms_Runtime_URL"] = string.Empty;
								resultTable.Rows.Add(newRow);
							}
							else
							{
								DataRow newRow = resultTable.NewRow();
								newRow["K2ServerUrl"] = resultData.Rows[0]["K2ServerUrl"];
								newRow["SmartForms_Runtime_URL"] = resultData.Rows[0]["SmartForms_Runtime_URL"];
								resultTable.Rows.Add(newRow);
							}
						}
						else
						{
							throw new Exception(Resources.error_K2ServerNotFound);
						}
					}
					else
					{
						// When a runtime URL is known, the tracking settings are filtered to rows
						// whose runtime URL equals it exactly.
						SourceCode.SmartObjects.Client.Filters.Equals runtimeUrlFilter = new SourceCode.SmartObjects.Client.Filters.Equals(new PropertyExpression("SmartForms_Runtime_URL", PropertyType.Text), new ValueExpression(smartFormsRuntimeUrl, PropertyType.Text));
						DataTable trackingSettings = _execute.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(k2AppCatSitePath, ManagmentSmartObjectType.K2ServerSettings), "GetK2ServerTrackingSettings", null, true, runtimeUrlFilter);
						DataRow newRow = resultTable.NewRow();

						if (trackingSettings.Rows.Count == 1)
						{
							newRow["K2ServerUrl"] = trackingSettings.Rows[0]["CALRELIO URL"];
							newRow["SmartForms_Runtime_URL"] = trackingSettings.Rows[0]["SmartForms Runtime URL"];
						}
						else
						{
							newRow["K2ServerUrl"] = smartFormsRuntimeUrl.ToLower().Replace("/runtime", string.Empty);
							newRow["SmartForms_Runtime_URL"] = smartFormsRuntimeUrl;
						}

						resultTable.Rows.Add(newRow);
					}

					return resultTable;
				}
			}
			finally
			{
				// This runs after the impersonation context has been disposed, and on success and
				// failure alike.
				if (currentPrincipal != null)
				{
					Thread.CurrentPrincipal = currentPrincipal;
					currentPrincipal = null;
				}
			}
		}

		/// <summary>
		/// Ensure the activation settings of the sites in the site collection.
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		public DataTable EnsureSiteCollectionInfo(ServiceInstance Service)
		{
			string siteCollURL = Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString();
			// The live site list is fetched before the settings, and it drives both the residual
			// cleanup and the per-site loop.
			var siteList = GetRecursiveSiteList(siteCollURL, string.Empty);
			DataTable sitesToActivate = null;
			int toActivateSiteCount = 0;
			int activatingSiteCount = 0;
			int notActivatedSiteCount = 0;
			int activatedSiteCount = 0;
			DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };

			resultTable.Columns.Add("SitesToActivateCount", typeof(int));
			resultTable.Columns.Add("SitesActivatingCount", typeof(int));
			resultTable.Columns.Add("SitesNotActivatedCount", typeof(int));
			resultTable.Columns.Add("SitesActivatedCount", typeof(int));
			resultTable.Columns.Add("SitesCount", typeof(int));

			DataRow resultRow = resultTable.NewRow();

			_sharePointSettings = null;
			sitesToActivate = this.ListGeneralSettings();

			sitesToActivate.CaseSensitive = false;

			//Remove residual SPSites
			foreach (DataRow rootSiteRow in sitesToActivate.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollURL) + "'"))
			{
				string actualRootSiteCollectionUrl = FormatSiteUrl(rootSiteRow["SiteURL"].ToString());

				if (!siteList.ContainsKey(actualRootSiteCollectionUrl))
				{					
					foreach (DataRow residualSite in sitesToActivate.Select("SiteURL = '" + actualRootSiteCollectionUrl + "'"))
					{
						this.ManageGeneralSettings(residualSite["SiteURL"].ToString(), residualSite["Key"].ToString(), residualSite["Type"].ToString(), residualSite["Value"].ToString(), SettingSyncType.DELETE);
					}
				}
			}					

			// Every live site ends up with RootSiteUrl, SiteRelativeUrl and ActivationState
			// settings, and is tallied by its state.
			foreach (var site in siteList)
			{
				// Ensure URLS
                string actualSiteUrl = FormatSiteUrl(site.Key);

				DataRow[] stateRow = sitesToActivate.Select("Type = 'ActivationState' AND SiteURL = '" + actualSiteUrl + "'");

				if (stateRow.Any())
				{
					string siteActivationStatus = stateRow.FirstOrDefault()["Value"].ToString();

					// Ensure site url			
					if (!sitesToActivate.Select("Type = 'RootSiteUrl' AND SiteURL = '" + actualSiteUrl + "'").Any())
					{
						// A missing row is written with the raw dictionary key and the collection
						// URL as given, not in formatted form.
						this.ManageGeneralSettings(site.Key, string.Empty, "RootSiteUrl", siteCollURL, SettingSyncType.UPDATE);
					}

					// Ensure relative site url
					if (!sitesToActivate.Select("Type = 'SiteRelativeUrl' AND SiteURL = '" + actualSiteUrl + "'").Any())
					{
						this.ManageGeneralSettings(site.Key, string.Empty, "SiteRelativeUrl", site.Value, SettingSyncType.UPDATE);
					}

					// Comparisons ignore case. A state that matches none of the four labels, such
					// as Uninstalling, is counted in no bucket, so five sites with one
					// Uninstalling give four-state counts summing to 4 while SitesCount is 5.
					if (siteActivationStatus.Equals(Resources.label_SiteActivationToActivate, StringComparison.OrdinalIgnoreCase))
					{
						toActivateSiteCount += 1;
					}
					else if (siteActivationStatus.Equals(Resources.label_SiteActivationActivating, StringComparison.OrdinalIgnoreCase))
					{
						activatingSiteCount += 1;
					}
					else if (siteActivationStatus.Equals(Resources.label_SiteActivationNotActivated, StringComparison.OrdinalIgnoreCase))
					{
						notActivatedSiteCount += 1;
					}
					else if (siteActivationStatus.Equals(Resources.label_SiteActivationActivated, StringComparison.OrdinalIgnoreCase))
					{
						activatedSiteCount += 1;
					}
				}
				else
				{
					// A site with no state is new. All three settings are written, and the site
					// counts as ToActivate.
					this.ManageGeneralSettings(site.Key, string.Empty, "RootSiteUrl", siteCollURL, SettingSyncType.UPDATE);
					this.ManageGeneralSettings(site.Key, string.Empty, "SiteRelativeUrl", site.Value, SettingSyncType.UPDATE);
					this.ManageGeneralSettings(site.Key, string.Empty, "ActivationState", Resources.label_SiteActivationToActivate, SettingSyncType.UPDATE);
					toActivateSiteCount += 1;
				}
			}

			resultRow["SitesToActivateCount"] = toActivateSiteCount;
			resultRow["SitesActivatingCount"] = activatingSiteCount;
			resultRow["SitesNotActivatedCount"] = notActivatedSiteCount;
			resultRow["SitesActivatedCount"] = activatedSiteCount;
			resultRow["SitesCount"] = siteList.Count;
			resultTable.Rows.Add(resultRow);

			return resultTable;
		}
		
		/// <summary>
		/// Handles a tenant's app settings site. It repairs the management SmartObjects of every
		/// root collection that has activated sites and belongs to the tenant's realm, removes
		/// settings and security providers for collections that no longer resolve, and returns how
		/// many matched collections were not updated, or -1.
		/// </summary>
		internal DataTable UpdateTenantManagementSmartObjects(ServiceInstance Service)
		{
			string k2AppSiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Settings_Site_URL"].Value.ToString();
			// Catalog settings rows whose value is this app site URL tie the tenant to its
			// catalog. With none, the method skips all work and returns -1.
			DataRowCollection k2appCatSitePaths = this.ListGeneralSettings(k2appCatSitePath: string.Empty, key: "AppCatSiteUrl", value: k2AppSiteUrl).Rows;
			DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
			resultTable.Columns.Add("SitesNotUpdatedCount", typeof(int));
			DataRow resultRow = resultTable.NewRow();

			if (k2appCatSitePaths.Count > 0)
			{
				SPSiteInfo appSiteInfo = ConfigHelper.GetSPSiteInfo(k2AppSiteUrl);
				DataTable generalSettings = this.ListGeneralSettings();
				// Both parallel loops run at most 15 iterations at once on premises and at most 5
				// otherwise.
				int threadCount = appSiteInfo.IsOnPrem ? 15 : 5;
				List<string> rootSitesList = new List<string>();
				ConcurrentDictionary<string, SPSiteInfo> sitesToUpdate = new ConcurrentDictionary<string, SPSiteInfo>();
				int sitesUpdatedCount = 0;
				ConcurrentBag<string> siteCollToDelete = new ConcurrentBag<string>();
				Guid realm = Guid.Empty;
				
				// When the first matching row's SiteURL parses as a GUID, that GUID is the realm,
				// in lower-case hyphenated form. Otherwise the app site's own realm is used.
				string tenantRealmID = Guid.TryParse(k2appCatSitePaths[0]["SiteURL"].ToString(), out realm) ? realm.ToString() : appSiteInfo.RealmGuid;

				generalSettings.CaseSensitive = false;

				// Builds a distinct list of the root collections of all Activated sites before any
				// parallel work. Sites without a 'RootSiteUrl' row yield null here and are
				// skipped.
				foreach (DataRow residualSite in generalSettings.Select("Type = 'ActivationState' AND Value = '" + Resources.label_SiteActivationActivated + "'"))
				{
					string rootSiteUrl = generalSettings.Select("Type = 'RootSiteUrl' AND SiteURL = '" + FormatSiteUrl(residualSite["SiteURL"].ToString()) + "'").FirstOrDefault()?["Value"].ToString();

					if (!string.IsNullOrEmpty(rootSiteUrl) && !rootSitesList.Contains(rootSiteUrl))
					{
						rootSitesList.Add(rootSiteUrl);
					}
				}

				// The first pass resolves each collection and keeps those whose realm matches,
				// ignoring case. A WebException with message RESPONSENULL or NOTFOUND, or an inner
				// message REALMNULL, queues the collection for deletion. Any other exception is
				// rethrown, and Parallel.ForEach reports it as an AggregateException.
				Parallel.ForEach(
					rootSitesList.AsEnumerable(),
					new ParallelOptions() { MaxDegreeOfParallelism = threadCount },
					rootSiteUrl =>
					{
						try
						{
							SPSiteInfo siteInfo = ConfigHelper.GetSPSiteInfo(rootSiteUrl);

							if (siteInfo.RealmGuid.Equals(tenantRealmID, StringComparison.InvariantCultureIgnoreCase))
							{
								sitesToUpdate.TryAdd(rootSiteUrl, siteInfo);
							}
						}
						catch (WebException exWeb)
						{
							if (exWeb.Message.Equals("RESPONSENULL") || exWeb.Message.Equals("NOTFOUND"))
							{
								siteCollToDelete.Add(rootSiteUrl);
							}
							else
							{
								throw;
							}
						}
						catch (Exception ex)
						{
							if ((ex.InnerException != null) && ex.InnerException.Message.Equals("REALMNULL"))
							{
								siteCollToDelete.Add(rootSiteUrl);
							}
							else
							{
								throw;
							}
						}
					});

				// The second pass builds the OAuth resource name from the realm, using the
				// on-premises or online form, and ensures the service instance for each kept
				// collection.
				Parallel.ForEach(
				sitesToUpdate.AsEnumerable(),
				new ParallelOptions() { MaxDegreeOfParallelism = threadCount },
				siteToUpdate =>
				{
					string oauthResourceName = string.Empty;
					
					if (siteToUpdate.Value.IsOnPrem)
					{
						oauthResourceName = ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(siteToUpdate.Value.RealmGuid);
					}
					else
					{
						oauthResourceName = ConfigHelper.GenerateMSOAppOnlyResourceName(siteToUpdate.Value.RealmGuid);
					}

					string k2_Int_K2_App_Site_URL = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
					this.EnsureSharePointServiceInstance(k2_Int_K2_App_Site_URL, siteToUpdate.Key, siteToUpdate.Key, (!siteToUpdate.Value.IsOnPrem), oauthResourceName, this.GetResourceAudience(siteToUpdate.Key), string.Empty, true, true, true, siteToUpdate.Value.RealmGuid);

					// Repair SharePoint Management SmartObjects.
					if (this.ValidateSmOVersionForUpdate(generalSettings.Select("Type = 'SiteCollManagementSmOVersion' AND SiteURL = '" + FormatSiteUrl(siteToUpdate.Key) + "'").FirstOrDefault()?["Value"].ToString()))
					{
						// The stored version is read from the table loaded at the start. The
						// repair runs before the new version is written, so a throw in the repair
						// leaves the stored version unchanged.
						this.ManageSharePointManagementSmartObjects(siteToUpdate.Key);
						this.ManageGeneralSettings(siteToUpdate.Key, string.Empty, "SiteCollManagementSmOVersion", ManagementSmOVersion.ToString(), SettingSyncType.UPDATE);
					}

					// Iterations run concurrently, so the counter is incremented atomically.
					Interlocked.Increment(ref sitesUpdatedCount);
				});
				// Deletion waits until both parallel loops have finished, and then runs
				// sequentially on one connection.
				if (siteCollToDelete.Any())
				{
					SecurityManagementAPI helper = new SecurityManagementAPI();
					using (helper.CreateConnection())
					{
						helper.Connection.Open(_hostServerConnectionString);
						// The connection is opened to the host server and impersonates the current
						// session when pass-through is in use.
						helper.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

						List<string> securityProvidersForSP = helper.GetLabelGroupProviders("SP");
						foreach (string s in siteCollToDelete)
						{
							//Remove site settings
							foreach (DataRow rootSiteRow in generalSettings.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(s) + "'"))
							{
								// Every settings row of each site recorded under the unreachable
								// collection is deleted, whatever its type.
								foreach (DataRow row in generalSettings.Select("SiteURL = '" + FormatSiteUrl(rootSiteRow["SiteURL"].ToString(), true) + "'"))
								{
									this.ManageGeneralSettings(row["SiteURL"].ToString(), row["Key"].ToString(), row["Type"].ToString(), row["Value"].ToString(), SettingSyncType.DELETE);
								}
							}
							//Remove Security Provider

							foreach (var grpProvider in securityProvidersForSP)
							{
								var grpProviderData = helper.GetGroupProviderInit("SP", grpProvider);
								// Provider init data is searched for the collection URL without
								// regard to case. The break means at most one provider is removed
								// per collection.
								if (grpProviderData.ToLower().Contains(s.ToLower()))
								{
									helper.RemoveLabelSecurityProvider("SP", grpProvider);
									break;
								}
							}
						}
						helper = null;
					}
				}
				// Not-updated count is the sites matched to this tenant, minus the sites that
				// finished updating. Example: 10 matched and 9 updated gives 1. Sites queued for
				// deletion never enter sitesToUpdate, so they are not subtracted. The count is
				// meaningful only when both parallel loops have run to completion.
				resultRow["SitesNotUpdatedCount"] = sitesToUpdate.Count - sitesUpdatedCount;
			}
			else
			{
				// -1 marks the case with no catalog rows, which is distinct from 0 sites not
				// updated.
				resultRow["SitesNotUpdatedCount"] = -1;
			}

			resultTable.Rows.Add(resultRow);			

			return resultTable;
		}

		/// <summary>
		/// Get the relative url for sharepoint site.
		/// </summary>
		/// <param name="Service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		internal DataTable GetSiteRelativeUrlForSite(ServiceInstance Service)
		{
			DataTable resultTable = new DataTable("resultTable");
			DataRow newRow = null;

			try
			{
				string siteCollURL = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString().ToLower();
				string siteRelativeURL;

				// The server-relative URL comes from a REST call on the lower-cased site URL. The
				// reply is read as XML, and the text of its first node is taken.
				using (XmlReader xr = GetRestResult(siteCollURL, "_api/web/ServerRelativeUrl").CreateXmlReader())
				{
					XDocument xd = XDocument.Load(xr);
					siteRelativeURL = (xd.FirstNode as XElement).Value;
				}

				resultTable.Locale = CultureInfo.InvariantCulture;
				resultTable.Columns.Add("k2_Int_Site_Relative_Url", typeof(string));

				newRow = resultTable.NewRow();
				newRow["k2_Int_Site_Relative_Url"] = siteRelativeURL;
				resultTable.Rows.Add(newRow);

				return resultTable;
			}
			catch (ArgumentException ae)
			{
				// Only an ArgumentException whose message begins with "resourceID" becomes the
				// registration error. Any other is rethrown unchanged.
				if (ae.Message.StartsWith("resourceID", StringComparison.InvariantCultureIgnoreCase))
				{
					throw new Exception(Resources.error_RunRegistrationWiz);
				}

				throw;
			}
			catch (System.Net.WebException webEx)
			{
				// An UNAUTHORIZED status description means the registration must be run again.
				// Every other web failure, including one with no response, is reported as an
				// invalid site URL.
				HttpWebResponse response = webEx.Response as HttpWebResponse;

				if (response != null && response.StatusDescription.Equals(@"UNAUTHORIZED", StringComparison.OrdinalIgnoreCase))
				{
					throw new Exception(Resources.error_RunRegistrationWiz);
				}

				throw new Exception(Resources.error_InvalidSiteURL);
			}
			finally
			{
				// The returned table has already been evaluated before this runs, so clearing the
				// locals does not affect what the caller receives.
				resultTable = null;
				newRow = null;
			}
		}

		/// <summary>
		/// Get the status of a feature defined under Service Dictionary for sharepoint service.
		/// </summary>
		/// <param name="service">CALRELIO Service</param>
		/// <returns>Output record as DataTable</returns>
		public DataTable GetFeatureStatus(ServiceInstance service)
		{
			string featureName = service.ServiceObjects[0].Properties["FeatureName"].Value.ToString();
			DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { "k2_Int_Result", typeof(string) } } };
			DataRow resultRow = resultTable.NewRow();

			// The feature status from the configuration manager context is returned as its string
			// form.
			resultRow["k2_Int_Result"] = _serviceAssembly._serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus(featureName).ToString();
			resultTable.Rows.Add(resultRow);

			return resultTable;
		}
	}
}
