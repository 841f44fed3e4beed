/*
 * Exposes SharePoint integration operations as a hosted service. The host calls Init to hand over
 * marshalling objects; Init keeps the logger and reads database connection strings into one shared
 * Configuration. DescribeSchema and Execute each start by refreshing that Configuration from the
 * service settings (timeout, credentials, caching) through GetConfiguration. DescribeSchema then
 * lets Describe build the schema on Service. Execute takes the first service object and its first
 * method, routes that pair by name to one method on an Execution.Execute helper, and stores any
 * returned table in ServicePackage.ResultTable. Failures become error service messages with
 * IsSuccessful false, except authentication exceptions, which are rethrown.
 */
using System;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Definition;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Execution;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SmartObjects.Client;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;


namespace SourceCode.SmartObjects.Services.SharePoint.Integration
{
  /// <summary>
  /// Service assembly that the host creates, prepares through Init, and then calls to describe the
  /// schema and to run methods. All calls on one instance share the same Configuration object.
  /// </summary>
  public class IntegrationService : ServiceAssemblyBase, IHostableType
  {
    /// <summary>
    /// Default expiration, parsed from a resource string when the instance is constructed.
    /// Int32.Parse throws if that text is not an integer, so construction would then fail. The
    /// value is both the default registered in GetConfigSection and the fallback in
    /// GetConfiguration.
    /// </summary>
    private int _smartObjectCommonCachingExpiration = Int32.Parse(Properties.Resources.SmartObjectCommonCachingExpirationDefaultValue);
    /// <summary>
    /// Same pattern as the common caching default, applied to unsupported-list caching: parsed once
    /// from a resource, registered as the setting's default, and used as the fallback when the
    /// configured value is missing or not an integer.
    /// </summary>
    private int _unsupportedListCachingExpiration = Int32.Parse(Properties.Resources.UnsupportedListCachingExpirationDefaultValue);
    /// <summary>
    /// Static, so every instance shares one logger, and each Init call replaces it. The exception
    /// handlers in Execute pass it by ref, so the logging helper is able to assign it.
    /// </summary>
    private static ILogger _logger;
    /// <summary>
    /// One Configuration is reused for the life of the instance. Init fills the connection strings
    /// once. GetConfiguration overwrites timeout, credential and caching fields on every
    /// DescribeSchema or Execute call. The same object is then handed to Describe and to each
    /// Execute helper.
    /// </summary>
    private Configuration _configuration = new Configuration();

    /// <summary>
    /// Set by Init and passed into every Execute helper; null until Init has run.
    /// </summary>
    public IServiceMarshalling _serviceMarshalling;
    public IServerMarshaling _serverMarshalling;

    #region Constructors

    /// <summary>
    /// Does no setup. The marshalling objects, logger and connection strings all come from Init.
    /// </summary>
    public IntegrationService()
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Refreshes configuration, names the service from resource labels, then lets Describe add the
    /// service objects to Service. The schema is carried by Service itself, and the method returns
    /// null.
    /// </summary>
    public override String DescribeSchema()
    {
      try
      {
        // Must come first, so Describe sees the current timeout, credentials and caching flags
        // rather than the values from an earlier call.
        GetConfiguration();
        // The name and display metadata are set on Service before Describe runs, so they are
        // already in place when Describe adds objects to it.
        Service.Name = Resources.label_ServiceName;
        Service.MetaData.DisplayName = Resources.label_ServiceDisplayName;
        Service.MetaData.Description = Resources.label_ServiceDesc;

        // Describe gets the shared configuration, including the connection strings stored by Init.
        var describe = new Describe(_configuration);
        // Describe writes its service objects into the Service instance passed here, not into a
        // return value.
        describe.DescribeSchema(Service);

        return null;
      }
      finally
      {
      }
    }

    /// <summary>
    /// Handles one request. It blanks non-input properties, builds an execution helper, and
    /// dispatches on the object name and the method name. Results go to ServicePackage.ResultTable,
    /// and the outcome goes to IsSuccessful and ServiceMessages.
    /// </summary>
    public override void Execute()
    {
      // Declared outside the try so the finally block can clear it on every exit path.
      Execution.Execute execute = null;
      try
      {
        GetConfiguration();
        // Only ServiceObjects[0] and its Methods[0] are examined. Any property not listed as an
        // input is set to "", so helpers see only the values supplied for this method. Example:
        // properties Id, Title and Url with inputs [Id] leave Title and Url as "".
        foreach (Property p in Service.ServiceObjects[0].Properties)
        {
          bool found = false;
          // Linear scan with string ==, so the name comparison is ordinal and case-sensitive.
          foreach (string input in Service.ServiceObjects[0].Methods[0].InputProperties)
          {
            if (input == p.Name)
            {
              found = true;
              break;
            }
          }
          if (!found)
          {
            p.Value = "";
          }
        }

        // Only the read matters here; its value is not used. An AuthenticationException from it is
        // rethrown and then also passes the outer AuthenticationException catch unchanged.
        try
        {
          string userName = Service.ServiceConfiguration.ServiceAuthentication.UserName;
        }
        catch (SourceCode.Hosting.Exceptions.AuthenticationException)
        {
          throw;
        }
        catch (Exception)
        {
          // Any other failure from the read is rethrown too, and the outer general catch logs it
          // and turns it into an error message.
          throw;
        }

        // Built per call from this assembly, the refreshed configuration and the marshalling
        // objects from Init; released in the finally block.
        execute = new Execution.Execute(this, _configuration, _serviceMarshalling, _serverMarshalling);

        // Names are upper-cased with the invariant culture, so matching ignores case and does not
        // depend on the server culture. For example, "getList" and "GETLIST" select the same
        // branch.
        switch (Service.ServiceObjects[0].Name.ToUpperInvariant())
        {
          case "SHAREPOINTINTEGRATIONEVENT":
            // Inside each object group, method names are matched the same way. A method name not
            // listed marks the call failed, adds an error built from ServiceObjectNotFound with
            // the service object's name, and returns before the success assignment.
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "GETLIST":
                // Cases that assign ResultTable return rows to the caller. Cases that only call
                // the helper leave ResultTable as it was.
                ServicePackage.ResultTable = execute.ExecuteEventGetList(Service);
                break;
              case "LOAD":
                ServicePackage.ResultTable = execute.ExecuteEventLoad(Service);
                break;
              default:
                ServicePackage.IsSuccessful = false;
                // The message text is formatted with the invariant culture, and severity Error is
                // attached.
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // Setting records support the widest set of CRUD-style methods of the object groups;
          // each method name maps to one helper call.
          case "SHAREPOINTINTEGRATIONSETTING":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "GETLIST":
                ServicePackage.ResultTable = execute.ExecuteGetList(Service);
                break;
              case "LOAD":
                ServicePackage.ResultTable = execute.ExecuteLoad(Service);
                break;
              case "LOADWITHID":
                ServicePackage.ResultTable = execute.ExecuteLoadWithId(Service);
                break;
              case "CREATE":
                // Create and Update hand back the helper's table. The Delete, Reset, ResetSiteURLs
                // and UpdateChangeToken branches return no rows, so their result is only success
                // or an exception.
                ServicePackage.ResultTable = execute.ExecuteCreate(Service);
                break;
              case "UPDATE":
                ServicePackage.ResultTable = execute.ExecuteUpdate(Service);
                break;
              case "LOADWITHOUTID":
                ServicePackage.ResultTable = execute.ExecuteLoadWithoutId(Service);
                break;
              case "DELETE":
                execute.ExecuteDelete(Service);
                break;
              case "RESET":
                execute.ExecuteReset(Service);
                break;
              case "RESETSITEURLS":
                execute.ExecuteResetSiteURLs(Service);
                break;
              case "DELETESITESETTINGS":
                // DeleteSiteSettings differs from Delete in that it returns a table from the
                // helper.
                ServicePackage.ResultTable = execute.ExecuteDeleteSiteSettings(Service);
                break;
              case "GETSHAREPOINTLISTSUBSCRIPTION":
                ServicePackage.ResultTable = execute.ExecuteGetListSubscription(Service);
                break;
              case "UPDATECHANGETOKEN":
                execute.ExecuteUpdateChangeToken(Service);
                break;
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          case "SHAREPOINTINTEGRATIONFORMSUBMITTYPE":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "GETLIST":
                ServicePackage.ResultTable = execute.ExecuteFormSubmitTypesGetList(Service);
                break;
              case "LOAD":
                ServicePackage.ResultTable = execute.ExecuteFormSubmitTypesLoad(Service);
                break;
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // The largest group. Each method name maps to one helper call, apart from four
          // variations: GETFORMS sets paging, the package and refactor calls turn off
          // AllowFallbackToSelf, and two calls take no Service argument.
          case "SHAREPOINTINTEGRATIONHELPERMETHODS":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "SETSERVICETYPEISFEATURE":
                execute.SetServiceTypeIsFeature(Service);
                break;
              case "SETFEATURESTATUS":
                execute.SetFeatureStatus(Service);
                break;
              case "GETBUILDANDUPDATEHISTORY":
                ServicePackage.ResultTable = execute.GetBuildAndUpdateHistory(Service);
                break;
              case "CHECKISLISTFORMSURLLEGACY":
                ServicePackage.ResultTable = execute.CheckIsListFormsUrlLegacy(Service);
                break;
              case "GETSHAREPOINTWORKFLOWEVENTBYID":
                ServicePackage.ResultTable = execute.GetSharePointWorkflowEventByID(Service);
                break;
              case "UPDATEWEBHOOKDETAILS":
                execute.UpdateWebhookDetails(Service);
                break;
              case "UPDATEWEBHOOKDETAILSTONULL":
                execute.UpdateWebhookDetailsToNull(Service);
                break;
              case "GETLEGACYSHAREPOINTWORKFLOWEVENTSETTINGSIDS":
                ServicePackage.ResultTable = execute.GetLegacySharePointWorkflowEventSettingsIDs(Service);
                break;
              case "GETPROCESSSHAREPOINTSETTINGSCOLLECTION":
                ServicePackage.ResultTable = execute.GetProcessSharePointSettingsCollection(Service);
                break;
              case "UPDATEPROCESSSHAREPOINTWORKFLOWEVENT":
                execute.UpdateProcessSharePointWorkflowEvent(Service);
                break;
              case "UPDATEGENRALSETTINGSAPPSITEURL":
                execute.UpdateGenralSettingsAppSiteUrl(Service);
                break;
              case "UPDATEGENRALSETTINGSAPPCATSITEURL":
                execute.UpdateGenralSettingsAppCatSiteUrl(Service);
                break;
              case "UPDATEGENRALSETTINGSSITEAPPCONNECTION":
                execute.UpdateGenralSettingsSiteAppConnection(Service);
                break;
              case "GETAPPCATSITEURLVALUE":
                ServicePackage.ResultTable = execute.GetAppCatSiteURLValue(Service);
                break;
              case "GETSHAREPOINTLISTNAME":
                ServicePackage.ResultTable = execute.GetSPListName(Service);
                break;
              case "GETSHAREPOINTLISTDETAILS":
                ServicePackage.ResultTable = execute.GetSharePointListDetails(Service);
                break;
              case "GETSHAREPOINTLISTUNSUPPORTEDFIELDS":
                ServicePackage.ResultTable = execute.GetListUnsupportedFields(Service);
                break;
              case "ISFORMSGENERATIONSUPPORTED":
                ServicePackage.ResultTable = execute.IsFormsGenerationSupported(Service);
                break;
              case "ISLISTSUPPORTED":
                ServicePackage.ResultTable = execute.IsListSupported(Service);
                break;
              case "GETSHAREPOINTLISTUNSUPPORTEDCONTENTTYPES":
                ServicePackage.ResultTable = execute.GetListUnsupportedContentTypes(Service);
                break;
              case "GENERATEARTIFACTSFORSHAREPOINTLIST":
                ServicePackage.ResultTable = execute.GenerateArtifactsForSharePointList(Service);
                break;
              case "GENERATESMARTFORMSFORSHAREPOINTLIST":
                ServicePackage.ResultTable = execute.GenerateSmartFormsForSharePointList(Service);
                break;
              case "GENERATESMARTFORMSREPORTSFORWORKFLOWS":
                ServicePackage.ResultTable = execute.GenerateSmartFormsReportsForWorkflows(Service);
                break;
              case "GETFORMNAMESFORCURRENTLIST":
                ServicePackage.ResultTable = execute.GetFormNamesForCurrentList(Service);
                break;
              case "GETSHAREPOINTLISTFORMSURL":
                ServicePackage.ResultTable = execute.GetSharePointListFormsUrl(Service);
                break;
              case "SETSHAREPOINTLISTFORMSURL":
                execute.SetSharePointListFormsUrl(Service);
                break;
              case "DOESANYLISTFORMSURLEXIST":
                ServicePackage.ResultTable = execute.DoesAnyListFormsUrlExist(Service);
                break;
              case "SETSHAREPOINTLISTFORMSURLFROMXML":
                execute.SetSharePointListFormsUrlFromXml(Service);
                break;
              case "RESETSHAREPOINTLISTFORMSURL":
                ServicePackage.ResultTable = execute.ResetSharePointListFormsUrl(Service);
                break;
              case "GETFORMS":
                // HandledPaging is set true before the helper receives PageNumber and PageSize,
                // which marks paging as done inside GetForms for this call.
                HandledPaging = true;
                // Page number and size come from the ServicePackage, not from the service object's
                // properties.
                ServicePackage.ResultTable = execute.GetForms(Service, ServicePackage.PageNumber, ServicePackage.PageSize);
                break;
              case "GETFORMSPERCATEGORY":
                ServicePackage.ResultTable = execute.GetFormsPerCategory(Service);
                break;
              case "GETFORMSPERCATEGORYASCURRENTUSER":
                ServicePackage.ResultTable = execute.GetFormsPerCategoryAsCurrentUser(Service);
                break;
              case "REFRESHGENERATEDSERVICEOBJECT":
                execute.RefreshGeneratedServiceObject(Service);
                break;
              case "REGISTERSHAREPOINTEVENTS":
                execute.RegisterSharePointEvents(Service);
                break;
              case "REMOVESHAREPOINTDYNAMICWORKFLOWLINKING":
                execute.RemoveSharePointDynamicWorkflowLinking(Service);
                break;
              case "REMOVESHAREPOINTEVENTS":
                ServicePackage.ResultTable = execute.RemoveSharePointEvents(Service);
                break;
              case "CHECKIFWORKFLOWISOFFICE":
                ServicePackage.ResultTable = execute.CheckIfWorkflowIsOffice(Service);
                break;
              case "CHECKIFWORKFLOWISOFFICESITEURL":
                ServicePackage.ResultTable = execute.CheckIfWorkflowIsOfficeSiteURL(Service);
                break;
              case "REMOVEALLSHAREPOINTEVENTS":
                ServicePackage.ResultTable = execute.RemoveAllSharePointEvents(Service);
                break;
              case "REMOVEK2APP":
                ServicePackage.ResultTable = execute.RemoveK2App(Service);
                break;
              case "SAVEGENERALSETTING":
                ServicePackage.ResultTable = execute.SaveGeneralSetting(Service);
                break;
              case "GETGENERALSETTING":
                ServicePackage.ResultTable = execute.GetGeneralSetting(Service);
                break;
              case "DELETEGENERALSETTING":
                ServicePackage.ResultTable = execute.DeleteGeneralSetting(Service);
                break;
              case "LISTGENERALSETTINGS":
                ServicePackage.ResultTable = execute.ListGeneralSettings(Service);
                break;
              case "EXECUTESMARTOBJECTMETHOD":
                ServicePackage.ResultTable = execute.ExecuteSmartObject(Service);
                break;
              case "MANAGEVELVADEXETTINGS":
                execute.ManageVelvaDexettings(Service);
                break;
              case "GETVELVADEXETTINGS":
                ServicePackage.ResultTable = execute.GetVelvaDexettings(Service);
                break;
              case "MANAGEK2APPLICATIONFORMS":
                ServicePackage.ResultTable = execute.ManageK2ApplicationForms(Service);
                break;
              case "MANAGESMARTFORMSENVIRONMENTFIELDS":
                ServicePackage.ResultTable = execute.ManageSmartFormsEnvironmentFields(Service);
                break;
              case "GETSMARTFORMSENVIRONMENTFIELDS":
                ServicePackage.ResultTable = execute.GetSmartFormsEnvironmentFields(Service);
                break;
              case "GETSHAREPOINTSITEGROUPS":
                ServicePackage.ResultTable = execute.GetSharePointSiteGroups(Service);
                break;
              case "MANAGESHAREPOINTMANAGEMENTSMARTOBJECTS":
                execute.ManageSharePointManagementSmartObjects(Service);
                break;
              case "CREATEEMPTYSHAREPOINTSERVICEINSTANCE":
                ServicePackage.ResultTable = execute.CreateEmptySharePointServiceInstance(Service);
                break;
              case "MANAGESHAREPOINTLISTSMARTOBJECT":
                ServicePackage.ResultTable = execute.ManageSharePointListSmartObject(Service);
                break;
              case "ISUSERINANYONEGROUP":
                ServicePackage.ResultTable = execute.IsUserInAnyOneGroup(Service);
                break;
              case "GETSOLUTIONPARTICIPANTS":
                ServicePackage.ResultTable = execute.GetSolutionParticipants(Service);
                break;
              case "MANAGESPRESOURCE":
                ServicePackage.ResultTable = execute.ManageSPResource(Service);
                break;
              case "MANAGESPS2SRESOURCE":
                ServicePackage.ResultTable = execute.ManageSPS2SResource(Service);
                break;
              case "MANAGESPUPS2SRESOURCE":
                ServicePackage.ResultTable = execute.ManageSPUPS2SResource(Service);
                break;
              case "MANAGEAADRESOURCE":
                ServicePackage.ResultTable = execute.ManageAADResource(Service);
                break;
              case "MANAGEMSONLINERESOURCE":
                ServicePackage.ResultTable = execute.ManageMSOnlineResource(Service);
                break;
              case "GETCONFIGURESERVERDETAILS":
                ServicePackage.ResultTable = execute.GetConfigureServerDetails(Service);
                break;
              case "MANAGEOAUTHTOKEN":
                ServicePackage.ResultTable = execute.ManageOAuthToken(Service);
                break;
              case "MANAGEAADTOKEN":
                ServicePackage.ResultTable = execute.ManageAADToken(Service);
                break;
              case "MANAGEMSONLINETOKEN":
                ServicePackage.ResultTable = execute.ManageMSOnlineToken(Service);
                break;
              case "CHECKACCESS":
                ServicePackage.ResultTable = execute.CheckAccess(Service);
                break;
              case "GETDESIGNTOOLSSETTINGS":
                ServicePackage.ResultTable = execute.GetDesignToolsSettings(Service);
                break;
              case "MANAGESPLABELGROUPPROVIDER":
                execute.ManageSPLabelGroupProvider(Service);
                break;
              case "GETK2FQNFORSHAREPOINTUSERS":
                ServicePackage.ResultTable = execute.GetK2FQNForSharePointUsers(Service);
                break;
              case "GETK2FQNFORSHAREPOINTGROUPS":
                ServicePackage.ResultTable = execute.GetK2FQNForSharePointGroups(Service);
                break;
              case "GETK2EMAILSFORSHAREPOINTUSERS":
                ServicePackage.ResultTable = execute.GetK2EmailsForSharePointUsers(Service);
                break;
              case "GETK2EMAILSFORSHAREPOINTGROUPMEMBERS":
                ServicePackage.ResultTable = execute.GetK2EmailsForSharePointGroupMembers(Service);
                break;
              case "GETCONTENTTYPES":
                ServicePackage.ResultTable = execute.GetContentTypes(Service);
                break;
              case "COMPARESERVICEOBJECTS":
                ServicePackage.ResultTable = execute.CompareServiceObjects(Service);
                break;
              case "COMPARESERVICEOBJECTSBYMODIFIEDDATE":
                ServicePackage.ResultTable = execute.CompareServiceObjectsByModifiedDate(Service);
                break;
              case "DELETESHAREPOINTHIDDENLIST":
                ServicePackage.ResultTable = execute.DeleteSharePointHiddenList(Service);
                break;
              case "MANAGEAADCONFIGURATION":
                ServicePackage.ResultTable = execute.ManageAADConfiguration(Service);
                break;
              case "ADDUSERTOK2ROLE":
                execute.AddUserToK2Role(Service);
                break;
              case "GETLISTREPORTFORMURL":
                ServicePackage.ResultTable = execute.GetListReportFormUrl(Service);
                break;
              case "CHECKSMOLINKEDFORWFDESIGNER":
                ServicePackage.ResultTable = execute.CheckSmOLinkedForWFDesigner(Service);
                break;
              case "MANAGEFORMSETTINGSDATA":
                ServicePackage.ResultTable = execute.ManageFormsSettingsData(Service);
                break;
              case "GETK2FORSHAREPOINTFORMDETAILS":
                ServicePackage.ResultTable = execute.GetK2ForSharePointFormDetails(Service);
                break;
              case "GETK2FORSHAREPOINTVIEWDETAILS":
                ServicePackage.ResultTable = execute.GetK2ForSharePointViewDetails(Service);
                break;
              case "GETSMARTOBJECTSPERSITE":
                ServicePackage.ResultTable = execute.GetSmartObjectsPerSite(Service);
                break;
              case "LINKORUNLINKSMARTOBJECTPERSITE":
                execute.LinkOrUnlinkSmartOjectPerSite(Service);
                break;
              case "GETNONGENERATEDLISTSORLIBRARIESPERSITE":
                ServicePackage.ResultTable = execute.GetNonGeneratedListsOrLibrariesPerSite(Service);
                break;
              case "MANAGEMULTIPLESHAREPOINTLISTSMARTOBJECT":
                execute.ManageMultipleSharePointListSmartObject(Service);
                break;
              case "RENAMESHAREPOINTLISTARTIFACTS":
                ServicePackage.ResultTable = execute.RenameSharePointListArtifacts(Service);
                break;
              case "REFRESHIDENTITYCACHESPGROUP":
                execute.RefreshIdentityCacheSPGroup(Service);
                break;
              case "BUILDSHAREPOINTURL":
                ServicePackage.ResultTable = execute.BuildSharePointUrl(Service);
                break;
              case "BEGINLOADPACKAGE":
                // AllowFallbackToSelf is switched off before the helper runs, so it stays off even
                // if the helper throws. The same is done for CheckPackageCompatibility,
                // RefactorSPSiteAndListName, BeginRefactorSharePointArtifactsOnly,
                // BeginRefactorModel and BeginAutoResolve below.
                ServicePackage.AllowFallbackToSelf = false;
                ServicePackage.ResultTable = execute.BeginLoadPackage(Service);
                break;
              case "CHECKPACKAGECOMPATIBILITY":
                ServicePackage.AllowFallbackToSelf = false;
                execute.CheckPackageCompatibility(Service);
                break;
              case "REFACTORSPSITEANDLISTNAME":
                ServicePackage.AllowFallbackToSelf = false;
                execute.RefactorSPSiteAndListName(Service);
                break;
              case "BEGINREFACTORSHAREPOINTARTIFACTS":
                ServicePackage.AllowFallbackToSelf = false;
                execute.BeginRefactorSharePointArtifactsOnly(Service);
                break;
              case "BEGINREFACTORMODEL":
                ServicePackage.AllowFallbackToSelf = false;
                execute.BeginRefactorModel(Service);
                break;
              case "BEGINAUTORESOLVE":
                ServicePackage.AllowFallbackToSelf = false;
                execute.BeginAutoResolve(Service);
                break;
              case "GETSOURCELISTS":
                ServicePackage.ResultTable = execute.GetSourceListsForRemapping(Service);
                break;
              case "GETLISTFIELDS":
                ServicePackage.ResultTable = execute.GetListFields(Service);
                break;
              case "GETTARGETLISTS":
                ServicePackage.ResultTable = execute.GetTargetListsForRemapping(Service);
                break;
              case "GETREMAPPEDCOLUMNS":
                ServicePackage.ResultTable = execute.GetRemappedColumns(Service);
                break;
              case "VALIDATEUSERRIGHTSFORDEPLOYMENTSERVER":
                ServicePackage.ResultTable = execute.ValidateUserRightsForDeploymentServer(Service);
                break;
              case "GETCATEGORIESANDDATAWITHOUTRIGHTSFORDEPLOYMENTSERVER":
                ServicePackage.ResultTable = execute.GetCategoriesAndDataWithoutRightsForDeploymentServer(Service);
                break;
              case "BEGINDEPLOYPACKAGE":
                // The deploy and generate calls come as Begin and End pairs routed to separate
                // helper methods; this switch keeps no state between the two.
                ServicePackage.ResultTable = execute.BeginDeployPackage(Service);
                break;
              case "ENDDEPLOYPACKAGE":
                ServicePackage.ResultTable = execute.EndDeployPackage(Service);
                break;
              case "BEGINGENERATEPACKAGE":
                ServicePackage.ResultTable = execute.BeginGeneratePackage(Service);
                break;
              case "ENDGENERATEPACKAGE":
                ServicePackage.ResultTable = execute.EndGeneratePackage(Service);
                break;
              case "COMPARELISTS":
                ServicePackage.ResultTable = execute.CompareLists(Service);
                break;
              case "COMPARESMARTOBJECTSIGNATURE":
                ServicePackage.ResultTable = execute.CompareSmartObjectSignature(Service);
                break;
              case "CREATEAADSMARTOBJECTS":
                ServicePackage.ResultTable = execute.CreateAADSmartObjects(Service);
                break;
              case "MANAGESOLUTIONDESIGNERSERVERRIGHTS":
                execute.ManageSolutionDesignerServerRights(Service);
                break;
              case "GETDESIGNERDATA":
                ServicePackage.ResultTable = execute.GetDesignerData(Service);
                break;
              case "ACTIVATEDESIGNERSPWIZARDS":
                // Called without the Service argument, so none of the request's property values
                // reach it.
                execute.ActivateDesignerSPWizards();
                break;
              case "DENYADDANDCUSTOMIZEPAGES":
                ServicePackage.ResultTable = execute.DenyAddAndCustomizePages(Service);
                break;
              case "GETAPPITSPONPREMMSORESOURCENAME":
                ServicePackage.ResultTable = execute.GetAppitSPOnpremMSOResourceName(Service);
                break;
              case "REMOVEREMOTEEVENTRECEIVERPERWORKFLOW":
                execute.ExecuteRemoveRemoteEventReceiverPerWorkflow(Service);
                break;
              case "ACTIVATESITECOLLECTION":
                ServicePackage.ResultTable = execute.ActivateSiteCollection(Service);
                break;
              case "DEACTIVATESITECOLLECTION":
                ServicePackage.ResultTable = execute.DeactivateSiteCollection(Service);
                break;
              case "GETACTIVATEDSITECOLLECTIONS":
                ServicePackage.ResultTable = execute.GetActivatedSiteCollections(Service);
                break;
              case "VALIDATESITECOLLECTIONURL":
                ServicePackage.ResultTable = execute.ValidateSiteCollectionUrl(Service);
                break;
              case "ACTIVATESITECOLLECTIONS":
                ServicePackage.ResultTable = execute.ActivateSiteCollections(Service);
                break;
              case "GETSITESWITHACTIVEAPP":
                ServicePackage.ResultTable = execute.GetSitesWithActiveApp(Service);
                break;
              case "UNINSTALLSITECOLLAPPS":
                ServicePackage.ResultTable = execute.UninstallSiteCollApps(Service);
                break;
              case "MANAGEK2SERVERURL":
                ServicePackage.ResultTable = execute.ManageK2ServerURL(Service);
                break;
              case "GETK2SERVERLIST":
                ServicePackage.ResultTable = execute.GetK2ServerList(Service);
                break;
              case "GETK2SERVERCOUNT":
                ServicePackage.ResultTable = execute.GetK2ServerCount(Service);
                break;
              case "GETSITEACTIVATIONSTATUS":
                ServicePackage.ResultTable = execute.GetSiteActivationStatus(Service);
                break;
              case "GETSITEUNINSTALLATIONSTATUS":
                ServicePackage.ResultTable = execute.GetSiteUninstallationStatus(Service);
                break;
              case "GETSITECOUNTFORACTIVATION":
                ServicePackage.ResultTable = execute.GetSiteCountForActivation(Service);
                break;
              case "GETSITECOUNTFORUNINSTALLATION":
                ServicePackage.ResultTable = execute.GetSiteCountForUninstallation(Service);
                break;
              case "RESETSITECOLLACTIVATIONSTATE":
                ServicePackage.ResultTable = execute.ResetSiteCollActivationState(Service);
                break;
              case "RESETSITECOLLUNINSTALLSTATE":
                ServicePackage.ResultTable = execute.ResetSiteCollUninstallState(Service);
                break;
              case "GETK2SERVERURLFORSITE":
                ServicePackage.ResultTable = execute.GetK2ServerUrlForSite(Service);
                break;
              case "ENSURESITECOLLECTIONINFO":
                ServicePackage.ResultTable = execute.EnsureSiteCollectionInfo(Service);
                break;
              case "UPDATETENANTMANAGEMENTSMARTOBJECTS":
                ServicePackage.ResultTable = execute.UpdateTenantManagementSmartObjects(Service);
                break;
              case "GETSITERELATIVEURLFORSITE":
                ServicePackage.ResultTable = execute.GetSiteRelativeUrlForSite(Service);
                break;
              case "GETFEATURESTATUS":
                ServicePackage.ResultTable = execute.GetFeatureStatus(Service);
                break;
              case "CHECKIFWORKFLOWEXISTS":
                ServicePackage.ResultTable = execute.CheckIfWorkflowExists(Service);
                break;
              case "MANAGEECBACTIONS":
                ServicePackage.ResultTable = execute.ManageECBActions(Service);
                break;
              case "GETSPFXAPPDETAILS":
                ServicePackage.ResultTable = execute.GetSPFXAppDetails(Service);
                break;
              case "SUBSCRIBELISTWEBHOOKS":
                ServicePackage.ResultTable = execute.SubscribeListWebhooks(Service);
                break;
              case "UPDATEWEBHOOKSUBSCRIPTION":
                ServicePackage.ResultTable = execute.UpdateWebhookSubscription(Service);
                break;                
              case "UNSUBSCRIBELISTWEBHOOKS":
                ServicePackage.ResultTable = execute.UnSubscribeListWebhooks(Service);
                break;
              case "GETWEBHOOKSUBSCRIPTIONS":
                ServicePackage.ResultTable = execute.GetListSubscriptions(Service);
                break;
              case "GETWEBHOOKSUBSCRIPTIONDETAILS":
                ServicePackage.ResultTable = execute.GetSubscriptionDetails(Service);
                break;
              case "GETCHANGEDLISTITEMS":
                ServicePackage.ResultTable = execute.GetListChanges(Service);
                break;
              case "PROCESSLISTCHANGES":
                ServicePackage.ResultTable = execute.ProcessListChanges(Service);
                break;
              case "CREATELISTSUBSCRIPTION":
                ServicePackage.ResultTable = execute.CreateListSubscription(Service);
                break;
              case "DELETELISTSUBSCRIPTION":
                ServicePackage.ResultTable = execute.DeleteListSubscription(Service);
                break;
              case "REFRESHALLLISTSUBSCRIPTION":
                ServicePackage.ResultTable = execute.RefreshAllListSubscription(Service);
                break;
              case "RESETCHANGETOKEN":
                ServicePackage.ResultTable = execute.ResetChangeToken(Service);
                break;
              case "REMOVEDISCARDEDCHECKOUTS":
                ServicePackage.ResultTable = execute.RemoveDiscardedCheckouts(Service);
                break;
              // Same failure path as the other groups: error message, IsSuccessful false, early
              // return.
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // Setting events have read methods that return tables; Create, Delete and DeleteAll only
          // act.
          case "SHAREPOINTINTEGRATIONSETTINGEVENT":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "GETLIST":
                ServicePackage.ResultTable = execute.ExecuteSettingEventGetList(Service);
                break;
              case "LOAD":
                ServicePackage.ResultTable = execute.ExecuteSettingEventLoad(Service);
                break;
              case "CREATE":
                // Returns nothing, unlike the workflow CREATE branch further down, which assigns
                // the helper's table.
                execute.ExecuteSettingEventCreate(Service);
                break;
              case "DELETE":
                execute.ExecuteSettingEventDelete(Service);
                break;
              case "DELETEALL":
                execute.ExecuteSettingEventDeleteAll(Service);
                break;
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // Workflow methods cover lookup by name, per site and list, starting, status saving and
          // process information.
          case "SHAREPOINTINTEGRATIONWORKFLOW":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "GETLIST":
                ServicePackage.ResultTable = execute.ExecuteWorkflowGetList(Service);
                break;
              case "LOAD":
                ServicePackage.ResultTable = execute.ExecuteWorkflowLoad(Service);
                break;
              case "LOADWITHWORKFLOWNAME":
                ServicePackage.ResultTable = execute.ExecuteWorkflowLoadWithWorkflowName(Service);
                break;
              case "LOADSITELISTSMARTOBJECTNAME":
                ServicePackage.ResultTable = execute.ExecuteWorkflowLoadSiteListSmartObjectName(Service);
                break;
              case "CREATE":
                // Here Create produces a result table, while workflow-event Create below does not.
                ServicePackage.ResultTable = execute.ExecuteWokflowCreate(Service);
                break;
              case "DELETE":
                execute.ExecuteWorkflowDelete(Service);
                break;
              case "GETWORKFLOWFULLNAMES":
                ServicePackage.ResultTable = execute.ExecuteGetWorkflowFullNames(Service);
                break;
              case "GETWORKFLOWSPERSITEANDLIST":
                ServicePackage.ResultTable = execute.ExecuteGetWorkflowsPerSiteAndList(Service);
                break;
              case "GETDELIMITEDWORKFLOWSFULLNAMEPERSITEANDLIST":
                ServicePackage.ResultTable = execute.GetDelimitedWorkflowsFullnamePerSiteAndList(Service);
                break;
              case "STARTWORKFLOW":
                // Starting a workflow returns no rows; success is reported only through
                // IsSuccessful.
                execute.ExecuteStartWorkflow(Service);
                break;
              case "SAVESTATUS":
                ServicePackage.ResultTable = execute.ExecuteWokflowSaveStatus(Service);
                break;
              case "GETPROCESSFIELDINFORMATION":
                ServicePackage.ResultTable = execute.GetProcessFieldInformation(Service);
                break;
              case "GETPROCESSINSTANCEINFORMATION":
                ServicePackage.ResultTable = execute.GetProcessInstanceInformation(Service);
                break;
              case "REGISTEREVENTBUSPROCESSSTARTERCUSTOMEVENT":
                execute.RegisterEventBusProcessStarterCustomEvent(Service);
                break;
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // Workflow events support the basic read, create and delete methods.
          case "SHAREPOINTINTEGRATIONWORKFLOWEVENT":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "GETLIST":
                ServicePackage.ResultTable = execute.ExecuteWorkflowEventGetList(Service);
                break;
              case "LOAD":
                ServicePackage.ResultTable = execute.ExecuteWorkflowEventLoad(Service);
                break;
              case "CREATE":
                execute.ExecuteWokflowEventCreate(Service);
                break;
              case "DELETE":
                execute.ExecuteWorkflowEventDelete(Service);
                break;
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // Helpers grouped separately from the SharePoint-specific helpers above.
          case "SHAREPOINTINTEGRATIONNONSHAREPOINTHELPERMETHODS":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "GETRECURRENCEXML":
                ServicePackage.ResultTable = execute.GetRecurrenceXML(Service);
                break;
              case "GETRECURRENCEPROPERTIES":
                ServicePackage.ResultTable = execute.GetRecurrenceProperties(Service);
                break;
              case "GETWORKFLOWNAME":
                ServicePackage.ResultTable = execute.GetWorkflowName(Service);
                break;
              case "CHECKUSERWORKFLOWSTARTRIGHTS":
                ServicePackage.ResultTable = execute.CheckUserWorkflowStartRights(Service);
                break;
              case "GETIDENTITYRESOLVINGENABLED":
                // Takes no Service argument; its result depends only on the helper and its
                // configuration.
                ServicePackage.ResultTable = execute.GetIdentityResolvingEnabled();
                break;
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // SEARCH is the only method accepted here.
          case "SHAREPOINTINTEGRATIONPEOPLEPICKERSEARCH":
            switch (Service.ServiceObjects[0].Methods[0].Name.ToUpperInvariant())
            {
              case "SEARCH":
                ServicePackage.ResultTable = execute.ExecutePeoplePickerSearch(Service);
                break;
              default:
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format(CultureInfo.InvariantCulture, Resources.ServiceObjectNotFound, Service.ServiceObjects[0].Name), MessageSeverity.Error));
                return;
            }
            break;
          // An unrecognised object name calls nothing and falls through to the success assignment
          // without setting a result table.
          default:
            break;
        }

        // Reached only when a case finished without throwing; every unknown-method branch has
        // already returned.
        ServicePackage.IsSuccessful = true;
      }
      catch (SourceCode.Hosting.Exceptions.AuthenticationException)
      {
        // Rethrown as is. This catch sits ahead of the general catch, so authentication failures
        // are not turned into service messages.
        throw;
      }
      catch (SourceCode.SmartObjects.Client.SmartObjectException sex)
      {
        // Logs first, then builds one line per BrokerData entry, numbered from 1. Two entries with
        // messages a and b give "Thread 1: a" and "Thread 2: b" on separate lines.
        ExceptionHandler.LogExceptionToHostServer(sex, "IntegrationService.Execute", "IntegrationService.Execute", ref _logger);
        System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder();
        int threadCounter = 0;
        foreach (SmartObjectExceptionData exceptionData in sex.BrokerData)
        {
          messageBuilder.AppendLine(String.Format(CultureInfo.InvariantCulture, "Thread {0}: {1}", ++threadCounter, exceptionData.Message));
        }
        // The broker messages go into one error message, and the exception's full text travels as
        // the third ServiceMessage argument.
        ServicePackage.IsSuccessful = false;
        ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(messageBuilder.ToString(), MessageSeverity.Error, sex.ToString()));
      }
      catch (AggregateException aex)
      {
        // C# requires this catch to precede the general Exception catch. Each inner exception is
        // reported as its own numbered line.
        System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder();
        int threadCounter = 0;
        foreach (Exception innerException in aex.InnerExceptions)
        {
          // Each inner exception is logged separately, so the log shows every failure and not only
          // the aggregate.
          ExceptionHandler.LogExceptionToHostServer(innerException, "IntegrationService.Execute", "IntegrationService.Execute", ref _logger);
          // Text comes from the exception handler's builder, which combines the exception with its
          // Data collection.
          string exceptionDataMessage = ExceptionHandler.BuildErrorMessageFromExceptionAndDataCollection(innerException);
          messageBuilder.AppendLine(String.Format(CultureInfo.InvariantCulture, "Thread {0}: {1}", ++threadCounter, exceptionDataMessage));
        }

        ServicePackage.IsSuccessful = false;
        // All inner messages are joined into a single error entry, with the aggregate's full text
        // attached.
        ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(messageBuilder.ToString(), MessageSeverity.Error, aex.ToString()));
      }
      catch (Exception ex)
      {
        // Catches everything not handled above. It logs, reports one error message, then may add a
        // Retry-After hint.
        ExceptionHandler.LogExceptionToHostServer(ex, "IntegrationService.Execute", "IntegrationService.Execute", ref _logger);
        // Built the same way as each inner message in the aggregate handler.
        string message = ExceptionHandler.BuildErrorMessageFromExceptionAndDataCollection(ex);
        ServicePackage.IsSuccessful = false;
        ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(message, MessageSeverity.Error, ex.ToString()));

        // Add retry message if error is 429
        System.Net.WebException webEx = ex as System.Net.WebException;
        // webEx is null for any exception that is not a WebException. The null-conditional then
        // gives a null message, and the retry block is skipped.
        string webExMessage = webEx?.Message;
        // Matching is on the message text, so any WebException whose message contains "429"
        // qualifies, such as one reporting status (429).
        if (!String.IsNullOrEmpty(webExMessage) && webExMessage.Contains("429"))
        {
          // The response may be null or not an HTTP response; in either case no hint is added.
          System.Net.HttpWebResponse errorResponse = webEx?.Response as System.Net.HttpWebResponse;
          if (errorResponse != null)
          {
            // Without the header there is only the error message already added.
            if (errorResponse.Headers["Retry-After"] != null)
            {
              // Adds a second, plain message. A header value of 120 gives "Retry-After:120".
              ServicePackage.ServiceMessages.Add(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceMessage(String.Format("{0}:{1}", "Retry-After", errorResponse.Headers["Retry-After"])));
            }
          }
        }
      }
      finally
      {
        // Drops the helper reference on every exit, including the early returns from
        // unknown-method branches.
        execute = null;
      }
    }

    /// <summary>
    /// Registers four caching settings with defaults: both enable flags as "true", and both
    /// expirations from the resource-based defaults. GetConfiguration reads them back by the same
    /// resource names.
    /// </summary>
    public override string GetConfigSection()
    {
      // Each Add is called with the flag argument false and a default value.
      Service.ServiceConfiguration.Add(Properties.Resources.EnableCommonSmartObjectCaching, false, "true");
      Service.ServiceConfiguration.Add(Properties.Resources.SmartObjectCommonCachingExpiration, false, _smartObjectCommonCachingExpiration);
      Service.ServiceConfiguration.Add(Properties.Resources.EnableUnsupportedListCaching, false, "true");      
      Service.ServiceConfiguration.Add(Properties.Resources.UnsupportedListCachingExpiration, false, _unsupportedListCachingExpiration);
      // The base section is returned after the entries are added.
      return base.GetConfigSection();
    }

    /// <summary>
    /// Rebuilds the per-call configuration from Service.ServiceConfiguration. It runs at the start
    /// of DescribeSchema and Execute, so settings edited between calls take effect on the next one.
    /// </summary>
    private void GetConfiguration()
    {
      #region General Configuration

      //WebClient TimeOut       
      if (Service.ServiceConfiguration["Timeout"] != null)
      {
        // TryParse sets this to 0 when parsing fails, so the else branch has to assign the default
        // explicitly rather than rely on this initial 90.
        int _timeout = 90;
        if (Int32.TryParse(Service.ServiceConfiguration["Timeout"].ToString(), out _timeout))
        {
          // Seconds become milliseconds: "120" gives 120000.
          _configuration.Timeout = (_timeout * 1000);
        }
        else
        {
          // Unparsable text such as "abc" falls back to 90 seconds.
          _configuration.Timeout = 90000;
        }
      }
      else
      {
        // A missing Timeout setting gets the same 90-second default.
        _configuration.Timeout = 90000;
      }

      #endregion General Configuration

      #region SharePoint Authentication Configuration
      //Configuration from the properties of the service _configuration
      _configuration.UserName = String.Empty; //initialize
      // Username and password are reset on every call, so switching to a mode without credentials
      // does not keep the previous ones.
      _configuration.Password = null;
      // Both Service and UserAndService modes read the stored username and password.
      if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(AuthenticationMode.Service) ||
          Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(AuthenticationMode.UserAndService))
      {
        //handle old integration service credential "Username:k2" i.e only want the username w/o "Username:"
        if (Service.ServiceConfiguration.ServiceAuthentication.UserName.Contains(":"))
        {
          // Keeps only the segment after the first colon: "Username:svc" gives "svc", and "a:b:c"
          // gives "b".
          _configuration.UserName = Service.ServiceConfiguration.ServiceAuthentication.UserName.Split(new char[] { ':' })[1];
        }
        else
        {
          _configuration.UserName = Service.ServiceConfiguration.ServiceAuthentication.UserName;
        }
        // The plain password from the service authentication is wrapped in the secure string type
        // before it is stored.
        _configuration.Password = SourceCode.Web.Utilities.K2SecureString.FromString(Service.ServiceConfiguration.ServiceAuthentication.Password);
      }
      else if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(AuthenticationMode.OAuth))
      {
        // OAuth mode copies only the token; UserName stays empty and Password null from the reset
        // above.
        _configuration.OAuthToken = Service.ServiceConfiguration.ServiceAuthentication.OAuthToken;
      }

      //Impersonate
      _configuration.Impersonate = Service.ServiceConfiguration.ServiceAuthentication.Impersonate;
      #endregion SharePoint Authentication Configuration

      #region Other Configurations
      //Smart Object Common Caching
      _configuration.EnableCommonSmartObjectCaching = false;
      // The flag starts false, so a missing setting disables caching. Boolean.Parse accepts "true"
      // or "false" in any case and throws FormatException otherwise; during Execute that lands in
      // the general catch.
      string _enableCommonSmartObjectCaching = this.GetServiceConfigurationValue(Properties.Resources.EnableCommonSmartObjectCaching, false);
      if (!String.IsNullOrEmpty(_enableCommonSmartObjectCaching))
      {
        // For example, "True" enables caching, while "yes" throws before any dispatch happens.
        _configuration.EnableCommonSmartObjectCaching = Boolean.Parse(_enableCommonSmartObjectCaching);
      }

      // Starts from the resource default; only an integer setting replaces it.
      _configuration.SmartObjectCommonCachingExpiration = _smartObjectCommonCachingExpiration;
      string _smartObjectCommonCachingExpirationValue = this.GetServiceConfigurationValue(Properties.Resources.SmartObjectCommonCachingExpiration, false);
      if (!String.IsNullOrEmpty(_smartObjectCommonCachingExpirationValue))
      {
        int i = 0;
        // Text that does not parse, such as "ten", leaves the resource default in place.
        if (Int32.TryParse(_smartObjectCommonCachingExpirationValue, out i))
        {
          _configuration.SmartObjectCommonCachingExpiration = i;
        }
      }

      //Unsupported List Caching
      _configuration.EnableUnsupportedListCaching = false;
      // Same rules as common caching: false when missing, Boolean.Parse when present.
      string _enableUnsupportedListCaching = this.GetServiceConfigurationValue(Properties.Resources.EnableUnsupportedListCaching, false);
      if (!String.IsNullOrEmpty(_enableUnsupportedListCaching))
      {
        _configuration.EnableUnsupportedListCaching = Boolean.Parse(_enableUnsupportedListCaching);
      }

      // Same fallback order: resource default first, then a parsed integer setting if one exists.
      _configuration.UnsupportedListCachingExpiration = _unsupportedListCachingExpiration;
      string _unsupportedListCachingExpirationValue = this.GetServiceConfigurationValue(Properties.Resources.UnsupportedListCachingExpiration, false);
      if (!String.IsNullOrEmpty(_unsupportedListCachingExpirationValue))
      {
        int i = 0;
        if (Int32.TryParse(_unsupportedListCachingExpirationValue, out i))
        {
          // An integer setting such as "30" replaces the default with 30.
          _configuration.UnsupportedListCachingExpiration = i;
        }
      }
      #endregion
    }

    /// <summary>
    /// Get a value from the service configuration 
    /// </summary>
    /// <param name="throwExceptionIfNull">
    /// if true exception will be thorowen if object not exist
    /// if false the function will return an empty string on object not exist
    /// </param>
    /// <returns></returns>
    private string GetServiceConfigurationValue(string serviceConfigObjectName, bool throwExceptionIfNull)
    {
      // A missing entry throws when requested, otherwise returns an empty string. Every call in
      // this class passes false, so callers test the result with IsNullOrEmpty.
      if (Service.ServiceConfiguration[serviceConfigObjectName] == null)
      {
        if (throwExceptionIfNull)
        {
          // The setting name is used as the exception's parameter name.
          throw new ArgumentNullException(serviceConfigObjectName);
        }
        return String.Empty;
      }
      // A present entry is returned through its ToString.
      return Service.ServiceConfiguration[serviceConfigObjectName].ToString();
    }

    /// <summary>
    /// Reserved for custom implementation. 
    /// </summary>
    public override void Extend()
    {
    }

    #endregion Methods

    #region IHostableType Members

    /// <summary>
    /// Called by the host with its marshalling objects. It validates them, stores them, resolves
    /// the logger, and copies connection strings into the shared configuration. It throws if any of
    /// the three required strings is missing.
    /// </summary>
    public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
    {
      #region Validations
      // Both arguments are checked before any field is assigned, so a null argument leaves the
      // instance unchanged.
      if (serviceMarshalling == null)
        throw new ArgumentNullException("serviceMarshalling");
      if (serverMarshaling == null)
        throw new ArgumentNullException("serverMarshaling");
      #endregion Validations

      // Stored for Execute, which passes both into each execution helper.
      _serverMarshalling = serverMarshaling;
      _serviceMarshalling = serviceMarshalling;
      // The logger comes from the hosted services and is cast; it replaces the static logger
      // shared by all instances.
      _logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));

      // The host-server database connection name comes from the configuration context. A missing
      // entry yields null instead of throwing, and the check below reports it.
      _configuration.SQLConnString = System.Configuration.ConfigurationManager.ConnectionStrings[serviceMarshalling.GetConfigurationManagerContext().HostServerDBConnectionName] == null ? null : System.Configuration.ConfigurationManager.ConnectionStrings[serviceMarshalling.GetConfigurationManagerContext().HostServerDBConnectionName].ConnectionString;
      // WebDesignerDB is read the same way but is not checked below, so it may stay null.
      _configuration.SQLDesignerConnString = System.Configuration.ConfigurationManager.ConnectionStrings["WebDesignerDB"] == null ? null : System.Configuration.ConfigurationManager.ConnectionStrings["WebDesignerDB"].ConnectionString;
      // Read the same way and required by the check below.
      _configuration.HostServerConnString = System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"] == null ? null : System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
      // Read the same way and required by the check below.
      _configuration.WorkflowServerConnString = System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowServer"] == null ? null : System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;

      // Null or empty values both fail. All values are assigned before these checks, so a failing
      // Init still leaves the earlier fields set.
      if (String.IsNullOrEmpty(_configuration.SQLConnString))
      {
        // The error names the connection entry that was looked up, formatted into the resource
        // message.
        throw new Exception(String.Format(Resources.error_UnableToRetrieveConnString, serviceMarshalling.GetConfigurationManagerContext().HostServerDBConnectionName));
      }
      if (String.IsNullOrEmpty(_configuration.HostServerConnString))
      {
        // Reports the fixed name HostServer.
        throw new Exception(String.Format(Resources.error_UnableToRetrieveConnString, "HostServer"));
      }
      if (String.IsNullOrEmpty(_configuration.WorkflowServerConnString))
      {
        // Reports the fixed name WorkflowServer.
        throw new Exception(String.Format(Resources.error_UnableToRetrieveConnString, "WorkflowServer"));
      }
    }

    /// <summary>
    /// Empty: nothing is released, and the fields set in Init remain as they are.
    /// </summary>
    public void Unload()
    { }

    #endregion IHostableType Members
  }
}
