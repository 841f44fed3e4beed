/*
 * Loads a SmartObject update action from package XML, where the element name selects the action
 * type and the target's attributes give the SmartObject name and the flag. The target is then
 * executed against an in-memory server provider. The fake resolves names from a dictionary and
 * records every update, so the test can check that the action looked up the right id and passed
 * the flag through. Every other provider member throws, so any unexpected call fails the test.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Install.Package.Actions.SmartObjects;
using SourceCode.Install.Package.Factories;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using Xunit;

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The package's SmartObject action: loaded from package XML, its target marks the named SmartObject
    /// as a system one through the server provider.
    /// </summary>
    public class SmartObjectActionTests
    {
        [Fact]
        public void UpdateSmartObjectIsSystemFindsTheNamedSmartObjectAndMarksIt()
        {
            var doc = new XmlDocument();
            doc.LoadXml(@"<SmartObjects.UpdateSmartObjectIsSystem name='Mark' ConnectionString='Host=localhost'>
  <Targets><Target id='t1' SmartObjectName='Employee' IsSystem='true' /></Targets>
</SmartObjects.UpdateSmartObjectIsSystem>");
            // PackageFactory maps the SmartObjects.UpdateSmartObjectIsSystem element to its action
            // type and reads its Targets list.
            var action = (UpdateSmartObjectIsSystem)PackageFactory.LoadAction(doc.DocumentElement);
            var id = Guid.NewGuid();
            // Employee resolves to a fresh Guid, so the recorded update can only match if the
            // action used the looked-up id.
            var server = new Server { Known = { { "Employee", id } } };

            Assert.True(action.ExecuteTarget(action.Targets[0], server));
            // Each entry is the id and the flag joined by an equals sign. The flag comes from
            // bool.ToString, so true is written as True.
            Assert.Equal(new[] { id.ToString() + "=True" }, server.Updated);
        }

        /// <summary>
        /// Records calls instead of reaching a server. Only the two members the action needs are
        /// implemented.
        /// </summary>
        private sealed class Server : IServerProvider
        {
            public readonly Dictionary<string, Guid> Known = new Dictionary<string, Guid>();
            public readonly List<string> Updated = new List<string>();

            /// <summary>
            /// An unknown name gives null rather than an empty Guid.
            /// </summary>
            public Guid? GetSmartObjectGuid(string name) => Known.TryGetValue(name, out var g) ? g : (Guid?)null;
            /// <summary>
            /// Always reports success after recording the call.
            /// </summary>
            public bool UpdateSmartObjectIsSystem(Guid id, bool isSystem) { Updated.Add(id + "=" + isSystem); return true; }

            public ServiceTypeInfo GetServiceType(Guid guid) => throw new NotSupportedException();
            public ServiceTypeInfo GetServiceType(string name) => throw new NotSupportedException();
            public bool RegisterServiceType(Guid guid, string name, string displayName, string description, string path, string className) => throw new NotSupportedException();
            public bool UpdateServiceType(Guid guid, string name, string displayName, string description, string path, string className) => throw new NotSupportedException();
            public ServiceInstance GetServiceInstance(Guid guid) => throw new NotSupportedException();
            public ServiceInstanceInfo GetServiceInstanceInfo(Guid guid) => throw new NotSupportedException();
            public ServiceInstanceInfo GetServiceInstanceInfo(string name, Guid serviceTypeGuid) => throw new NotSupportedException();
            public ServiceInstanceInfo GetServiceInstanceMetaData(Guid serviceTypeGuid) => throw new NotSupportedException();
            public IEnumerable<ServiceObject> GetServiceObjects(Guid serviceInstanceGuid) => throw new NotSupportedException();
            public bool RegisterServiceInstance(Guid guid, string name, string displayName, string description, Guid serviceTypeGuid, bool authImpersonate, bool authEnforceImpersonation, string authPassword, string authSecurityProvider, string authOAuthResourceId, string authOAuthResourceAudience, bool authUseOAuth, string authUserName, string authExtra) => throw new NotSupportedException();
            public bool RefreshServiceInstance(Guid guid) => throw new NotSupportedException();
            public IEnumerable<SmartObjectInfo> GetSmartObjects(Guid serviceInstanceGuid) => throw new NotSupportedException();
            public void PublishSmartObjects(SmartObjectDefinitionsPublish smartObjectDefinitionsPublish) => throw new NotSupportedException();
            public void DeleteSmartObject(Guid smartObjectId, bool ignoreDependancyException) => throw new NotSupportedException();
        }
    }
}
