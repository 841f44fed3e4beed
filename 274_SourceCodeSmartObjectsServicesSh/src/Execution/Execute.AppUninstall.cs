/*
 * Uninstalls the integration from the sub-sites of a site collection, sets feature and
 * service-type flags, records server URLs, and reports activation state per site. Both uninstall
 * methods read the general-settings table and pick sub-sites whose ActivationState is in a
 * whitelist, up to a thread cap. They process that batch in Parallel.ForEach under the process
 * identity, then re-read the settings to count the sites still pending or failed. Sites beyond the
 * cap are left for a later call, and only a zero pending count leads to deactivating the site
 * collection and cleaning up its collateral.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
  public partial class Execute
  {
    #region "public methods"

    /// <summary>
    /// Uninstalling site collection apps from SP and K2SQL databases
    /// </summary>
    /// <param name="Service">Instance object of the RuntimeGeneralService.Service</param>
    /// <returns>Datatable with the uninstallation results</returns>
    public DataTable UninstallSiteCollApps(ServiceInstance Service)
    {
      // The result is always a single row. k2_Int_Result is "Success", "Error" or left unset while
      // sites remain, and the two counts tell the caller how many sites are still pending and how
      // many failed.
      var resultTable = new DataTable("resultTable");
      DataRow resultRow;
      // The principal is saved before any impersonation so the finally block can put it back on
      // this thread, even when a worker or settings call throws.
      var currentIdentity = Thread.CurrentPrincipal;
      resultTable.Locale = CultureInfo.InvariantCulture;
      resultTable.Columns.Add("k2_Int_Result", typeof(string));
      resultTable.Columns.Add("Error", typeof(string));
      resultTable.Columns.Add("SitesToUninstallCount", typeof(int));
      resultTable.Columns.Add("SitesUninstallFailedCount", typeof(int));
      resultRow = resultTable.NewRow();

      // Read outside the try, so a null SiteCollURL value throws to the caller instead of being
      // reported in the result table.
      var siteCollUrl = ((object)Service.ServiceObjects[0].Properties["SiteCollURL"].Value).ToString();

      // Validate it is SP site
      try
      {
        // Used only as a probe. A failure whose innermost message contains "404" switches to the
        // path that never calls SharePoint. Any other exception is swallowed and the normal path
        // continues, where the thread-cap default calls GetSPSiteInfo again.
        ConfigHelper.GetSPSiteInfo(siteCollUrl);
      }
      catch (Exception e)
      {
        if (e.GetBaseException().Message.Contains("404"))
        {
          var sfRuntimeUrl = HttpUtility.UrlDecode(((object)Service.ServiceObjects[0].Properties["SmartForms_Runtime_URL"].Value).ToString().TrimEnd(new char[] { '/' }));
          var applicationSiteUrl = ((object)Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value).ToString();

          // Passes uninstallAll and skipPermsCheck as true, so every matched sub-site is cleared
          // regardless of its server URL, and the approve-items check below is never reached.
          return this.UninstallSiteCollAppsWithoutSP(siteCollUrl, sfRuntimeUrl, applicationSiteUrl, true, true);
        }
      }
      // Runs outside the try, so if this check throws the exception reaches the caller rather than
      // becoming an "Error" row.
      this.CheckUserHasApproveItemsPermissions(siteCollUrl);

      try
      {
        var gnlSettings = this.ListGeneralSettings();

        var uninstallingSites = new Dictionary<string, string>();
        var sfRuntimeURL = HttpUtility.UrlDecode(((object)Service.ServiceObjects[0].Properties["SmartForms_Runtime_URL"].Value).ToString().TrimEnd(new char[] { '/' }));
        var uninstallAll = false;

        var spAppUrl = string.Empty;
        string k2ServerUrl = string.Empty;
        var whereStatement = string.Empty;
        // Read key from config file to determine maximum number of threads if it is not defined we'll get 0 value and we'll consider it as 5 on premises or 15 online
        var maxParallelThreadsString = this.GetAppSetting("ActivationMaxParallelThreads", true);
        // TryParse leaves maxParallelThreads at 0 when the setting is missing or not numeric.
        int.TryParse(maxParallelThreadsString, out var maxParallelThreads);

        // Worked example: a missing setting gives 0, which becomes 5 for an on-premises site or 15
        // for an online one, while a setting of "8" stays 8. The cap limits both the batch size
        // and the degree of work sent to Parallel.ForEach.
        maxParallelThreads = maxParallelThreads.Equals(0) ? ConfigHelper.GetSPSiteInfo(siteCollUrl).IsOnPrem ? 5 : 15 : maxParallelThreads;

        gnlSettings.CaseSensitive = false;
        // A null UninstallAll value yields null through the null-conditional, TryParse fails, and
        // uninstallAll stays false.
        bool.TryParse(((object)Service.ServiceObjects[0].Properties["UninstallAll"].Value)?.ToString(), out uninstallAll);
        gnlSettings.CaseSensitive = false;
        // With uninstallAll the filter also accepts the server-mismatch state, so sites skipped
        // earlier because of a different server URL are picked up again.
        if (uninstallAll)
        {
          whereStatement = "And (Value = '" + Resources.label_SiteActivationActivated + "' OR Value = '" + Resources.label_SiteActivationToActivate + "' OR Value = '" + Resources.label_SiteActivationNotActivated + "' OR Value = '" + Resources.label_K2ServerMismatch + "' OR Value = '" + Resources.label_UninstallationStatusActive + "')";
        }
        else
        {
          whereStatement = "And (Value = '" + Resources.label_SiteActivationActivated + "' OR Value = '" + Resources.label_SiteActivationToActivate + "' OR Value = '" + Resources.label_SiteActivationNotActivated + "' OR Value = '" + Resources.label_UninstallationStatusActive + "')";
        }

        // Each matching row ties a sub-site (SiteURL) to this root site collection, and
        // DataTable.Select compares strings without regard to case because CaseSensitive was set
        // to false.
        foreach (var rRow in gnlSettings.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollUrl, false) + "'"))
        {
          
          var uninstallingSitesCount = uninstallingSites.Count;
          // Checked at the top of the outer loop because the break in the inner loop leaves only
          // that inner loop.
          if (uninstallingSitesCount.Equals(maxParallelThreads))
          {
            break;
          }

          var eRows = gnlSettings.Select("Type = 'ActivationState' And SiteURL = '" + FormatSiteUrl(rRow["SiteURL"].ToString(), true) + "' " + whereStatement);
          foreach (var eRow in eRows)
          {
            var siteURLInForm = FormatSiteUrl(eRow["SiteURL"].ToString(), false);
            // A sub-site is queued only if it has a SiteRelativeUrl row, and that row's value
            // becomes the dictionary value used to build the full URL.
            var rowsToProcess = gnlSettings.Select("Type = 'SiteRelativeUrl' AND SiteURL = '" + siteURLInForm + "'");
            if (rowsToProcess.Any())
            {
              // Dictionary.Add throws ArgumentException if the same formatted site URL is queued
              // twice; the outer catch then turns it into an "Error" result.
              uninstallingSites.Add(siteURLInForm, rowsToProcess.FirstOrDefault()["Value"].ToString());
              if (uninstallingSites.Count.Equals(maxParallelThreads))
              {
                break;
              }
            }
          }
        }

        if (uninstallingSites.Count > 0)
        {
          // Impersonate(IntPtr.Zero) reverts to the process identity until disposal. The thread
          // principal is set to match it for the batch, and the finally block restores the
          // caller's principal.
          using (WindowsIdentity.Impersonate(IntPtr.Zero))
          {
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Process the collection using a multi-threaded operation

            Parallel.ForEach(uninstallingSites.AsEnumerable(), (site, loopState) =>
            {
              var siteUri = new Uri(new Uri(site.Key), site.Value);
              // The trailing slash is trimmed and escapes are decoded (for example %20 becomes a
              // space), giving the site key used in every settings call below.
              var siteCollToProcess = HttpUtility.UrlDecode(siteUri.AbsoluteUri.TrimEnd(new char[] { '/' }));

              try
              {
                // spAppUrl and k2ServerUrl are locals captured by all iterations. After the loop
                // they hold whatever the last writing iteration stored, the deactivation step
                // reads them, and they stay empty if no site was queued.
                spAppUrl = ((object)Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value).ToString();
                var k24SpAppSettings = new K24SPAppSettings(spAppUrl, this, siteCollToProcess, K2SPVersion);
                k2ServerUrl = this.FormatK2ServerUrl(k24SpAppSettings.SmartFormsRuntimeURL);

                // Work proceeds when uninstalling everything, when the site records no runtime
                // URL, or when its runtime URL matches this request's URL ignoring case. Otherwise
                // the site is only marked as a server mismatch.
                if (uninstallAll || string.IsNullOrEmpty(k24SpAppSettings.SmartFormsRuntimeURL) || k24SpAppSettings.SmartFormsRuntimeURL.Equals(sfRuntimeURL, StringComparison.OrdinalIgnoreCase))
                {
                  try
                  {
                    var urlManager = new SiteUrlManager(siteCollToProcess);

                    // Marking the site as uninstalling first means it drops out of the whitelist
                    // filter during the recount after the loop.
                    this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_UninstallationStatusUninstalling, SettingSyncType.UPDATE);
                    this.ResetSiteURLs(urlManager.InstanceSiteUrl);
                    // If webhooks feature is not enabled
                    if (!_serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus("Webhooks"))
                    {
                      ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(urlManager.InstanceSiteUrl, ManagmentSmartObjectType.K2_Int_GeneralListSettings), "RemoveAllEventsForSite", new Dictionary<string, string> { { "K2_Int_SubSiteRelativeUrl", urlManager.SubSiteRelativeUrl } }, false);
                    }
                    else
                    {
                      foreach (DataRow row in this.GetSharePointIntegrationSettings(siteCollToProcess).Rows)
                      {
                        // An empty SubscriptionId means the stored id is unknown, so every
                        // subscription currently on the list is fetched and each one is removed.
                        if (string.IsNullOrEmpty(row["SubscriptionId"].ToString()))
                        {
                          // Empty SubscriptionId
                          var authToken = _dataService.GetAuthToken(urlManager.InstanceSiteUrl);
                          foreach (DataRow subscriptionRow in _dataService.GetListSubscriptions(siteCollToProcess, (Guid)row["ListId"], string.Empty, authToken).Rows)
                          {
                            _dataService.UnSubscribeListWebhooks(urlManager.InstanceSiteUrl, (Guid)row["ListId"], (Guid)subscriptionRow["SubscriptionId"], authToken);
                          }
                          continue;
                        }
                        // Single SubscriptionId
                        var authToken3 = _dataService.GetAuthToken(urlManager.InstanceSiteUrl);
                        // The (Guid) casts throw InvalidCastException if the columns do not hold
                        // Guids, and the inner catch then marks the site as failed.
                        _dataService.UnSubscribeListWebhooks(urlManager.InstanceSiteUrl, (Guid)row["ListId"], (Guid)row["SubscriptionId"], authToken3);

                      }
                    }

                    this.DeleteSharePointHiddenList(siteCollToProcess, "CALRELIO Settings");
                    this.RemoveK2App(urlManager.InstanceSiteUrl, urlManager.SubSiteRelativeUrl);
                    // Site settings are deleted last, so if an earlier step throws, the
                    // ActivationState row still exists for the catch to set to the failed state.
                    this.DeleteSiteSettings(siteCollToProcess, gnlSettings);
                  }
                  catch
                  {
                    // A failed site keeps its settings rows with the failed state and is counted
                    // in SitesUninstallFailedCount.
                    this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_SiteUninstallFailed, SettingSyncType.UPDATE);
                  }
                }
                else
                {
                  this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_K2ServerMismatch, SettingSyncType.UPDATE);
                }
              }
              catch
              {
                // Reached when building the app settings or server URL throws. The site is treated
                // as an orphan, and all five of its setting types are deleted. An exception thrown
                // here escapes Parallel.ForEach as an AggregateException and is reported as
                // "Error".
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "RootSiteUrl", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "SiteRelativeUrl", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "SmartFormsRuntimeFieldName", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "SmartFormsDesignerFieldName", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
              }
            }); // Parallel.ForEach
          }
        }

        var startedSitesCount = 0;
        var failedSitesCount = 0;

        // Re-read because the workers changed the stored settings and the earlier snapshot no
        // longer reflects them.
        gnlSettings = this.ListGeneralSettings();
        gnlSettings.CaseSensitive = false;
        foreach (var rRow in gnlSettings.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollUrl, false) + "'"))
        {
          var siteURLInForm = FormatSiteUrl(rRow["SiteURL"].ToString(), true);
          var eRows = gnlSettings.Select("Type = 'ActivationState' And SiteURL = '" + siteURLInForm + "' " + whereStatement);
          foreach (var eRow in eRows)
          {
            // Counts sites still in a whitelisted state after this batch, including any beyond the
            // cap that were never queued.
            startedSitesCount++;
          }
          var eRows2 = gnlSettings.Select("Type = 'ActivationState' And SiteURL = '" + siteURLInForm + "' And Value = '" + Resources.label_SiteUninstallFailed + "'");
          foreach (var eRow2 in eRows2)
          {
            // Failed sites are counted separately from the whitelist count.
            failedSitesCount++;
          }
        }

        // Only when no site remains is the site collection itself deactivated, using the app and
        // server URLs left by the loop. Otherwise k2_Int_Result stays unset and only the counts
        // are filled.
        if (startedSitesCount <= 0)
        {
          DeactivateSiteCollection(siteCollUrl, k2ServerUrl, uninstallAll, spAppUrl);
          this.CleanUpCollateral(siteCollUrl);
          resultRow["k2_Int_Result"] = "Success";
        }
        resultRow["SitesToUninstallCount"] = startedSitesCount;
        resultRow["SitesUninstallFailedCount"] = failedSitesCount;
      }
      catch (Exception ex)
      {
        resultRow["k2_Int_Result"] = "Error";
        // The counts are left unset on error, and only the top-level message is returned.
        resultRow["Error"] = ex.Message;
      }
      finally
      {
        if (currentIdentity != null)
        {
          // Restores the principal saved on entry. The early 404 return happens before it is
          // changed, so it needs no restore.
          Thread.CurrentPrincipal = currentIdentity;
          currentIdentity = null;
        }
      }

      resultTable.Rows.Add(resultRow);
      return resultTable;
    }

    /// <summary>
    /// Set feature state flag
    /// </summary>
    /// <param name="Service">Instance object of the RuntimeGeneralService.Service</param>
    public void SetServiceTypeIsFeature(ServiceInstance Service)
    {
      // Both property values are converted with ToString without a null check, so a missing
      // ServiceTypeGuid or IsFeature throws NullReferenceException.
      this.SetServiceTypeIsFeature(((object)Service.ServiceObjects[0].Properties["ServiceTypeGuid"].Value).ToString(), ((object)Service.ServiceObjects[0].Properties["IsFeature"].Value).ToString());
    }

    /// <summary>
    /// Set feature state flag
    /// </summary>
    /// <param name="serviceTypeGuid">Service type Guid</param>
    /// <param name="state">True or False</param>
    public void SetServiceTypeIsFeature(string serviceTypeGuid, string state)
    {
      // The stored procedure runs under the process identity. The host server's cached service
      // type is then replaced so the new flag is picked up without a restart.
      var sqlSettings = new DacSettings { ConnectionString = _sqlConnectionString };

      using (WindowsIdentity.Impersonate(IntPtr.Zero))
      {
        using (var dac = new Dac(sqlSettings))
        {
          dac.ExecuteNonQuery("[Integration].[UpdateServiceTypeIsFeature]",
            "IsFeature", state,
            "Guid", serviceTypeGuid);
        }
      }
      //replace ServiceType in STCache in HostServer
      var currentIdentity = Thread.CurrentPrincipal;
      try
      {
        using (WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
          //Create instance of the HostServer API
          var serviceManagementApi = new ServiceManagementServer();
          using (serviceManagementApi.CreateConnection())
          {
            serviceManagementApi.Connection.Open(this.ConnectionString);
            // Guid.Parse throws FormatException for a malformed GUID, and by then the stored
            // procedure has already run.
            serviceManagementApi.ReplaceServiceTypeToCache(Guid.Parse(serviceTypeGuid));
          }
        }
      }
      finally
      {
        if (currentIdentity != null)
        {
          // Restores the caller's principal, which was replaced inside the impersonation block.
          Thread.CurrentPrincipal = currentIdentity;
        }
      }
    }

    /// <summary>
    /// Enable/disable feature. (SPOnlineModernForms and Webhooks)
    /// </summary>
    /// <param name="Service">Instance object of the RuntimeGeneralService.Service</param>
    public void SetFeatureStatus(ServiceInstance Service)
    {
      // Both values are converted with ToString without a null check, so a null FeatureName or
      // IsActive throws here.
      this.SetFeatureStatus(((object)Service.ServiceObjects[0].Properties["FeatureName"].Value).ToString(), ((object)Service.ServiceObjects[0].Properties["IsActive"].Value).ToString());
    }

    /// <summary>
    /// Enable/disable feature. (SPOnlineModernForms and Webhooks)
    /// </summary>
    /// <param name="featureName">FeatureName</param>
    /// <param name="isActive">True or False</param>
    public void SetFeatureStatus(string featureName, string isActive)
    {
      // Only the two names shown are handled, compared ignoring case. Any other feature name
      // returns without touching the database.
      if (featureName.Equals("SPOnlineModernForms", StringComparison.InvariantCultureIgnoreCase) || featureName.Equals("Webhooks", StringComparison.InvariantCultureIgnoreCase))
      {
        var sqlSettings = new DacSettings { ConnectionString = _sqlConnectionString };

        using (WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          using (var dac = new Dac(sqlSettings))
          {
            if (featureName.Equals("Webhooks", StringComparison.InvariantCultureIgnoreCase))
            {
              // The feature is registered with its display name and description, and its status is
              // then set with the same IsActive value.
              dac.ExecuteNonQuery("[HostServer].[RegisterFeature]",
                "FeatureName", "Webhooks",
                "IsActive", isActive,
                "DisplayName", Resources.WebhooksFeatureDisplayName,
                "Description", Resources.WebhooksFeatureDescription);
              dac.ExecuteNonQuery("[HostServer].[SetFeatureStatus]",
                "FeatureName", "Webhooks",
                "IsActive", isActive);
            }

            if (featureName.Equals("SPOnlineModernForms", StringComparison.InvariantCultureIgnoreCase))
            {
              dac.ExecuteNonQuery("[HostServer].[RegisterFeature]",
                "FeatureName", "SPOnlineModernForms",
                "IsActive", isActive,
                "DisplayName", Resources.SPOnlineModernFormsFeatureDisplayName,
                "Description", Resources.SPOnlineModernFormsFeatureDescription);
              dac.ExecuteNonQuery("[HostServer].[SetFeatureStatus]",
                "FeatureName", "SPOnlineModernForms",
                "IsActive", isActive);
            }
          }
        }
      }
    }

    /// <summary>
    /// Uninstalling CALRELIO SQL collateral for a non SP supported site collection
    /// </summary>
    /// <param name="siteCollUrl">Site collection Url</param>
    /// <param name="sfRuntimeUrl">SmartForms runtime Url</param>
    /// <param name="applicationSiteUrl">CALRELIO application site Url</param>
    /// <param name="uninstallAll">If set to true then uninstall irrespective of server Url</param>
    /// <param name="skipPermsCheck">Optional parameter</param>
    /// <returns>Datatable with the uninstallation results</returns>
    public DataTable UninstallSiteCollAppsWithoutSP(string siteCollUrl, string sfRuntimeUrl, string applicationSiteUrl, bool uninstallAll, bool skipPermsCheck = false)
    {
      // Same single-row result as the SharePoint path. This variant only updates and deletes
      // stored settings and never calls SharePoint to remove apps or subscriptions.
      var resultTable = new DataTable("resultTable");
      DataRow resultRow;
      var currentIdentity = Thread.CurrentPrincipal;
      resultTable.Locale = CultureInfo.InvariantCulture;
      resultTable.Columns.Add("k2_Int_Result", typeof(string));
      resultTable.Columns.Add("Error", typeof(string));
      resultTable.Columns.Add("SitesToUninstallCount", typeof(int));
      resultTable.Columns.Add("SitesUninstallFailedCount", typeof(int));
      resultRow = resultTable.NewRow();

      try
      {
        var gnlSettings = this.ListGeneralSettings();

        var whereStatement = string.Empty;
        var uninstallingSites = new Dictionary<string, string>();

        // Read key from config file to determine maximum number of threads if it is not defined we'll get 0 value and we'll consider it as 5 which is the default parallelism
        var maxParallelThreadsString = this.GetAppSetting("ActivationMaxParallelThreads", true);
        int.TryParse(maxParallelThreadsString, out var maxParallelThreads);
        // Unlike the SharePoint path, any value of zero or less, including a missing or
        // non-numeric setting, becomes 5, because no site lookup is available to choose between
        // on-premises and online.
        if (maxParallelThreads <= 0)
        {
          maxParallelThreads = 5;
        }

        gnlSettings.CaseSensitive = false;
        // The same whitelist as the SharePoint path: the server-mismatch state is included only
        // when uninstalling everything.
        if (uninstallAll)
        {
          whereStatement = "And (Value = '" + Resources.label_SiteActivationActivated + "' OR Value = '" + Resources.label_SiteActivationToActivate + "' OR Value = '" + Resources.label_SiteActivationNotActivated + "' OR Value = '" + Resources.label_K2ServerMismatch + "' OR Value = '" + Resources.label_UninstallationStatusActive + "')";
        }
        else
        {
          whereStatement = "And (Value = '" + Resources.label_SiteActivationActivated + "' OR Value = '" + Resources.label_SiteActivationToActivate + "' OR Value = '" + Resources.label_SiteActivationNotActivated + "' OR Value = '" + Resources.label_UninstallationStatusActive + "')";
        }

        // Selects the batch the same way as the SharePoint path, stopping once the dictionary
        // reaches the cap.
        foreach (var rRow in gnlSettings.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollUrl, false) + "'"))
        {
          var uninstallingSitesCount = uninstallingSites.Count;
          if (uninstallingSitesCount.Equals(maxParallelThreads))
          {
            break;
          }

          var eRows = gnlSettings.Select("Type = 'ActivationState' And SiteURL = '" + FormatSiteUrl(rRow["SiteURL"].ToString(), true) + "' " + whereStatement);
          foreach (var eRow in eRows)
          {
            var siteURLInForm = FormatSiteUrl(eRow["SiteURL"].ToString(), false);
            var rowsToProcess = gnlSettings.Select("Type = 'SiteRelativeUrl' AND SiteURL = '" + siteURLInForm + "'");
            if (rowsToProcess.Any())
            {
              // A duplicate formatted site URL makes Dictionary.Add throw, which the outer catch
              // reports as "Error".
              uninstallingSites.Add(siteURLInForm, rowsToProcess.FirstOrDefault()["Value"].ToString());
              if (uninstallingSites.Count.Equals(maxParallelThreads))
              {
                break;
              }
            }
          }
        }

        if (uninstallingSites.Count > 0)
        {
          using (WindowsIdentity.Impersonate(IntPtr.Zero))
          {
            // Runs the batch under the process identity, with the thread principal set to match
            // until the finally block restores it.
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            // Process the collection using a multi-threaded operation
            Parallel.ForEach(uninstallingSites.AsEnumerable(), (site, loopState) =>
            {
              // Builds the full sub-site URL from the queued base and relative value, then trims
              // and decodes it as the SharePoint path does.
              var siteUri = new Uri(new Uri(site.Key), site.Value);
              var siteCollToProcess = HttpUtility.UrlDecode(siteUri.AbsoluteUri.TrimEnd(new char[] { '/' }));

              try
              {
                // With no site to query for its runtime URL, uninstallAll alone decides. When it
                // is false, every queued site is simply marked as a server mismatch.
                if (uninstallAll)
                {
                  try
                  {
                    // urlManager is only constructed here. If its constructor throws, the inner
                    // catch marks the site as failed.
                    var urlManager = new SiteUrlManager(siteCollToProcess);

                    this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_UninstallationStatusUninstalling, SettingSyncType.UPDATE);
                    // skipPermsCheck is passed through, and the 404 fallback sets it to true.
                    this.DeleteSiteSettings(siteCollToProcess, gnlSettings, skipPermsCheck);
                  }
                  catch
                  {
                    this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_SiteUninstallFailed, SettingSyncType.UPDATE);
                  }
                }
                else
                {
                  this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_K2ServerMismatch, SettingSyncType.UPDATE);
                }
              }
              catch
              {
                // The orphan cleanup deletes the same five setting types as the SharePoint path.
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "RootSiteUrl", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "SiteRelativeUrl", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "ActivationState", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "SmartFormsRuntimeFieldName", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
                this.ManageGeneralSettings(siteCollToProcess, string.Empty, "SmartFormsDesignerFieldName", Resources.label_RemoveOrphanSiteReference, SettingSyncType.DELETE);
              }
            }); // Parallel.ForEach
          }
        }

        var startedSitesCount = 0;
        var failedSitesCount = 0;

        // Re-read so the recount sees the states and deletions written by the workers.
        gnlSettings = this.ListGeneralSettings();
        gnlSettings.CaseSensitive = false;


        // Counts the sub-sites still in whitelisted states and those marked failed, per root-site
        // row.
        foreach (var rRow in gnlSettings.Select("Type = 'RootSiteUrl' AND Value = '" + FormatSiteUrl(siteCollUrl, false) + "'"))
        {
          var siteURLInForm = FormatSiteUrl(rRow["SiteURL"].ToString(), true);
          var eRows = gnlSettings.Select("Type = 'ActivationState' And SiteURL = '" + siteURLInForm + "' " + whereStatement);
          foreach (var eRow in eRows)
          {
            startedSitesCount++;
          }
          var eRows2 = gnlSettings.Select("Type = 'ActivationState' And SiteURL = '" + siteURLInForm + "' And Value = '" + Resources.label_SiteUninstallFailed + "'");
          foreach (var eRow2 in eRows2)
          {
            failedSitesCount++;
          }
        }

        if (startedSitesCount <= 0)
        {
          // sfRuntimeUrl is used only here, when no sub-site remains and the site collection is
          // deactivated.
          DeactivateSiteCollectionWithoutSP(siteCollUrl, applicationSiteUrl, sfRuntimeUrl);
          this.CleanUpCollateral(siteCollUrl);
          resultRow["k2_Int_Result"] = "Success";
        }
        resultRow["SitesToUninstallCount"] = startedSitesCount;
        resultRow["SitesUninstallFailedCount"] = failedSitesCount;
      }
      catch (Exception ex)
      {
        resultRow["k2_Int_Result"] = "Error";
        resultRow["Error"] = ex.Message;
      }
      finally
      {
        if (currentIdentity != null)
        {
          Thread.CurrentPrincipal = currentIdentity;
          currentIdentity = null;
        }
      }

      resultTable.Rows.Add(resultRow);
      return resultTable;
    }

    /// <summary>
    /// Manage CALRELIO Server URL
    /// </summary>
    /// <param name="Service">Instance object of the RuntimeGeneralService.Service</param>
    public DataTable ManageK2ServerURL(ServiceInstance Service)
    {
      var resultTable = new DataTable("resultTable");
      DataRow resultRow;
      var currentIdentity = Thread.CurrentPrincipal;
      resultTable.Locale = CultureInfo.InvariantCulture;
      resultTable.Columns.Add("k2_Int_Result", typeof(string));
      resultRow = resultTable.NewRow();

      try
      {
        // The management SmartObject call runs under the process identity. DefaultServer may be
        // null and is sent as an empty string, but the other three properties throw if null.
        using (WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
          this.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(((object)Service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"].Value).ToString(), ManagmentSmartObjectType.K2_Int_SetProperties), "CreateOrUpdateK2ServerTrackingSetting", new Dictionary<string, string> { { "K2URL", ((object)Service.ServiceObjects[0].Properties["K2ServerUrl"].Value).ToString() }, { "IsDefault", Service.ServiceObjects[0].Properties["DefaultServer"].Value == null ? string.Empty : ((object)Service.ServiceObjects[0].Properties["DefaultServer"].Value).ToString() }, { "SmartForms_Runtime_URL", ((object)Service.ServiceObjects[0].Properties["SmartForms_Runtime_URL"].Value).ToString() } }, true);
        }

        resultRow["k2_Int_Result"] = "Success";
      }
      catch (Exception ex)
      {
        // On failure the exception message itself is returned in k2_Int_Result instead of in an
        // Error column.
        resultRow["k2_Int_Result"] = ex.Message;
      }
      finally
      {
        if (currentIdentity != null)
        {
          Thread.CurrentPrincipal = currentIdentity;
          currentIdentity = null;
        }
      }

      resultTable.Rows.Add(resultRow);
      return resultTable;
    }

    /// <summary>
    /// Get list of CALRELIO Servers configured
    /// </summary>
    /// <param name="Service">Instance object of the RuntimeGeneralService.Service</param>
    public DataTable GetK2ServerList(ServiceInstance Service)
    {
      // At least one of K2_Int_SiteUrl or k2_Int_K2_App_Cat_Site_URL must be non-empty, or the
      // call throws.
      var k2UrlToCheck = ((object)Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value)?.ToString();
      if (string.IsNullOrEmpty(k2UrlToCheck))
      {
        if (string.IsNullOrEmpty(((object)Service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"].Value)?.ToString()))
        {
          throw new Exception(Resources.error_SetAtLeastOneInputProp);
        }
      }

      // Read without the null-conditional, so a null k2_Int_K2_App_Site_URL throws
      // NullReferenceException even when the other inputs are set.
      var siteCollUrl = ((object)Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value).ToString();
      return this.GetK2Servers(siteCollUrl, ((object)Service.ServiceObjects[0].Properties["k2_Int_K2_App_Cat_Site_URL"].Value)?.ToString(), k2UrlToCheck);
    }

    /// <summary>
    /// Get site activation status
    /// </summary>
    /// <param name="Service">Instance object of the RuntimeGeneralService.Service</param>
    public DataTable GetSiteActivationStatus(ServiceInstance Service)
    {
      var siteCollUrl = ((object)Service.ServiceObjects[0].Properties["SiteCollURL"].Value).ToString();
      // For each sub-site registered under this root, the first ActivationState value is reported.
      // Sub-sites with no ActivationState row are left out, and an empty table is returned when
      // none match.
      var gnlSettingsRows = this.ListGeneralSettings();
      var results = new DataTable("resultTable");
      results.Locale = CultureInfo.InvariantCulture;
      results.Columns.Add("SiteURL", typeof(string));
      results.Columns.Add("SiteActivationStatus", typeof(string));

      // Makes the string comparisons in the Select filters below ignore case.
      gnlSettingsRows.CaseSensitive = false;
      foreach (var grRow in gnlSettingsRows.Select("Type = 'RootSiteUrl' AND Value = '" + this.FormatSiteUrl(siteCollUrl, false) + "'"))
      {
        var seRows = gnlSettingsRows.Select("Type = 'ActivationState' AND SiteURL = '" + this.FormatSiteUrl(grRow["SiteURL"].ToString(), false) + "'");
        if (seRows.Length != 0)
        {
          var newRow = results.NewRow();
          newRow["SiteURL"] = grRow["SiteURL"];
          newRow["SiteActivationStatus"] = seRows.FirstOrDefault()["Value"];
          results.Rows.Add(newRow);
        }
      }

      return results;
    }

    #endregion
  } // Execute
} // SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
