/*
 * Carries out service type, service instance and SmartObject calls on the Host Server for the
 * installer's SmartObject actions. Every public method goes through Call. Call opens a
 * ConnectionHelper.ConnectionContext on the stored connection string and gets a service management
 * or SmartObject management client from it. It runs one delegate on that client and disposes the
 * context afterwards. Most reads come back as XML and are turned into info objects. An empty reply
 * turns into null, and name lookups match case-insensitively on the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;

namespace SourceCode.Install.Package.Actions.SmartObjects
{
    /// <summary>
    /// The IServerProvider the SmartObject actions run against: each call takes the service management or
    /// SmartObject management client on the Host Server connection of a ConnectionHelper.ConnectionContext,
    /// so inside the action's own context the open connection is borrowed.
    /// </summary>
    public class ServerProvider : IServerProvider
    {
        /// <summary>
        /// Only the connection string is kept, so no connection outlives a single call.
        /// </summary>
        private readonly string _connectionString;

        public ServerProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Anything that needs the open connection must be done inside the delegate. That is why
        /// list results are materialized with ToList before the context is disposed.
        /// </summary>
        private T Call<TServer, T>(Func<TServer, T> call) where TServer : Hosting.Client.BaseAPI.BaseAPI, new()
        {
            using (var context = new ConnectionHelper.ConnectionContext(_connectionString))
            {
                return call(ConnectionHelper.GetServerInstance<TServer>(context));
            }
        }

        public ServiceTypeInfo GetServiceType(Guid guid)
        {
            var xml = Call<ServiceManagementServer, string>(s => s.GetServiceType(guid));
            // An empty reply means the service type is not registered, so this returns null.
            return string.IsNullOrEmpty(xml) ? null : ServiceTypeInfo.Create(xml);
        }

        public ServiceTypeInfo GetServiceType(string name)
        {
            // Fetches every service type and picks the first whose name matches, ignoring case. It
            // returns null when none does.
            var xml = Call<ServiceManagementServer, string>(s => s.GetServiceTypes());
            return ServiceTypeInfoList.Create(xml).FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool RegisterServiceType(Guid guid, string name, string displayName, string description, string path, string className)
        {
            return Call<ServiceManagementServer, bool>(s => s.RegisterServiceType(guid, name, displayName, description, path, className));
        }

        public bool UpdateServiceType(Guid guid, string name, string displayName, string description, string path, string className)
        {
            return Call<ServiceManagementServer, bool>(s => s.UpdateServiceType(guid, name, displayName, description, path, className));
        }

        public ServiceInstance GetServiceInstance(Guid guid)
        {
            var xml = Call<SmartObjectManagementServer, string>(s => s.GetServiceInstance(guid));
            // Uses the SmartObject management client, whose full instance includes its service
            // objects. The compact info below comes from the service management client.
            return string.IsNullOrEmpty(xml) ? null : ServiceInstance.Create(xml);
        }

        public ServiceInstanceInfo GetServiceInstanceInfo(Guid guid)
        {
            var xml = Call<ServiceManagementServer, string>(s => s.GetServiceInstanceCompact(guid));
            return string.IsNullOrEmpty(xml) ? null : ServiceInstanceInfo.Create(xml);
        }

        public ServiceInstanceInfo GetServiceInstanceInfo(string name, Guid serviceTypeGuid)
        {
            var xml = Call<ServiceManagementServer, string>(s => s.GetServiceInstancesCompact(serviceTypeGuid));
            return ServiceInstanceInfoList.Create(xml).FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public ServiceInstanceInfo GetServiceInstanceMetaData(Guid serviceTypeGuid)
        {
            // The metadata request takes the type's default configuration as input. Both calls run
            // on the same connection. Unlike the other reads, an empty reply is not turned into
            // null here.
            var xml = Call<ServiceManagementServer, string>(s => s.GetServiceInstanceMetadata(serviceTypeGuid, s.GetServiceInstanceConfig(serviceTypeGuid)));
            return ServiceInstanceInfo.Create(xml);
        }

        public IEnumerable<ServiceObject> GetServiceObjects(Guid serviceInstanceGuid)
        {
            var instance = GetServiceInstance(serviceInstanceGuid);
            // A missing instance yields an empty sequence, not null. The objects are copied to a
            // list.
            return instance == null ? Enumerable.Empty<ServiceObject>() : instance.ServiceObjects.Cast<ServiceObject>().ToList();
        }

        public bool RegisterServiceInstance(Guid guid, string name, string displayName, string description, Guid serviceTypeGuid, bool authImpersonate, bool authEnforceImpersonation, string authPassword, string authSecurityProvider, string authOAuthResourceId, string authOAuthResourceAudience, bool authUseOAuth, string authUserName, string authExtra)
        {
            return Call<ServiceManagementServer, bool>(s =>
            {
                // Starts from the service type's default configuration and overwrites every
                // authentication setting. The edited configuration is then serialized, and the
                // instance is registered with it on the same connection.
                var config = ServiceConfigInfo.Create(s.GetServiceInstanceConfig(serviceTypeGuid));
                var auth = config.ServiceAuthentication;
                auth.Impersonate = authImpersonate;
                auth.EnforceImpersonation = authEnforceImpersonation;
                auth.Password = authPassword;
                auth.SecurityProvider = authSecurityProvider;
                auth.OAuthResourceId = authOAuthResourceId;
                auth.OAuthResourceAudience = authOAuthResourceAudience;
                auth.UseOAuth = authUseOAuth;
                auth.UserName = authUserName;
                auth.Extra = authExtra;
                return s.RegisterServiceInstance(serviceTypeGuid, guid, name, displayName, description, config.WriteXml());
            });
        }

        public bool RefreshServiceInstance(Guid guid)
        {
            return Call<ServiceManagementServer, bool>(s => s.RefreshServiceInstance(guid));
        }

        public IEnumerable<SmartObjectInfo> GetSmartObjects(Guid serviceInstanceGuid)
        {
            // ToList runs inside Call, so the list is complete before the connection is closed.
            return Call<SmartObjectManagementServer, List<SmartObjectInfo>>(s => s.GetSmartObjects(serviceInstanceGuid).SmartObjects.ToList());
        }

        public void PublishSmartObjects(SmartObjectDefinitionsPublish smartObjectDefinitionsPublish)
        {
            // The server's string reply is discarded.
            Call<SmartObjectManagementServer, string>(s => s.PublishSmartObjects(smartObjectDefinitionsPublish.ToXml()));
        }

        public void DeleteSmartObject(Guid smartObjectId, bool ignoreDependancyException)
        {
            // The string reply is discarded here too. The flag is passed through as it stands.
            Call<SmartObjectManagementServer, string>(s => s.DeleteSmartObject(smartObjectId, ignoreDependancyException));
        }

        public bool UpdateSmartObjectIsSystem(Guid smartObjectId, bool isSystem)
        {
            return Call<SmartObjectManagementServer, bool>(s => s.UpdateSmartObjectIsSystem(smartObjectId, isSystem));
        }

        public Guid? GetSmartObjectGuid(string smartObjectSystemName)
        {
            // The server lookup by name may return several objects, so only an exact
            // case-insensitive name match is taken. The result is null when none matches.
            var found = Call<SmartObjectManagementServer, List<SmartObjectInfo>>(s => s.GetSmartObjects(smartObjectSystemName).SmartObjects.ToList())
                .FirstOrDefault(o => string.Equals(o.Name, smartObjectSystemName, StringComparison.OrdinalIgnoreCase));
            return found?.Guid;
        }
    }
}
