using SourceCode.MessageBus.Configuration;
using Xunit;

namespace SourceCode.MessageBus.Tests
{
    public class SystemConfigurationTests
    {
        [Fact]
        public void SystemSectionWithOnlySelfLoadsWithListenersAndAmbiguityOn()
        {
            // The tests' App.config gives the system section only its self attribute, the host
            // server's message bus name.
            var system = MessageBusConfigurationSectionGroup.Instance.System;

            Assert.Equal("K2:MessageBus", system.Self);
            Assert.True(system.AllowAmbiguity);
            Assert.True(system.EnableListeners);
        }
    }
}
