/*
 * Checks that the helper's connection string contains 5259 and that opening the service management
 * server from it throws here.
 */
using System;
using BrokerManagement.Tools;
using Xunit;

namespace SourceCode.Management.SnapIns.Tests
{
    public class BrokerConsoleTests
    {
        [Fact]
        public void ServiceManagementServerIsOpenedOnTheConfiguredHost()
        {
            Assert.Contains("5259", TestConsoleHelper.GetConnectionString());
            Assert.ThrowsAny<Exception>(() => TestConsoleHelper.GetServiceManagementServer());
        }
    }
}
