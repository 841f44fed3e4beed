/*
 * Checks two hosting helpers: dependency attributes are read only from the type itself, not
 * inherited from base classes, and GroupProviderKey compares without case as a dictionary key.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Hosting.Tests.Interfaces
{
    public class HostingRulesTests
    {
        /// <summary>
        /// Two dependencies on the base, one on the derived type, so inherited attributes would
        /// show up as extra entries.
        /// </summary>
        [HostedServerDependency("SourceCode.Hosting.Runtime.IdentityService")]
        [HostedServerDependency("SourceCode.Hosting.Runtime.LicenseService")]
        private class BaseServer { }

        [HostedServerDependency("SourceCode.Hosting.Runtime.EventService")]
        private class DerivedServer : BaseServer { }

        [Fact]
        public void DependenciesAreReadFromTheTypeItselfOnly()
        {
            // Only the derived type's single dependency comes back, and the base type keeps its
            // two.
            List<string> dependencies = HostedServerDependencyAttribute.GetDependencies(typeof(DerivedServer));

            Assert.Equal(new[] { "SourceCode.Hosting.Runtime.EventService" }, dependencies);
            Assert.Equal(2, HostedServerDependencyAttribute.GetDependencies(typeof(BaseServer)).Count);
            // A null type throws ArgumentNullException rather than returning an empty list.
            Assert.Throws<ArgumentNullException>(() => HostedServerDependencyAttribute.GetDependencies(null));
        }

        [Fact]
        public void GroupProviderKeyFindsProviderRegardlessOfCase()
        {
            var providers = new Dictionary<GroupProviderKey, string>
            {
                { new GroupProviderKey("K2", "CORP"), "ad" }
            };

            // Keys that differ only in case find the same entry. Swapping the two values gives a
            // different key.
            Assert.Equal("ad", providers[new GroupProviderKey("k2", "corp")]);
            Assert.False(providers.ContainsKey(new GroupProviderKey("CORP", "K2")));
        }
    }
}
