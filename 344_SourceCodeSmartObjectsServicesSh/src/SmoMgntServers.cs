/*
 * Wraps two lazily opened management-server connections, one for SmartObjects and one for
 * services, behind helpers that list, read, register, update, refresh and delete service instances
 * and SmartObjects. Both connections use the connection string given to the constructor and are
 * opened on first use through the SmoManagementServer and SvcManagementServer properties. The
 * longer constructor can cache one service instance and one service type as parsed XML, and the
 * config lookups read from that cache before asking the server. ClearCache drops the cached XML
 * and GUIDs, and Dispose closes and releases whichever connections were created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common
	{
    using Service = SourceCode.SmartObjects.Authoring.Service;

    internal class SmoMgntServers : IDisposable
        {
        /// <summary>
        /// Created on first access of SmoManagementServer and released in Dispose.
        /// </summary>
        SmartObjectManagementServer _smoMngSvr;
        /// <summary>
        /// Created on first access of SvcManagementServer and released in Dispose.
        /// </summary>
        ServiceManagementServer _svcMngr;
        bool _disposed;
        ServiceInstance _serviceInstance;
        XmlDocument _serviceTypeXml;
        XmlDocument _serviceInstanceXml;
        /// <summary>
        /// Stays Guid.Empty unless the constructor was given both a non-empty GUID and non-empty
        /// instance XML; config lookups compare against it to decide whether the cache applies.
        /// </summary>
        Guid _serviceInstanceGuid;
        /// <summary>
        /// Same rule as the instance GUID, for the service type XML.
        /// </summary>
        Guid _serviceTypeGuid;
        string _connectionString = string.Empty;

        public string ConnectionString { get { return _connectionString; } }
        public SmartObjectManagementServer SmoManagementServer
            {
            get
                {
                // Only a null field triggers opening, so once the server object exists later
                // accesses return it without checking IsConnected again.
                if (_smoMngSvr == null)
                    this.OpenSmoManagementServerConnection();

                return _smoMngSvr;
                }
            }
        public ServiceManagementServer SvcManagementServer
            {
            get
                {
                if (_svcMngr == null)
                    this.OpenSvcManagementServerConnection();

                return _svcMngr;
                }
            }

        /// <summary>
        /// Stores the connection string only; no connection is opened until one of the server
        /// properties is read.
        /// </summary>
        public SmoMgntServers(string connectionString)
            {
            _connectionString = connectionString;
            }

        public SmoMgntServers(string connectionString, Guid serviceInstanceGuid, Guid serviceTypeGuid, string serviceInstanceXml, string serviceTypeXml)
            : this(connectionString)
            {
            // Instance and type are cached independently, so one can be cached while the other
            // falls through to the server on every lookup.
            if (serviceInstanceGuid != Guid.Empty && !string.IsNullOrEmpty(serviceInstanceXml))
                {
                _serviceInstanceGuid = serviceInstanceGuid;
                // The document returned here is kept for config lookups. Parsing it first means
                // malformed instance XML fails before ServiceInstance.Create runs.
                _serviceInstanceXml = serviceInstanceXml.CreateXmlDocument(false);
                _serviceInstance = ServiceInstance.Create(serviceInstanceXml);
                }

            if (serviceTypeGuid != Guid.Empty && !string.IsNullOrEmpty(serviceTypeXml))
                {
                _serviceTypeGuid = serviceTypeGuid;
                _serviceTypeXml = serviceTypeXml.CreateXmlDocument(false);
                }
            }

        /// <summary>
        /// Each step is skipped if already done, so calling this again on a connected server does
        /// nothing; otherwise it builds the server object, creates its connection and opens it with
        /// the stored connection string.
        /// </summary>
        void OpenSmoManagementServerConnection()
            {
            if (_smoMngSvr == null)
                {
                _smoMngSvr = new SmartObjectManagementServer();
                }
            if (_smoMngSvr.Connection == null)
                {
                _smoMngSvr.CreateConnection();
                }
            if (!_smoMngSvr.Connection.IsConnected)
                {
                _smoMngSvr.Connection.Open(_connectionString);
                }
            }

        /// <summary>
        /// Same three guarded steps as the SmartObject helper, applied to the service management
        /// server.
        /// </summary>
        void OpenSvcManagementServerConnection()
            {
            if (_svcMngr == null)
                {
                _svcMngr = new ServiceManagementServer();
                }
            if (_svcMngr.Connection == null)
                {
                _svcMngr.CreateConnection();
                }
            if (!_svcMngr.Connection.IsConnected)
                {
                _svcMngr.Connection.Open(_connectionString);
                }
            }

        /// <summary>
        /// Resets the cache to the state left by the one-argument constructor; open connections are
        /// kept.
        /// </summary>
        public void ClearCache()
            {
            _serviceInstanceGuid = Guid.Empty;
            _serviceTypeGuid = Guid.Empty;
            _serviceTypeXml = null;
            _serviceInstanceXml = null;
            _serviceInstance = null;
            }

        /// <summary>
        /// Makes one server call per instance to fetch its configuration, so with three instances
        /// of the type this issues one explorer call and then three configuration calls, returning
        /// three entries in explorer order.
        /// </summary>
        internal ServiceConfigInfo[] GetServiceConfigs(Guid serviceTypeId)
            {
            List<ServiceConfigInfo> existingInstance = new List<ServiceConfigInfo>();

            foreach (ServiceInstance serInst in this.GetServiceInstances(serviceTypeId))
                {
                string serviceConfigXml = this.SvcManagementServer.GetExistingServiceInstanceConfiguration(serInst.Guid);
                ServiceConfigInfo serConfig = ServiceConfigInfo.Create(serviceConfigXml);
                existingInstance.Add(serConfig);
                }

            return existingInstance.ToArray();
            }

        /// <summary>
        /// When the id matches the cached instance GUID, this reads from the cached instance XML.
        /// If there is no serviceinstance/serviceconfig node, it falls through to
        /// the server.
        /// </summary>
        internal ServiceConfigInfo GetExistingServiceInstanceConfigInfo(Guid svcInstanceId)
            {
            string serviceConfigXml = null;

            // If the constructor left nothing cached, the cached GUID is Guid.Empty. Passing
            // Guid.Empty then reaches _serviceInstanceXml while it is null.
            if (svcInstanceId == _serviceInstanceGuid)
                {
                XmlNode serviceConfigNode = _serviceInstanceXml.SelectSingleNode("serviceinstance/serviceconfig");

                if (serviceConfigNode != null)
                    serviceConfigXml = serviceConfigNode.OuterXml;
                }

            if (string.IsNullOrEmpty(serviceConfigXml))
                serviceConfigXml = this.SvcManagementServer.GetExistingServiceInstanceConfiguration(svcInstanceId);

            return ServiceConfigInfo.Create(serviceConfigXml);
            }

        /// <summary>
        /// The cache is used only when the id matches the cached type GUID and the cached XML has a
        /// servicetype/serviceconfig node; an empty node or no match falls back to the server.
        /// </summary>
        internal ServiceConfigInfo GetServiceTypeConfigInfo(Guid serviceTypeId)
            {
            string serviceConfigXml = null;

            if (serviceTypeId == _serviceTypeGuid)
                {
                XmlNode serviceConfigNode = _serviceTypeXml.SelectSingleNode("servicetype/serviceconfig");

                if (serviceConfigNode != null)
                    serviceConfigXml = serviceConfigNode.OuterXml;
                }

            if (string.IsNullOrEmpty(serviceConfigXml))
                serviceConfigXml = this.SvcManagementServer.GetServiceInstanceConfig(serviceTypeId);

            return ServiceConfigInfo.Create(serviceConfigXml);
            }

        /// <summary>
        /// Resolves the type through a service explorer built from the server's XML; a missing
        /// Services collection and an unknown type id both throw the same error resource.
        /// </summary>
        internal ServiceInstanceCollection GetServiceInstances(Guid serviceTypeId)
            {
            ServiceInstanceCollection svcInstances;

            using (ServiceExplorer expSvcType = ServiceExplorer.Create(this.SmoManagementServer.GetServiceExplorer(serviceTypeId)))
                {
                ServiceCollection services = expSvcType.Services;
                if (services == null)
                    {
                    throw new Exception(Resources.error_ServiceTypeDoesNotExist);
                    }

                Service ser = services[serviceTypeId];
                if (ser == null)
                    {
                    throw new Exception(Resources.error_ServiceTypeDoesNotExist);
                    }

                svcInstances = ser.ServiceInstances;
                }

            return svcInstances;
            }

        /// <summary>
        /// An empty or null server reply becomes an empty sequence rather than a parse of empty
        /// text.
        /// </summary>
        internal IEnumerable<ServiceInstanceInfo> GetServiceInstancesCompact(Guid serviceTypeId)
            {
            string serviceInstancesIn = this.SvcManagementServer.GetServiceInstancesCompact(serviceTypeId);

            if (string.IsNullOrEmpty(serviceInstancesIn))
                {
                return Enumerable.Empty<ServiceInstanceInfo>();
                }
            else
                {
                return ServiceInstanceInfoList.Create(serviceInstancesIn);
                }
            }

        /// <summary>
        /// Narrows the explorer to one type and one instance, then reads the instance from the
        /// type's collection by its GUID.
        /// </summary>
        internal ServiceInstance GetServiceInstance(Guid serviceTypeId, Guid svcInstanceId)
            {
            using (ServiceExplorer expSvcType = ServiceExplorer.Create(this.SmoManagementServer.GetServiceExplorer(serviceTypeId, svcInstanceId)))
                {
                ServiceCollection services = expSvcType.Services;
                if (services == null)
                    {
                    throw new Exception(Resources.error_ServiceTypeDoesNotExist);
                    }
                Service ser = services[serviceTypeId];
                if (ser == null)
                    {
                    throw new Exception(Resources.error_ServiceTypeDoesNotExist);
                    }

                return ser.ServiceInstances[svcInstanceId];
                }
            }

        /// <summary>
        /// Two calls: the name is first resolved to a GUID within the given type, then that GUID's
        /// instance XML is fetched.
        /// </summary>
        internal string GetServiceInstanceXml(Guid serviceTypeGuid, string serviceInstanceName)
            {
            Guid smoGuid = this.SmoManagementServer.GetServiceInstanceGuid(serviceTypeGuid, serviceInstanceName);
            return this.SmoManagementServer.GetServiceInstance(smoGuid);
            }

        internal void RegisterServiceInstance(Guid serviceTypeId, Guid serviceInstanceId, string serviceConfigXml)
            {
            this.SvcManagementServer.RegisterServiceInstance(serviceTypeId, serviceInstanceId, serviceConfigXml);
            }

        internal void RegisterServiceInstance(Guid serviceTypeId, Guid serviceInstanceId, string sysName, string displayName, string description, string serviceConfigXml)
            {
            SvcManagementServer.RegisterServiceInstance(serviceTypeId, serviceInstanceId, sysName, displayName, description, serviceConfigXml);
            }

        internal bool UpdateServiceInstance(Guid ServiceTypeGuid, Guid ServiceInstanceGuid, string SystemName, string DisplayName, string Description, string ConfigSettings)
            {
            return this.SvcManagementServer.UpdateServiceInstance(ServiceTypeGuid, ServiceInstanceGuid, SystemName, DisplayName, Description, ConfigSettings);
            }

        internal bool UpdateServiceInstanceAuthentication(Guid instanceGuid, ServiceAuthenticationInfo authenticationInfo)
            {
            return this.SvcManagementServer.UpdateServiceInstance(instanceGuid, authenticationInfo);
            }

        /// <summary>
        /// Dependencies are never ignored here, and an exception from the server stops the loop,
        /// leaving earlier ids in the array already deleted.
        /// </summary>
        internal void DeleteServiceInstances(Guid[] svcInstanceIds)
            {
            foreach (Guid svcInstanceId in svcInstanceIds)
                {
                SvcManagementServer.DeleteServiceInstance(svcInstanceId, false);
                }
            }

        internal void DeleteServiceInstance(Guid svcInstanceId, bool IgnoreDependancy)
            {
            SvcManagementServer.DeleteServiceInstance(svcInstanceId, IgnoreDependancy);
            }

        internal void RefreshServiceInstance(Guid svcInstanceId)
            {
            this.SvcManagementServer.RefreshServiceInstance(svcInstanceId);
            }

        internal bool ServiceInstanceExists(string serviceInstanceName)
            {
            return this.SmoManagementServer.ServiceInstanceExists(serviceInstanceName);
            }


        /// <summary>
        /// Has a side effect: every SmartObject of the instance whose definition cannot be parsed
        /// is deleted with dependency errors ignored. For example, four objects with one
        /// unparseable definition gives one deletion and a returned array of three.
        /// </summary>
        internal SmartObjectInfo[] GetSmartObjects(Guid serviceInstanceId)
            {
            List<SmartObjectInfo> SmartObjects = new List<SmartObjectInfo>();

            foreach (SmartObjectInfo soi in this.SmoManagementServer.GetSmartObjects(serviceInstanceId).SmartObjects)
                {
                if (this.GetSmartObjectDefinition(soi.Guid) == null)
                    this.SmoManagementServer.DeleteSmartObject(soi.Guid, true);
                else
                    SmartObjects.Add(soi);
                }

            return SmartObjects.ToArray();
            }

        internal SmartObjectExplorer GetSmartObjects(string systemName)
            {
            return this.SmoManagementServer.GetSmartObjects(systemName);
            }

        /// <summary>
        /// If the definition cannot be read, GetSmartObjectDefinition returns null and the ToXml
        /// call then throws.
        /// </summary>
        internal SmartObjectInfo GetSmartObject(string systemName)
            {
            return this.SmoManagementServer.GetSmartObjectInfo(this.GetSmartObjectDefinition(systemName).ToXml());
            }

        /// <summary>
        /// A definition that cannot be parsed comes back as null. Errors from the server call,
        /// including connection errors, are thrown to the caller.
        /// </summary>
        internal SmartObjectDefinition GetSmartObjectDefinition(Guid smoGuid)
            {
            string smoDefinitionXml = this.SmoManagementServer.GetSmartObjectDefinition(smoGuid);
            try
                {
                return SmartObjectDefinition.Create(smoDefinitionXml);
                }
            catch
                {
                return null;
                }
            }

        /// <summary>
        /// Unlike the GUID overload, the server call is inside the try, so connection and server
        /// errors here also come back as null.
        /// </summary>
        internal SmartObjectDefinition GetSmartObjectDefinition(string systemName)
            {
            try
                {
                return SmartObjectDefinition.Create(this.SmoManagementServer.GetSmartObjectDefinition(systemName));
                }
            catch
                {
                return null;
                }
            }

        /// <summary>
        /// Any exception is reported as false, so a failed server call looks the same as a name
        /// already in use.
        /// </summary>
        internal bool IsSystemNameUniqueSmartObject(string systemName)
            {
            try
                {
                return this.SmoManagementServer.IsSystemNameUniqueSmartObject(systemName);
                }
            catch
                {
                return false;
                }
            }

        internal void PublishSmartObjects(string smartObjectDefinitionsPublish)
            {
            this.SmoManagementServer.PublishSmartObjects(smartObjectDefinitionsPublish);
            }

        internal void PublishSmartObject(string smartObjectDefinitionXML, Guid guid, string categoryName)
            {
            this.SmoManagementServer.PublishSmartObject(smartObjectDefinitionXML, guid, categoryName);
            }

        /// <summary>
        /// Each id is deleted by its own server call; an exception stops the loop with earlier ids
        /// already deleted.
        /// </summary>
        internal void DeleteSmartObjects(Guid[] smartObjectIds, bool ignoreDependancyException)
            {
            foreach (Guid smartObjectId in smartObjectIds)
                {
                this.SmoManagementServer.DeleteSmartObject(smartObjectId, ignoreDependancyException);
                }
            }

        internal void DeleteSmartObject(Guid smartObjectId, bool ignoreDependancyException)
            {
            this.SmoManagementServer.DeleteSmartObject(smartObjectId, ignoreDependancyException);
            }

        #region IDisposable

        /// <summary>
        /// The flag is set before closing, so a second call returns at once. A server field is
        /// nulled only when its connection existed, and reading a server property after this
        /// creates a new connection.
        /// </summary>
        public void Dispose()
            {
            if (this._disposed)
                {
                return;
                }

            this._disposed = true;

            if (this._smoMngSvr != null && this._smoMngSvr.Connection != null)
                {
                this._smoMngSvr.Connection.Close();
                this._smoMngSvr.Connection.Dispose();
                this._smoMngSvr = null;
                }

            if (this._svcMngr != null && this._svcMngr.Connection != null)
                {
                this._svcMngr.Connection.Close();
                this._svcMngr.Connection.Dispose();
                this._svcMngr = null;
                }
            }
        #endregion
        }
    }
