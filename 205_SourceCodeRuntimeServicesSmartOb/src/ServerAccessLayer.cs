using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Dependancy.Interfaces;
using SourceCode.Serialization;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Runtime.Services.SmartObjects.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.Management.Batch;
using SourceCode.SmartObjects.Services.Management.SchemaElements;
using ClientConfig = SourceCode.SmartObjects.Configuration.ConfigurationManager;

namespace SourceCode.Runtime.Services.SmartObjects
{
    [Export(typeof(IDataService)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class ServerAccessLayer : IDataService
    {
        [Import(typeof(IServiceMarshalling))]
        internal IServiceMarshalling _serviceMarshaling;

        [Import(typeof(IServerMarshaling))]
        internal IServerMarshaling _serverMarshaling;

        [Import(typeof(IQueryContext))]
        internal IQueryContext _queryContext;

        private ServiceBrokerStoreAccessLayer _serviceBrokerStoreAccessLayer;

        private ISmartObjectDataService _dataAccessLayer;

        [Import(typeof(SourceCode.Logging.ILogger))]
        internal ILogger _logger;

        private Cache _cache;

        /// <summary>
        /// Pending dependency batches, keyed by Smart Object name and ignoring case, so "Customer"
        /// and "customer" share one entry. Entries are added on deploy and cleared by
        /// CreateDependencies once they are recorded.
        /// </summary>
        private Dictionary<string, Dictionary<IDependancyObject, IDependancyObject[]>> _smartObjectDependencies = new Dictionary<string, Dictionary<IDependancyObject, IDependancyObject[]>>(StringComparer.OrdinalIgnoreCase);

        #region fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerAccessLayer"/> class.
        /// </summary>
        /// <remarks> 
        /// Portability depends on being able to construct an instance of IServerAccessLayer without setting any fields.
        /// Independent Unit Tests may also depend on this behavior.
        /// </remarks>
        public ServerAccessLayer()
        {
            // MEF fills the imports after construction, so they are still null here. Only the data
            // layer is set.
            _dataAccessLayer = new SmartObjectsDataAccessLayer();
        }

        /// <summary>
        /// Specialized Constructor. Used only for Testing purposes.
        /// </summary>
        /// <param name="dataAccessLayer">Any implementation of the contract ISmartObjectDataService that has all the required overridden methos from base class</param>
        public ServerAccessLayer(ISmartObjectDataService dataAccessLayer)
        {
            if (dataAccessLayer == null)
            {
                throw new ArgumentNullException("dataAccessLayer");
            }

            _dataAccessLayer = dataAccessLayer;
        }

        /// <summary>
        /// Initializes this instance
        /// </summary>
        public void Initialize()
        {
            // Guarded so repeated calls keep the first store layer, which the cache may already
            // hold.
            if (_serviceBrokerStoreAccessLayer == null)
            {
                _serviceBrokerStoreAccessLayer = new ServiceBrokerStoreAccessLayer(_serverMarshaling, _serviceMarshaling);
            }
        }

        /// <summary>
        /// Gets the query context.
        /// </summary>
        /// <value>The query context.</value>
        public IQueryContext QueryContext
        {
            get
            {
                return _queryContext;
            }
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get
            {
                // The string is resolved from the current session cookie on every call, so each
                // session gets its own value.
                return _serverMarshaling.GetSecurityManagerContext().GetSessionConnectionString(_serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
            }
        }

        /// <summary>
        /// Gets the server marshaling.
        /// </summary>
        /// <value>The <see cref="SourceCode.Hosting.Server.Interfaces.IServerMarshaling"/> instance passed into this <see cref="ServerAccessLayer"/>.</value>
        public IServerMarshaling ServerMarshaling
        {
            get
            {
                return _serverMarshaling;
            }
        }

        /// <summary>
        ///     Gets the cache that contains all 
        ///     data for the duration of this request.
        /// </summary>
        internal Cache Cache
        {
            get
            {
                // The cache is built lazily with the store layer as it is at first access.
                // Initialize must therefore have run first, or the cache keeps a null store layer.
                if (_cache == null)
                {
                    _cache = new Cache(_dataAccessLayer, _serviceBrokerStoreAccessLayer);
                }

                return _cache;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Deploys the service instance.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="serviceGuid">The service GUID.</param>
        /// <param name="servicePath">The service path.</param>
        /// <returns></returns>
        public bool DeployServiceInstance(IServiceInstance serviceInstance, Guid serviceGuid, string servicePath)
        {
            // The schema is built, and the password encrypted, before checking whether the
            // instance exists. An existing instance is updated and a new one is registered, so the
            // call is safe to repeat.
            string definition = this.GetServiceInstanceSchema(servicePath, (ServiceInstance)serviceInstance);

            if (_dataAccessLayer.FindServiceInstance(serviceInstance.Guid) != null)
            {
                this.UpdateServiceInstance(definition, serviceInstance.Guid);
            }
            else
            {
                this.RegisterServiceInstance(definition, serviceInstance.Guid, serviceGuid);
            }

            return true;
        }

        /// <summary>
        /// Gets the service instance.
        /// </summary>
        /// <param name="serviceInstanceName">Name of the service instance.</param>
        /// <returns></returns>
        public IServiceInstance GetServiceInstance(string serviceInstanceName)
        {
            return _dataAccessLayer.GetServiceInstanceConfigAndExtend(serviceInstanceName);
        }

        /// <summary>
        /// Registers the service type.
        /// </summary>
        /// <param name="service">The service.</param>
        public void RegisterServiceType(IService service)
        {
            ExecuteSessionMarshal("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "RegisterServiceType", service.Guid, ((Service)service).ToXml());
        }

        /// <summary>
        /// Finds the service with the specified name.
        /// </summary>
        /// <param name="name">Name of the service to find.</param>
        /// <returns></returns>
        /// <remarks>If there is more than one service with the specified name this method will fail.</remarks>
        public IService GetService(string name)
        {
            return _dataAccessLayer.GetServiceType(name);
        }

        /// <summary>
        /// Finds the service with the specified GUID.
        /// </summary>
        /// <param name="guid">The unique GUID of the service.</param>
        /// <returns>The service, otherwise null.</returns>
        public IService GetService(Guid guid)
        {
            string xml = _serviceBrokerStoreAccessLayer.GetServiceType(guid);

            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            return Service.Create(xml);
        }

        /// <summary>
        /// Gets the services.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IService> GetServices()
        {
            // get services
            string servicesXml = _serviceBrokerStoreAccessLayer.GetServicesCompact();

            if (string.IsNullOrEmpty(servicesXml))
            {
                yield break;
            }

            ServiceExplorer serviceExplorer = new ServiceExplorer();
            serviceExplorer.FromXml(servicesXml);

            foreach (Service service in serviceExplorer.Services)
            {
                yield return service;
            }
        }

        /// <summary>
        /// Get the service object by name and service instance
        /// </summary>
        /// <param name="serviceObjectName"></param>
        /// <param name="serviceInstanceName"></param>
        /// <returns></returns>
        public string GetServiceObject(string serviceObjectName, string serviceInstanceName)
        {
            return _dataAccessLayer.GetServiceObject(serviceObjectName, serviceInstanceName);
        }

        /// <summary>
        /// Gets the service object version.
        /// </summary>
        /// <param name="serviceObjectName">Name of the service object.</param>
        /// <param name="serviceInstanceGuid">The service instance GUID.</param>
        /// <returns></returns>
        public string GetServiceObjectVersion(string serviceObjectName, Guid serviceInstanceGuid)
        {
            return _dataAccessLayer.GetServiceObjectVersion(serviceObjectName, serviceInstanceGuid);
        }

        public bool DeployServiceObject(Guid serviceInstanceGuid, IServiceObject serviceObject, string serviceObjectXml)
        {
            // An already existing service object is refreshed from XML regenerated out of the
            // object, and the passed serviceObjectXml is not used. Only the deploy path for a new
            // object swallows failures and returns false.
            if (FindServiceObjects(serviceObject.Name, serviceObject.ServiceInstanceName).Any())
            {
                var so = (ServiceObject)serviceObject;
                return this.RefreshServiceInstanceObject(serviceInstanceGuid, so.GetServiceObjectXMLforRefresh());
            }
            try
            {
                _dataAccessLayer.DeployServiceObject(serviceInstanceGuid, serviceObjectXml, serviceObject.Name, serviceObject.Version);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Gets the smart object.
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <returns></returns>
        public ISmartObject GetSmartObject(string smartObjectName)
        {
            LazySmartObject so = new LazySmartObject(this, smartObjectName);

            // The existence check runs before any connection is opened, so unknown names cost no
            // client connection.
            if (!so.Exists)
            {
                return null;
            }

            // get smart object from SOE
            var clientObjectClient = new SmartObjectClientServer();
            using (clientObjectClient.CreateConnection())
            {
                clientObjectClient.Connection.Open(ConnectionString);

                // The connection is disposed when the using block ends. The returned object wraps
                // data already fetched, not the open connection.
                return new ClientSmartObject(clientObjectClient.GetSmartObject(smartObjectName));
            }
        }

        /// <summary>
        /// Gets the Smart Object definition for the Smart Object with the specified system name.
        /// Note that the definition returned by this implementation may be generated directly from the Smart Object.
        /// This method is not meant to return instances of <see cref="ISmartObject" />.
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="options">Indicates whether the definition should be generated from the database.</param>
        /// <returns>The definition of a Smart Object.</returns>
        public ISmartObjectDefinition GetSmartObjectDefinition(string smartObjectName, SmartObjectDefinitionOptions options)
        {
            // Direct gives a lazily loaded definition without reading the cached XML. The other
            // paths return null when no XML is stored.
            if (options == SmartObjectDefinitionOptions.Direct)
            {
                return new LazySmartObject(this, smartObjectName);
            }

            string smartObjectXml;
            smartObjectXml = Cache.GetSmartObjectDefinitionXml(smartObjectName);

            if (string.IsNullOrEmpty(smartObjectXml))
            {
                return null;
            }

            return SmartObjectDefinition.Create(smartObjectXml);
        }

        /// <summary>
        /// Gets the Smart Object definitions for all Smart Objects.
        /// Note that the definitions returned by this implementation are entities persisted in (cached data)
        /// or directly resolved from the Smart Object Catalog.
        /// This method is not meant to return instances of <see cref="ISmartObject" />.
        /// </summary>
        /// <param name="options">Indicates whether definitions should be resoved directly or from some entities persisted in the (cached data)Catalog.</param>
        /// <returns>The definitions of all Smart Objects.</returns>
        public IEnumerable<ISmartObjectDefinition> GetSmartObjectDefinitions(SmartObjectDefinitionOptions options)
        {
            SmartObjectDefinitionsPublish soPublish = null;

            // Options other than Direct and Cached yield nothing. Because this is an iterator, the
            // store is only queried once enumeration starts.
            if (options == SmartObjectDefinitionOptions.Direct)
            {
                string xml = _serviceBrokerStoreAccessLayer.GetSmartObjectDefinitions(true);

                if (string.IsNullOrEmpty(xml))
                {
                    yield break;
                }

                soPublish = SmartObjectDefinitionsPublish.Create(xml);
            }
            else if (options == SmartObjectDefinitionOptions.Cached)
            {
                string xml = _dataAccessLayer.GetDirectSmartObjects();

                if (string.IsNullOrEmpty(xml))
                {
                    yield break;
                }

                soPublish = SmartObjectDefinitionsPublish.Create(xml);
            }

            if (soPublish != null)
            {
                foreach (SmartObjectDefinition item in soPublish.SmartObjects.Cast<SmartObjectDefinition>())
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gets the Smart Object method property parameters for the specified Smart Object and method.
        /// </summary>
        /// <param name="smartObject">The Smart Object.</param>
        /// <param name="methodName">The name of the method to get parameters for.</param>
        /// <returns>The parameters of the specified Smart Object method.</returns>
        public IEnumerable<KeyValuePair<string, PropertyDefinitionType>> GetSmartObjectMethodParameters(ISmartObjectDefinition smartObject, string methodName)
        {
            // This requires a LazySmartObject, as returned by GetSmartObjectDefinition with
            // Direct. Any other implementation fails the cast when enumeration starts.
            LazySmartObject so = (LazySmartObject)smartObject;

            foreach (var item in so.GetMethodParameters(methodName))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Gets the Smart Object method return properties for the specified Smart Object and method.
        /// </summary>
        /// <param name="smartObject">The Smart Object.</param>
        /// <param name="methodName">The name of the method to get parameters for.</param>
        /// <returns>The return properties of the specified Smart Object method.</returns>
        public IEnumerable<ISmartPropertyDefinition> GetSmartObjectReturnProperties(ISmartObjectDefinition smartObject, string methodName)
        {
            LazySmartObject so = (LazySmartObject)smartObject;

            foreach (SmartPropertyDefinition item in so.GetMethodReturnProperties(methodName))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Gets the Smart Object input properties for the specified Smart Object and method.
        /// </summary>
        /// <param name="smartObject">The Smart Object to get parameters for.</param>
        /// <param name="methodName">The name of the method to get parameters for.</param>
        /// <returns>The input properties of the specified Smart Object method.</returns>
        public IEnumerable<ISmartPropertyDefinition> GetSmartObjectInputProperties(ISmartObjectDefinition smartObject, string methodName)
        {
            LazySmartObject so = (LazySmartObject)smartObject;

            foreach (SmartPropertyDefinition item in so.GetMethodInputProperties(methodName))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Finds the smart object methods.
        /// </summary>
        /// <param name="smartObject">The smart object name.</param>
        /// <param name="method">The method name</param>
        /// <param name="returnType">Type of the return.</param>
        /// <returns></returns>
        public IEnumerable<ISmartMethodDefinition> FindSmartObjectMethods(string smartObject, string method, string returnType)
        {
            return _dataAccessLayer.FindSmartObjectMethods(smartObject, method, returnType);
        }

        /// <summary>
        /// Finds the smart object properties.
        /// </summary>
        /// <param name="smartObject">The smart object name.</param>
        /// <param name="property">The property name.</param>
        /// <returns></returns>
        public IEnumerable<ISmartPropertyDefinition> FindSmartObjectProperties(string smartObject, string property)
        {
            return _dataAccessLayer.FindSmartObjectProperties(smartObject, property);
        }
        #endregion


        #region Smart Object Dependency Injection

        private const string serviceObjectType = "smartobject";

        private IDependancyService _dependancyService;

        /// <summary>
        /// Gets the dependency service.
        /// </summary>
        /// <value>
        /// The dependency service.
        /// </value>
        public IDependancyService DependencyService
        {
            get
            {
                if (_dependancyService == null)
                {
                    // Resolved once by the service name held in app settings, then cached for this
                    // instance.
                    _dependancyService = (IDependancyService)_serviceMarshaling.GetHostedService(ClientConfig.AppSettings["dependancyservice"]);
                }

                return _dependancyService;
            }
        }

        private Guid _soDependancyClassID;

        /// <summary>
        /// Gets the Dependancy ClassID for Smart Objects.
        /// </summary>
        public Guid SoDependancyClassID
        {
            get
            {
                // Guid.Empty serves as "not yet loaded". If the configuration holds Guid.Empty,
                // the configuration is read again on every call.
                if (_soDependancyClassID == Guid.Empty)
                {
                    _soDependancyClassID = ClientConfig.SmartObjectsRuntimeConfiguration.SmartObjectDependencyClassId;
                }

                return _soDependancyClassID;
            }
        }

        private Guid _soServicesDependancyClassID;

        /// <summary>
        /// Gets the Dependancy ClassID for Smart Object Services.
        /// </summary>
        public Guid SoServicesDependancyClassID
        {
            get
            {
                // Loaded lazily the same way as SoDependancyClassID, with Guid.Empty meaning "not
                // yet loaded".
                if (_soServicesDependancyClassID == Guid.Empty)
                {
                    _soServicesDependancyClassID = ClientConfig.SmartObjectsRuntimeConfiguration.SmartObjectServicesDependencyClassId;
                }

                return _soServicesDependancyClassID;
            }
        }
        /// <summary>
        /// Gets the dependency service batch.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns></returns>
        public Dictionary<IDependancyObject, IDependancyObject[]> GetDependencyBatch(ISmartObjectDefinition smartObject)
        {
            var batchList = new Dictionary<IDependancyObject, IDependancyObject[]>();
            // The batch holds exactly one key, the Smart Object itself, mapped to the service
            // objects it depends on.
            batchList.Add(GetDependentObject((SmartObjectDefinition)smartObject), GetParents((SmartObjectDefinition)smartObject));
            return batchList;
        }

        /// <summary>
        /// Adds the dependencies in batch.
        /// </summary>
        public void CreateDependencies()
        {
            Exception ex = null;
            var exceptionFlag = false;
            var removeList = new HashSet<string>();

            // Each Smart Object's batch is sent on its own, so one failure does not stop the
            // others. Only batches that succeed are queued for removal. Failed batches stay in the
            // dictionary, so a later call retries them.
            foreach (KeyValuePair<string, Dictionary<IDependancyObject, IDependancyObject[]>> soDependencies in _smartObjectDependencies)
            {
                try
                {
                    // This uses the field rather than the DependencyService property. It is set
                    // only once the property has been read, which happens in DeploySmartObject
                    // through GetDependencyBatch before any entry is added. With an empty
                    // dictionary the loop body never runs.
                    this._dependancyService.CreateDependancy(soDependencies.Value);
                    removeList.Add(soDependencies.Key);
                }
                catch (Exception exc)
                {
                    // Only the first failure is kept, to become the inner exception. Later
                    // failures are still logged one by one below.
                    if (ex == null)
                    {
                        ex = exc;
                    }

                    exceptionFlag = true;

                    string soName = soDependencies.Key;

                    _logger.LogExceptionMsg(soName, 30101, new[] { soName, exc.Message }, exc);
                }
            }

            // Remove processed dependencies
            foreach (string item in removeList)
            {
                _smartObjectDependencies.Remove(item);
            }

            // By this point the dictionary holds only the failed batches. The message therefore
            // lists just the Smart Objects, and their parents, that still have no dependencies
            // recorded.
            if (exceptionFlag)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var element in _smartObjectDependencies)
                {
                    string smartObjectName = element.Key;
                    sb.AppendLine(String.Format(Resources.DependencyMainMessage, smartObjectName));
                    foreach (var item in element.Value.Values)
                    {
                        foreach (IDependancyObject dependant in item)
                        {
                            sb.AppendLine(String.Format(Resources.DependencyObject, dependant.Name, dependant.Id, dependant.ExtraData));
                        }
                    }
                }

                throw new Exception(sb.ToString(), ex);
            }
        }

        /// <summary>
        /// Gets the dependent objects that depend on Smart Objects.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns></returns>
        private IDependancyObject GetDependentObject(SmartObjectDefinition smartObject)
        {
            IDependancyObject dependObj = this.DependencyService.GetDependancyObjectInstance();
            dependObj.Id = smartObject.Guid.ToString();
            dependObj.Name = smartObject.Name;
            dependObj.Version = smartObject.Version.ToString();
            dependObj.Class.Id = this.SoDependancyClassID;
            dependObj.ExtraData = serviceObjectType;
            return dependObj;
        }

        /// <summary>
        /// Gets parents objects other Smart Objects depend on.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns></returns>
        private IDependancyObject[] GetParents(SmartObjectDefinition smartObject)
        {
            List<IDependancyObject> parents = new List<IDependancyObject>();

            // One parent is added for each distinct service instance and service object used by
            // the execution blocks. Two blocks calling the same service object produce a single
            // parent.
            foreach (ExecutionBlock executionBlock in smartObject.ExecutionBlocks)
            {
                string serviceType = executionBlock.ServiceType;
                string serviceInstanceGuid = executionBlock.ServiceInstanceGuid.ToString();
                string serviceObjectName = executionBlock.ServiceObjectName;

                IDependancyObject dependancyObject = this.DependencyService.GetDependancyObjectInstance();
                dependancyObject.Id = serviceInstanceGuid;
                dependancyObject.Name = serviceObjectName;
                dependancyObject.ExtraData = serviceType;
                dependancyObject.Class.Id = this.SoServicesDependancyClassID;

                this.AddDependancyObject(parents, dependancyObject);
            }

            return parents.ToArray();
        }

        /// <summary>
        /// Adds the dependency object and solving the duplicates.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="parent">The parent.</param>
        private void AddDependancyObject(List<IDependancyObject> list, IDependancyObject parent)
        {
            // Despite its name, this flag is true when a matching entry already exists, and in
            // that case the new object is skipped.
            var addObject = false;

            foreach (IDependancyObject element in list)
            {
                // Entries match on Id, Name and Version only, using ordinal string comparison.
                // ExtraData (the service type) and the class id are not compared, so the first
                // execution block wins for a given instance and object. GetParents never sets
                // Version, so in practice it compares equal for those entries.
                if (element.Id == parent.Id && element.Name == parent.Name && element.Version == parent.Version)
                {
                    addObject = true;
                    break;
                }
            }

            if (!addObject)
            {
                list.Add(parent);
            }
        }
        #endregion

        /// <summary>
        /// Deploys a Smart Object Definition.
        /// </summary>
        /// <param name="smartObjectDefinition">The instance of a Smart Object Definition.</param>
        public void DeploySmartObject(ISmartObjectDefinition smartObjectDefinition)
        {
            SmartObjectDefinitionsPublish soPublish = new SmartObjectDefinitionsPublish();
            soPublish.SmartObjects.Add((SmartObjectDefinition)smartObjectDefinition);
            this.ExecuteSessionMarshal("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "PublishSmartObjects", soPublish.ToXml(), false);
            // The batch is queued only after publishing returns, so a publish that throws leaves
            // nothing queued. Deploying the same name again replaces the earlier pending batch
            // instead of adding a second one.
            _smartObjectDependencies[smartObjectDefinition.Name] = GetDependencyBatch(smartObjectDefinition);
        }

        /// <summary>
        /// Gets the object name.
        /// </summary>
        /// <param name="guid">The unique identifier of the smart object.</param>
        /// <returns>The name of the smart object with the given guid.</returns>
        public string GetSmartObjectName(Guid guid)
        {
            return _serviceBrokerStoreAccessLayer.GetSmartObjectSystemName(guid);
        }

        /// <summary>
        /// Extends the service.
        /// </summary>
        /// <param name="extendObject">The extend object.</param>
        /// <returns></returns>
        public void ExtendService(IExtendObject extendObject)
        {
            var extendXml = new XmlDocument();
            var so = (ExtendObject)extendObject;

            extendXml.LoadXml(so.BuildExecutePackage());

            string responseXml;
            // IntPtr.Zero reverts to the process identity for the broker call and the refresh.
            // Disposing the context at the end of the using block restores the caller's
            // impersonation, even when an exception is thrown.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                responseXml = new global::SourceCode.SmartObjects.ServiceBroker.Broker(_serviceBrokerStoreAccessLayer.SmartObjectsServiceBrokerStore, _serviceMarshaling, _serverMarshaling).Extend(extendXml);

                // The response is checked before refreshing, so a failed extend never refreshes
                // the service instance with a preview object.
                var error = GetBrokerExceptionMessages(responseXml);

                if (!string.IsNullOrEmpty(error))
                    throw new Exception($"{Resources.ErrorInServiceObjectAction} {so.ExtendRequest.ToString().ToLowerInvariant()}. {Resources.Name}: [{so.Name}]. {Resources.Error}: '{error}'");

                var serviceObject = so.GetPreviewServiceObject();
                this.RefreshServiceInstanceObject(so.ServiceInstanceGuid, serviceObject.GetServiceObjectXMLforRefresh());
            }
        }

        /// <summary>
        /// Serializes the input data of the given Smart Object.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns>
        /// A <see cref="String" /> that represents the Input Data of the given Smart Object.
        /// </returns>
        public string SerializeSmartObjectInputData(ISmartObject smartObject)
        {
            SourceCode.SmartObjects.Client.SmartObject clientSmartObject = ((ClientSmartObject)smartObject).SmartObject;
            return clientSmartObject.SerializeInputData();
        }

        /// <summary>
        /// Recreates the service object behind the given Smart Object and inserts the data read from the given data reader.
        /// If the insert fails, the data that existed before is restored.
        /// </summary>
        /// <param name="smartObject">The Smart Object.</param>
        /// <param name="dataReader">An object instance containing the data to be inserted.</param>
        public void InsertSmartBoxData(ISmartObject smartObject, IDataReader dataReader)
        {
            SourceCode.SmartObjects.Client.SmartObject clientSmartObject = ((ClientSmartObject)smartObject).SmartObject;

            // A copy of the current rows is taken before the service object is recreated, because
            // recreating it deletes its data. If listing fails, the exception is passed on and the
            // service object is not recreated.
            using (DataTable backupTable = GetAllData(smartObject))
            {
                backupTable.TableName = clientSmartObject.Name;
                // Recreation happens inside the using block but before the try. If recreation
                // itself fails, the existing data is not touched by the restore step.
                RecreateSmartBoxServiceObject(clientSmartObject.Name);

                try
                {
                    clientSmartObject.MethodToExecute = clientSmartObject.GetCreateMethod();
                    DataTable dataTable = new DataTable();
                    // The reader is loaded only after recreation, so a reader that fails while
                    // being read still leads to the restore below.
                    dataTable.Load(dataReader);
                    ExecuteScalar(clientSmartObject, dataTable);
                }
                catch (Exception ex)
                {
                    // The backup is reinserted only when it has rows. An empty backup leaves the
                    // recreated, empty object as it is. A SmartObjectException is then rethrown as
                    // a friendly exception, any other exception unchanged.
                    if (backupTable != null && backupTable.Rows.Count > 0)
                    {
                        clientSmartObject.MethodToExecute = clientSmartObject.GetCreateMethod();
                        ExecuteScalar(clientSmartObject, backupTable);
                    }

                    if (ex is SmartObjectException smartObjectException)
                        throw CreateFriendlyException(smartObjectException);

                    throw;
                }
            }
        }

        /// <summary>
        /// Gets all Smart Objects whose data can be deployed.
        /// </summary>
        /// <returns>The data deployable Smart Objects.</returns>
        public IEnumerable<ISmartObject> GetDataDeployableSmartObjects()
        {
            string xml = _dataAccessLayer.GetDirectSmartObjects();

            if (string.IsNullOrEmpty(xml))
            {
                yield break;
            }

            SmartObjectDefinitionsPublish soPublish = SmartObjectDefinitionsPublish.Create(xml);

            foreach (SmartObjectDefinition definition in soPublish.SmartObjects)
            {
                ISmartObject smartObject = GetDataDeployableSmartObject(definition.Name);

                if (smartObject != null)
                {
                    yield return smartObject;
                }
            }
        }

        /// <summary>
        /// Gets the Smart Object with the given name if its data can be deployed.
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <returns>The Smart Object, otherwise null.</returns>
        public ISmartObject GetDataDeployableSmartObject(string smartObjectName)
        {
            if (string.IsNullOrEmpty(smartObjectName))
            {
                return null;
            }

            SourceCode.SmartObjects.Client.SmartObject clientSmartObject = null;

            // Any failure while loading the Smart Object is treated as "not data deployable" and
            // gives null, not an exception.
            try
            {
                ISmartObject smartObject = GetSmartObject(smartObjectName);

                if (smartObject != null)
                {
                    clientSmartObject = ((ClientSmartObject)smartObject).SmartObject;
                }
            }
            catch
            {
                clientSmartObject = null;
            }

            // Only data-deployable objects are returned. The list method is selected on the shared
            // client object before it is wrapped, and IsEmpty comes from a separate row-count
            // call.
            if (clientSmartObject != null && clientSmartObject.IsDataDeployable())
            {
                clientSmartObject.MethodToExecute = clientSmartObject.GetListMethod();
                SmartListMethod listMethod = clientSmartObject.ListMethods[clientSmartObject.MethodToExecute];

                ClientSmartObject result = new ClientSmartObject(clientSmartObject);
                // This costs one row-count query per Smart Object. GetDataDeployableSmartObjects
                // repeats it for every definition it yields.
                result.IsEmpty = GetDataRowCount((ISmartObject)result) == 0;
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the data for smart object.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns></returns>
        public IDataReader GetDataForSmartObject(ISmartObject smartObject)
        {
            if (smartObject == null)
            {
                return null;
            }

            SourceCode.SmartObjects.Client.SmartObject clientSmartObject = ((ClientSmartObject)smartObject).SmartObject;
            clientSmartObject.MethodToExecute = clientSmartObject.GetListMethod();

            DataTable dataTable = ExecuteListDataTable(clientSmartObject);

            if (dataTable == null)
            {
                return null;
            }

            dataTable.TableName = clientSmartObject.Name;

            return dataTable.CreateDataReader();
        }

        public DataTable GetAllData(ISmartObject smartObject)
        {
            return _dataAccessLayer.GetAllData(smartObject, _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
        }

        /// <summary>
        /// Gets the number of rows of the table of the given Smart Object.
        /// </summary>
        /// <param name="smartObject">The Smart Object.</param>
        /// <returns>The number of rows for the table of the given Smart Object.</returns>
        public int GetDataRowCount(ISmartObject smartObject)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            SourceCode.SmartObjects.Client.SmartObject client = ((ClientSmartObject)smartObject).SmartObject;

            string listMethod = client.GetListMethod();
            // An object whose list method name is not among its list methods counts as 0 rows, and
            // the store is not queried.
            return client.ListMethods.Contains(listMethod) ? GetDataRowCount(client.Name, listMethod) : 0;
        }

        /// <summary>
        /// Gets the number of rows of the table of the given Smart Object.
        /// </summary>
        /// <param name="smartObject">The Smart Object.</param>
        /// <returns>The number of rows for the table of the given Smart Object.</returns>
        public int GetDataRowCount(ISmartObjectDefinition smartObject)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            var list = smartObject.GetListMethod();
            // The method name is matched with string.Equals, which is ordinal and case-sensitive.
            return smartObject.Methods.Any(x => x.Name.Equals(list)) ? GetDataRowCount(smartObject.Name, list) : 0;
        }

        /// <summary>
        /// Gets the number of rows of the table for the given Service Instance, Service Object and List.
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="listMethod">Name of the list method of the given Service Object to get.</param>
        /// <returns>The number of rows for the table of the given Service Object and List.</returns>
        public int GetDataRowCount(string smartObjectName, string listMethod)
        {
            return _dataAccessLayer.GetDataRowCount(smartObjectName, listMethod, _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
        }

        /// <summary>
        /// Executes the Load Method of the Smart Object and populates its Properties with the specified XML-formatted data.
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="dataTableXml">The XML data to populate the Properties with.</param>
        /// <returns>
        /// An object instance of type <see cref="ISmartObject" />, contaning the data from the load or read method, if given,
        /// otherwise null.
        /// </returns>
        /// <remarks>
        /// This method will execute the Load method, if given, to load an object instance,
        /// otherwise it will execute the Read method, if given, to read an object instance.
        /// <p>
        /// If the Smart Object does not have either a Load or Read method,
        /// or if one is not specified, then this method will throw an exception.
        /// </p>
        /// </remarks>
        public ISmartObject ExecuteReadOnSmartObject(string smartObjectName, string dataTableXml)
        {
            // Missing name or data returns null before any lookup or server call.
            if (string.IsNullOrEmpty(smartObjectName) || string.IsNullOrEmpty(dataTableXml))
            {
                return null;
            }

            ISmartObject smartObject;
            smartObject = this.GetDataDeployableSmartObject(smartObjectName);

            if (smartObject == null)
            {
                return null;
            }

            SourceCode.SmartObjects.Client.SmartObject clientSmartObject = ((ClientSmartObject)smartObject).SmartObject;
            // The read method is selected, the XML is deserialised as its input, and then the
            // object is executed. A result flagged IsEmpty becomes null rather than an empty
            // object.
            smartObject.MethodToExecute = clientSmartObject.GetReadMethod();
            clientSmartObject.Methods[smartObject.MethodToExecute].DeserializeInputData(dataTableXml);

            SourceCode.SmartObjects.Client.SmartObject exSmartObject = this.GetExecutedSmartObject(smartObject);

            if (exSmartObject.IsEmpty)
            {
                return null;
            }

            return new ClientSmartObject(exSmartObject);
        }

        /// <summary>
        /// Deploys the association.
        /// </summary>
        /// <param name="smartObjectDefinition">The smart object definition.</param>
        /// <returns></returns>
        public bool DeployAssociation(ISmartObjectDefinition smartObjectDefinition)
        {
            return ExecuteSessionMarshal<bool>("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "PublishAssociations", ((SmartObjectDefinition)smartObjectDefinition).ToAssociationXml());
        }

        /// <summary>
        /// Gets the returned service object name from the association name.
        /// </summary>
        /// <param name="associationName">Name of the association.</param>
        /// <returns></returns>
        public string GetAssociationSmartObjectName(string associationName)
        {
            return _dataAccessLayer.GetAssociationSmartObjectName(associationName);
        }

        /// <summary>
        /// Gets the deployment associations.
        /// </summary>
        /// <param name="smartObjectDefinition">The smart object definition.</param>
        /// <returns></returns>
        public IEnumerable<IAssociationDefinition> GetDeploymentAssociations(ISmartObjectDefinition smartObjectDefinition)
        {
            foreach (AssociationDefinition association in ((SmartObjectDefinition)smartObjectDefinition).Associations.GetDeploymentAssociations())
            {
                yield return association;
            }
        }

        public IAssociationDefinition GetDeploymentAssociationByName(ISmartObjectDefinition smartObjectDefinition,
                                                                     string associationName)
        {
            // Lazy definitions resolve the association themselves. Any other definition must be a
            // SmartObjectDefinition that already holds its associations.
            if (smartObjectDefinition is LazySmartObject)
                return ((LazySmartObject) smartObjectDefinition).GetDeploymentAssociation(associationName);
            return ((SmartObjectDefinition) smartObjectDefinition).Associations.GetDeploymentAssociation(associationName);
        }

        /// <summary>
        /// Gets the association properties.
        /// </summary>
        /// <param name="association">The association.</param>
        /// <returns></returns>
        public IEnumerable<IAssociatedProperty> GetAssociationProperties(IAssociationDefinition association)
        {
            foreach (IAssociatedProperty property in ((AssociationDefinition)association).AssociatedProperties)
            {
                yield return property;
            }
        }

        /// <summary>
        /// Gets the SmartObjects that are returned by the ISmartObject's list method.
        /// </summary>
        /// <param name="smartObject">the SmartObject.</param>
        /// <returns>An IEnumerable containing @see cref="ISmartObject" /> that represent the search results</returns>
        public IEnumerable<ISmartObject> GetMethodReturnSmartObjects(ISmartObject smartObject)
        {
            List<ISmartObject> returnValues = new List<ISmartObject>();
            try
            {
                DataTable table = _dataAccessLayer.GetAllData(smartObject, _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
                foreach (DataRow row in table.Rows)
                {
                    // Each row gets its own deep clone, so the returned objects do not share
                    // property state with the source object or with each other.
                    SourceCode.SmartObjects.Client.SmartObject sObject = ((BaseContainer)((ClientSmartObject)smartObject).SmartObject).DeepClone() as
                                                                         SourceCode.SmartObjects.Client.SmartObject;
                    foreach (DataColumn column in table.Columns)
                    {
                        // DataRow indexers return DBNull rather than null for missing values, and
                        // DBNull.ToString() is an empty string. Null columns therefore become "".
                        // Every column name must match a property name on the Smart Object.
                        if (row[column.ColumnName] != null)
                            sObject.Properties[column.ColumnName].Value = row[column.ColumnName].ToString();
                    }
                    returnValues.Add(new ClientSmartObject(sObject));
                }
            }
            catch (SmartObjectException)
            {
                // do nothing
            }
            return returnValues;
        }

        /// <summary>
        /// Replaces the data into the Smart Object by calling all Smart Object Services associated
        /// to the Update method. This method reads the data from the given data reader object.
        /// </summary>
        /// <param name="smartObject">The Smart Object.</param>
        /// <param name="dataReader">An object instance containing the data to be read.</param>
        public void ReplaceSmartObjectData(ISmartObject smartObject, IDataReader dataReader)
        {
            SourceCode.SmartObjects.Client.SmartObject clientSmartObject = ((ClientSmartObject)smartObject).SmartObject;
            // Every row of the reader is sent to the update method in one bulk call. A row that
            // does not match an existing item is handled by whatever the update method does.
            clientSmartObject.MethodToExecute = clientSmartObject.GetUpdateMethod();
            DataTable dataTable = new DataTable();
            dataTable.Load(dataReader);
            ExecuteScalar(clientSmartObject, dataTable);
        }

        /// <summary>
        /// Executes the specified smart object and returns a smart object.
        /// </summary>
        /// <param name="smartObject">the ISmartObject instance to be executed</param>
        /// <returns>a new Smart Object containing the first row returned by the ExecuteScalar.</returns>
        /// <exception cref="SmartObjectException"/>
        private SourceCode.SmartObjects.Client.SmartObject GetExecutedSmartObject(ISmartObject smartObject)
        {
            SourceCode.SmartObjects.Client.SmartObject clientSmartObject = ((ClientSmartObject)smartObject).SmartObject;
            return this.ExecuteScalar(clientSmartObject);
        }

        /// <summary>
        /// Executes the given Smart Object and gets its resulting <see cref="DataTable" />.
        /// </summary>
        /// <param name="smartObject">The instance of the Smart Object to execute.</param>
        /// <returns>The <b>DataTable</b> resulting from executing the given Smart Object.</returns>
        private DataTable ExecuteListDataTable(SourceCode.SmartObjects.Client.SmartObject smartObject)
        {
            // A SmartObjectException during listing gives an empty table rather than an exception.
            // Callers therefore see "no rows" for both an empty object and a failed list.
            DataTable dataTable = new DataTable();

            try
            {
                dataTable = _dataAccessLayer.GetAllData(new ClientSmartObject(smartObject), _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
            }
            catch (SmartObjectException)
            {
                // do nothing
            }

            return dataTable;
        }

        /// <summary>
        /// Recreates the smart box service object.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        private void RecreateSmartBoxServiceObject(string systemName)
        {
            SmartObjectDefinition so = SmartObjectDefinition.Create(_serviceBrokerStoreAccessLayer.GetSmartObjectDefinition(systemName, true));

            // A definition that cannot be resolved is reported as a NullReferenceException naming
            // the definition, before any delete is attempted.
            if (so == null)
            {
                throw new NullReferenceException("smartObjectDefinition");
            }

            // The same extend package is used twice, once with Delete and then with Create. This
            // drops and rebuilds the service object together with its stored data. If Create fails
            // after Delete succeeded, the service object stays deleted.
            ExtendObject eo = ExtendObject.Create(so.ExtendingObject.ToXml());
            eo.ExtendRequest = ServiceExtendRequest.Delete;
            this.ExtendService(eo);
            eo.ExtendRequest = ServiceExtendRequest.Create;
            this.ExtendService(eo);
        }

        /// <summary>
        /// Creates a friendly exception, if all inner details of the <b>SmartObjectException</b> where to be added 
        /// to the <b>InnerException</b> one, a circular reference is generated and cannot be serialized.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>
        /// An <see cref="Exception" /> instance.
        /// </returns>
        private Exception CreateFriendlyException(SmartObjectException ex)
        {
            string data = string.Empty;
            foreach (SmartObjectExceptionData record in ex.BrokerData)
            {
                // Each broker record becomes one line of the form "Message: ...; ServiceName: ...;
                // ServiceGuid: ...; InnerExceptionMessage: ...;". The original exception is kept
                // only as the inner exception.
                data += "Message: " + record.Message + "; ";
                data += "ServiceName: " + record.ServiceName + "; ";
                data += "ServiceGuid: " + record.ServiceGuid + "; ";
                data += "InnerExceptionMessage: " + record.InnerExceptionMessage + "; ";
                data += "\n";
            }
            return new Exception(data, ex);
        }

        /// <summary>
        /// Gets the elements with error message from Broker.
        /// </summary>
        /// <param name="brokerMessage">The broker message.</param>
        /// <returns></returns>
        private string GetBrokerExceptionMessages(string brokerMessage)
        {
            // Returns null, meaning no error, when the response is empty, when it has no "result"
            // element, or when "successful" is true.
            if (string.IsNullOrEmpty(brokerMessage))
            {
                return null;
            }

            XElement response = XElement.Parse(brokerMessage).XPathSelectElement("result");

            if (response == null || bool.Parse(response.Attribute("successful").Value))
            {
                return null;
            }

            StringBuilder message = new StringBuilder();

            // Collect all messages data
            foreach (XElement element in response.XPathSelectElements("serviceinstances/serviceinstance/messages/message"))
            {
                message.AppendLine(element.Value);
            }

            XElement xmessage = response.XPathSelectElement("serviceinstances/serviceinstance/exception/messages/message");

            if (xmessage != null)
            {
                message.AppendLine(xmessage.Value);
            }

            // Trailing line breaks from AppendLine are trimmed, so the message fits inline in the
            // exception text built by ExtendService.
            return message.ToString().TrimEnd(new char[] { '\r', '\n' });
        }

        private bool RefreshServiceInstanceObject(Guid serviceInstanceGuid, string serviceObjects)
        {
            return this.ExecuteSessionMarshal<bool>("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "RefreshServiceInstanceObject", serviceInstanceGuid, serviceObjects);
        }

        #region SessionMarshal

        private T ExecuteSessionMarshal<T>(string serverTypeName, string methodName, params object[] parameters)
        {
            var sessionManager = _serverMarshaling.GetSessionManagerContext();

            // Every management call is routed through the current session cookie. The cast throws
            // if the remote result is not of type T.
            return (T)this.ServerMarshaling.SessionMarshal(serverTypeName, methodName, parameters, sessionManager.CurrentSessionCookie);
        }

        private void ExecuteSessionMarshal(string serverTypeName, string methodName, params object[] parameters)
        {
            var sessionManager = _serverMarshaling.GetSessionManagerContext();

            this.ServerMarshaling.SessionMarshal(serverTypeName, methodName, parameters, sessionManager.CurrentSessionCookie);
        }
        #endregion

        /// <summary>
        /// Executes the given Smart Object and returns the resulting Smart Object.
        /// </summary>
        /// <param name="smartObject">The Smart Object to execute.</param>
        /// <returns>The executed Smart Object.</returns>
        private SourceCode.SmartObjects.Client.SmartObject ExecuteScalar(SourceCode.SmartObjects.Client.SmartObject smartObject)
        {
            var clientServer = new SmartObjectClientServer();
            using (clientServer.CreateConnection())
            {
                clientServer.Connection.Open(ConnectionString);

                // This runs under the caller's current identity, unlike the bulk overload below.
                return clientServer.ExecuteScalar(smartObject);
            }
        }

        /// <summary>
        /// Executes the given Smart Object in bulk for every row of the input table, as the service account.
        /// </summary>
        /// <param name="smartObject">The Smart Object to execute.</param>
        /// <param name="inputTable">The rows to pass as input.</param>
        /// <returns>The executed Smart Object.</returns>
        private SourceCode.SmartObjects.Client.SmartObject ExecuteScalar(SourceCode.SmartObjects.Client.SmartObject smartObject, DataTable inputTable)
        {
            // Bulk execution runs once per input row under the service account, not the caller's
            // identity. Insert, restore and replace all go through here.
            return ClientExtensions.InvokeAsServiceAccount<SourceCode.SmartObjects.Client.SmartObject>(() =>
            {
                var clientServer = new SmartObjectClientServer();
                using (clientServer.CreateConnection())
                {
                    clientServer.Connection.Open(ConnectionString);

                    return clientServer.ExecuteBulkScalar(smartObject, inputTable);
                }
            });
        }

        /// <summary>
        /// Runs the schema generation tool and gets the new service instance schema XML.
        /// </summary>
        /// <param name="servicePath">The service path.</param>
        /// <param name="serviceInstance">The service instance.</param>
        /// <returns></returns>
        private string GetServiceInstanceSchema(string servicePath, ServiceInstance serviceInstance)
        {
            if (string.IsNullOrEmpty(servicePath))
            {
                throw new ArgumentNullException("servicePath");
            }

            if (serviceInstance == null)
            {
                throw new ArgumentNullException("serviceInstance");
            }

            // The password is encrypted on the instance itself before its configuration is
            // serialised below, so the configuration XML sent to the server already holds the
            // encrypted value. The plain text is overwritten here and is not kept anywhere.
            serviceInstance.ServiceConfiguration.ServiceAuthentication.Password = EncryptPassword(serviceInstance.ServiceConfiguration.ServiceAuthentication.Password);
            // Captured after encryption so that the same encrypted value can be written into the
            // returned schema. An empty or null password passes through unchanged.
            string encryptedPassword = serviceInstance.ServiceConfiguration.ServiceAuthentication.Password;

            var result = ExecuteSessionMarshal<string>("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "GetServiceInstanceSchemaDoc",
                servicePath,
                        serviceInstance.ServiceType,
                        ((ServiceConfiguration)serviceInstance.ServiceConfiguration).ToXml(),
                        serviceInstance.Guid,
                        serviceInstance.Name,
                        serviceInstance.DisplayName,
                        serviceInstance.Metadata.Description);

            // The server reports a validation failure as a string that starts with the marker
            // "VALIDATION" rather than as XML. The 10 characters removed are exactly that marker,
            // so the exception carries only the message that follows it.
            if (result.StartsWith("VALIDATION"))
            {
                throw new Exception(result.Remove(0, 10));
            }

            // From here on the result must be XML with a root "serviceinstance" element. The guid,
            // name, display name and description are written back over whatever the server
            // generated, so the caller's values always win.
            XDocument doc = XDocument.Parse(result);
            XElement serviceInstanceElement = doc.XPathSelectElement("/serviceinstance");

            if (serviceInstanceElement == null)
            {
                throw new NullReferenceException("serviceInstanceElement");
            }

            serviceInstanceElement.SetAttributeValue("guid", serviceInstance.Guid);
            serviceInstanceElement.SetAttributeValue("name", serviceInstance.Name);

            XElement displayElement = serviceInstanceElement.XPathSelectElement("metadata/display");

            if (displayElement == null)
            {
                throw new NullReferenceException("displayElement");
            }

            displayElement.SetElementValue("displayname", serviceInstance.DisplayName);
            displayElement.SetElementValue("description", serviceInstance.Metadata.Description);

            // The password element is only required when there is a password. An instance without
            // credentials does not need a "serviceauthentication/password" node in the schema.
            if (!string.IsNullOrEmpty(encryptedPassword))
            {
                XElement passwordElement = serviceInstanceElement.XPathSelectElement("serviceconfig/serviceauthentication/password");

                if (passwordElement == null)
                {
                    throw new NullReferenceException("passwordElement");
                }

                passwordElement.SetValue(encryptedPassword);
            }

            return doc.ToString(SaveOptions.DisableFormatting);
        }

        private void RegisterServiceInstance(string serviceInstanceDefinition, Guid serviceInstanceGuid, Guid serviceGuid)
        {
            ExecuteSessionMarshal("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "RegisterServiceInstance", serviceInstanceDefinition, serviceInstanceGuid, serviceGuid);
        }

        private void UpdateServiceInstance(string serviceInstanceDefinition, Guid serviceInstanceGuid)
        {
            ExecuteSessionMarshal("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "UpdateServiceInstance", serviceInstanceDefinition, serviceInstanceGuid);
        }

        #region Encrypt password

        private int _keySize;
        private string _xmlKeyPair;

        /// <summary>
        /// Initializes the XML key pair.
        /// </summary>
        private void InitializeAuthentication()
        {
            if (string.IsNullOrEmpty(_xmlKeyPair))
            {
                // The archive is read in the same order the server wrote it: first the key XML
                // string, then the key size. Swapping the two reads would misread both values. The
                // key is fetched once per instance and reused after that.
                var archive = new ArchiveX(this.ExecuteSessionMarshal<byte[]>("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", "GetAuthentication", null));
                _xmlKeyPair = archive.GetString();
                _keySize = archive.GetInt32();
            }
        }


        private string EncryptPassword(string password)
        {
            // Null and empty passwords are returned as they are, so no server round trip or key
            // fetch happens for them.
            if (string.IsNullOrEmpty(password)) return password;
            RSACryptoServiceProvider rsa = null;
            try
            {
                InitializeAuthentication();
                var parameters = new CspParameters();
                // The machine key store is used because the service may run without a loaded user
                // profile. A user key store would not be available then.
                parameters.Flags = CspProviderFlags.UseMachineKeyStore;
                rsa = new RSACryptoServiceProvider(_keySize, parameters);
                rsa.FromXmlString(_xmlKeyPair);

                // Encrypt(..., false) uses PKCS#1 v1.5 padding, not OAEP. That limits the input to
                // key bytes minus 11. For example, a 2048-bit key allows at most 256 - 11 = 245
                // UTF-8 bytes, and a longer password makes Encrypt throw. The ciphertext is stored
                // as Base64.
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password), false));
            }
            finally
            {
                if (rsa != null)
                {
                    // Clear releases the provider and its key material whether encryption
                    // succeeded or threw.
                    rsa.Clear();
                    rsa = null;
                }
            }
        }
        #endregion

        public string GetCachedDirectSmartObjectXml(string smartObjectName)
        {
            return this.Cache.GetDirectSmartObjectXml(smartObjectName);
        }

        public void ExpireCacheForSmartObjectName(string smartObjectName)
        {
            this.Cache.ExpireSmartObjectCache(smartObjectName);
        }

        public void ExpireAllCache()
        {
            this.Cache.ExpireAllSmartObjectCache();
        }

        /// <summary>
        /// Finds the instance services.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="serviceInstanceName">Name of the service instance.</param>
        /// <returns></returns>
        public IEnumerable<IServiceInstance> FindServiceInstances(string serviceName, string serviceInstanceName)
        {
            return _dataAccessLayer.FindServiceInstances(serviceName, serviceInstanceName);
        }

        /// <summary>
        /// Finds the service instance.
        /// </summary>
        /// <param name="guid">The instance GUID.</param>
        /// <returns></returns>
        public IServiceInstance FindServiceInstance(Guid guid)
        {
            return _dataAccessLayer.FindServiceInstance(guid);
        }

        /// <summary>
        /// Finds the service objects.
        /// </summary>
        /// <param name="serviceObjectName">Name of the service object.</param>
        /// <param name="serviceInstanceName">Name of the service instance.</param>
        /// <returns></returns>
        public IEnumerable<IServiceObject> FindServiceObjects(string serviceObjectName, string serviceInstanceName)
        {
            return _dataAccessLayer.FindServiceObjects(serviceObjectName, serviceInstanceName);
        }

        /// <summary>
        /// Finds the Smart Objects that reference the given service instance.
        /// </summary>
        /// <param name="smartObjectName">Name of the Smart Object.</param>
        /// <param name="serviceInstanceName">Name of the Service Instance.</param>
        /// <returns>List of Tuple of [System Name, Display Name, Is Direct Smart Object]</returns>
        public IEnumerable<Tuple<string, string, bool>> FindServiceInstanceSmartObjects(string smartObjectName, string serviceInstanceName)
        {
            return _dataAccessLayer.FindServiceInstanceSmartObjects(smartObjectName, serviceInstanceName);
        }
    }
}
