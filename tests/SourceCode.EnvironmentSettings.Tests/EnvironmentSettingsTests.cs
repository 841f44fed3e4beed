/*
 * Runs the environment settings client and server inside the shared HostFixture host, which has no
 * environment database behind it. A client call travels through the host and is refused because
 * the session is not authenticated. A direct broker call reaches the hosted server and fails at
 * its first SQL access. The last test builds the hostable server on its own and checks the order
 * of its security calls when the mapping call throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.EnvironmentSettings.Runtime;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;
using Xunit;

namespace SourceCode.EnvironmentSettings.Tests
{
    public class EnvironmentSettingsTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;

        public EnvironmentSettingsTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void ClientCallReachesTheHostedServerThroughTheHostAndStopsAtSessionAuthentication()
        {
            var manager = new EnvironmentSettingsManager("k2admin", true) { ConnectionString = "Host=localhost;Port=1;Authenticate=False" };

            var error = Assert.Throws<AuthenticationException>(() => manager.GetDefaultEnvironmentFieldByName("Mail Server"));

            Assert.Equal(AuthExceptionCode.AuthenticationRequired, error.ExceptionCode);
            Assert.Contains(HostFixture.ServerName + ".GetDefaultEnvironmentFieldByName", error.Message);
            // After the refusal, the manager still reports itself as online.
            Assert.Equal(EnvironmentSettingsHelper.ConnectionState.Online, manager.ConnectionState);
        }

        [Fact]
        public void HostedServerAnswersThroughTheHostUntilTheEnvironmentDatabaseCall()
        {
            IServerMarshaling broker = _host.Engine.GetServerMarshallingContext();

            var answer = new ArchiveX((byte[])broker.SingletonMarshal(HostFixture.ServerName, "GetEnvironmentFieldTypes", null));
            // With no database, GetEnvironmentFieldTypes replies with false and zero rows instead
            // of throwing, while the field lookup below throws a SqlException.
            Assert.False(answer.GetBool());
            Assert.Equal(0, answer.GetInt32());

            Assert.ThrowsAny<SqlException>(() => broker.SingletonMarshal(HostFixture.ServerName, "GetDefaultEnvironmentFieldByName", new object[] { "Mail Server" }));
        }

        [Fact]
        public void TheSessionUserIsImpersonatedAgainWhenTheMappingCallFails()
        {
            var calls = new List<string>();
            // Records the name of every security manager call, in the order the calls are made.
            var security = Fake<ISecurityManager>.Create((name, args) => { calls.Add(name); return null; });
            var marshaling = Fake<IServerMarshaling>.Create((name, args) =>
            {
                if (name == "SessionMarshal")
                    throw new InvalidOperationException("Security management is unreachable.");
                return name == "GetSecurityManagerContext" ? security : null;
            });
            var server = new EnvironmentSettingsHostableServer();
            server.Init(Fake<IServiceMarshalling>.Create(), marshaling);

            Assert.Throws<InvalidOperationException>(() => server.GetObjectUserMappings(new DataTable(), "env-1"));

            // The session user is reverted to self before the marshal call and impersonated again
            // once that call has failed.
            Assert.Equal(new[] { "RevertSessionUserToSelf", "ImpersonateSessionUser" }, calls);
        }
    }
}
