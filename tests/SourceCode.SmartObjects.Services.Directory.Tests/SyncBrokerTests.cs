/*
 * Runs the sync broker in a host built from fakes, as the cloud identity tests do. Host takes the
 * admin flag and the engine to hand out. Engine builds an engine that records every call and
 * returns a fixed provider for the name AzureAD. Tests check the rows read from the engine. They
 * also check that an admin refusal, a missing required input, or an absent engine each stops the
 * call with its own message before any engine is asked.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.Sync.Interfaces;
using Xunit;
using HostedBroker = SourceCode.SmartObjects.Services.Management.Tests.BrokerHost;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The sync broker (309): the host hands it the sync engine, and only a server administrator
    /// may run its methods.
    /// </summary>
    public class SyncBrokerTests
    {
        const string ProviderObject = "com_K2_System_Sync_Provider";

        static HostedBroker Host(bool admin, ISyncService engine)
        {
            var credential = Fake<ICredential>.Create((name, args) => name == "get_FullyQualifiedName" ? new FQName("K2:CORP\\Admin") : null);
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetSessionPrimaryCredentials" ? credential : null);
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
                name == "GetHostedService" && typeof(ISyncService).Equals(args[0]) ? engine
                : name == "GetSecurityManagerContext" ? security
                : name == "GetSessionManagerContext" ? Fake<ISessionManager>.Create((n, a) => null) : (object)null);
            // Only the VerifyAdminUser singleton call answers, returning the admin flag.
            var server = Fake<IServerMarshaling>.Create((name, args) => name == "SingletonMarshal" && (string)args[1] == "VerifyAdminUser" ? (object)admin : null);
            var host = new HostedBroker(typeof(Sync.Service), services, server);
            host.Describe(new Dictionary<string, string>());
            return host;
        }

        static ISyncService Engine(List<string> asked)
        {
            var provider = Fake<IProvider>.Create((name, args) =>
                name == "get_Id" ? 7 : name == "get_TypeId" ? 2 : name == "get_Name" ? "AzureAD" : name == "get_Enabled" ? (object)true : null);
            return Fake<ISyncService>.Create((name, args) =>
            {
                asked.Add(name + ":" + string.Join(",", args));
                // Every call is recorded, and only GetProvider for AzureAD returns the provider.
                return name == "GetProvider" && (string)args[0] == "AzureAD" ? provider : null;
            });
        }

        [Fact]
        public void GetProvider_ReadsTheProviderFromTheHostedSyncEngine()
        {
            var asked = new List<string>();
            var rows = Host(true, Engine(asked)).Execute(ProviderObject, "GetProvider", new Dictionary<string, string> { ["ProviderName"] = "AzureAD" }, "ProviderId", "ProviderTypeId", "Enabled");

            var row = Assert.Single(rows);
            Assert.Equal("7", row["ProviderId"].ToString());
            Assert.Equal("2", row["ProviderTypeId"].ToString());
            // The engine is asked exactly once, with the provider name as its only argument.
            Assert.Equal(new[] { "GetProvider:AzureAD" }, asked);
        }

        [Fact]
        public void UpdateProviderInstanceStatus_ReturnsTheDateAndTimeOfTheLastSync()
        {
            var when = new DateTimeOffset(2020, 5, 17, 14, 30, 0, TimeSpan.Zero);
            // The instance answers only the LastSyncDateOffset getter, with an offset of zero.
            var instance = Fake<IProviderInstance>.Create((name, args) => name == "get_LastSyncDateOffset" ? (object)when : null);
            var engine = Fake<ISyncService>.Create((name, args) => name == "UpdateProviderInstanceStatus" ? instance : null);
            var rows = Host(true, engine).Execute("com_K2_System_Sync_ProviderInstance", "UpdateProviderInstanceStatus", new Dictionary<string, string> { ["ProviderName"] = "AzureAD", ["Enabled"] = "true" }, "LastSync");

            // LastSync, parsed back, must equal the offset's DateTime, which is its clock time
            // without the offset.
            Assert.Equal(when.DateTime, DateTime.Parse(Assert.Single(rows)["LastSync"].ToString()));
        }

        [Fact]
        public void ANonAdministrator_AMissingRequiredInput_OrNoHostedEngine_FailWithTheirMessage()
        {
            var asked = new List<string>();
            var host = Host(false, Engine(asked));
            Assert.Null(host.Execute(ProviderObject, "GetProvider", new Dictionary<string, string> { ["ProviderName"] = "AzureAD" }));
            // A false admin flag stops the call with this message.
            Assert.Equal("The Sync Service Broker can only be used if you have Administration rights.", host.Messages);

            host = Host(true, Engine(asked));
            Assert.Null(host.Execute(ProviderObject, "GetProvider", new Dictionary<string, string>(), "ProviderName"));
            // ProviderName is required, so an empty input fails validation.
            Assert.StartsWith("A value is required for the ProviderName property.", host.Messages);

            host = Host(true, null);
            Assert.Null(host.Execute(ProviderObject, "GetProvider", new Dictionary<string, string> { ["ProviderName"] = "AzureAD" }));
            // With no hosted engine the broker reports it instead of calling one.
            Assert.Equal("The ISyncService is not hosted by this class.", host.Messages);
            // The three hosts share one list, so an empty list shows that none of the refusals
            // reached an engine.
            Assert.Empty(asked);
        }
    }
}
