/*
 * Activates the integration app on a SharePoint site collection and its subsites, and collects the
 * sites from which it must be uninstalled. ActivateSiteCollection resolves site info under the
 * process identity, stores root and relative URLs as general settings, ensures a service instance,
 * and builds site-collection app settings either from an existing record or by copying from the
 * site or app catalog settings. It then either removes registrations (management-only mode) or
 * picks a bounded batch of pending subsites from the general settings and activates them in
 * parallel, writing an ActivationState setting for each. The result is a one-row DataTable with
 * service instance details, a result string and, on the activation path, the count of sites still
 * waiting. IsAppDeployedToSiteColl and GetAppUninstallSiteInfo are separate helpers that query
 * SharePoint directly or through management SmartObject methods.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.Xml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
  public partial class Execute
  {
    /// <summary>
    /// Returns a one-row table whose k2_Int_Result is "Success" on normal completion, or
    /// "ServerUnauthorizedAccessException" when the web part upload or a ribbon action reports that
    /// result. Other failures before the subsite loop propagate as exceptions. A failure while
    /// activating a single subsite is only logged, and that subsite is marked with the
    /// not-activated label. Callers that want to finish a large collection call this repeatedly
    /// until SitesToActivateCount reaches zero.
    /// </summary>
    private DataTable ActivateSiteCollection(
      string spAppUrl,
      string siteURL,
      string siteCollURL,
      string authRequiredReturnUri,
      string k2ServerUrl,
      string sfRuntimeUrl,
      bool managementSmOsOnly = false,
      bool doSiteCollSpecificTasks = true)
    {
      string resourceName = string.Empty;
      string realmGuid = string.Empty;
      bool officeOnlineSite = false;
      string webServiceUrl = string.Empty;
      Execute.K24SPAppSettings existingAppSettings = null;
      Execute.K24SPAppSettings siteCollAppSettings = null;
      SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.SPSiteInfo spSiteInfo = null;
      DataTable resultTable = new DataTable("resultTable");
      IPrincipal currentPrincipal = Thread.CurrentPrincipal;
      // Event-receiver calls are recognised only by all four optional inputs being null or empty.
      // Such a call later activates just siteURL instead of a batch of pending sites, and in
      // management-only mode it skips the settings deletion and app removal.
      bool fromEventReceiver = string.IsNullOrEmpty(siteCollURL) && string.IsNullOrEmpty(authRequiredReturnUri) && (string.IsNullOrEmpty(k2ServerUrl) && string.IsNullOrEmpty(sfRuntimeUrl));
      string siteRelativeUrl = string.Empty;
      // Captured before siteCollURL may be overwritten with the derived root URL, so the later
      // deletion step still knows whether the caller supplied it.
      bool siteCollUrlProvided = !string.IsNullOrEmpty(siteCollURL);
      try
      {
        // The field is static, so clearing it here affects every Execute instance, not only this
        // call.
        Execute._sharePointSettings = null;
        spSiteInfo = ConfigHelper.GetSPSiteInfo(siteURL);
        realmGuid = spSiteInfo.RealmGuid;
        officeOnlineSite = !spSiteInfo.IsOnPrem;
        // The resource name depends on hosting: on-premises sites use the OAuth name built from
        // the realm GUID, and online sites use the app-only name built from the same GUID.
        resourceName = !officeOnlineSite ? ConfigHelper.GenerateOAuthResourceNameWithRealmGuid(realmGuid) : ConfigHelper.GenerateMSOAppOnlyResourceName(realmGuid);
        // Impersonating IntPtr.Zero reverts to the process identity for the whole block.
        // Thread.CurrentPrincipal is switched to match, and the finally block restores the
        // principal captured before the try, including on the early returns.
        using (WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
          webServiceUrl = this.ResolveWebServiceUrl(true).TrimEnd('/');
          // From here on, siteCollURL holds either the caller's value or the root URL derived from
          // siteURL. Every later setting and SmartObject name is keyed by it.
          if (string.IsNullOrEmpty(siteCollURL))
            siteCollURL = this.GetRootSiteUrl(siteURL);
          // Invariant culture keeps the table's string comparison and formatting independent of
          // the server's culture.
          resultTable.Locale = CultureInfo.InvariantCulture;
          resultTable.Columns.Add("k2_Int_ServiceInstanceDisplayName", typeof (string));
          resultTable.Columns.Add("k2_Int_ServiceInstanceName", typeof (string));
          resultTable.Columns.Add("k2_Int_ServiceInstanceGuid", typeof (Guid));
          resultTable.Columns.Add("k2_Int_ServiceInstanceType", typeof (string));
          resultTable.Columns.Add("k2_Int_Result", typeof (string));
          resultTable.Columns.Add("SitesToActivateCount", typeof (int));
          DataRow resultRow = resultTable.NewRow();
          // This literal is a marker rather than a URL. When it is passed, the real app URL is
          // read from the site collection's SiteAppConnection setting, which an earlier activation
          // stored.
          if (spAppUrl.Equals("RemoteEventReciever"))
            spAppUrl = this.GetGeneralSetting(siteCollURL, string.Empty, "SiteAppConnection").Value;
          // The app site URL is looked up under the decoded app URL. It is then recorded as the
          // collection's SiteAppConnection, and the collection is recorded as its own RootSiteUrl.
          string appSiteURL = this.GetGeneralSetting(HttpUtility.UrlDecode(spAppUrl), string.Empty, "AppSiteUrl").Value;
          this.ManageGeneralSettings(siteCollURL, string.Empty, "SiteAppConnection", appSiteURL, SettingSyncType.UPDATE);
          this.ManageGeneralSettings(siteCollURL, string.Empty, "RootSiteUrl", siteCollURL, SettingSyncType.UPDATE);
          siteRelativeUrl = this.GetGeneralSetting(siteCollURL, string.Empty, "SiteRelativeUrl").Value;
          // The relative URL is fetched from the REST endpoint only when no value is stored yet.
          // The text of the first element in the XML response is saved.
          if (string.IsNullOrEmpty(siteRelativeUrl))
          {
            XmlReader xmlReader = XmlExtensions.CreateXmlReader(this.GetRestResult(siteURL, "_api/web/ServerRelativeUrl", false), false);
            try
            {
              this.ManageGeneralSettings(siteCollURL, string.Empty, "SiteRelativeUrl", (XDocument.Load(xmlReader).FirstNode as XElement).Value, SettingSyncType.UPDATE);
            }
            finally
            {
              if (xmlReader != null)
                xmlReader.Dispose();
            }
          }
          // When siteURL is a subsite, it also gets a RootSiteUrl pointing at the collection and
          // its own SiteRelativeUrl. The comparison is case-insensitive, so the same URL in
          // different case counts as the collection itself.
          if (!siteURL.Equals(siteCollURL, StringComparison.OrdinalIgnoreCase))
          {
            this.ManageGeneralSettings(siteURL, string.Empty, "RootSiteUrl", siteCollURL, SettingSyncType.UPDATE);
            siteRelativeUrl = this.GetGeneralSetting(siteURL, string.Empty, "SiteRelativeUrl").Value;
            if (string.IsNullOrEmpty(siteRelativeUrl))
            {
              XmlReader xmlReader = XmlExtensions.CreateXmlReader(this.GetRestResult(siteURL, "_api/web/ServerRelativeUrl", false), false);
              try
              {
                this.ManageGeneralSettings(siteURL, string.Empty, "SiteRelativeUrl", (XDocument.Load(xmlReader).FirstNode as XElement).Value, SettingSyncType.UPDATE);
              }
              finally
              {
                if (xmlReader != null)
                  xmlReader.Dispose();
              }
            }
          }
          // Only the first row of the returned table is used, to fill the service instance columns
          // of the result row.
          DataTable serviceInstanceTable = this.EnsureSharePointServiceInstance(spAppUrl, siteCollURL, siteCollURL, officeOnlineSite, resourceName, this.GetResourceAudience(siteCollURL), authRequiredReturnUri);
          // The app catalog site URL and its two SmartForms field-name settings are read here. The
          // field names are also the source for subsite field names further down.
          string appCatSiteUrl = this.GetGeneralSetting(HttpUtility.UrlDecode(spAppUrl), string.Empty, "AppCatSiteUrl").Value;
          string appManSrfRuntimeUrl = this.GetGeneralSetting(appCatSiteUrl, string.Empty, "SmartFormsRuntimeFieldName").Value;
          string appManSrfDesignerUrl = this.GetGeneralSetting(appCatSiteUrl, string.Empty, "SmartFormsDesignerFieldName").Value;
          try
          {
            // This throw carries no inner exception, so the catch filter below does not match it
            // and it propagates to the caller.
            if (string.IsNullOrEmpty(appManSrfRuntimeUrl) || string.IsNullOrEmpty(appManSrfDesignerUrl))
              throw new Exception(Resources.error_RunAppCatRegWiz);
            existingAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, siteCollURL, this.K2SPVersion, true, false);
          }
          catch (Exception ex) when (ex.InnerException is SmartObjectNotFoundException || ex.InnerException is KeyNotFoundException)
          {
          }
          // With no rows, the service instance columns of the result row stay DBNull.
          if (serviceInstanceTable.Rows.Count > 0)
          {
            resultRow["k2_Int_ServiceInstanceDisplayName"] = serviceInstanceTable.Rows[0]["k2_Int_ServiceInstanceDisplayName"];
            resultRow["k2_Int_ServiceInstanceName"] = serviceInstanceTable.Rows[0]["k2_Int_ServiceInstanceName"];
            resultRow["k2_Int_ServiceInstanceGuid"] = serviceInstanceTable.Rows[0]["k2_Int_ServiceInstanceGuid"];
            resultRow["k2_Int_ServiceInstanceType"] = "SourceCode.SmartObjects.Services.SharePoint.SharePointService";
          }
          // A missing settings record, or one without AppVersion, is treated as a first
          // activation. Settings are then copied from a source. Otherwise the existing record is
          // reused.
          if (existingAppSettings == null || existingAppSettings != null && string.IsNullOrEmpty(existingAppSettings.AppVersion))
          {
            Execute.K24SPAppSettings sourceAppSettings;
            try
            {
              sourceAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, siteURL, this.K2SPVersion, false, false);
            }
            catch (Exception ex) when (ex.InnerException is SmartObjectNotFoundException || ex.InnerException is KeyNotFoundException)
            {
              sourceAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, appCatSiteUrl, this.K2SPVersion, false, false);
            }
            if (string.IsNullOrEmpty(sourceAppSettings.AppVersion))
              sourceAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, appCatSiteUrl, this.K2SPVersion, false, false);
            // Runs in both branches before the site-collection settings are read or written.
            this.ManageSharePointManagementSmartObjects(siteCollURL);
            siteCollAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, siteCollURL, this.K2SPVersion, false, false);
            // Runtime URL precedence is the value already stored for the collection, then the
            // sfRuntimeUrl argument, then the source settings.
            if (string.IsNullOrEmpty(siteCollAppSettings.SmartFormsRuntimeURL))
              siteCollAppSettings.SmartFormsRuntimeURL = string.IsNullOrEmpty(sfRuntimeUrl) ? sourceAppSettings.SmartFormsRuntimeURL : sfRuntimeUrl;
            if (string.IsNullOrEmpty(siteCollAppSettings.SolutionDesigners) || string.IsNullOrEmpty(siteCollAppSettings.SolutionParticipants))
            {
              siteRelativeUrl = siteURL.Replace(siteCollURL, string.Empty);
              string relativeUrl = string.IsNullOrEmpty(siteRelativeUrl) ? "/" : siteRelativeUrl;
              this.ManageGeneralSettings(siteURL, string.Empty, "RootSiteUrl", siteCollURL, SettingSyncType.UPDATE);
              this.ManageGeneralSettings(siteURL, string.Empty, "SiteRelativeUrl", relativeUrl, SettingSyncType.UPDATE);
              using (Execute.K24SPAppSettings siteAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, siteURL, this.K2SPVersion, false, false))
              {
                siteCollAppSettings.SolutionDesigners = siteAppSettings.SolutionDesigners;
                siteCollAppSettings.SolutionParticipants = siteAppSettings.SolutionParticipants;
              }
            }
            // Unlike the runtime URL and the solution groups, these five values are always
            // overwritten from the source. Update then persists them.
            siteCollAppSettings.EnvLibSmartFormsDesignerFieldName = sourceAppSettings.EnvLibSmartFormsDesignerFieldName;
            siteCollAppSettings.EnvLibSmartFormsRuntimeFieldName = sourceAppSettings.EnvLibSmartFormsRuntimeFieldName;
            siteCollAppSettings.ApplicationFullControl = sourceAppSettings.ApplicationFullControl;
            siteCollAppSettings.FormsBaseURL = sourceAppSettings.FormsBaseURL;
            siteCollAppSettings.AppVersion = sourceAppSettings.AppVersion;
            siteCollAppSettings.Update();
            // sourceAppSettings is not covered by the finally block, so it is disposed here
            // explicitly.
            sourceAppSettings.Dispose();
          }
          else
          {
            // In the reuse path, AppVersion is always refreshed from the app catalog. The field
            // names are copied only when either one is missing.
            siteCollAppSettings = existingAppSettings;
            this.ManageSharePointManagementSmartObjects(siteCollURL);
            using (Execute.K24SPAppSettings appCatAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, appCatSiteUrl, this.K2SPVersion, false, false))
            {
              siteCollAppSettings.AppVersion = appCatAppSettings.AppVersion;
              if (string.IsNullOrEmpty(existingAppSettings.EnvLibSmartFormsRuntimeFieldName) || string.IsNullOrEmpty(existingAppSettings.EnvLibSmartFormsDesignerFieldName))
              {
                siteCollAppSettings.EnvLibSmartFormsRuntimeFieldName = appCatAppSettings.EnvLibSmartFormsRuntimeFieldName;
                siteCollAppSettings.EnvLibSmartFormsDesignerFieldName = appCatAppSettings.EnvLibSmartFormsDesignerFieldName;
              }
            }
          }
          // This is a snapshot of every general setting, since all filters are null. It is used to
          // pick the batch. Case-insensitive matching lets the URL filters in Select match
          // regardless of case.
          DataTable generalSettings = this.ListGeneralSettings((string) null, (string) null, (string) null, (string) null, (string) null);
          generalSettings.CaseSensitive = false;
          IConfigurationManager configurationManagerContext = this._serverMarshalling.GetConfigurationManagerContext();
          if (managementSmOsOnly)
          {
            // SkipRER is read from this assembly's own config file. bool.Parse accepts only "true"
            // or "false" (any case) and throws on any other non-empty value.
            string skipRer = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["SkipRER"]?.Value;
            // The site-collection resource is removed only for online sites, only when the
            // Webhooks feature is off, and only when SkipRER is not true.
            if (officeOnlineSite && !configurationManagerContext.GetFeatureStatus("Webhooks") && (string.IsNullOrEmpty(skipRer) || !bool.Parse(skipRer)))
              this.RemoveSiteCollSPResource(spAppUrl, siteCollURL, realmGuid);
            if (!fromEventReceiver)
            {
              if (siteCollUrlProvided)
              {
                // This runs only when the caller supplied siteCollURL. It deletes the siteURL
                // settings whose Key is empty.
                foreach (DataRow setting in generalSettings.Select("SiteURL = '" + this.FormatSiteUrl(siteURL) + "'"))
                {
                  if (string.IsNullOrEmpty(setting["Key"].ToString()))
                  {
                    this.ManageGeneralSettings(setting["SiteURL"].ToString(), setting["Key"].ToString(), setting["Type"].ToString(), setting["Value"].ToString(), SettingSyncType.DELETE);
                  }
                }
              }
              XmlReader xmlReader = XmlExtensions.CreateXmlReader(this.GetRestResult(siteURL, "_api/web/ServerRelativeUrl", false), false);
              try
              {
                this.RemoveK2App(siteCollURL, (XDocument.Load(xmlReader).FirstNode as XElement).Value, false, false);
              }
              finally
              {
                if (xmlReader != null)
                  xmlReader.Dispose();
              }
            }
          }
          else
          {
            // When no runtime URL is passed, the collection's stored value is used. If that is
            // also empty, activation cannot continue, and the error message is formatted with
            // k2ServerUrl.
            if (string.IsNullOrEmpty(sfRuntimeUrl))
            {
              sfRuntimeUrl = siteCollAppSettings.SmartFormsRuntimeURL;
              if (string.IsNullOrEmpty(sfRuntimeUrl))
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_UnableToDetermineSFRuntimeUrl, k2ServerUrl));
            }
            // All per-site app-settings SmartObject calls below use this name derived from
            // siteCollURL.
            string appMangementSmartObjectSystemName = ConfigHelper.GenerateManagmentSmartObjectSystemName(siteCollURL, ManagmentSmartObjectType.AppSettings);
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (doSiteCollSpecificTasks)
            {
              // The upload is skipped only when the site is Office 365 and the SPOnlineModernForms
              // feature is on. The same test guards the ribbon and forms steps for each subsite.
              if (!this.IsOffice365(siteCollURL) || !configurationManagerContext.GetFeatureStatus("SPOnlineModernForms"))
              {
                string uploadResult = this.ExecuteSmartObjectReadMethod(appMangementSmartObjectSystemName, "UploadK2WebParts", new Dictionary<string, string>()
                {
                  {
                    "K2AppSiteURL",
                    appSiteURL
                  }
                })["Result"].Value;
                if (!uploadResult.Equals(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_Success))
                {
                  // This specific result ends the call early with an unauthorized result and no
                  // SitesToActivateCount. Any other non-success text is thrown as an exception
                  // message.
                  if (uploadResult.Equals("SERVERUNAUTHORIZEDACCESSEXCEPTION"))
                  {
                    resultRow["k2_Int_Result"] = "ServerUnauthorizedAccessException";
                    resultTable.Rows.Add(resultRow);
                    return resultTable;
                  }
                  throw new Exception(uploadResult);
                }
              }
              // The label group provider is registered with the ID of the OAuth resource named by
              // resourceName.
              this.ManageSPLabelGroupProvider(siteCollURL, officeOnlineSite, this.GetOAuthResource(resourceName).ResourceID.ToString());
            }
            if (fromEventReceiver)
            {
              // An event-receiver call activates exactly one site. The key is the decoded siteURL
              // and the value is its server-relative URL from REST.
              XmlReader xmlReader = XmlExtensions.CreateXmlReader(this.GetRestResult(siteURL, "_api/web/ServerRelativeUrl", false), false);
              try
              {
                dictionary.Add(HttpUtility.UrlDecode(siteURL), (XDocument.Load(xmlReader).FirstNode as XElement).Value);
              }
              finally
              {
                if (xmlReader != null)
                  xmlReader.Dispose();
              }
            }
            else
            {
              int result;
              // The batch size comes from ActivationMaxParallelThreads. An unparseable or zero
              // value gives 15 for online sites and 5 for on-premises sites. For example, "8"
              // gives 8.
              int.TryParse(this.GetAppSetting("ActivationMaxParallelThreads", true), out result);
              int parallelCount = result == 0 ? officeOnlineSite ? 15 : 5 : result;
              // Sites whose RootSiteUrl is this collection are scanned in order. Each contributes
              // its pending ActivationState rows, and the scan stops as soon as the dictionary
              // reaches parallelCount entries.
              foreach (DataRow rootSiteRow in generalSettings.Select("Type = 'RootSiteUrl' AND Value = '" + this.FormatSiteUrl(siteCollURL) + "'"))
              {
                if (dictionary.Count == parallelCount)
                  break;
                // Only the four pending labels qualify. Sites already Activated or Activating are
                // never picked, so a site marked Activating by a running batch is not picked up
                // again.
                foreach (DataRow stateRow in generalSettings.Select("Type = 'ActivationState' And SiteURL = '" + this.FormatSiteUrl(rootSiteRow["SiteURL"].ToString(), true) + "' And (Value = '" + SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationToActivate + "' OR Value = '" + SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationNotActivated + "' OR Value = '" + SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_K2ServerMismatch + "' OR Value = '" + SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_UninstallationStatusUninstalling + "')"))
                {
                  string siteUrl = this.FormatSiteUrl(stateRow["SiteURL"].ToString());
                  DataRow[] relativeUrlRows = generalSettings.Select("Type = 'SiteRelativeUrl' AND SiteURL = '" + siteUrl + "'").ToArray<DataRow>();
                  // A pending site without a stored SiteRelativeUrl is skipped, because its URL
                  // cannot be rebuilt later.
                  if (relativeUrlRows.Any<DataRow>())
                  {
                    dictionary.Add(siteUrl, relativeUrlRows.FirstOrDefault<DataRow>()["Value"].ToString());
                    if (dictionary.Count == parallelCount)
                      break;
                  }
                }
              }
            }
            // This flag is set from inside the parallel body and checked after all iterations
            // finish.
            bool accessException = false;
            if (dictionary != null && dictionary.Count > 0)
              Parallel.ForEach(dictionary.AsEnumerable<KeyValuePair<string, string>>(), (site, loopState) =>
              {
                string subSiteRelativeUrl = site.Value;
                string subSiteUrl = HttpUtility.UrlDecode(new Uri(new Uri(siteCollURL), subSiteRelativeUrl).AbsoluteUri.TrimEnd('/').TrimEnd('/'));
                // These four settings are written for every subsite in the batch, before its
                // settings object is built, including subsites that end up not being activated.
                this.ManageGeneralSettings(subSiteUrl, string.Empty, "RootSiteUrl", siteCollURL, SettingSyncType.UPDATE);
                this.ManageGeneralSettings(subSiteUrl, string.Empty, "SiteRelativeUrl", subSiteRelativeUrl, SettingSyncType.UPDATE);
                this.ManageGeneralSettings(subSiteUrl, string.Empty, "SmartFormsRuntimeFieldName", siteCollAppSettings.EnvLibSmartFormsRuntimeFieldName, SettingSyncType.UPDATE);
                this.ManageGeneralSettings(subSiteUrl, string.Empty, "SmartFormsDesignerFieldName", siteCollAppSettings.EnvLibSmartFormsDesignerFieldName, SettingSyncType.UPDATE);
                Execute.K24SPAppSettings subSiteAppSettings = new Execute.K24SPAppSettings(spAppUrl, this, subSiteUrl, this.K2SPVersion, false, false);
                // A subsite already bound to a different runtime URL (compared case-insensitively)
                // is marked with the mismatch label and left unchanged.
                if (!string.IsNullOrEmpty(subSiteAppSettings.SmartFormsRuntimeURL) && !subSiteAppSettings.SmartFormsRuntimeURL.Equals(sfRuntimeUrl, StringComparison.OrdinalIgnoreCase))
                {
                  this.ManageGeneralSettings(subSiteUrl, string.Empty, "ActivationState", SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_K2ServerMismatch, SettingSyncType.UPDATE);
                }
                else
                {
                  string activationState = this.GetGeneralSetting(subSiteUrl, string.Empty, "ActivationState").Value;
                  // && binds tighter than ||. Activation runs for an event-receiver call, for a
                  // site previously marked mismatch whose URL now matches or is empty, or for any
                  // state other than Activated and Activating.
                  if (fromEventReceiver || activationState.Equals(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_K2ServerMismatch, StringComparison.OrdinalIgnoreCase) || !activationState.Equals(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationActivated, StringComparison.OrdinalIgnoreCase) && !activationState.Equals(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationActivating, StringComparison.OrdinalIgnoreCase))
                  {
                    try
                    {
                      // Activating is written first, so the state shows the work is in progress
                      // until it ends as Activated or not-activated.
                      this.ManageGeneralSettings(subSiteUrl, string.Empty, "ActivationState", SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationActivating, SettingSyncType.UPDATE);
                      // The runtime URL, field names and version are always overwritten.
                      // Designers, participants, full control and forms base URL are filled only
                      // where the subsite has none.
                      subSiteAppSettings.SmartFormsRuntimeURL = sfRuntimeUrl;
                      if (string.IsNullOrEmpty(subSiteAppSettings.SolutionDesigners))
                        subSiteAppSettings.SolutionDesigners = siteCollAppSettings.SolutionDesigners;
                      if (string.IsNullOrEmpty(subSiteAppSettings.SolutionParticipants))
                        subSiteAppSettings.SolutionParticipants = siteCollAppSettings.SolutionParticipants;
                      subSiteAppSettings.EnvLibSmartFormsDesignerFieldName = siteCollAppSettings.EnvLibSmartFormsDesignerFieldName;
                      subSiteAppSettings.EnvLibSmartFormsRuntimeFieldName = siteCollAppSettings.EnvLibSmartFormsRuntimeFieldName;
                      if (string.IsNullOrEmpty(subSiteAppSettings.ApplicationFullControl))
                        subSiteAppSettings.ApplicationFullControl = siteCollAppSettings.ApplicationFullControl;
                      if (string.IsNullOrEmpty(subSiteAppSettings.FormsBaseURL))
                        subSiteAppSettings.FormsBaseURL = siteCollAppSettings.FormsBaseURL;
                      subSiteAppSettings.AppVersion = siteCollAppSettings.AppVersion;
                      subSiteAppSettings.Update();
                      if (!this.IsOffice365(siteCollURL) || !configurationManagerContext.GetFeatureStatus("SPOnlineModernForms"))
                      {
                        // On an unauthorized result, the subsite is reset to the not-activated
                        // label and the flag is set. Break then asks the loop to start no later
                        // iterations, while iterations already running still finish.
                        if (this.ExecuteSmartObjectReadMethod(appMangementSmartObjectSystemName, "AddWebRibbonUserCustomActions", new Dictionary<string, string>()
                        {
                          {
                            "K2_Int_SubSiteRelativeUrl",
                            subSiteRelativeUrl
                          },
                          {
                            "K2AppSiteURL",
                            appSiteURL
                          }
                        })["Result"].Value.Equals("SERVERUNAUTHORIZEDACCESSEXCEPTION"))
                        {
                          accessException = true;
                          this.ManageGeneralSettings(subSiteUrl, string.Empty, "ActivationState", SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationNotActivated, SettingSyncType.UPDATE);
                          loopState.Break();
                          return;
                        }
                        this.ExecuteSmartObjectReadMethod(appMangementSmartObjectSystemName, "ManageK2ApplicationForms", new Dictionary<string, string>()
                        {
                          {
                            "K2_Int_SubSiteRelativeUrl",
                            subSiteRelativeUrl
                          },
                          {
                            "K2AppSiteURL",
                            appSiteURL
                          }
                        });
                      }
                      if (spSiteInfo.IsOnPrem)
                      {
                        this.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteCollURL, ManagmentSmartObjectType.SiteCollection), "RegisterSiteEvent", new Dictionary<string, string>()
                        {
                          {
                            "K2_Int_SubSiteRelativeUrl",
                            subSiteRelativeUrl
                          },
                          {
                            "RemoteReceiverType",
                            "SiteActivationWebProvisioned"
                          },
                          {
                            "RemoteEventReceiverURL",
                            string.Format(CultureInfo.InvariantCulture, "{0}/{1}", webServiceUrl, "SP15EventService/RemoteEventService.svc")
                          }
                        });
                      }
                      this.RemoveK2App(siteCollURL, subSiteRelativeUrl, false, true);
                      // Activated is written only after every step above succeeds. Any exception
                      // lands in the catch and leaves the site with the not-activated label.
                      this.ManageGeneralSettings(subSiteUrl, string.Empty, "ActivationState", SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationActivated, SettingSyncType.UPDATE);
                    }
                    catch (Exception ex)
                    {
                      this.ManageGeneralSettings(subSiteUrl, string.Empty, "ActivationState", SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationNotActivated, SettingSyncType.UPDATE);
                      this._logger.LogExceptionMsg("Execute.ActivateSiteCollection", 1L, new string[1]
                      {
                        ex.Message
                      }, ex);
                      this._logger.LogErrorMessage("Execute.ActivateSiteCollection", ex.Message + ex.StackTrace);
                    }
                  }
                }
              });
            // Returns the same unauthorized result as the upload check, with SitesToActivateCount
            // left unset.
            if (accessException)
            {
              resultRow["k2_Int_Result"] = "ServerUnauthorizedAccessException";
              resultTable.Rows.Add(resultRow);
              return resultTable;
            }
            // This counts from freshly read settings, because the batch changed states, and counts
            // only the to-activate label. For example, 12 to-activate sites with a batch of 5 that
            // all succeed report 7.
            int sitesToActivateCount = 0;
            DataTable refreshedSettings = this.ListGeneralSettings((string) null, (string) null, (string) null, (string) null, (string) null);
            refreshedSettings.CaseSensitive = false;
            foreach (DataRow rootRow in refreshedSettings.Select("Type = 'RootSiteUrl' AND Value = '" + this.FormatSiteUrl(siteCollURL) + "'"))
            {
              foreach (DataRow activationRow in refreshedSettings.Select("Type = 'ActivationState' And SiteURL = '" + this.FormatSiteUrl(rootRow["SiteURL"].ToString(), true) + "' And Value = '" + SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.label_SiteActivationToActivate + "'"))
                ++sitesToActivateCount;
            }
            resultRow["SitesToActivateCount"] = sitesToActivateCount;
            string appCatSettingsSmartObjectName = ConfigHelper.GenerateManagmentSmartObjectSystemName(appCatSiteUrl, ManagmentSmartObjectType.AppSettings);
            // The tracking setting is written at most once per call, and only when k2ServerUrl is
            // supplied and at least one site of the collection is already Activated.
            if (!string.IsNullOrEmpty(k2ServerUrl))
            {
              foreach (DataRow settingRow in this.ListGeneralSettings((string) null, (string) null, (string) null, (string) null, (string) null).Rows)
              {
                if (settingRow["Type"].Equals("RootSiteUrl") && settingRow["Value"].ToString().Equals(siteCollURL, StringComparison.OrdinalIgnoreCase))
                {
                  // Each ListGeneralSettings call returns a new table, so case-insensitive
                  // matching must be set again before its Select.
                  settingRow.Table.CaseSensitive = false;
                  if (settingRow.Table.Select("SiteURL = '" + this.FormatSiteUrl(settingRow["SiteURL"].ToString()) + "' AND Type = 'ActivationState' AND Value = 'Activated'").Length > 0)
                  {
                    this.ExecuteSmartObjectReadMethod(appCatSettingsSmartObjectName, "CreateOrUpdateK2TrackingSetting", new Dictionary<string, string>()
                    {
                      {
                        "SiteCollectionURL",
                        siteCollURL
                      },
                      {
                        "K2URL",
                        k2ServerUrl
                      },
                      {
                        "CheckK2URL",
                        "true"
                      }
                    });
                    break;
                  }
                }
              }
            }
          }
          // This is reached on the management-only path, and on the activation path after the
          // counting and tracking steps.
          resultRow["k2_Int_Result"] = "Success";
          resultTable.Rows.Add(resultRow);
          return resultTable;
        }
      }
      finally
      {
        // existingAppSettings and siteCollAppSettings are disposed here on every exit, including
        // exceptions and early returns. The principal captured at entry is then restored.
        existingAppSettings?.Dispose();
        siteCollAppSettings?.Dispose();
        if (currentPrincipal != null)
        {
          Thread.CurrentPrincipal = currentPrincipal;
          currentPrincipal = null;
        }
      }
    }

    /// <summary>
    /// Downloads the tenant app info page with the process's default credentials. An HTTP failure
    /// surfaces as the WebClient exception, and an empty body throws. The method returns true when
    /// the app entry for the configured SharePointAppProductId has a "title" property. The value
    /// read into key is discarded.
    /// </summary>
    private bool IsAppDeployedToSiteColl(string siteCollUrl)
    {
      string key = string.Empty;
      using (WebClient webClient = new WebClient())
      {
        webClient.Credentials = CredentialCache.DefaultCredentials;
        string content = webClient.DownloadString(string.Format("{0}/_layouts/15/tenantappinfo.ashx", siteCollUrl.TrimEnd('/')));
        if (string.IsNullOrEmpty(content))
          throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_UnableToDetermineAppDeploymentState, siteCollUrl));
        return K2App.CreateNew(content, this.GetAppSetting("SharePointAppProductId", false)).TryGetProperty<string>("title", out key);
      }
    }

    /// <summary>
    /// Walks the site tree depth-first. Each site that has the named settings list is added as a
    /// (URL, Title) pair, and then its subsites are searched recursively. A site without the list
    /// is skipped together with its whole subtree. Recursion ends when GetSubSites returns no rows.
    /// </summary>
    private List<KeyValuePair<string, string>> GetAppUninstallSiteInfo(
      string instanceSiteUrl,
      DataRowCollection sites)
    {
      List<KeyValuePair<string, string>> appUninstallSiteInfo = new List<KeyValuePair<string, string>>();
      foreach (DataRow site in sites)
      {
        // The two relative-URL columns are concatenated into the path passed to the management
        // SmartObjects. A DBNull in either column contributes an empty string.
        string subSiteRelativeUrl = string.Concat(site["Subsite Relative Url"], site["Relative Url"]);
        // IgnoreMissingList lets a site without the list return an empty Title instead of failing.
        // That empty Title is the signal to skip the site.
        SmartPropertyCollection result = this.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(instanceSiteUrl, ManagmentSmartObjectType.ListRootSite), "GetListByName", new Dictionary<string, string>()
        {
          {
            "K2_Int_SubSiteRelativeUrl",
            subSiteRelativeUrl
          },
          {
            "Name",
            "K2 Settings"
          },
          {
            "IgnoreMissingList",
            "true"
          }
        }, false);
        try
        {
          if (string.IsNullOrEmpty(result["Title"].Value))
            continue;
          appUninstallSiteInfo.Add(new KeyValuePair<string, string>(site["URL"].ToString(), site["Title"].ToString()));
        }
        finally
        {
          // The finally block also runs on continue, so the read result is disposed whether the
          // site is kept or skipped.
          result?.Dispose();
        }
        // The subsites come from the same instance's ListOrSubSite SmartObject. The recursive
        // call's results are appended right after their parent, preserving depth-first order.
        appUninstallSiteInfo.AddRange(this.GetAppUninstallSiteInfo(instanceSiteUrl, this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(instanceSiteUrl, ManagmentSmartObjectType.ListOrSubSite), "GetSubSites", new Dictionary<string, string>()
        {
          {
            "K2_Int_SubSiteRelativeUrl",
            subSiteRelativeUrl
          }
        }, false, null).Rows));
      }
      return appUninstallSiteInfo;
    }
  }
}
