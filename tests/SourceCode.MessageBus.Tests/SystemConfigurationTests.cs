using SourceCode.MessageBus.Configuration;
using Xunit;

namespace SourceCode.MessageBus.Tests
{
    public class SystemConfigurationTests
    {
        [Fact]
        public void SystemSectionWithOnlySelfLoadsWithListenersAndAmbiguityOn()
        {
            // The tests' App.config holds the host server's <system self="K2:MessageBus" />.
            var system = MessageBusConfigurationSectionGroup.Instance.System;

            Assert.Equal("K2:MessageBus", system.Self);
            Assert.True(system.AllowAmbiguity);
            Assert.True(system.EnableListeners);
        }
    }
}
