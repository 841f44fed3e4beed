/*
 * Checks two limits of the identity service. Calling Load on the cache configuration in this test
 * setup leaves the built-in lock timeout in place, and a user search spanning two role provider
 * labels returns no more than the requested row count.
 */
using System.Collections.Generic;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Tests.Client;
using Xunit;

namespace SourceCode.Hosting.Tests.Identity
{
    [Collection("IdentityService")]
    public class IdentityLimitsTests
    {
        [Fact]
        public void ACacheConfigurationLoadThatFailsKeepsTheBuiltInLifetimes()
        {
            IdentityTestService.Create();
            var config = new CacheConfiguration(SqlDataAccessProvider.Default);

            // Load returns without throwing, and afterwards the lock timeout still reads the
            // built-in 5.
            config.Load();

            Assert.Equal(5, config.GetServerLockTimeout());
        }

        [Fact]
        public void AUserSearchOverSeveralLabelsStopsAtTheRowCount()
        {
            IdentityService service = IdentityTestService.Create(resolvingEnabled: true);
            // Every label resolves to the same provider, and its FindUsers returns one user. Two
            // labels could therefore yield two results.
            IRoleProvider provider = Fake<IRoleProvider>.Create((name, args) => name == "QueryUserProperties"
                ? new Dictionary<string, string>()
                : name == "FindUsers" ? Fake<IUserCollection>.Create((n, a) => n == "GetEnumerator" ? new[] { IdentityTestService.User(@"CORP\ann") }.GetEnumerator() : null) : null);
            // _manager is replaced directly so the search asks this fake for labels and provider
            // contexts.
            service._manager = Fake<ISecurityManager>.Create((name, args) =>
                name == "ListAllRoleProviderLabels" ? new[] { "SP", "K2" } : name == "GetRoleProviderContext" ? provider : null);

            // RowCount is passed as the string "1". The search stops once one identity is found,
            // so the second label adds nothing.
            ICollection<ICachedIdentity> found = service.FindIdentities(new Dictionary<string, object> { { "RowCount", "1" } }, IdentitySearchOptions.Users);

            Assert.Single(found);
        }
    }
}
