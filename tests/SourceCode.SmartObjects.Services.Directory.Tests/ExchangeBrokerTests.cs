/*
 * Runs the Exchange metadata and administration brokers with a host server context that hands out
 * a recording logger. The tests check how each method fails when it tries to open the management
 * shell. The constructor sets the static HostServerContext.Current and Dispose clears it. Because
 * xUnit creates and disposes a new instance for each test, every test gets a fresh log and no
 * context leaks to the next one.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Tests;
using Xunit;
using HostedBroker = SourceCode.SmartObjects.Services.Management.Tests.BrokerHost;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The Exchange metadata (068) and administration (047) brokers: they run the Exchange
    /// management shell, which this machine lacks, so their methods run up to opening it.
    /// </summary>
    public class ExchangeBrokerTests : IDisposable
    {
        /// <summary>
        /// Each logger call is kept as its name and second argument.
        /// </summary>
        readonly List<string> _logged = new List<string>();

        public ExchangeBrokerTests()
        {
            var logger = Fake<ILogger>.Create((name, args) => { _logged.Add(name + ":" + args[1]); return null; });
            var services = Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" && typeof(Logger).Equals(args[0]) ? logger : null);
            HostServerContext.Current = Fake<IServerContext>.Create((name, args) => name == "GetService" && typeof(IServiceMarshalling).Equals(args[0]) ? services : null);
        }

        public void Dispose()
        {
            HostServerContext.Current = null;
        }

        static HostedBroker Host(Type broker, string version)
        {
            var host = new HostedBroker(broker);
            // Auto discovery is off, so the configured EWS URL on an unreachable loopback port is
            // used. The version setting decides which path the methods take.
            host.Describe(new Dictionary<string, string>
            {
                ["Exchange EWS URL"] = "https://127.0.0.1:1/ews/exchange.asmx", ["Exchange Version"] = version, ["Use Auto Discovery"] = "False"
            });
            return host;
        }

        [Fact]
        public void GetAvailableExchangeServers_RunsUpToTheServersShell_AndLogsTheFailure()
        {
            var host = Host(typeof(ExchangeMetadataService.ExchangeMetadataService), "Exchange2010");
            Assert.Null(host.Execute("ExchangeMetadata", "GetAvailableExchangeServers", new Dictionary<string, string>(), "ServerName"));
            Assert.EndsWith("Windows PowerShell is not available on this machine.", host.Messages.Trim());
            // Exactly one error is logged, with its message template as the second argument.
            Assert.Equal(new[] { "LogErrorMessage:Exchange Service Failed: {0}" }, _logged);
        }

        [Fact]
        public void EnableMailbox_RunsUpToTheShell_AndAnUnknownVersionIsRefused()
        {
            var host = Host(typeof(ExchangeAdminService.AdminService), "Exchange2010");
            Assert.Null(host.Execute("ExchangeMailbox", "EnableMailbox", new Dictionary<string, string> { ["UserIdentity"] = "CORP\\ann", ["MailboxDatabaseIdentity"] = "DB01" }));
            Assert.EndsWith("Windows PowerShell is not available on this machine.", host.Messages.Trim());

            host = Host(typeof(ExchangeAdminService.AdminService), "Exchange2003");
            // With Exchange2003 the method stops at the version check, before any shell is opened.
            Assert.Null(host.Execute("ExchangeMailbox", "DisableMailbox", new Dictionary<string, string> { ["UserIdentity"] = "CORP\\ann" }));
            Assert.EndsWith("Exchange version not currently supported", host.Messages.Trim());
        }
    }
}
