using System;
using System.Collections.Generic;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Runtime.IdentityService.Filters;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Tests.Client;
using SourceCode.Logging;
using Xunit;

namespace SourceCode.Hosting.Tests.Identity
{
    [Collection("IdentityService")]
    public class IdentityLimitsTests
    {
        [Fact]
        public void AnIdentityWithoutANameIsKeptWithTheRestOfTheCollection()
        {
            IdentityTestService.Create();
            IdentityAttributeFilter.LoadFilterFromCacheConfig(new Lazy<IReadOnlyDictionary<string, string>>(() => new Dictionary<string, string>
            {
                { "IdentityAttributeFilterType", "Department" },
                { "IdentityAttributeFilterValue", "Finance" },
                { "IdentityAttributeFilterOperator", "Equals" },
                { "IdentityAttributeFilterIncludeNonSet", "true" }
            }));
            var filter = new IdentityAttributeFilter();
            filter.Initialize(Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" ? Fake<ILogger>.Create() : null));
            ICachedIdentity unnamed = IdentityTestService.User(@"K2:CORP\dan");
            ((IdentityData)unnamed).FullyQualifiedName = null;

            ICollection<ICachedIdentity> kept = filter.ApplyFilter(new[] { IdentityTestService.User(@"K2:CORP\ann", "Department", "Finance"), unnamed });

            Assert.Equal(2, kept.Count);
        }

        [Fact]
        public void ACacheConfigurationLoadThatFailsKeepsTheBuiltInLifetimes()
        {
            IdentityTestService.Create();
            var config = new CacheConfiguration(SqlDataAccessProvider.Default);

            config.Load();

            Assert.Equal(5, config.GetServerLockTimeout());
        }

        [Fact]
        public void AUserSearchOverSeveralLabelsStopsAtTheRowCount()
        {
            IdentityService service = IdentityTestService.Create(resolvingEnabled: true);
            IRoleProvider provider = Fake<IRoleProvider>.Create((name, args) => name == "QueryUserProperties"
                ? new Dictionary<string, string>()
                : name == "FindUsers" ? Fake<IUserCollection>.Create((n, a) => n == "GetEnumerator" ? new[] { IdentityTestService.User(@"CORP\ann") }.GetEnumerator() : null) : null);
            service._manager = Fake<ISecurityManager>.Create((name, args) =>
                name == "ListAllRoleProviderLabels" ? new[] { "SP", "K2" } : name == "GetRoleProviderContext" ? provider : null);

            ICollection<ICachedIdentity> found = service.FindIdentities(new Dictionary<string, object> { { "RowCount", "1" } }, IdentitySearchOptions.Users);

            Assert.Single(found);
        }
    }
}
