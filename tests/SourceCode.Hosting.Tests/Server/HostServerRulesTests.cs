/*
 * Covers host server rules that need no database: ordering hosted servers by their dependencies,
 * rejecting licence keys, and how the engine marshals calls and keeps sessions through disconnect,
 * resume and end.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Licensing;
using Xunit;

namespace SourceCode.Hosting.Tests.Server
{
    public class HostServerRulesTests
    {
        /// <summary>
        /// DependsOn entries name other dependencies by their HostedServerTypeName.
        /// </summary>
        private static HostedServerDependency Dependency(string name, params string[] dependsOn)
        {
            var dependency = new HostedServerDependency { HostedServerTypeName = name };
            dependency.DependsOn.AddRange(dependsOn);
            return dependency;
        }

        [Fact]
        public void HostedServersStartAfterTheirDependencies()
        {
            var dependencies = new List<HostedServerDependency>
            {
                Dependency("Workflow", "Security", "Logging"),
                Dependency("Security", "logging"),
                Dependency("Logging"),
            };

            // The result is list indices in start order: Logging (2), then Security (1), then
            // Workflow (0). Security's lowercase "logging" still matches, so names compare without
            // regard to case.
            Assert.Equal(new[] { 2, 1, 0 }, HostedServerDependencySorter.GetTopologicalSortOrder(dependencies));

            // Logging now depends on Workflow, which closes a cycle through Security back to
            // Logging.
            dependencies[2].DependsOn.Add("Workflow");
            Assert.Contains("Circular", Assert.Throws<Exception>(() => HostedServerDependencySorter.GetTopologicalSortOrder(dependencies)).Message);

            dependencies = new List<HostedServerDependency> { Dependency("Workflow", "Missing") };
            // A dependency naming no entry in the list throws with the dependent server's name in
            // the message.
            Assert.Contains("Missing dependency of Workflow not found", Assert.Throws<Exception>(() => HostedServerDependencySorter.GetTopologicalSortOrder(dependencies)).Message);
        }

        [Fact]
        public void NoLicenceKeyPassesTheValidator()
        {
            // The server key derived from the base folder is 16 characters long.
            string serverKey = K2LicenseValidator.GetServerKey(AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal(16, serverKey.Length);

            // Keys of these lengths made of one repeated digit return null. A key that is too
            // short throws instead, with a fixed message.
            foreach (int length in new[] { 20, 36, 53 })
                Assert.Null(K2LicenseValidator.ValidateLicenseKey(new string('2', length), serverKey));

            Exception ex = Assert.Throws<Exception>(() => K2LicenseValidator.ValidateLicenseKey("short", serverKey));
            Assert.Equal("Error Validating License", ex.Message);
        }

        [Fact]
        public void EngineMarshalsOnlyHostedServersAndKeepsSessionsUntilEnded()
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    ISessionManager sessions = engine.GetSessionManagerContext();
                    string cookie = sessions.StartSession("127.0.0.1");

                    // Marshalling to a server type that is not hosted throws SCException, and the
                    // engine reports that type as TypeNotFound.
                    Assert.Throws<SCException>(() => engine.GetServerMarshallingContext().SessionMarshal("SourceCode.Missing.Server", "Run", null, cookie));
                    Assert.Equal(HostedTypeStatus.TypeNotFound, engine.GetHostedTypeStatus("SourceCode.Missing.Server"));

                    // Disconnecting keeps the session and only flags it as disconnected.
                    Assert.True(sessions.DisconnectSession(cookie));
                    Assert.True(sessions.GetActiveSession(cookie).Disconnected);
                    // Resuming with the cookie behind a tcp URL re-keys the session: afterwards it
                    // is active under the URL form and no longer under the bare cookie.
                    string resumable = "tcp://localhost:5555/" + cookie;
                    sessions.ResumeSession(resumable);
                    Assert.False(sessions.GetActiveSession(resumable).Disconnected);
                    Assert.False(sessions.IsSessionActive(cookie));

                    // Ending removes the session, so it can no longer be disconnected and no label
                    // counts it as authenticated.
                    sessions.EndSession(resumable);
                    Assert.False(sessions.IsSessionActive(resumable));
                    Assert.False(sessions.DisconnectSession(resumable));
                    Assert.False(engine.GetSecurityManagerContext().IsSessionAuthenticatedByAny(resumable));
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }
    }
}
