/*
 * Stores and reads SharePoint list integration settings that link SharePoint lists to generated
 * SmartObjects, and builds the Execute instance that does this work. The constructors copy
 * connection strings, credentials and caching flags from configuration, keep the first instance in
 * _execute, attach a data service and then set up caching. CreateListSettings calls
 * CreateListSetting for the main service object and then for each lookup object; each call reads
 * the service object's XML keys, builds an absolute site URL and writes a setting row when none
 * exists or the stored one lacks CreateSmartObjects. ExecuteGetList turns the first service
 * object's properties into nullable filters for GetSharePointIntegrationSettings, and ExecuteLoad
 * maps at most one stored row into a fixed-schema table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Interfaces;
using SourceCode.Forms.Management;
using ContextCollection = SourceCode.Forms.Management.ContextCollection;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Fields

        readonly Guid SharePointFeature_Broker_Id = new Guid("C5AD1080-F385-4746-B0C8-14E6321170BF");
        readonly Guid SharePoint_Broker_Id = new Guid("88B2A503-EA7C-479C-804E-AC2EC96D75BC");
        /// <summary>
        /// Filled from configuration only by the two public constructors that take a Configuration;
        /// the other constructors leave it empty.
        /// </summary>
        string _workflowServerConnectionString = string.Empty;
        /// <summary>
        /// Only the public constructors that take a Configuration replace this default, using
        /// GetHostName.
        /// </summary>
        private string _hostName = "localhost";

        /// <summary>
        /// Read from the executing assembly's own config file as each instance is created, so an
        /// error while opening that file makes every constructor fail.
        /// </summary>
        private System.Configuration.KeyValueConfigurationCollection _appSettings =
            System.Configuration.ConfigurationManager
                .OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location).AppSettings.Settings;

        private bool _viewFormUpdateSucceeded = true;


        private List<string> _sourceLists = new List<string>();
        private List<string> _targetLists = new List<string>();

        #endregion

        #region SmartObject Management

        /// <summary>
        /// Writes a list setting row for the main SmartObject and then one for each lookup
        /// SmartObject, passing createListSetting through as applyResetState. The main row is
        /// written first because its Id is the one used to update the workflow setting; the Ids
        /// returned for lookup rows are written into the same variable and not used afterwards.
        /// </summary>
        private void CreateListSettings(
            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectManagementServer,
            SmOGeneration.ServiceInstance.ISpServiceInstance spServiceInstance,
            string siteUrl,
            String listId,
            bool createListSetting)
        {
            // Stays empty if CreateListSetting returns early because no service object XML exists,
            // and an empty value then skips the workflow update below.
            string listSettingId;

            // Create new row in list settings table for main SmartObject
            CreateListSetting(smartObjectManagementServer,
                siteUrl,
                spServiceInstance.Id,
                spServiceInstance.MainServiceObject.ServiceObjectName,
                spServiceInstance.MainServiceObject.SmartObjectDefinition.Name,
                spServiceInstance.MainServiceObject.SmartObjectDefinition.Guid,
                out listSettingId, createListSetting);

            //update workflow setting with Id
            if (_missingList && !string.IsNullOrWhiteSpace(listSettingId))
            {
                // listId is used only here. It ties the workflow setting to the list setting row
                // just found or created.
                UpdateWorkflowSettingListSettingId(listId, siteUrl, listSettingId);
            }

            // Create new row in list settings table for lookup SmartObjects
            foreach (
                SmOGeneration.ServiceObjects.ISpServiceObject spServiceObjectLookup in
                    spServiceInstance.SpServiceObjects.Where(s => s.SpServiceObjectCreationInfo.RelationshipType.Equals("LOOKUP", StringComparison.OrdinalIgnoreCase)))
            {
                // Only relationship types equal to "LOOKUP", compared case-insensitively, get a
                // row. Each lookup uses its own creation-info site URL, not the main siteUrl.
                CreateListSetting(smartObjectManagementServer,
                    spServiceObjectLookup.SpServiceObjectCreationInfo.SiteUrl,
                    spServiceInstance.Id,
                    spServiceObjectLookup.ServiceObjectName,
                    spServiceObjectLookup.SmartObjectDefinition.Name,
                    spServiceObjectLookup.SmartObjectDefinition.Guid,
                   out listSettingId, createListSetting);
            }
        }

        /// <summary>
        /// Finds the setting row for the list behind a service object and creates or completes it
        /// when needed, returning the row Id through listSettingId. With applyResetState true (the
        /// default) it writes a minimal row with reset version 0. With false it writes a full row
        /// with SmartObject creation enabled, the target SmartObject's name and category, and the
        /// feature flag taken from the content type.
        /// </summary>
        private void CreateListSetting(
            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectManagementServer,
            string siteUrl,
            Guid serviceInstanceId,
            string targetServiceObjectName,
            string targetSmoName,
            Guid targetSmoGuid,
            out string listSettingId,bool applyResetState=true)
        {
            // Assigned first so the out value is defined on the early return below.
            listSettingId = string.Empty;
            string serviceObjectXml = smartObjectManagementServer.GetServiceInstanceServiceObject(serviceInstanceId, targetServiceObjectName);

            // We might encounter an empty serviceObjectXml if we try to create a child SmartObject for which no ServiceObject was generated
            if (string.IsNullOrWhiteSpace(serviceObjectXml))
            {
                // listSettingId remains empty here, which callers treat as no row.
                return;
            }

            // Check if row already exists
            IEnumerable<XElement> serviceObjectProperties =
                XElement.Parse(serviceObjectXml).Elements("metadata").Elements("service").Elements("key").ToList();
            // First throws InvalidOperationException if the service XML has no key with this name,
            // and a key without a name attribute throws NullReferenceException, so ListId,
            // ListTitle and RelativeSiteUrl must all be present.
            var listId = serviceObjectProperties.First(x => x.Attribute("name").Value == "ListId");
            var listName = serviceObjectProperties.First(x => x.Attribute("name").Value == "ListTitle");

            var siteUrlProp = serviceObjectProperties.First(x => x.Attribute("name").Value == "RelativeSiteUrl");
            // The site URL is rebuilt from the instance root plus the stored relative path. For
            // example, a base path of "/sites/a" and RelativeSiteUrl "sites/a/sub/" give the
            // relative Uri "/sites/a/sub". Because it begins with "/", it replaces the base path
            // instead of being appended, so the result is the host followed by "/sites/a/sub",
            // with no trailing slash.
            var siteUrlMgr = new SiteUrlManager(siteUrl);
            var baseUri = new Uri(siteUrlMgr.InstanceSiteUrl.TrimEnd('/'), UriKind.Absolute);
            var relativeUri = new Uri(string.Format(CultureInfo.InvariantCulture, "/{0}", siteUrlProp.Value.Trim('/')), UriKind.Relative);
            siteUrl = new Uri(baseUri, relativeUri).ToString().TrimEnd('/');

            // Generate New Entry
            var listGuid = new Guid(listId.Value);
            // The existing row is looked up by list Guid alone; null is passed for the other two
            // arguments.
            var listSetting = GetSharePointIntegrationSettingWithoutId(null, listGuid, null);
            bool writeSP = false;

            // Any existing row supplies the Id even when no write follows, so callers get the Id
            // of a row that is already complete.
            if (listSetting.Rows.Count > 0)
            {
                listSettingId = listSetting.Rows[0]["Id"].ToString();
            }

            // A NULL column reads back as DBNull, whose ToString is empty, so a row whose
            // CreateSmartObjects is NULL counts as incomplete and is written again. A row with any
            // value there is left unchanged.
            if (listSetting.Rows.Count > 0 && string.IsNullOrEmpty(listSetting.Rows[0]["CreateSmartObjects"].ToString()))
            {
                writeSP = true;
            }
            else if (listSetting.Rows.Count == 0)
            {
                writeSP = true;
            }

            if (writeSP)
            {
                // The minimal write keeps every setting null except the site, list and title, and
                // resets the version to 0. It returns before the content type is examined below.
                if (applyResetState)
                {
                    var res = UpdateSharePointIntegrationSetting(null, siteUrl, new Guid(listGuid.ToString()), listName.Value, null,
                       null,
                       null, null, null, null, null, null, null,
                       null, null, null, null, null, null, null, null
                       , reSetVersion: 0);

                    // Takes the Id from the first row the update returns, so that update must
                    // return the row; an empty result throws here.
                    listSettingId = res.Rows[0]["Id"].ToString();
                    return;
                }

                // The flag comes only from whether the stored DefaultContentTypeId starts with
                // "0x0101". A missing DefaultContentTypeId key throws, as with the keys above.
                var isSharePointFeature =
                serviceObjectProperties.First(x => x.Attribute("name").Value == "DefaultContentTypeId")
                    .Value.StartsWith("0x0101");

                // Positional arguments follow the parameter order of
                // UpdateSharePointIntegrationSetting. Form creation is off, SmartObject creation
                // is on, the SmartObject name and its category Id come from the target
                // SmartObject, and the reset version is 0.
                var updateRes = UpdateSharePointIntegrationSetting(null, siteUrl, new Guid(listGuid.ToString()), listName.Value,
                    false,//start form
                    null,
                    false,//edit
                    null,
                    false,//display
                    null,
                    true,//createsmartobjects
                    false, false,
                    false, null,
                    false, false, targetSmoName,
                    GetCategoryID(targetSmoGuid), null, isSharePointFeature,
                    new int?(0));
                listSettingId = updateRes.Rows[0]["Id"].ToString();
            }
        }
        #endregion

        #region Category Functions

        /// <summary>
        /// Opens a category server connection to the host server and impersonates the current
        /// session when pass-through applies. The caller owns the open connection and must dispose
        /// it. It relies on _hostServerConnectionString and _serverMarshalling, which are set by
        /// the public constructors that take a Configuration.
        /// </summary>
        protected SourceCode.Categories.Client.CategoryServer CreateCategoryServer()
        {
            var categoryServer = new SourceCode.Categories.Client.CategoryServer();
            categoryServer.CreateConnection();
            categoryServer.Connection.Open(_hostServerConnectionString);
            categoryServer.Connection.ImpersonateIfPassThrough(_serverMarshalling,
                (_serverMarshalling.GetSessionManagerContext().CurrentSessionCookie));

            return categoryServer;
        }

        /// <summary>
        /// Returns the SmartObjects listed in one category, or an empty explorer when the category
        /// is not found, so callers get an explorer rather than null.
        /// </summary>
        protected SourceCode.SmartObjects.Management.SmartObjectExplorer GetCategorySmartObjects(SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectManagementServer, int categoryId)
        {
            if (smartObjectManagementServer == null) throw new ArgumentNullException("smartObjectManagementServer");

            var categoryServer = CreateCategoryServer();

            // The return inside the using runs GetSmartObjects before the connection is disposed,
            // so the category data is fully read while the connection is still open.
            using (categoryServer.Connection)
            {
                // Get category
                var category = categoryServer.GetCategoryExplorer(depth: 1, includePublicData: true, categoryIDs: new List<int>() { categoryId }).Categories.GetCategoryById(categoryId);

                // Return SmartObjects of category
                return category != null
                    ? smartObjectManagementServer.GetSmartObjects(category.DataList
                        .Where(x => x.DataType == SourceCode.Categories.Client.CategoryServer.dataType.SmartObject)
                        .Select(x => x.Guid).ToArray())
                    : new SourceCode.SmartObjects.Management.SmartObjectExplorer();
            }
        }

        #endregion
        internal SFGeneration.GenerationProperties GenerationProperties { get; set; }
        internal ContextCollection FormViewCollection { get; set; }
        internal List<ISFContentTypeContainer> ContentTypeFormsContainerCollection { get; set; }
        internal SourceCode.Forms.Authoring.ViewCollection ViewsToDeploy { get; set; }
        internal SourceCode.Forms.Authoring.FormCollection FormsToDeploy { get; set; }
        /// <summary>
        /// Computed by GenerateSmOVersion on first read and cached in _managementSmOVersion for
        /// every later read.
        /// </summary>
        private Version ManagementSmOVersion
        {
            get { return _managementSmOVersion ?? (_managementSmOVersion = GenerateSmOVersion()); }
        }

        #region methods

        /// <summary>
        /// Reads the "SyncMicro" feature status once and caches it in the nullable field, so later
        /// changes to that feature are not seen by this instance.
        /// </summary>
        internal bool BadgerEnabled
        {
            get
            {
                if (!this._badgerEnabled.HasValue)
                {
                    this._badgerEnabled = this._serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus("SyncMicro");
                }
                return this._badgerEnabled.Value;
            }
        }

        /// <summary>
        /// Queried again on each read while the cached value is null or empty; once a non-empty
        /// value is stored, it is reused.
        /// </summary>
        public string K2SPVersion
         {
             get
             {
                 if (String.IsNullOrEmpty(_k2SPVersion))
                 {
                     _k2SPVersion = this._serverMarshalling.GetSecurityManagerContext().GetProductVersionsForAutoDiscover()["SP2013_VERSION"];
                 }

                 return _k2SPVersion;
             }
         }
        /// <summary>
        /// Leaves every field at its initializer or default value: no connections, logger, data
        /// service or caching.
        /// </summary>
        public Execute()
        { }


        /// <summary>
        /// Checks dataService before serverMarshal, so when both are null the exception names
        /// dataService. Only these two fields are set. Connection strings, the logger and caching
        /// are left unset, so the methods that open connections cannot be used from an instance
        /// built this way.
        /// </summary>
        internal Execute(IServerMarshaling serverMarshal, IDataService dataService)
        {
            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }
            if (serverMarshal == null)
            {
                throw new ArgumentNullException("serverMarshal");
            }

            _dataService = dataService;
            _serverMarshalling = serverMarshal;
        }

        /// <summary>
        /// Copies the connection settings before creating DataService, because DataService receives
        /// this instance together with the SQL and host server strings. SetupCaching is called last
        /// so it sees the caching flags already set.
        /// </summary>
        public Execute(IntegrationService serviceAssembly, Configuration configuration, IServiceMarshalling serviceMash,
            IServerMarshaling serverMash)
        {
            _serviceAssembly = serviceAssembly;
            _serverMarshalling = serverMash;
            _serviceMarshalling = serviceMash;
            // The logger comes from the service marshalling host; the cast throws
            // InvalidCastException if the hosted service is not an ILogger.
            _logger = (ILogger)serviceMash.GetHostedService(typeof(ILogger));
            _sqlConnectionString = configuration.SQLConnString;
            _sqlDesignerConnectionString = configuration.SQLDesignerConnString;
            _hostServerConnectionString = configuration.HostServerConnString;
            _workflowServerConnectionString = configuration.WorkflowServerConnString;
            _username = configuration.UserName;
            _password = configuration.Password;
            _hostName = GetHostName();
            _enableCommonSmartObjectCaching = configuration.EnableCommonSmartObjectCaching;
            _enableUnsupportedListCaching = configuration.EnableUnsupportedListCaching;

            // Only the first instance constructed this way is recorded, while _execute is still
            // null. Later instances do not replace it.
            if (_execute == null) { _execute = this; }

            _dataService = new DataService(this, _sqlConnectionString, _hostServerConnectionString);
            SetupCaching();
        }

        /// <summary>
        /// Matches the constructor above except that the supplied data service is used in place of
        /// a new DataService built from the connection strings.
        /// </summary>
        public Execute(IntegrationService serviceAssembly, Configuration configuration, IServiceMarshalling serviceMash,
            IServerMarshaling serverMash, IDataService dataService)
        {
            _serviceAssembly = serviceAssembly;
            _serverMarshalling = serverMash;
            _serviceMarshalling = serviceMash;
            _logger = (ILogger)serviceMash.GetHostedService(typeof(ILogger));
            _sqlConnectionString = configuration.SQLConnString;
            _sqlDesignerConnectionString = configuration.SQLDesignerConnString;
            _hostServerConnectionString = configuration.HostServerConnString;
            _workflowServerConnectionString = configuration.WorkflowServerConnString;
            _username = configuration.UserName;
            _password = configuration.Password;
            _hostName = GetHostName();
            _enableCommonSmartObjectCaching = configuration.EnableCommonSmartObjectCaching;
            _enableUnsupportedListCaching = configuration.EnableUnsupportedListCaching;

            if (_execute == null) { _execute = this; }

            _dataService = dataService;
            SetupCaching();
        }
        #endregion

        #region Service Assembly Execution Methods

        /// <summary>
        /// Builds filters from the first service object's properties and returns the matching
        /// settings table. Booleans treat a null or empty value as unset. FormForSubmit,
        /// CategoryId, FormResetVersion and ListId are checked only for null, so an empty string
        /// there reaches Parse and throws FormatException.
        /// </summary>
        internal DataTable ExecuteGetList(ServiceInstance service)
        {
#pragma warning disable S1854 // Dead stores should be removed
            // A null value means the property was not supplied, and it is passed to the query as
            // null.
            bool? createStartForm = null,
                createEditForm = null,
                createDisplayForm = null,
                createSmartObjects = null,
                createForms = null,
                createWorkflows = null,
                formSubmitted = null,
                eventOccured = null,
                manual = null,
                office365 = null,
                documentLibrary = null;

            Guid? list = null, formForSubmit = null;
            string defaultFormName = null;

            int? categoryId = null, formResetVersion = null;

            // Boolean.Parse accepts "true" or "false" in any letter case, with surrounding white
            // space; any other text throws FormatException.
            if (service.ServiceObjects[0].Properties["CreateStartForm"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["CreateStartForm"].Value.ToString()))
            { createStartForm = Boolean.Parse(service.ServiceObjects[0].Properties["CreateStartForm"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["CreateEditForm"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["CreateEditForm"].Value.ToString()))
            { createEditForm = Boolean.Parse(service.ServiceObjects[0].Properties["CreateEditForm"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["CreateDisplayForm"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["CreateDisplayForm"].Value.ToString()))
            { createDisplayForm = Boolean.Parse(service.ServiceObjects[0].Properties["CreateDisplayForm"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["CreateSmartObjects"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["CreateSmartObjects"].Value.ToString()))
            { createSmartObjects = Boolean.Parse(service.ServiceObjects[0].Properties["CreateSmartObjects"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["CreateForms"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["CreateForms"].Value.ToString()))
            { createForms = Boolean.Parse(service.ServiceObjects[0].Properties["CreateForms"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["CreateWorkflows"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["CreateWorkflows"].Value.ToString()))
            { createWorkflows = Boolean.Parse(service.ServiceObjects[0].Properties["CreateWorkflows"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["FormSubmitted"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["FormSubmitted"].Value.ToString()))
            { formSubmitted = Boolean.Parse(service.ServiceObjects[0].Properties["FormSubmitted"].Value.ToString()); }

            // Guid.Parse accepts the standard Guid string formats; any other text throws
            // FormatException.
            if (service.ServiceObjects[0].Properties["FormForSubmit"].Value != null)
            { formForSubmit = Guid.Parse(service.ServiceObjects[0].Properties["FormForSubmit"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["EventOccured"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["EventOccured"].Value.ToString()))
            { eventOccured = Boolean.Parse(service.ServiceObjects[0].Properties["EventOccured"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["Manual"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["Manual"].Value.ToString()))
            { manual = Boolean.Parse(service.ServiceObjects[0].Properties["Manual"].Value.ToString()); }

            // Int32.Parse throws FormatException for non-numeric text and OverflowException for
            // values outside the Int32 range.
            if (service.ServiceObjects[0].Properties["CategoryId"].Value != null)
            { categoryId = Int32.Parse(service.ServiceObjects[0].Properties["CategoryId"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["Office365"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["Office365"].Value.ToString()))
            { office365 = Boolean.Parse(service.ServiceObjects[0].Properties["Office365"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["DocumentLibrary"].Value != null && !String.IsNullOrEmpty(service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString()))
            { documentLibrary = Boolean.Parse(service.ServiceObjects[0].Properties["DocumentLibrary"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["FormResetVersion"].Value != null)
            { formResetVersion = Int32.Parse(service.ServiceObjects[0].Properties["FormResetVersion"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["ListId"].Value != null)
            { list = Guid.Parse(service.ServiceObjects[0].Properties["ListId"].Value.ToString()); }

            if (service.ServiceObjects[0].Properties["DefaultFormName"].Value != null)
            { defaultFormName = service.ServiceObjects[0].Properties["DefaultFormName"].Value.ToString(); }

            // The arguments are positional and must follow GetSharePointIntegrationSettings's
            // parameter order. Site URL, display name, form URLs and SmartObject name go through
            // as text, or null when unset.
            return GetSharePointIntegrationSettings(
                service.ServiceObjects[0].Properties["SiteURL"].Value != null ? service.ServiceObjects[0].Properties["SiteURL"].Value.ToString() : null,
                list,
                service.ServiceObjects[0].Properties["ListDisplayName"].Value != null ? service.ServiceObjects[0].Properties["ListDisplayName"].Value.ToString() : null,
                createStartForm,
                service.ServiceObjects[0].Properties["StartFormURL"].Value != null ? service.ServiceObjects[0].Properties["StartFormURL"].Value.ToString() : null,
                createEditForm,
                service.ServiceObjects[0].Properties["EditFormURL"].Value != null ? service.ServiceObjects[0].Properties["EditFormURL"].Value.ToString() : null,
                createDisplayForm,
                service.ServiceObjects[0].Properties["DisplayFormURL"].Value != null ? service.ServiceObjects[0].Properties["DisplayFormURL"].Value.ToString() : null,
                createSmartObjects,
                createForms,
                createWorkflows,
                formSubmitted,
                formForSubmit,
                eventOccured,
                manual,
                service.ServiceObjects[0].Properties["SmartObjectName"].Value != null ? service.ServiceObjects[0].Properties["SmartObjectName"].Value.ToString() : null,
                categoryId,
                office365,
                documentLibrary,
                formResetVersion, defaultFormName);
#pragma warning restore S1854 // Dead stores should be removed
        }

        /// <summary>
        /// Runs the ProcessListSharePointSetting stored procedure for the given Id and copies at
        /// most its first row into a 23-column table. A NULL or empty nullable column leaves the
        /// cell DBNull. When no row is returned, the result is the empty table with its schema.
        /// </summary>
        internal DataTable ExecuteLoad(ServiceInstance service)
        {
            // The connection comes from GetOpenConnection already open and is disposed when the
            // using block ends.
            using (var connection = GetOpenConnection())
            {
                using (var command = new System.Data.SqlClient.SqlCommand("[Integration].[ProcessListSharePointSetting]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Clear();
                    // The Id property value is passed as supplied, without conversion, so its type
                    // decides the SQL parameter type.
                    command.Parameters.AddWithValue("@Id", service.ServiceObjects[0].Properties["Id"].Value);

                    var reader = command.ExecuteReader();

                    // The columns are fixed to the invariant culture so that any later text
                    // conversion inside the table does not depend on the server's locale.
                    DataTable returnTable = new DataTable("resultTable");
                    returnTable.Locale = CultureInfo.InvariantCulture;

                    returnTable.Columns.Add("Id", typeof(Guid));
                    returnTable.Columns.Add("SiteURL", typeof(String));
                    returnTable.Columns.Add("ListId", typeof(Guid));
                    returnTable.Columns.Add("ListDisplayName", typeof(String));
                    returnTable.Columns.Add("CreateStartForm", typeof(bool));
                    returnTable.Columns.Add("StartFormURL", typeof(String));
                    returnTable.Columns.Add("CreateEditForm", typeof(bool));
                    returnTable.Columns.Add("EditFormURL", typeof(String));
                    returnTable.Columns.Add("CreateDisplayForm", typeof(bool));
                    returnTable.Columns.Add("DisplayFormURL", typeof(String));
                    returnTable.Columns.Add("CreateSmartObjects", typeof(bool));
                    returnTable.Columns.Add("CreateForms", typeof(bool));
                    returnTable.Columns.Add("CreateWorkflows", typeof(bool));
                    returnTable.Columns.Add("FormSubmitted", typeof(bool));
                    returnTable.Columns.Add("FormForSubmit", typeof(Guid));
                    returnTable.Columns.Add("EventOccured", typeof(bool));
                    returnTable.Columns.Add("Manual", typeof(bool));
                    returnTable.Columns.Add("SmartObjectName", typeof(String));
                    returnTable.Columns.Add("Office365", typeof(Boolean));
                    returnTable.Columns.Add("CategoryId", typeof(int));
                    returnTable.Columns.Add("DocumentLibrary", typeof(Boolean));
                    returnTable.Columns.Add("FormResetVersion", typeof(int));
                    returnTable.Columns.Add("DefaultFormName", typeof(String));

                    returnTable.AcceptChanges();

                    // Only the first result row is read; any further rows are ignored.
                    if (reader.Read())
                    {
                        DataRow fcwrow = returnTable.NewRow();
                        // Id is the one Guid column converted without an empty check, so a row
                        // whose Id is NULL throws FormatException here.
                        fcwrow["Id"] = new Guid(reader["Id"].ToString());
                        // URL columns are copied without a check, so a NULL value becomes an empty
                        // string rather than DBNull.
                        fcwrow["SiteURL"] = reader["SiteURL"].ToString();
                        if (!string.IsNullOrEmpty(reader["ListId"].ToString()))
                        {
                            fcwrow["ListId"] = new Guid(reader["ListId"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["ListDisplayName"].ToString()))
                        {
                            fcwrow["ListDisplayName"] = reader["ListDisplayName"].ToString();
                        }
                        // The same rule applies to each flag below: an empty or NULL column leaves
                        // the cell DBNull, and any other text must parse as a boolean.
                        if (!string.IsNullOrEmpty(reader["CreateStartForm"].ToString()))
                        {
                            fcwrow["CreateStartForm"] = bool.Parse(reader["CreateStartForm"].ToString());
                        }
                        fcwrow["StartFormURL"] = reader["StartFormURL"].ToString();
                        if (!string.IsNullOrEmpty(reader["CreateEditForm"].ToString()))
                        {
                            fcwrow["CreateEditForm"] = bool.Parse(reader["CreateEditForm"].ToString());
                        }
                        fcwrow["EditFormURL"] = reader["EditFormURL"].ToString();
                        if (!string.IsNullOrEmpty(reader["CreateDisplayForm"].ToString()))
                        {
                            fcwrow["CreateDisplayForm"] = bool.Parse(reader["CreateDisplayForm"].ToString());
                        }
                        fcwrow["DisplayFormURL"] = reader["DisplayFormURL"].ToString();
                        if (!string.IsNullOrEmpty(reader["CreateSmartObjects"].ToString()))
                        {
                            fcwrow["CreateSmartObjects"] = bool.Parse(reader["CreateSmartObjects"].ToString());
                        }

                        if (!string.IsNullOrEmpty(reader["CreateForms"].ToString()))
                        {
                            fcwrow["CreateForms"] = bool.Parse(reader["CreateForms"].ToString());
                        }

                        if (!string.IsNullOrEmpty(reader["CreateWorkflows"].ToString()))
                        {
                            fcwrow["CreateWorkflows"] = bool.Parse(reader["CreateWorkflows"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["FormSubmitted"].ToString()))
                        {
                            fcwrow["FormSubmitted"] = bool.Parse(reader["FormSubmitted"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["FormForSubmit"].ToString()))
                        {
                            fcwrow["FormForSubmit"] = new Guid(reader["FormForSubmit"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["EventOccured"].ToString()))
                        {
                            fcwrow["EventOccured"] = bool.Parse(reader["EventOccured"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["Manual"].ToString()))
                        {
                            fcwrow["Manual"] = bool.Parse(reader["Manual"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["SmartObjectName"].ToString()))
                        {
                            fcwrow["SmartObjectName"] = reader["SmartObjectName"].ToString();
                        }

                        // Office365 is set to false here and no stored value is read for it.
                        fcwrow["Office365"] = false;

                        // A stored CategoryId is copied as is. Only a missing one triggers the
                        // lookup below.
                        if (!string.IsNullOrEmpty(reader["CategoryId"].ToString()))
                        {
                            fcwrow["CategoryId"] = reader["CategoryId"];
                        }
                        else
                        {
                            // The fallback requires the SiteURL and ListName properties to be set;
                            // a null value throws NullReferenceException. It reads the list by
                            // name through the list management SmartObject named after the
                            // instance site.
                            var siteUrlMgr = new SiteUrlManager(service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
                            var name = service.ServiceObjects[0].Properties["ListName"].Value.ToString();
                            var smartPropertyCollection =
                                ExecuteSmartObjectReadMethod(
                                    SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper
                                        .GenerateManagmentSmartObjectSystemName(siteUrlMgr.InstanceSiteUrl, SourceCode.SmartObjects.Services.SharePoint15.Common.ManagmentSmartObjectType.List),
                                    "GetListByName",
                                    new Dictionary<string, string>()
                                        {
                                            {"K2_Int_SubSiteRelativeUrl", siteUrlMgr.SubSiteRelativeUrl},
                                            {"Name", name}
                                        },false);
                            // The read result is disposed after the category Id is set. The
                            // category Id is found from the row's SmartObjectName, which is an
                            // empty string here if that column was DBNull.
                            using (smartPropertyCollection)
                            {
                                // The string is converted back to int by the int-typed column when
                                // it is assigned.
                                fcwrow["CategoryId"] = GetCategoryID(fcwrow["SmartObjectName"].ToString()).ToString();
                            }

                        }
                        if (!string.IsNullOrEmpty(reader["DocumentLibrary"].ToString()))
                        {
                            fcwrow["DocumentLibrary"] = bool.Parse(reader["DocumentLibrary"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["FormResetVersion"].ToString()))
                        {
                            // int.Parse throws FormatException if the stored value is not an
                            // integer.
                            fcwrow["FormResetVersion"] = int.Parse(reader["FormResetVersion"].ToString());
                        }
                        if (!string.IsNullOrEmpty(reader["DefaultFormName"].ToString()))
                        {
                            fcwrow["DefaultFormName"] = reader["DefaultFormName"].ToString();
                        }

                        // At most one row is ever added, because the reader is read only once.
                        returnTable.Rows.Add(fcwrow);
                    }

                    return returnTable;
                }
            }
        }

        #endregion

    }
}
