namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Xml.Linq;
    using SourceCode.Data.DacClient;
    using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

    /// <summary>
    /// The definitions the service broker (part 339) reads while it executes: SmartObject, service
    /// instance, service object and service type XML, and the authorization mapping of an instance;
    /// and where it stores a service instance it described again.
    /// </summary>
    public partial class Store
    {
        /// <summary>
        /// The stored SmartObject definition as smartobjectroot XML; the broker picks the method's
        /// service instances from it. Empty when the store holds no such SmartObject.
        /// </summary>
        public string GetSmartObjectForExecute(string smartObjectName, long version, string methodName)
        {
            return GetSmartObject(Guid.Empty, smartObjectName, version)?.ToXml() ?? string.Empty;
        }

        /// <summary>
        /// The service instance XML, with its configuration; empty for an unknown instance.
        /// </summary>
        public string GetServiceInstanceForExecute(Guid serviceInstanceGuid)
        {
            return GetServiceInstanceForExecuteCollection(new[] { serviceInstanceGuid }).FirstOrDefault()?.ToXml() ?? string.Empty;
        }

        /// <summary>
        /// The service object XML (an object element) of the given name and version.
        /// </summary>
        public string GetServiceObjectForExecute(Guid serviceInstanceGuid, string serviceObjectName, string version, string methodName)
        {
            return GetServiceObject(serviceInstanceGuid, serviceObjectName, version)?.ToXml() ?? string.Empty;
        }

        /// <summary>
        /// The service instance XML a service broker executes: the instance with only the named
        /// service object under serviceobject/objects, and only the named method in that object.
        /// Empty when the instance or the object is unknown.
        /// </summary>
        public string GetServiceDefinitionForExecute(Guid serviceInstanceGuid, string serviceObjectName, string version, string methodName)
        {
            var instanceXml = GetServiceInstanceForExecute(serviceInstanceGuid);
            var objectXml = GetServiceObjectForExecute(serviceInstanceGuid, serviceObjectName, version, methodName);
            if (instanceXml.Length == 0 || objectXml.Length == 0)
                return string.Empty;

            var instance = XElement.Parse(instanceXml);
            var serviceObject = XElement.Parse(objectXml);
            serviceObject.Element("methods")?.Elements("method")
                .Where(m => !string.Equals((string)m.Attribute("name"), methodName, StringComparison.OrdinalIgnoreCase))
                .Remove();

            var objects = instance.Element("serviceobject");
            if (objects == null)
            {
                objects = new XElement("serviceobject");
                instance.AddFirst(objects);
            }
            objects.ReplaceNodes(new XElement("objects", serviceObject));
            return instance.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The servicetype XML (with config/assembly path and class) of the instance's service
        /// type; empty for an unknown instance.
        /// </summary>
        public string GetServiceTypeForInstance(Guid serviceInstanceGuid)
        {
            var serviceInstance = GetServiceInstanceConfig(serviceInstanceGuid);
            if (serviceInstance == null)
                return string.Empty;

            return GetServiceType(serviceInstance.ServiceTypeGuid)?.ToXml() ?? string.Empty;
        }

        /// <summary>
        /// Stores the definition the service broker described again for a service instance, and
        /// drops the cached definitions.
        /// </summary>
        public void RefreshServiceInstance(Guid serviceInstanceGuid, string serviceInstanceXml)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[RefreshServiceInstance]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);
                cmd.Parameters.AddWithValue("@ServiceInstanceXml", serviceInstanceXml);
                cmd.ExecuteNonQuery();
            }
            RefreshStoreCache();
        }

        /// <summary>
        /// The authorization application mapping of a service instance: Authorization,
        /// ApplicationName, SecurityProvider and Domain columns.
        /// </summary>
        public DataTable GetServiceInstanceAuthAppMapping(Guid serviceInstanceGuid)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceInstanceAuthAppMapping]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);
                return cmd.ExecuteDataTable();
            }
        }
    }
}
