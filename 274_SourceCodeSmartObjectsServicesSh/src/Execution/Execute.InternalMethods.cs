/*
 * Internal operations of the Execute class that service-object calls use to set up SharePoint
 * integration: building site URLs, creating AAD-configured service instances and generating their
 * SmartObjects, seeding solution rights, re-enabling designer wizards, setting
 * DenyAddAndCustomizePages through PowerShell, and activating or deactivating site collections.
 * Most entry points read their inputs from the first service object's named properties and return
 * a one-row DataTable with invariant culture. Server work runs inside
 * WindowsIdentity.Impersonate(IntPtr.Zero), with Thread.CurrentPrincipal set to match and the
 * caller's principal restored in a finally block. Any new server call should be wrapped the same
 * way. Server connections share _hostServerConnectionString, and several are passed the current
 * session cookie from _serverMarshalling through ImpersonateIfPassThrough.
 */
#region Namespaces.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Configuration;

using Microsoft.SharePoint.Client;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SourceCode.Categories.Client;
using SourceCode.Designer.Client;
using SourceCode.EnvironmentLibrary.Management;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SecurityManagementAPI;
using SourceCode.Security.OAuth;
using SourceCode.Security.OAuth.Common;
using SourceCode.Security.Claims.Management.Runtime;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Management;
#endregion Namespaces.

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
  public partial class Execute
  {
    #region Internal Methods.

    /// <summary>
    /// Builds the sharePoint URL.
    /// </summary>
    /// <param name="Service">The Service.</param>
    /// <returns>DataTable.</returns>
    internal DataTable BuildSharePointUrl(ServiceInstance Service)
    {
      // Single-column result table that always gets exactly one row. In the ConcatOnly path, input
      // with no non-empty parts yields an empty SpSiteUrl.
      DataTable dtResultTable = new DataTable("resultTable");
      dtResultTable.Locale = CultureInfo.InvariantCulture;
      dtResultTable.Columns.Add("SpSiteUrl", typeof(string));

      DataRow row = null;

      var urls = new List<string>();

      // Get url parts list.
      string urlParts = Service.ServiceObjects[0].Properties["K2_Int_UrlValues"].Value.ToString();

      // If overrule present in the ConcatOnly setting, check is KEEP (true) or REMOVE (false) than override in moethod bevaviour
      var bConcatOny = Service.ServiceObjects[0].Properties["K2_Int_ConcatOnly"].Value != null && bool.Parse(Service.ServiceObjects[0].Properties["K2_Int_ConcatOnly"].Value.ToString());

      // ConcatOnly, read just above, is false when the property is null. Any non-null value must
      // be boolean text, or bool.Parse throws before any URL work starts.
      string url = string.Empty;

      // Get URL parts by splitting url parts string with comma
      if (urlParts.Contains(","))
      {
        // Comma takes precedence: "a;b,c" is split only on commas, giving "a;b" and "c". Parts are
        // not trimmed of spaces.
        urls = urlParts.Split(',').ToList();
      }
      // Get URL parts by splitting url parts string with semicolon
      else if (urlParts.Contains(";"))
      {
        urls = urlParts.Split(';').ToList();
      }
      else
      {
        // With no separator present, the whole string is used as the single part.
        urls.Add(urlParts);
      }

      // Concat the URL parts with respect to the flag
      if (bConcatOny)
      {
        // Parts are folded left to right into url. Empty parts, as from "a,,b" or a trailing
        // comma, are skipped.
        foreach (var urlPart in urls)
        {
          if (!string.IsNullOrEmpty(urlPart))
          {
            //if the url is absolute url then no need to combine.
            //This is in case site is created in one domain and on premise server is in different domain.
            if (urlPart.StartsWith("http"))
            {
              url = urlPart.TrimEnd(new char[] { '/' }) + "/" + url.Trim(new char[] { '/' });
            }
            else
            {
              url = (url.TrimEnd(new char[] { '/' }) + "/") + urlPart.Trim(new char[] { '/' });
            }
          }
        }
      }
      else
      {
        // Concat the URL parts.
        url = ConfigHelper.CombineUrlParts(urls);
      }

      // Fill the row.
      row = dtResultTable.NewRow();
      row["SpSiteUrl"] = url.TrimEnd('/');

      dtResultTable.Rows.Add(row);
      urls = null;
      return dtResultTable;
    }

    /// <summary>
    /// Deletes the sharepoint hidden list.
    /// </summary>
    /// <param name="Service">The Service.</param>
    /// <returns>DataTable.</returns>
    internal DataTable DeleteSharePointHiddenList(ServiceInstance Service)
    {
      // Both properties are required; a null value throws from ToString before the overload runs.
      string siteURL = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
      string listName = Service.ServiceObjects[0].Properties["K2_Int_ListName"].Value.ToString();

      // The string overload does the actual deletion.
      return DeleteSharePointHiddenList(siteURL, listName);
    }

    /// <summary>
    /// Creates (or gets) the AAD SO service.
    /// </summary>
    /// <param name="Service">The Service.</param>
    /// <returns>DataTable.</returns>
    internal DataTable CreateAADSmartObjects(ServiceInstance Service)
    {
      //get args from appit call
      string siteURL = string.Empty, sSPInstance = string.Empty;
      // Declared before the try so the finally can dispose whichever objects were created, even
      // when creation is interrupted by an exception.
      SharePointService oSPService = null;
      SharePointServiceInstance oSPServiceInstance = null;
      Dictionary<string, string> configs = new Dictionary<string, string>();
      Guid serviceInstanceGuid;
      SmartObjectManagementServer client = new SmartObjectManagementServer();

      // Save to Thread Principal
      IPrincipal webPrincipal = Thread.CurrentPrincipal;

      //Results table
      DataTable dtResultTable = new DataTable("resultTable");
      DataRow row = null;

      // The caller's principal, captured just above, is restored in the finally however the try is
      // left.
      try
      {
        siteURL = Service.ServiceObjects[0].Properties["k2_Int_Root_Site_Url"].Value.ToString().TrimStart('/').TrimEnd('/').ToLower();

        // These configs are used only when a new instance is created; an existing instance keeps
        // its own settings.
        configs.Add("AuthenticationMode", "OAuth");
        configs.Add("EnforceImpersonation", "true");
        OAuthManagement oauth = new OAuthManagement();
        oauth.CreateConnection();
        // The OAuth connection is opened before the using block, and the using disposes it right
        // after the resource ID lookup.
        oauth.Connection.Open(_hostServerConnectionString);
        using (oauth.Connection)
        {
          // The resource named by K2_Int_OAuth_Resource is resolved to its ID, which is stored as
          // a string config value.
          configs.Add("OAuthResourceId", oauth.GetOAuthResourceID(Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value.ToString()).ToString());
        }
        //will be OAuth for SharePointOnline
        configs.Add("OAuthResourceAudience", GetAppSetting("AADResource", false));


        //Fill list DataTable
        dtResultTable.Locale = CultureInfo.InvariantCulture;
        dtResultTable.Columns.Add("k2_Int_ServiceInstanceDisplayName", typeof(string));
        dtResultTable.Columns.Add("k2_Int_ServiceInstanceName", typeof(string));
        dtResultTable.Columns.Add("k2_Int_ServiceInstanceGuid", typeof(Guid));
        dtResultTable.Columns.Add("k2_Int_ServiceInstanceType", typeof(string));

        row = dtResultTable.NewRow();

        // Impersonate(IntPtr.Zero) reverts to the process identity for this block, and
        // Thread.CurrentPrincipal is set to match so server APIs see the same account. Disposing
        // identity at the end of the block undoes the revert.
        using (var identity = WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          // Set executing principal
          Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

          //Default config
          lock (_createServiceInstanceLock)
          {
            // The exists-check and the create happen under _createServiceInstanceLock, so two
            // concurrent calls for the same site cannot both see "not exists" and create the
            // instance twice.
            oSPService = new SharePointService(SharePointService.AADServiceTypeId, _hostServerConnectionString);
            // The name is "AAD_" plus the system name generated from the normalized site URL, so
            // it stays the same for a given site.
            sSPInstance = "AAD_" + ConfigHelper.GenerateInstanceSystemName(siteURL);
            if (oSPService.Exists(sSPInstance))
            {
              oSPServiceInstance = oSPService.LoadServiceInstance(sSPInstance);
              //if exist get the SharePoint service instance by name
              serviceInstanceGuid = oSPServiceInstance.Id;
            }
            else
            {
              var args = new Dictionary<string, string>();
              // A new instance starts from the service type's default config settings together
              // with the configs built above.
              oSPService.LoadDefaultConfig();
              args = oSPService.ServiceConfig.ConfigSettings;

              //Create SharePoint Service
              serviceInstanceGuid = oSPService.CreateServiceInstance(sSPInstance, ConfigHelper.GenerateInstanceDisplayName(siteURL), string.Empty, args, configs);
              if (oSPService != null)
              {
                // After creation the service object is disposed and recreated, and the new
                // instance is loaded by the returned Guid. Only one service object remains for the
                // finally to dispose.
                oSPService.Dispose();
              }
              oSPService = new SharePointService(SharePointService.AADServiceTypeId, _hostServerConnectionString);
              oSPServiceInstance = oSPService.LoadServiceInstance(serviceInstanceGuid);


            }
          }

          //Auto-generate new SO
          client.CreateConnection();
          // Opened with the host connection string and given the session cookie before
          // SmartObjects are generated for the instance Guid, whether the instance is new or
          // existing.
          client.Connection.Open(_hostServerConnectionString);
          client.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
          using (client.Connection)
          {
            client.GenerateSmartObjects(serviceInstanceGuid, true, true, true);
          }

          // The row is filled inside the impersonation scope but added after it.
          // oSPServiceInstance is set on both branches by this point.
          row["k2_Int_ServiceInstanceDisplayName"] = oSPServiceInstance.DisplayName;
          row["k2_Int_ServiceInstanceName"] = oSPServiceInstance.Name;
          row["k2_Int_ServiceInstanceGuid"] = serviceInstanceGuid;
          row["k2_Int_ServiceInstanceType"] = SharePointServiceType;
        }

        //Add result in the DataTable
        dtResultTable.Rows.Add(row);

        // The finally nulls dtResultTable only after this return value has been evaluated, so the
        // returned table is unaffected.
        return dtResultTable;
      }
      finally
      {
        //restore context
        if (oSPService != null)
        {
          // Service and instance are disposed even on failure. Nulling configs and client only
          // drops the references.
          oSPService.Dispose();
        }
        if (oSPServiceInstance != null)
        {
          oSPServiceInstance.Dispose();
        }
        configs = null;
        client = null;

        // Restore Thread Principal
        if (webPrincipal != null)
        {
          Thread.CurrentPrincipal = webPrincipal;
          webPrincipal = null;
        }

        dtResultTable = null;
        row = null;
      }
    }

    /// <summary>
    /// Manages currently logged in CALRELIO user to solutions' Designers and Participations arrays
    /// </summary>
    /// <param name="service">ServiceInstance from SharePoint Integration module</param>
    public void ManageSolutionDesignerServerRights(ServiceInstance service)
    {
      // userId is read from the GroupIds property. The value "0" means no user was supplied, and
      // the method then does nothing.
      string siteURL = service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
      string userId = service.ServiceObjects[0].Properties["GroupIds"].Value.ToString(); // There is CALRELIO User ID given

      K24SPAppSettings settings = null;

      // Save to Thread Principal
      IPrincipal webPrincipal = Thread.CurrentPrincipal;

      try
      {

        if (userId != "0") // Current CALRELIO user is set from the view
        {
          using (var identity = WindowsIdentity.Impersonate(IntPtr.Zero))
          {
            // Set executing principal
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            // Settings are loaded for the app site URL and siteURL while running as the process
            // identity.
            settings = new K24SPAppSettings(service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(), this, siteURL, K2SPVersion, false, false);

            // An update happens only if at least one list is empty, and an existing value is never
            // overwritten. With designers "5" and participants empty, only participants becomes
            // userId.
            if (String.IsNullOrEmpty(settings.SolutionDesigners) || String.IsNullOrEmpty(settings.SolutionParticipants))
            {
              if (String.IsNullOrEmpty(settings.SolutionDesigners))
                settings.SolutionDesigners = userId;
              if (String.IsNullOrEmpty(settings.SolutionParticipants))
                settings.SolutionParticipants = userId;

              // Whenever an update is made, these six settings are blanked before Update persists
              // them.
              settings.EnvLibSmartFormsRuntimeFieldName = string.Empty;
              settings.EnvLibSmartFormsDesignerFieldName = string.Empty;
              settings.ApplicationFullControl = string.Empty;
              settings.FormsBaseURL = string.Empty;
              settings.SmartFormsRuntimeURL = string.Empty;
              settings.AppVersion = string.Empty;


              settings.Update();
            }
          }
        }
      }
      finally // Always release resources when possible
      {
        // Settings are disposed even if loading or Update throws, and then the caller's principal
        // is restored.
        if (settings != null)
          settings.Dispose();

        // Restore Thread Principal
        if (webPrincipal != null)
        {
          Thread.CurrentPrincipal = webPrincipal;
          webPrincipal = null;
        }
      }
    }

    /// <summary>
    /// Activates SharePoint integration wizards
    /// </summary>
    internal void ActivateDesignerSPWizards()
    {
      // Two management clients are used in sequence. The first changes restrictions on individual
      // wizards; the second reactivates the wizard category.
      WebDesignerManagementServer wmclient = new WebDesignerManagementServer();
      BeltaTiaManagementClient dmclient = new BeltaTiaManagementClient();

      try
      {
        wmclient.CreateConnection();
        wmclient.Connection.Open(_hostServerConnectionString);
        // Both connections are opened with the host connection string and handed the current
        // session cookie through ImpersonateIfPassThrough before any call.
        wmclient.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

        using (wmclient.Connection)
        {
          // Try to modify wizard visibility to each wizard separately
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPDocumentsWizardName", false));
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPListItemsWizardName", false));
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPLibrariesWizardName", false));
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPListsWizardName", false));
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPUsersWizardName", false));
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPGroupsWizardName", false));
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPSitesWizardName", false));
          wmclient.SaveWizardCategoryRestriction(false, GetAppSetting("DesignerSPDocumentSetsWizardName", false));
        }

        dmclient.CreateConnection();
        dmclient.Connection.Open(_hostServerConnectionString);
        dmclient.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
        // The category ID is parsed from the DesignerSPCategoryId app setting with int.Parse, so a
        // missing or non-numeric value throws. The argument array pairs that ID with true.
        using (dmclient.Connection)
        {
          // Activate SharePoint Integration wizards category back
          dmclient.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms,
                                          FrameworkMethodInfoConstants.Id.Config,
                                          FrameworkMethodInfoConstants.ClassId.Wizards,
                                          FrameworkMethodInfoConstants.Method.UpdateStepActivationStatusPerCategory,
                                          "",
                                          new object[] {
                        int.Parse(GetAppSetting("DesignerSPCategoryId", false)),
                        true
                    });
        }
      }
      finally
      {
        wmclient = null;
      }
    }

    /// <summary>
    /// Connects to a SharePoint Online tenant through a PowerShell runspace and sets
    /// DenyAddAndCustomizePages on one site to the denyProp value. There is no catch, so failures
    /// while reading inputs, connecting or setting propagate to the caller.
    /// </summary>
    internal DataTable DenyAddAndCustomizePages(ServiceInstance Service)
    {
      string spAdminUrl = string.Empty, siteURL = string.Empty, userName = string.Empty, password = string.Empty;
      bool deny = true;

      string result = Resources.label_Successful;

      // Creates a new instance of the InitialSessionState
      InitialSessionState iss = InitialSessionState.CreateDefault();

      try
      {
        spAdminUrl = Service.ServiceObjects[0].Properties["k2IntAdminSiteURLProp"].Value.ToString();
        siteURL = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
        userName = Service.ServiceObjects[0].Properties["usernameProp"].Value.ToString();
        password = Service.ServiceObjects[0].Properties["passwordProp"].Value.ToString();
        // Boolean.Parse accepts only "true" or "false" text, in any case. Any other value throws
        // before PowerShell runs.
        deny =    Boolean.Parse(Service.ServiceObjects[0].Properties["denyProp"].Value.ToString());

        // The password is copied character by character into a SecureString because PSCredential
        // takes its password in that form.
        SecureString securePassword = new SecureString();

        foreach (char c in password)
        {
          securePassword.AppendChar(c);
        }

        PSCredential psCredentials = new PSCredential(userName, securePassword);

        // The SharePoint Online module is added to the session state before the runspace is
        // created, so its cmdlets are available inside it.
        iss.ImportPSModule(new string[] { "Microsoft.Online.SharePoint.PowerShell" });

        // Create a new Runspace, passing the InitialSessionState as an argument
        using (Runspace runspace = RunspaceFactory.CreateRunspace(iss))
        {
          //Open Runspace
          runspace.Open();

          // Each cmdlet gets its own pipeline. Connect-SPOService must run first so that
          // Set-SPOSite finds an open tenant connection in the same runspace.
          using (RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace))
              {
              Pipeline pipeline1 = runspace.CreatePipeline();
              //Connect to tenant as administrator
              Command connectToOnlineCommand = new Command("Connect-SPOService");
              CommandParameter orlParameter = new CommandParameter("Url", spAdminUrl);
              CommandParameter userNameParameter = new CommandParameter("Credential", psCredentials);
              connectToOnlineCommand.Parameters.Add(orlParameter);
              connectToOnlineCommand.Parameters.Add(userNameParameter);
              pipeline1.Commands.Add(connectToOnlineCommand);
              // Invoke runs synchronously, and the cmdlet output is discarded.
              pipeline1.Invoke();


              //Set DenyAddAndCustomizePages on the site
              Pipeline pipeline2 = runspace.CreatePipeline();
              Command disableAddAndCustomizePages = new Command("Set-SPOSite");
              CommandParameter urlParameter = new CommandParameter("Identity", siteURL);
              CommandParameter denyParameter = new CommandParameter("DenyAddAndCustomizePages", deny);
              disableAddAndCustomizePages.Parameters.Add(urlParameter);
              disableAddAndCustomizePages.Parameters.Add(denyParameter);
              pipeline2.Commands.Add(disableAddAndCustomizePages);
              // deny is passed as a bool, so the setting is explicitly set to either true or
              // false.
              pipeline2.Invoke();

              // Disconnect is reached only if both earlier pipelines succeed.
              scriptInvoker.Invoke("Disconnect-SPOService");
            }
          }
        }
      finally
      {
        //restore context
        
        iss = null;
      }

      // The result is always label_Successful here, because failures leave the method through
      // exceptions.
      return GetResultTable(result);

    }


    /// <summary>
    /// Returns a one-row table with the resource name found for the site URL and the value of the
    /// UPN property. A null property is passed as an empty string.
    /// </summary>
    internal DataTable GetAppitSPOnpremMSOResourceName(ServiceInstance Service)
    {
      DataTable dtResultTable = new DataTable("resultTable");
      DataRow row = null;
      string siteURL = string.Empty;
      string appId = string.Empty;


      if (Service.ServiceObjects[0].Properties["SiteUrl"].Value != null)
      {
        siteURL = Service.ServiceObjects[0].Properties["SiteUrl"].Value.ToString();
      }
      if (Service.ServiceObjects[0].Properties["UPN"].Value != null)
      {
        appId = Service.ServiceObjects[0].Properties["UPN"].Value.ToString();
      }

      try
      {
        dtResultTable.Locale = CultureInfo.InvariantCulture;
        dtResultTable.Columns.Add("k2_Int_Resource_Name", typeof(string));
        row = dtResultTable.NewRow();
        // Only the ResourceName of the looked-up resource is kept.
        row["k2_Int_Resource_Name"] = GetAppitSPOnpremMSOResource(siteURL, appId).ResourceName;

        dtResultTable.Rows.Add(row);

        return dtResultTable;
      }
      finally
      {
        dtResultTable = null;
        row = null;
      }
    }

    /// <summary>
    /// Activates Site Collection.
    /// </summary>
    /// <param name="Service">The Service.</param>
    /// <returns>DataTable.</returns>
    public DataTable ActivateSiteCollection(ServiceInstance Service)
    {
      // smSosOnly stays true only when the property is null. bool.TryParse sets it to false on
      // unparsable text, so "yes" gives false.
      bool smSosOnly = true;
      if (Service.ServiceObjects[0].Properties["ManagementSmOsOnly"].Value != null)
      {
        bool.TryParse(Service.ServiceObjects[0].Properties["ManagementSmOsOnly"].Value.ToString(), out smSosOnly);
      }
      // The app site URL and SiteURL are required, and a null value throws. SiteCollURL, the
      // return URI, the server URL and the runtime URL fall back to empty strings.
      // DoSiteCollSpecificTasks defaults to true when null and otherwise must parse, or bool.Parse
      // throws.
      return ActivateSiteCollection(
                      Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(),
                      Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString(),
                      Service.ServiceObjects[0].Properties["SiteCollURL"].Value == null
                          ? string.Empty
                          : Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString(),
                      Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value == null
                          ? string.Empty
                          : Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value.ToString(),
                      Service.ServiceObjects[0].Properties["K2ServerUrl"].Value == null
                          ? string.Empty
                          : Service.ServiceObjects[0].Properties["K2ServerUrl"].Value.ToString(),
                      Service.ServiceObjects[0].Properties["SmartForms_Runtime_URL"].Value == null
                          ? string.Empty
                          : Service.ServiceObjects[0].Properties["SmartForms_Runtime_URL"].Value.ToString(),
                      smSosOnly,
                      Service.ServiceObjects[0].Properties["DoSiteCollSpecificTasks"].Value == null
                          || bool.Parse(Service.ServiceObjects[0].Properties["DoSiteCollSpecificTasks"].Value.ToString()));
    }

    /// <summary>
    /// Undoes forms check out as admin.
    /// </summary>
    /// <param name="guids">Full list with guids to undo the publication</param>
    /// <param name="userId">The user identifier.</param>
    public void UndoFormsCheckoutAsAdmin(Guid[] guids, string userId)
    {

      // Runs the [Form].[aUndoFormsCheckOut] stored procedure once for all given IDs. The IDs go
      // in as the single string built by BuildGuidsString, along with a fixed "noStack" client
      // stack.
      SqlConnection sqlConn = null;
      SqlCommand sqlCmd = null;

      sqlConn = GetOpenConnection();

      // The using disposes the command only.
      using (sqlCmd = new SqlCommand("[Form].[aUndoFormsCheckOut]", sqlConn))
      {
        sqlCmd.CommandType = CommandType.StoredProcedure;
        sqlCmd.Parameters.Clear();
        sqlCmd.Parameters.AddWithValue("@UserID", userId);
        sqlCmd.Parameters.AddWithValue("@IDs", BuildGuidsString(guids));
        sqlCmd.Parameters.AddWithValue("@ClientStack", "noStack");
        sqlCmd.ExecuteNonQuery();
      }
    }
    /// <summary>
    /// Undoes views check out as admin.
    /// </summary>
    /// <param name="guids">Full list with guids to undo the publication</param>
    /// <param name="userId">The user identifier.</param>
    public void UndoViewsCheckoutAsAdmin(Guid[] guids, string userId)
    {

      SqlConnection sqlConn = null;
      SqlCommand sqlCmd = null;

      sqlConn = GetOpenConnection();

      // Same steps as the forms variant, but against [Form].[aUndoViewsCheckOut].
      using (sqlCmd = new SqlCommand("[Form].[aUndoViewsCheckOut]", sqlConn))
      {
        sqlCmd.CommandType = CommandType.StoredProcedure;
        sqlCmd.Parameters.Clear();
        sqlCmd.Parameters.AddWithValue("@UserID", userId);
        sqlCmd.Parameters.AddWithValue("@IDs", BuildGuidsString(guids));
        sqlCmd.Parameters.AddWithValue("@ClientStack", "noStack");
        sqlCmd.ExecuteNonQuery();
      }
    }
    /// <summary>
    /// Deactivates Site Collection.
    /// </summary>
    /// <param name="Service">The Service.</param>
    /// <returns>DataTable.</returns>
    public DataTable DeactivateSiteCollection(ServiceInstance Service)
    {
      //Results table
      DataTable dtResultTable = new DataTable("resultTable");
      // Errors inside the try are written into the row instead of thrown. The method returns one
      // row holding "Success", or "Error" plus the message.
      DataRow row;

      // Save to Thread Principal
      IPrincipal webPrincipal = Thread.CurrentPrincipal;

      //Clear error status;
      dtResultTable.Locale = CultureInfo.InvariantCulture;
      dtResultTable.Columns.Add("k2_Int_Result", typeof(string));
      dtResultTable.Columns.Add("Error", typeof(string));
      row = dtResultTable.NewRow();

      // SiteCollURL and the permission check are handled before the try. A null property or a
      // failed check throws to the caller instead of filling the Error column.
      var spSiteCollUrl = Service.ServiceObjects[0].Properties["SiteCollURL"].Value.ToString();

      CheckUserHasApproveItemsPermissions(spSiteCollUrl);

      try
      {
        //tell the smartobject Service the the Site is no longer a k2 site -> clear the product Fiels
        using (var identity = WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          // Set executing principal
          Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

          //K2ServerUrl
          var k2ServerUrl = Service.ServiceObjects[0].Properties["K2ServerUrl"].Value.ToString();

          // A null UninstallAll becomes TryParse(null), which yields false. When it is true, K2URL
          // is sent empty instead of the server URL.
          var uninstallAll = false;
          bool.TryParse(Service.ServiceObjects[0].Properties["UninstallAll"].Value?.ToString(), out uninstallAll);

          // Remove CALRELIO Webappsettings data from Site Collection scoped settings web
          var sabbSiteCollectionRemoval = ConfigHelper.GenerateManagmentSmartObjectSystemName(
            GetGeneralSetting(Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(), string.Empty, "AppCatSiteUrl").Value,
            ManagmentSmartObjectType.CfgSite);

          //Execute SmartObject method through SmartAction
          ExecuteSmartObjectReadMethod(sabbSiteCollectionRemoval,
            "RemoveK2TrackingSetting",
            new Dictionary<string, string>
            {
              {"SiteCollectionURL", spSiteCollUrl},
              {"K2URL", uninstallAll ? string.Empty : k2ServerUrl }
            },
            true);

          // After the tracking setting is removed through the CfgSite management SmartObject, the
          // site's Title from GetSite on the SpSite management SmartObject is used as the provider
          // instance name.
          var spSiteProviderInstanceName = ExecuteSmartObjectReadMethod
            (ConfigHelper.GenerateManagmentSmartObjectSystemName(spSiteCollUrl, ManagmentSmartObjectType.SpSite), "GetSite", null, true)["Title"].Value;

          // An empty title skips the provider step, and the result is still "Success".
          if (!string.IsNullOrEmpty(spSiteProviderInstanceName))
          {
            // A separate client connection is opened with the host connection string, without
            // ImpersonateIfPassThrough, while running as the process identity.
            SmartObjectClientServer client2 = new SmartObjectClientServer();
            client2.CreateConnection();
            client2.Connection.Open(_hostServerConnectionString);

            using (client2.Connection)
            {
              //Get SmartObject according to the SystemName
              SmartObject smartOBJ = client2.GetSmartObject("com_K2_System_Sync_ProviderInstance");

              //Verify the SmartObject
              if (smartOBJ != null)
              {
                //Set the Method to be executed
                smartOBJ.MethodToExecute = "UpdateProviderInstanceStatus";

                //Set the InputProperties to be used
                //Adding parameters to be used for input properties in the ExecuteScalar
                smartOBJ.Methods["UpdateProviderInstanceStatus"].InputProperties["ProviderName"].Value = "SP";

                // Provider "SP", the instance named by the site title, and Enabled "No" are the
                // inputs, so the instance is marked disabled rather than removed.
                smartOBJ.Methods["UpdateProviderInstanceStatus"].InputProperties["ProviderInstanceName"].Value =
                  spSiteProviderInstanceName;

                smartOBJ.Methods["UpdateProviderInstanceStatus"].InputProperties["Enabled"].Value = "No";

                //Execute Method
                client2.ExecuteScalar(smartOBJ);
              }
            }
          }
        }
        // Reached only if every step in the impersonation block completed. A null SmartObject
        // still counts as success.
        row["k2_Int_Result"] = "Success";
      }
      catch (Exception ex)
      {
        // The exception message is recorded, and the principal is still restored in the finally.
        row["k2_Int_Result"] = "Error";
        row["Error"] = ex.Message;
      }
      finally // Always restore threadprincipal
      {
        // Restore Thread Principal
        if (webPrincipal != null)
        {
          Thread.CurrentPrincipal = webPrincipal;
          webPrincipal = null;
        }
      }

      //Write results to threads
      dtResultTable.Rows.Add(row);

      // The row is added after the finally on both the success and the error path.
      return dtResultTable;
    }

    /// <summary>
    /// Deactivates Site Collection.
    /// </summary>
    /// <param name="siteCollUrl">The site collection URL.</param>
    /// <param name="k2ServerUrl">The CALRELIO server URL.</param>
    /// <param name="uninstallAll">Whether everything is uninstalled.</param>
    /// <param name="applicationSiteUrl">The application site URL.</param>
    public void DeactivateSiteCollection(string siteCollUrl, string k2ServerUrl, bool uninstallAll, string applicationSiteUrl)
    {
      // Save to Thread Principal
      IPrincipal webPrincipal = Thread.CurrentPrincipal;

      // Takes its inputs directly and finds the provider instance name from the database instead
      // of the site's Title. It has no catch, so exceptions reach the caller after the principal
      // is restored.
      string spSiteProviderInstanceName = string.Empty;


      // The permission check runs before impersonation, under the caller's principal.
      CheckUserHasApproveItemsPermissions(siteCollUrl);

      try
      {
        using (var identity = WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          // Set executing principal
          Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

          // Remove CALRELIO Webappsettings data from Site Collection scoped settings web
          var sabbSiteCollectionRemoval = ConfigHelper.GenerateManagmentSmartObjectSystemName(
            GetGeneralSetting(applicationSiteUrl, string.Empty, "AppCatSiteUrl").Value,
            ManagmentSmartObjectType.CfgSite);

          // When uninstallAll is true, K2URL is sent empty.
          ExecuteSmartObjectReadMethod(sabbSiteCollectionRemoval, "RemoveK2TrackingSetting",
            new Dictionary<string, string>
            {
              {"SiteCollectionURL", siteCollUrl},
              {"K2URL", uninstallAll ? string.Empty : k2ServerUrl }
            },
            true);

          // Some additional process: to remove provider instance from site provider
          SqlConnection client = null;
          // The command and the reader each sit in a using block, and using (client) closes the
          // connection once the name lookup ends.
          SqlCommand command = null;
          SqlDataReader dataReader = null;

          //Connect to the database
          client = GetOpenConnection();

          // Retrieve GroupProvideName
          using (client)
          using (command = new SqlCommand("[HostServer].[GetSPGroupProviderName]", client))
          {
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Clear();
            // Only the first row's Name is used. When no row comes back, the name stays empty and
            // the SmartObject step is skipped.
            command.Parameters.AddWithValue("@SiteUrl", siteCollUrl);

            using (dataReader = command.ExecuteReader())
            {
              if (dataReader.Read())
              {
                spSiteProviderInstanceName = dataReader["Name"].ToString();
              }
            }
          }

          if (!string.IsNullOrEmpty(spSiteProviderInstanceName))
          {
            // Opened with the host connection string while still running as the process identity.
            SmartObjectClientServer client2 = new SmartObjectClientServer();
            client2.CreateConnection();
            client2.Connection.Open(_hostServerConnectionString);

            using (client2.Connection)
            {
              //Get SmartObject according to the SystemName
              SmartObject smartOBJ = client2.GetSmartObject("com_K2_System_Sync_ProviderInstance");

              //Verify the SmartObject
              if (smartOBJ != null)
              {
                //Set the Method to be executed
                smartOBJ.MethodToExecute = "DeleteProviderInstance";

                //Set the InputProperties to be used
                //Adding parameters to be used for input properties in the ExecuteScalar
                smartOBJ.Methods["UpdateProviderInstanceStatus"].InputProperties["ProviderName"].Value = "SP";

                smartOBJ.Methods["UpdateProviderInstanceStatus"].InputProperties["ProviderInstanceName"].Value =
                  spSiteProviderInstanceName;

                //Execute Method
                client2.ExecuteScalar(smartOBJ);
              }
            }

          }
        }
      }
      finally
      {
        // Restore Thread Principal
        if (webPrincipal != null)
        {
          Thread.CurrentPrincipal = webPrincipal;
          webPrincipal = null;
        }
      }
    }
    #endregion Internal Methods.
  }
}
