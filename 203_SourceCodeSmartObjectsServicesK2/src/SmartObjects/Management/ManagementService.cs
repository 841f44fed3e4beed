/*
 * Exposes management operations for SmartObjects and service instances by wrapping calls to the
 * underlying management server APIs. Most public methods get a server from the inherited
 * GetBaseAPIServer, dispose its connection in a using block, and map the server's XML or list
 * results into this namespace's Authoring and Management wrapper types. Service types are read as
 * raw XML through the ServiceManagementServer from GetConnection and merged with a service
 * explorer to build the type list. GetFeatureInstances also reads per-type and per-instance
 * configuration through an IServiceInstanceStore to rewrite names and details and to drop hidden
 * instances. GetServiceObjectsFromXml walks folders recursively to collect service objects without
 * duplicate names.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    using Extensions;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SmartObjects.Authoring;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Management;
    using SourceCode.Categories.Client;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Attributes;
    using Services;
    using SourceCode.SmartObjects.Services.Management;
    using Categories.Client;

    /// <summary>
    /// Management broker methods for SmartObjects; the base class supplies BrokerBase and the typed
    /// API server accessors used throughout.
    /// </summary>
    public class ManagementService : K2ManagementServer<SmartObjectManagementServer>
    {
        /// <summary>
        /// Optional factory for configuration stores. It is null when the public constructor is
        /// used, and then GetServiceInstanceStore builds a temporary factory on each call.
        /// </summary>
        private ServiceInstanceStoreFactory serviceInstanceStoreFactory;

        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }
        /// <summary>
        /// Lets an internal caller supply the store factory that PopulateConfigData will use
        /// instead of one built from this service.
        /// </summary>
        internal ManagementService(BrokerBase brokerBase, ServiceInstanceStoreFactory storeFactory) : base(brokerBase)
        {
            serviceInstanceStoreFactory = storeFactory;
        }

        /// <summary>
        /// Publishes a copy of an existing SmartObject under a new display name in the given
        /// category. It returns the Guid read from the cloned definition after publishing.
        /// </summary>
        public Guid CopySmartObject(Guid SmartObjectGuid, string NewDisplayName, int CategoryId)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var forms = new Forms.Utilities.FormsHelper(server.Connection);
                // Rejects the copy before any definition work if the display name is already taken
                // in the target category; the type label and the new name are formatted into the
                // resource message.
                if (forms.DoesSmartObjectDisplayNameExistInCategory(NewDisplayName, CategoryId))
                {
                    throw new Exception(string.Format(Properties.Resources.errorNameExistsInTargetCategory, "SmartObject", NewDisplayName));
                }

                var xml = server.GetSmartObjectDefinition(false, SmartObjectGuid);
                // Works on a clone, so the definition parsed from the server XML is not edited in
                // place; only the clone is renamed and published.
                var smartObject = SmartObjectDefinition.Create(xml).Clone();
                smartObject.Metadata.DisplayName = NewDisplayName;

                smartObject.Name = SmartObjectDefinition.GetNameFromDisplay(smartObject.Metadata.DisplayName);
                // ensure new name 
                int inc = 1;
                // While the server reports the system name as taken, a numeric suffix starting at
                // 1 is appended, and each try is rebuilt from the base name. For example, Orders
                // becomes Orders_1 and then Orders_2, not Orders_1_2.
                while (!server.IsSystemNameUniqueSmartObject(smartObject.Name))
                {
                    smartObject.Name = $"{SmartObjectDefinition.GetNameFromDisplay(smartObject.Metadata.DisplayName) }_{inc}";
                    inc += 1;
                }

                smartObject.SetExtendObjectName();
                // The copy's type list is cleared and then holds only ObjectEditor, whatever types
                // the source definition had.
                smartObject.Types.Clear();
                smartObject.Types.Add(SmartObjectDefinitionType.ObjectEditor);

                var categoryManager = new Categories.Client.ManagementService(BrokerBase).GetCategoryManager();
                // The category id is checked through the category manager and turned into its full
                // name, which is the form the deployment category on the definition takes.
                var category = categoryManager.VerifyCategory(CategoryId);
                var categoryFullName = categoryManager.GetFullName(category);
                smartObject.AddDeploymentCategory(categoryFullName);

                // The single definition is wrapped in a publish set so it can be sent to the
                // server as publish XML in one call.
                var publish = new SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish();
                publish.SmartObjects.Add(smartObject);
                server.PublishSmartObjects(publish.ToPublishXml());
                return smartObject.Guid;
            }
        }

        /// <summary>
        /// Deletes by Guid on a connection that is disposed when the call returns; IgnoreDependency
        /// is passed straight to the server.
        /// </summary>
        public void DeleteSmartObject(Guid SmartObjectGuid, bool IgnoreDependency)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                server.DeleteSmartObject(SmartObjectGuid, IgnoreDependency);
            }
        }
 
        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public void GenerateSmartObjects(Guid ServiceInstanceGuid, bool CreateNew, bool UpdateExisting, bool DeleteRemoved, SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObject[] ServiceObjects = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                if (ServiceObjects == null || ServiceObjects.Length == 0)
                {
                    server.GenerateSmartObjects(ServiceInstanceGuid, CreateNew, UpdateExisting, DeleteRemoved);
                }
                else
                {
                    server.GenerateSmartObjects(ServiceInstanceGuid, CreateNew, UpdateExisting, DeleteRemoved, ServiceObjects.Select(i => i.Name).ToArray());
                }
            }
        }

        /// <summary>
        /// Looks up the feature whose Guid matches the service type and returns its config form. It
        /// returns an empty string when there are no features, no feature matches, or any link of
        /// ConfigInfo.ServiceIntegration.ConfigForm is null.
        /// </summary>
        public string GetConfigForm(Guid ServiceTypeGuid)
        {
            var features = GetFeatures();
            if (features == null || features.Length == 0) return string.Empty;
            var foundFeature = features.Where(x => x.Guid.Equals(ServiceTypeGuid)).FirstOrDefault();
            if (foundFeature == null) return string.Empty;
            if (foundFeature.ConfigInfo != null && foundFeature.ConfigInfo.ServiceIntegration != null && foundFeature.ConfigInfo.ServiceIntegration.ConfigForm != null)
                return foundFeature.ConfigInfo.ServiceIntegration.ConfigForm;

            return string.Empty;
        }

        /// <summary>
        /// Builds the type list in two steps. The raw type XML comes from the service management
        /// connection and is then merged with a ServiceTypes-level explorer from the base API
        /// server. Only types whose service integration is flagged IsFeature are kept, sorted by
        /// display name.
        /// </summary>
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.Service[] GetFeatures()
        {
            var managmentServiceServer = this.GetConnection();
            var serviceTypesXml = string.Empty;
            // The first connection is disposed before the second server is opened, so the two are
            // not held open at the same time here.
            using (managmentServiceServer.Connection)
            {
                serviceTypesXml = managmentServiceServer.GetServiceTypes();
            }
            var list = ServiceTypeInfoList.Create(serviceTypesXml);

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var se = SourceCode.SmartObjects.Authoring.ServiceExplorer.Create(server.GetServiceExplorer(ServiceExplorerLevel.ServiceTypes));
                return SmartObjects.Authoring.Service.GetEnumerable(se, list).OrderBy(i => i.DisplayName).Where(x => x.ConfigInfo != null && x.ConfigInfo.ServiceIntegration != null && x.ConfigInfo.ServiceIntegration.IsFeature).ToArray();
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceFolderObject[] GetServiceFolderObjects(Guid ServiceInstanceGuid, SmartObjectGenerationMethod GenerationMethod, string ParentFolderFullPath = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return SmartObjects.Authoring.ServiceFolderObject.GetEnumerator(
                        SourceCode.SmartObjects.Authoring.ServiceExplorer.Create(server.GetServiceExplorer(new Guid[] { ServiceInstanceGuid })).Services.OfType<SourceCode.SmartObjects.Authoring.Service>()
                        .SelectMany(st => st.ServiceInstances.OfType<SourceCode.SmartObjects.Authoring.ServiceInstance>(), (st, si) => si)
                        .FirstOrDefault(),
                        server.GetGeneratedSmartObjects(ServiceInstanceGuid),
                        ParentFolderFullPath, GenerationMethod).ToArray();
            }
        }

        /// <summary>
        /// Unlike GetServiceFolderObjects, this loads a ServiceObject-level explorer across all
        /// instances and picks the first instance whose Guid matches. If none matches, null is
        /// handed to Folder.GetEnumerator.
        /// </summary>
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.Folder[] GetServiceFolders(Guid ServiceInstanceGuid)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return SmartObjects.Authoring.Folder.GetEnumerator(
                        SourceCode.SmartObjects.Authoring.ServiceExplorer.Create(server.GetServiceExplorer(ServiceExplorerLevel.ServiceObject)).Services.OfType<SourceCode.SmartObjects.Authoring.Service>().SelectMany(st => st.ServiceInstances.OfType<SourceCode.SmartObjects.Authoring.ServiceInstance>(), (st, si) => new { st, si })
                        .Where(a => a.si.Guid == ServiceInstanceGuid)
                        .Select(a => a.si)
                        .FirstOrDefault()).ToArray();
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public ServiceInstance[] GetServiceInstances()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                return ServiceInstance.GetEnumerable(
                            SourceCode.SmartObjects.Authoring.ServiceExplorer.Create(server.GetServiceExplorer(ServiceExplorerLevel.ServiceTypes))).OrderBy(i => i.DisplayName).ToArray();
            }
        }
        /// <summary>
        /// Builds the same instance list as GetServiceInstances, but as a List, so
        /// PopulateConfigData can rewrite names and details and remove hidden entries before the
        /// array is returned.
        /// </summary>
        public ServiceInstance[] GetFeatureInstances()
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var instances = (ServiceInstance.GetEnumerable(
                            SourceCode.SmartObjects.Authoring.ServiceExplorer.Create(server.GetServiceExplorer(ServiceExplorerLevel.ServiceTypes))).OrderBy(i => i.DisplayName)).ToList();
                PopulateConfigData(instances);
                
                return instances.ToArray();
            }
        }

        /// <summary>
        /// For each instance, reads its service type XML from the store. When
        /// config/serviceintegration/configdata holds a JSON object with a featureSettings entry,
        /// the keys named there are looked up among the instance's serviceconfig/settings elements
        /// by their name attribute.
        /// </summary>
        internal void PopulateConfigData(List<ServiceInstance> instances) {
            // The store is disposed after the loop ends, so one store serves every lookup for all
            // instances.
            using (IServiceInstanceStore configurationStore = GetServiceInstanceStore()) {
                // Uses an index loop rather than foreach because hidden instances are removed from
                // the list while it is walked.
                for (int i = 0; i < instances.Count; i++) {
                    var instance = instances[i];
                    var serviceType = XDocument.Parse(configurationStore.GetServiceType(instance.ServiceTypeGuid));
                    // A missing serviceintegration or configdata element yields null, and the
                    // instance is then left unchanged.
                    XElement configDataElement = serviceType.Root.Element("config").Element("serviceintegration")?.Element("configdata");
                    if (configDataElement != null && !string.IsNullOrWhiteSpace(configDataElement.Value)) {
                        JObject featureInstanceConfigData;
                        
                        // Invalid JSON is logged through HandleBadConfigDataJson; continue leaves
                        // this instance unchanged and moves to the next index.
                        try {
                            featureInstanceConfigData = JsonConvert.DeserializeObject<JObject>(configDataElement.Value);
                        }
                        catch ( Exception ex) {
                            HandleBadConfigDataJson(serviceType, instance.ServiceTypeGuid, configDataElement.Value, ex.Message);
                            continue;
                        }
                        
                        
                        // Guards against the deserializer returning null, in which case the
                        // instance is left as is.
                        if (featureInstanceConfigData != null)
                        {
                            FeatureSettings featureSettings = null;
                            if (featureInstanceConfigData.TryGetValue("featureSettings", out JToken configDataToken))
                            {
                                 // The featureSettings token is turned back into text and bound to
                                 // FeatureSettings, whose InstanceDisplayKey, DetailKey and
                                 // HiddenKey name the settings to read.
                                 featureSettings = JsonConvert.DeserializeObject<FeatureSettings>(configDataToken.ToString());
                                XDocument serviceInstanceConfig = XDocument.Parse(configurationStore.GetExistingServiceInstanceConfiguration(instance.Guid));
                                XElement settingsElement = serviceInstanceConfig.Root.Element("serviceconfig").Element("settings");
                                if (settingsElement != null)
                                {

                                    // The setting named by InstanceDisplayKey replaces the display
                                    // name only when its text is non-blank. The list was sorted
                                    // before this call, so a renamed instance keeps the position
                                    // of its old name.
                                    var detailValue = settingsElement.Elements()
                                        .Where(x => x.Attribute("name").Value == featureSettings.InstanceDisplayKey).FirstOrDefault();
                                    if (detailValue != null && !string.IsNullOrWhiteSpace(detailValue.Value))
                                    {
                                        instance.DisplayName = detailValue.Value;
                                    }

                                    // Detail is taken from the first matching setting when its
                                    // text is non-blank; the ?? "" makes a missing match count as
                                    // blank.
                                    var detailKey = settingsElement.Elements().Where(x => x.Attribute("name").Value == featureSettings.DetailKey);
                                    if (detailKey != null && !string.IsNullOrWhiteSpace(detailKey.FirstOrDefault()?.Value ?? "")) {
                                        instance.Detail = detailKey.FirstOrDefault().Value;
                                    }
                                    // A hidden setting removes the instance only when its text
                                    // parses as boolean true, such as 'True' or 'true'. Values
                                    // like 'yes' or '1' fail to parse and leave the instance
                                    // listed.
                                    var hiddenValue = settingsElement.Elements()
                                        .Where(x => x.Attribute("name").Value == featureSettings.HiddenKey).FirstOrDefault();
                                    if (hiddenValue != null && bool.TryParse(hiddenValue.Value, out bool hiddenValueResult))
                                    {
                                        if (hiddenValueResult) {
                                            // After RemoveAt, the next item shifts into index i,
                                            // so i is stepped back and the loop increment lands on
                                            // it. For example, removing index 2 of 5 makes the old
                                            // index 3 be processed next as the new index 2.
                                            instances.RemoveAt(i);
                                            i -= 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs an error naming the service type, its Guid, the raw configdata text and the parse
        /// message. The type name comes from the root name attribute when present and is empty
        /// otherwise. Nothing is thrown, so PopulateConfigData carries on.
        /// </summary>
        private void HandleBadConfigDataJson(XDocument serviceTypeDoc, Guid serviceTypeGuid, string configData, string message) {
            string accessor = string.Empty;
            if (serviceTypeDoc != null) {
                if (!string.IsNullOrEmpty(serviceTypeDoc.Root.Attribute("name")?.Value)) {
                    accessor = $@"{serviceTypeDoc.Root.Attribute("name").Value}";
                }
            }

            Services.Log.WriteEntry($"The ServiceType: {accessor} ServiceTypeGUID: {serviceTypeGuid} element serviceintegration.configdata must contain valid JSON. Actual serviceintegration.configdata value is: '{configData}' Inner Exception: {message}", LogLevel.Error);

        }

        /// <summary>
        /// Reads one named service object of an instance. When the server returns null or empty
        /// XML, null is handed to ServiceObjectProperty.GetEnumerator.
        /// </summary>
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObjectProperty[] GetServiceObjectProperties(Guid ServiceInstanceGuid, string ServiceObjectName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                string serviceObjectXml = server.GetServiceInstanceServiceObject(ServiceInstanceGuid, ServiceObjectName);
                SourceCode.SmartObjects.Authoring.ServiceObject serviceObject = null;
                if (!string.IsNullOrEmpty(serviceObjectXml))
                {
                    serviceObject = SourceCode.SmartObjects.Authoring.ServiceObject.Create(serviceObjectXml);
                }
                return SmartObjects.Authoring.ServiceObjectProperty.GetEnumerator(serviceObject).ToArray();
            }
        }

        /// <summary>
        /// This method will return all ServiceObjects for the given ServiceInstance
        /// </summary>
        /// <param name="ServiceInstanceGuid">The guid for the ServiceInstance</param>
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObject[] GetServiceObjects(Guid ServiceInstanceGuid)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // Matches the instance Guid across a ServiceObject-level explorer of all service
                // types; when no instance matches, null is handed to the wrapper.
                return SmartObjects.Authoring.ServiceObject.GetEnumerator(
                    SourceCode.SmartObjects.Authoring.ServiceExplorer.Create(server.GetServiceExplorer(ServiceExplorerLevel.ServiceObject)).Services.OfType<SourceCode.SmartObjects.Authoring.Service>().SelectMany(st => st.ServiceInstances.OfType<SourceCode.SmartObjects.Authoring.ServiceInstance>(), (st, si) => new { st, si })
                    .Where(a => a.si.Guid == ServiceInstanceGuid)
                    .Select(a => a.si)
                    .FirstOrDefault()).ToArray();
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObject[] GetServiceObjectsFromXml(Guid ServiceInstanceGuid, string ServiceFolderObjectXml)
        {
            var fullfoldernames = SmartObjects.Authoring.ServiceFolderObject.GetObjectsFromString(ServiceFolderObjectXml, true);
            var servicenames = SmartObjects.Authoring.ServiceFolderObject.GetObjectsFromString(ServiceFolderObjectXml, false);

            var serviceobjects = new List<SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObject>();
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                // The instance is resolved once here and shared by both loops below and by the
                // recursive folder walk.
                var srvinstance = SourceCode.SmartObjects
                    .Authoring.ServiceExplorer.Create(server.GetServiceExplorer(ServiceExplorerLevel.ServiceObject)).Services.OfType<SourceCode.SmartObjects.Authoring.Service>().SelectMany(st => st.ServiceInstances.OfType<SourceCode.SmartObjects.Authoring.ServiceInstance>(), (st, si) => new { st, si })
                    .Where(a => a.si.Guid == ServiceInstanceGuid)
                    .Select(a => a.si).FirstOrDefault();

                foreach (var folder in fullfoldernames)
                {
                    GetServiceObjectsInFolder(srvinstance, folder, ref serviceobjects); // folders
                }

                foreach (var name in servicenames.ToArray())
                {
                    AddServiceObjects(srvinstance, name, ref serviceobjects); // service Objects
                }
            }
            return serviceobjects.ToArray();
        }


        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.Service[] GetServiceTypes()
        {
            // Performs the same two-connection merge as GetFeatures but without the feature
            // filter, so all merged types are returned, sorted by display name.
            var managmentServiceServer = this.GetConnection();
            var serviceTypesXml = string.Empty;
            using (managmentServiceServer.Connection)
            {
                serviceTypesXml = managmentServiceServer.GetServiceTypes();
            }
            var list = ServiceTypeInfoList.Create(serviceTypesXml);

            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var se = SourceCode.SmartObjects.Authoring.ServiceExplorer.Create(server.GetServiceExplorer(ServiceExplorerLevel.ServiceTypes));
                return SmartObjects.Authoring.Service.GetEnumerable(se, list).OrderBy(i => i.DisplayName).ToArray();
            }
        }

        public SmartObjectInfo GetSmartObject(Guid smartObjectGuid)
        {
            // Delegates to GetSmartObjects with only the Guid set, which takes the single-Guid
            // branch there. The exception is raised only for a null result; an empty array gives
            // null from FirstOrDefault.
            var smartObject = GetSmartObjects(SmartObjectGuid: smartObjectGuid);
            if (smartObject == null)
            {
                throw new Exception(string.Format(Properties.Resources.NoSmartObjectFound, smartObjectGuid));
            }

            return smartObject.FirstOrDefault();
        }

        /// <summary>
        /// Returns the methods of the SmartObject definition wrapped for this namespace, or null
        /// when SmartObjectDefinition.Create returns null.
        /// </summary>
        public SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.SmartMethodDefinition[] GetSmartObjectMethods(Guid SmartObjectGuid)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var smartObjectXML = server.GetSmartObjectDefinition(false, SmartObjectGuid);
                var smartObject = SmartObjectDefinition.Create(smartObjectXML);
                if (smartObject == null)
                {
                    return null;
                }
                return SmartObjects.Authoring.SmartMethodDefinition.GetEnumerable(smartObject.Methods.OfType<SourceCode.SmartObjects.Authoring.SmartMethodDefinition>()).ToArray();
            }
        }

        /// <summary>
        /// Fetches the SmartObject list for a one-element Guid array and converts it to property
        /// rows; a null list from the server gives null.
        /// </summary>
        public SmartObjectPropertyInfo[] GetSmartObjectProperties(Guid SmartObjectGuid)
        {
            var guids = new Guid[] { SmartObjectGuid };
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var so = server.GetSmartObjects(guids);
                if (so == null)
                {
                    return null;
                }
                return SmartObjectPropertyInfo.Convert(so).ToArray();
            }
        }

        /// <summary>
        /// Counts the same rows that GetSmartObjectProperties would return, by converting them and
        /// taking the array length; a null server list counts as 0.
        /// </summary>
        public int GetSmartObjectPropertyCount(Guid SmartObjectGuid)
        {
            var guids = new Guid[] { SmartObjectGuid };
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var so = server.GetSmartObjects(guids);
                if (so == null)
                {
                    return 0;
                }
                return SmartObjectPropertyInfo.Convert(so).ToArray().Length;
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public SmartObjectInfo[] GetSmartObjects(int? CategoryId = null, Guid? SmartObjectGuid = null)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                var categoryManagerManagementService = new Categories.Client.ManagementService(BrokerBase);
                CategoryExplorer categoryExplorer = null;
                IEnumerable<SourceCode.SmartObjects.Management.SmartObjectInfo> smartObjects;
                if (CategoryId != null)
                {
                    categoryExplorer = categoryManagerManagementService.GetCategoryExplorer(true, new List<int>() { CategoryId.Value });
                    // Collects the Guids of SmartObject-type entries across the explorer's
                    // categories. The query is lazy, so it is run again each time it is counted,
                    // converted to an array or searched.
                    var filteredList = categoryExplorer.Categories.SelectMany(c => c.DataList.Where(d => d.DataType == CategoryServer.dataType.SmartObject), (c, d) => d.Guid);

                    // Below 2000 ids, the server is asked for just those Guids. At 2000 or more,
                    // the full list is fetched and each entry not in the filtered set is removed;
                    // for example, 2500 ids mean one full fetch and then a Contains check per
                    // SmartObject.
                    if (filteredList.Count() < 2000)
                    {
                        smartObjects = server.GetSmartObjects(filteredList.ToArray()).SmartObjectList;
                    }
                    else
                    {
                        var smartObjectList = server.GetSmartObjects();
                        // The loop walks a copied array while removals go to the SmartObjects
                        // collection.
                        foreach (SourceCode.SmartObjects.Management.SmartObjectInfo smoInfo in smartObjectList.SmartObjectList.ToArray())
                        {
                            if (!filteredList.Contains(smoInfo.Guid))
                            {
                                smartObjectList.SmartObjects.Remove(smoInfo);
                            }
                        }
                        smartObjects = smartObjectList.SmartObjectList;
                    }
                }
                else if (SmartObjectGuid != null)
                {
                    smartObjects = server.GetSmartObjects(new Guid[] { SmartObjectGuid.Value }).SmartObjectList;
                }
                else
                {
                    // This branch returns early with the paged result, so its items skip the
                    // category and DeployedByDisplayName steps below. The filter is read from the
                    // first method of the first service object in the broker's request.
                    BrokerBase.HandledPaging = BrokerBase.HasPaging;
                    int pageSize = BrokerBase.ServicePackage.PageSize;
                    int pageNumber = BrokerBase.ServicePackage.PageNumber;
                    Dictionary<string, string> orderBy = BrokerBase.ServicePackage.OrderBy;
                    string filter = BrokerBase.Service.ServiceObjects[0].Methods[0].Filter;
                    bool includeTotalRecordCount = BrokerBase.ServicePackage.IncludeTotalRecordCount;
                    SmartObjectInfo[] smos = SmartObjectInfo.GetPagedFilteredSmoList(out int totalRecordCount, filter, orderBy, pageSize, pageNumber, includeTotalRecordCount);
                    // The total count is written back to the broker only when it was requested.
                    if (includeTotalRecordCount) BrokerBase.TotalRecordCount = totalRecordCount;

                    return smos;
                }

                var smartObjectInfos = SmartObjectInfo.GetEnumerable(smartObjects, CacheClient.UserRoleManager).ToArray();
                if (CategoryId != null)
                {
                    foreach (SmartObjectInfo smartObjectInfoTemp in smartObjectInfos)
                    {
                        // Each SmartObject gets the category path of its first matching entry in
                        // the explorer, or null if there is none.
                        smartObjectInfoTemp.Categories = categoryExplorer.Categories.SelectMany(c => c.DataList.Where(d => d.DataType == CategoryServer.dataType.SmartObject && d.Guid == smartObjectInfoTemp.Guid), (c, d) => d.CategoryPath).FirstOrDefault();
                    }
                }
                else if (SmartObjectGuid != null)
                {
                    SmartObjectInfo soi = smartObjectInfos.FirstOrDefault(s => s.Guid == SmartObjectGuid.Value);
                    if (soi != null)
                    {
                        // The category is looked up by the SmartObject's Guid, and then an
                        // explorer is loaded for that one id. Categories becomes path, backslash
                        // and display name; for example, path Root\Sales and name Orders give
                        // Root\Sales\Orders.
                        int categoryID = categoryManagerManagementService.GetCategoryIdByDataId(SmartObjectGuid.ToString(), CategoryServer.dataType.SmartObject);
                        categoryExplorer = categoryManagerManagementService.GetCategoryExplorer(true, new List<int>(){categoryID});
                        soi.Categories = categoryExplorer.Categories.Select(c => c.Path + "\\" + c.Metadata.DisplayName).FirstOrDefault();
                    }
                }
                else
                {
                    categoryManagerManagementService.GetCategoryManager(true).SetCategories(smartObjectInfos);
                }
                foreach (SmartObjectInfo soi in smartObjectInfos)
                {
                    // Resolves the DeployedBy identity to a display name through the cached user
                    // role manager, for every SmartObject returned.
                    soi.DeployedByDisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(soi.DeployedBy, null, null);

                }

                return smartObjectInfos;
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public string GetUnConfigurableServiceInstances()
        {
            return Properties.Resources.UnConfigurableServiceInstances;
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.UserWithServiceInstanceOrServiceTypeAccess)]
        public string GetUnConfigurableServieTypes()
        {
            return Properties.Resources.UnConfigurableServiceTypes;
        }

        /// <summary>
        /// Returns a fixed list stored in the resources, with no server call.
        /// </summary>
        public string GetUnRefreshableServiceInstances()
        {
            return Properties.Resources.UnRefreshableServiceInstances;
        }

        /// <summary>
        /// Checks the system name derived from DisplayName, using the same GetNameFromDisplay
        /// conversion that CopySmartObject applies before its uniqueness loop.
        /// </summary>
        public bool IsSystemNameUniqueSmartObject(string DisplayName)
        {
            var server = GetBaseAPIServer();
            using (server.Connection)
            {
                string smartObjectName = SmartObjectDefinition.GetNameFromDisplay(DisplayName);
                return server.IsSystemNameUniqueSmartObject(smartObjectName);
            }
        }

        #region Helper Methods

        /// <summary>
        /// Returns the service management API server that GetFeatures and GetServiceTypes use to
        /// read raw service type XML.
        /// </summary>
        internal SourceCode.SmartObjects.Services.Management.ServiceManagementServer GetConnection()
        {
            return GetBaseAPIServer<SourceCode.SmartObjects.Services.Management.ServiceManagementServer>();
        }

        #endregion

        /// <summary>
        /// Finds the object by exact, case-sensitive name in the instance, but skips it if the list
        /// already holds a name that matches ignoring case; for example, 'Orders' is not added when
        /// 'ORDERS' is present. Names that are not found are ignored.
        /// </summary>
        private void AddServiceObjects(SourceCode.SmartObjects.Authoring.ServiceInstance serviceInstance, string serviceObjectName, ref List<SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObject> serviceobjects)
        {
            var so = serviceInstance.ServiceObjects.OfType<SourceCode.SmartObjects.Authoring.ServiceObject>().Where(a => a.Name.Equals(serviceObjectName)).FirstOrDefault();
            if (so != null)
                if (serviceobjects.Where(x => x.Name.Equals(so.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null)
                    serviceobjects.Add(SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObject.Convert(so, string.Empty));
        }

        /// <summary>
        /// Recurses into subfolders, using each folder entry's Id as the next parent path, and adds
        /// service object entries through AddServiceObjects. The list is passed by ref and shared
        /// across all levels. Each level calls GetServiceFolderObjects, which opens its own server
        /// connection.
        /// </summary>
        private void GetServiceObjectsInFolder(SourceCode.SmartObjects.Authoring.ServiceInstance serviceInstance, string folder, ref List<SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring.ServiceObject> serviceobjects)
        {
            foreach (var serviceobject in this.GetServiceFolderObjects(serviceInstance.Guid, SmartObjectGenerationMethod.None, folder))
            {
                if (serviceobject.Type.Equals("Folder"))
                    GetServiceObjectsInFolder(serviceInstance, serviceobject.Id, ref serviceobjects);

                if (serviceobject.Type.Equals("ServiceObject"))
                    AddServiceObjects(serviceInstance, serviceobject.Name, ref serviceobjects);
            }
        }

        /// <summary>
        /// Prefers the injected factory; otherwise a factory built from this service creates the
        /// store. The caller owns the returned store and disposes it.
        /// </summary>
        private IServiceInstanceStore GetServiceInstanceStore() {
            if (serviceInstanceStoreFactory == null) {
                var tempStoreFactory = new ServiceInstanceStoreFactory(this);
                return tempStoreFactory.BuildServiceInstanceStore();
            }
            return serviceInstanceStoreFactory.BuildServiceInstanceStore();
        }
    }
}
