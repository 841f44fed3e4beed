using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Management.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.FeatureSettings.Tests
{
    /// <summary>
    /// The feature settings broker (235), hosted with the running host server's security manager.
    /// There is no host server database, so the writes end at its call.
    /// </summary>
    public sealed class ExchangeSettingsTests : IDisposable
    {
        readonly HostServerEngine _engine = new HostServerEngine();

        public ExchangeSettingsTests()
        {
            _engine.StartHostServer();
        }

        public void Dispose()
        {
            _engine.StopHostServer();
            _engine.Dispose();
        }

        [Fact]
        public void SetSmartAction_WritesTheConnectionStringThroughTheHostSecurityManager()
        {
            var found = new List<IdentitySearchOptions>();
            var user = Fake<ICachedIdentity>.Create((name, args) => name == "get_FullyQualifiedName" ? new FQName("K2", "mail") : name == "get_Email" ? "mail@example.com" : null);
            var identities = Fake<IIdentityService>.Create((name, args) =>
            {
                if (name != "FindIdentities") return null;
                found.Add((IdentitySearchOptions)args[1]);
                return new List<ICachedIdentity> { user };
            });
            // The host's own security manager; a session cookie the host doesn't know gives no session connection string.
            var host = new BrokerHost(typeof(Broker),
                Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" && (Type)args[0] == typeof(IIdentityService) ? identities : null),
                Fake<IServerMarshaling>.Create((name, args) =>
                    name == "GetSecurityManagerContext" ? _engine.GetServerMarshallingContext().GetSecurityManagerContext()
                    : name == "GetSessionManagerContext" ? Fake<ISessionManager>.Create((n, a) => n == "get_CurrentSessionCookie" ? "test-session" : null) : null));
            host.Describe(new Dictionary<string, string>());

            Assert.Null(host.Execute("ExchangeSettings", "SetSmartAction", new Dictionary<string, string>
            {
                ["OAuthResource"] = "https://graph.microsoft.com",
                ["OAuthResourceAudience"] = "https://graph.microsoft.com",
                ["UserID"] = "mail@example.com"
            }));
            // The user was found, then the first write stopped at the host server database.
            Assert.Equal(IdentitySearchOptions.Users, Assert.Single(found));
            Assert.Contains("HostServer DB not connected", host.Messages);
        }
    }
}
