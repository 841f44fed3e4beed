namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Xml.Linq;
    using SourceCode.Data.DacClient;
    using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
    using SourceCode.SmartObjects.ServiceBrokerStore.Model;

    /// <summary>
    /// What the SmartObject management server (part 289) writes to the store: published SmartObjects
    /// and service objects, registered and updated service types and instances, and the extend
    /// object of a service instance. A password in a service instance stays encrypted with the
    /// host server's key pair, as GetPasswordFromConfiguration reads it; one that does not decrypt
    /// with that key pair is refused before anything is written.
    /// </summary>
    public partial class Store
    {
        /// <summary>
        /// Stores the SmartObject as a new version and returns that version.
        /// </summary>
        public long PublishSmartObject(SmartObject smartObject, string publishedBy)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[PublishSmartObject]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@SmartObjectGUID", smartObject.Guid);
                cmd.Parameters.AddWithValue("@SystemName", smartObject.Name);
                cmd.Parameters.AddWithValue("@SmartObjectXml", smartObject.ToXml());
                cmd.Parameters.AddWithValue("@PublishedBy", publishedBy);
                long version = cmd.ExecuteScalar<long>();
                ClearCache();
                return version;
            }
        }

        public void PublishServiceObject(Guid serviceInstanceGuid, string serviceObjectXml, string serviceObjectName, string version)
        {
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[PublishServiceObject]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
                cmd.Parameters.AddWithValue("@ServiceObjectName", serviceObjectName);
                cmd.Parameters.AddWithValue("@Version", version);
                cmd.Parameters.AddWithValue("@ServiceObjectXml", serviceObjectXml);
                cmd.ExecuteNonQuery();
            }
            RemoveServiceInstanceFromCache(serviceInstanceGuid);
        }

        public void RegisterServiceInstance(string serviceInstanceDefinition, Guid serviceInstanceGuid, Guid serviceTypeGuid, string xmlKeyPair, int keySize)
        {
            GetPasswordFromConfiguration(XDocument.Parse(serviceInstanceDefinition), xmlKeyPair, keySize);
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[RegisterServiceInstance]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
                cmd.Parameters.AddWithValue("@ServiceTypeGUID", serviceTypeGuid);
                cmd.Parameters.AddWithValue("@ServiceInstanceXml", serviceInstanceDefinition);
                cmd.ExecuteNonQuery();
            }
            RemoveServiceInstanceFromCache(serviceInstanceGuid);
        }

        /// <summary>
        /// Stores the service instance's definition; with updateConfiguration, its configuration
        /// (authentication and settings) too.
        /// </summary>
        public void UpdateServiceInstance(ServiceInstance serviceInstance, bool updateConfiguration, string xmlKeyPair, int keySize)
        {
            string serviceInstanceXml = serviceInstance.ToXml();
            GetPasswordFromConfiguration(XDocument.Parse(serviceInstanceXml), xmlKeyPair, keySize);
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[UpdateServiceInstance]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstance.Guid);
                cmd.Parameters.AddWithValue("@ServiceInstanceXml", serviceInstanceXml);
                cmd.Parameters.AddWithValue("@UpdateConfig", updateConfiguration);
                cmd.ExecuteNonQuery();
            }
            RemoveServiceInstanceFromCache(serviceInstance.Guid);
        }

        /// <summary>
        /// Replaces the serviceauthentication elements of the service instance's configuration.
        /// </summary>
        public void UpdateServiceInstanceAuthentication(Guid serviceInstanceGuid, string serviceAuthenticationXml, string xmlKeyPair, int keySize)
        {
            GetPasswordFromConfiguration(XDocument.Parse("<serviceconfig>" + serviceAuthenticationXml + "</serviceconfig>"), xmlKeyPair, keySize);
            using (DacCommand cmd = DacSettings.CreateCommand("[SmartBroker].[UpdateServiceInstanceAuthentication]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
                cmd.Parameters.AddWithValue("@ServiceAuthenticationXml", serviceAuthenticationXml);
                cmd.ExecuteNonQuery();
            }
            RemoveServiceInstanceFromCache(serviceInstanceGuid);
        }

        public void RegisterServiceType(IServiceType serviceType)
        {
            WriteServiceType("[SmartBroker].[RegisterServiceType]", serviceType);
        }

        public void UpdateServiceType(IServiceType serviceType)
        {
            WriteServiceType("[SmartBroker].[UpdateServiceType]", serviceType);
        }

        public bool CheckServicesTypeExist(Guid serviceTypeGuid)
        {
            return GetServiceType(serviceTypeGuid) != null;
        }

        /// <summary>
        /// Adds to extendingObject the extend object (serviceextend/objects/objectdata) of the
        /// service instance document, which GetServicesInstanceExtender read for the instance and
        /// one of its service objects; adds nothing when the document has none.
        /// </summary>
        public void InsertExtendObject(Guid serviceInstanceGuid, XDocument baseServiceInstance, XElement extendingObject)
        {
            var extendObject = baseServiceInstance.Descendants("serviceextend").Elements("objects").Elements("objectdata").FirstOrDefault();
            if (extendObject != null)
            {
                extendingObject.Add(new XElement(extendObject));
            }
        }

        private void WriteServiceType(string procedure, IServiceType serviceType)
        {
            using (DacCommand cmd = DacSettings.CreateCommand(procedure, CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ServiceTypeGUID", serviceType.Guid);
                cmd.Parameters.AddWithValue("@ServiceTypeXml", serviceType.ToXml());
                cmd.ExecuteNonQuery();
            }
            ReplaceServiceTypeToCache(serviceType.Guid);
        }
    }
}
