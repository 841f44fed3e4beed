/*
 * Declares the server operations that install actions call to look up, register and update service
 * types and service instances, read their service objects and SmartObjects, and publish, delete or
 * re-flag SmartObjects.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;

namespace SourceCode.Install.Package.Actions.SmartObjects
{
    public interface IServerProvider
    {
        ServiceTypeInfo GetServiceType(Guid guid);
        /// <summary>
        /// Same lookup as the Guid overload above, keyed by the service type's name instead.
        /// </summary>
        ServiceTypeInfo GetServiceType(string name);
        bool RegisterServiceType(Guid guid, string name, string displayName, string description, string path, string className);
        bool UpdateServiceType(Guid guid, string name, string displayName, string description, string path, string className);
        ServiceInstance GetServiceInstance(Guid guid);
        ServiceInstanceInfo GetServiceInstanceInfo(Guid guid);
        /// <summary>
        /// An instance is found by its name together with the Guid of its service type.
        /// </summary>
        ServiceInstanceInfo GetServiceInstanceInfo(string name, Guid serviceTypeGuid);
        ServiceInstanceInfo GetServiceInstanceMetaData(Guid serviceTypeGuid);
        IEnumerable<ServiceObject> GetServiceObjects(Guid serviceInstanceGuid);
        /// <summary>
        /// The auth-prefixed arguments carry the instance's authentication settings as separate
        /// flat values.
        /// </summary>
        bool RegisterServiceInstance(Guid guid, string name, string displayName, string description, Guid serviceTypeGuid, bool authImpersonate, bool authEnforceImpersonation, string authPassword, string authSecurityProvider, string authOAuthResourceId, string authOAuthResourceAudience, bool authUseOAuth, string authUserName, string authExtra);
        bool RefreshServiceInstance(Guid guid);
        IEnumerable<SmartObjectInfo> GetSmartObjects(Guid serviceInstanceGuid);
        void PublishSmartObjects(SmartObjectDefinitionsPublish smartObjectDefinitionsPublish);
        void DeleteSmartObject(Guid smartObjectId, bool ignoreDependancyException);
        bool UpdateSmartObjectIsSystem(Guid smartObjectId, bool isSystem);
        /// <summary>
        /// The nullable result leaves room for a system name that has no matching SmartObject.
        /// </summary>
        Guid? GetSmartObjectGuid(string smartObjectSystemName);
    }
}
