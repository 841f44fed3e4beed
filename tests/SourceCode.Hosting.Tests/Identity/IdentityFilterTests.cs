/*
 * Tests the identity attribute filter, which keeps or drops identities by comparing one attribute
 * with a configured value. Each test loads the filter settings statically, then builds and
 * initializes a filter, so the tests run in the shared "IdentityService" collection. Single
 * identities are rejected by returning null, and collections come back reduced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Runtime.IdentityService.Filters;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Tests.Client;
using SourceCode.Logging;
using Xunit;

namespace SourceCode.Hosting.Tests.Identity
{
    [Collection("IdentityService")]
    public class IdentityFilterTests
    {
        /// <summary>
        /// Settings are static and read through LoadFilterFromCacheConfig, so they must be loaded
        /// before the filter is constructed and initialized. Each call replaces the previous test's
        /// settings.
        /// </summary>
        private static IdentityAttributeFilter Filter(string filterOperator, string includeNonSet)
        {
            IdentityAttributeFilter.LoadFilterFromCacheConfig(new Lazy<IReadOnlyDictionary<string, string>>(() => new Dictionary<string, string>
            {
                { "IdentityAttributeFilterType", "Department" },
                { "IdentityAttributeFilterValue", "Finance" },
                { "IdentityAttributeFilterOperator", filterOperator },
                { "IdentityAttributeFilterIncludeNonSet", includeNonSet }
            }));
            var filter = new IdentityAttributeFilter();
            // Initialize only needs a logger here, so the services fake answers GetHostedService
            // and nothing else.
            filter.Initialize(Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" ? Fake<ILogger>.Create() : null));
            return filter;
        }

        [Fact]
        public void EqualsKeepsTheMatchingIdentitiesAndTheAdminsWhateverTheirAttributes()
        {
            IdentityTestService.Create();
            // The exempt list is split on semicolons with whitespace trimmed and empty entries
            // ignored, leaving one admin name.
            IdentityAttributeFilter.LoadIdentitiesNotAffectedByTheFilter(@" K2:CORP\admin ;;");

            // With Equals and includeNonSet false, Finance in any case matches. Sales does not,
            // and an identity without Department is dropped.
            ICollection<ICachedIdentity> kept = Filter("Equals", "false").ApplyFilter(new[]
            {
                IdentityTestService.User(@"K2:CORP\ann", "Department", "finance"),
                IdentityTestService.User(@"K2:CORP\bob", "Department", "Sales"),
                IdentityTestService.User(@"K2:CORP\cy"),
                IdentityTestService.User(@"k2:corp\ADMIN", "Department", "Sales")
            });

            // The admin is kept despite Department Sales and a differently cased name, because
            // exempt names are compared without case.
            Assert.Equal(new[] { @"K2:CORP\ann", @"k2:corp\ADMIN" }, kept.Select(i => i.FullyQualifiedName.FQN).OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public void IncludeNonSetKeepsIdentitiesWithoutTheAttributeAndAnUnknownOperatorRejects()
        {
            IdentityTestService.Create();
            // "TRUE" is read without case, so identities lacking the attribute are kept.
            IdentityAttributeFilter notEquals = Filter("NotEquals", "TRUE");

            Assert.NotNull(notEquals.ApplyFilter(IdentityTestService.User(@"K2:CORP\cy")));
            Assert.NotNull(notEquals.ApplyFilter(IdentityTestService.User(@"K2:CORP\bob", "Department", "Sales")));
            Assert.Null(notEquals.ApplyFilter(IdentityTestService.User(@"K2:CORP\ann", "Department", "Finance")));
            // "Equal" is not a known operator, and the filter then rejects even an identity whose
            // attribute matches.
            Assert.Null(Filter("Equal", "true").ApplyFilter(IdentityTestService.User(@"K2:CORP\ann", "Department", "Finance")));
        }

        [Fact]
        public void AnIdentityWithoutANameIsKeptWithTheRestOfTheCollection()
        {
            IdentityTestService.Create();
            ICachedIdentity unnamed = IdentityTestService.User(@"K2:CORP\dan");
            ((IdentityData)unnamed).FullyQualifiedName = null;

            ICollection<ICachedIdentity> kept = Filter("Equals", "true").ApplyFilter(new[] { IdentityTestService.User(@"K2:CORP\ann", "Department", "Finance"), unnamed });

            // Both identities stay: the matching one, and the unnamed one the filter lets through
            // unchecked.
            Assert.Equal(2, kept.Count);
        }
    }
}
