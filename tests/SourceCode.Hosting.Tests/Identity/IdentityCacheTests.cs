/*
 * Covers the identity cache's bookkeeping. It checks default section lifetimes from the cache
 * configuration and how an identity's cache status follows its ID, Resolved flag and expiry. It
 * also checks that a failing role item does not block the role's other items, and how resolve
 * requests and lock keys compare. Most tests first call IdentityTestService.Create so identities
 * can be built against a fresh service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Runtime.IdentityService.Threading;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Hosting.Tests.Identity
{
    /// <summary>
    /// All classes in the "IdentityService" collection share static identity-service state; xUnit
    /// runs tests in one collection one after another, never in parallel.
    /// </summary>
    [Collection("IdentityService")]
    public class IdentityCacheTests
    {
        [Fact]
        public void SectionLifetimesComeFromTheCacheConfigurationByTypeSectionAndDynamic()
        {
            // The configuration is built without calling Load, so these values are the built-in
            // defaults.
            var config = new CacheConfiguration(SqlDataAccessProvider.Default);

            // Users' identity block lasts 8 hours. Group members last 1 hour, or 30 seconds when
            // the dynamic flag is true.
            Assert.Equal(TimeSpan.FromHours(8), config.GetDefaultTimespan(IdentityType.User, false, IdentitySection.IdentityBlock));
            // The resolver stamps the members' expiry with the section it resolved.
            Assert.Equal(TimeSpan.FromHours(1), config.GetDefaultTimespan(IdentityType.Group, false, IdentitySection.Members));
            Assert.Equal(TimeSpan.FromSeconds(30), config.GetDefaultTimespan(IdentityType.Group, true, IdentitySection.Members));
            // The server lock timeout defaults to 5.
            Assert.Equal(5, config.GetServerLockTimeout());
        }

        [Fact]
        public void AnIdentityIsNotCachedUntilStoredAndResolvedThenCachedUntilItExpires()
        {
            IdentityTestService.Create();
            // A new identity with no database ID is NotCached. Giving it an ID makes it Expired
            // until it is also Resolved.
            ICachedIdentity user = IdentityTestService.User(@"K2:CORP\ann");
            Assert.Equal(IdentityCacheStatus.NotCached, user.CacheStatus);

            user.ID = 7;
            Assert.Equal(IdentityCacheStatus.Expired, user.CacheStatus);
            user.Resolved = true;
            Assert.Equal(IdentityCacheStatus.Cached, user.CacheStatus);
            // Resolving the identity does not refresh its members section, which has its own
            // status and stays Expired.
            Assert.Equal(IdentityCacheStatus.Expired, user.MembersCacheStatus);

            // Setting ExpireOn in the past turns a Cached identity back to Expired, so expiry is
            // checked on every read of CacheStatus.
            user.ExpireOn = DateTime.Now.AddMinutes(-1);
            Assert.Equal(IdentityCacheStatus.Expired, user.CacheStatus);
        }

        [Fact]
        public void WhenOneRoleItemFailsTheRolesOtherItemsAreStillExpanded()
        {
            IdentityService service = IdentityTestService.Create();
            // Its query goes to the SmartObject server, which this machine lacks.
            var query = new SmartObjectRoleItem { SmartObjectName = "Approvers", MethodName = "List", IsListMethod = true, PropertyName = "UserName" };
            // Two items: a query item that cannot be run here, and a plain identity item.
            var items = new IRoleItem[] { new RoleItem(new FQName("K2:Approvers"), query), new RoleItem(new FQName(@"K2:CORP\ann"), RoleItemType.SimpleIdentity) };

            // Resolving is turned off so the manager does not start work of its own. Disposal ends
            // it before the next test.
            using (var resolver = new ResolverManager(service, 0, 150, resolvingEnabled: false))
            {
                // ResolveRoleItem is private, so it is invoked through reflection. Renaming it or
                // changing its parameters breaks this test at run time, not at compile time.
                var expand = typeof(ResolverManager).GetMethod("ResolveRoleItem", BindingFlags.NonPublic | BindingFlags.Instance);
                var members = (IEnumerable<ICachedIdentity>)expand.Invoke(resolver, new object[] { items });

                // Only the plain identity comes back. The failing query item is skipped instead of
                // aborting the whole expansion.
                Assert.Equal(new[] { @"K2:CORP\ann" }, members.Select(m => m.FullyQualifiedName.FQN));
            }
        }

        [Fact]
        public void RequestsForOneSectionOfOneIdentityAreOneQueueItemWhateverTheCase()
        {
            IdentityTestService.Create();
            var members = new IdentityResolveRequest(new FQName(@"K2:CORP\Sales"), IdentityType.Group, IdentitySection.Members);

            // Requests compare equal when the FQN differs only in case and the type and section
            // match. A different section makes a separate request, and so a separate queue item.
            Assert.Equal(members, new IdentityResolveRequest(new FQName(@"k2:corp\SALES"), IdentityType.Group, IdentitySection.Members));
            Assert.NotEqual(members, new IdentityResolveRequest(new FQName(@"K2:CORP\Sales"), IdentityType.Group, IdentitySection.Containers));
        }

        [Fact]
        public void LockIdentifiersAreStableAndIgnoreCaseAndSearchOptions()
        {
            // Lock identifiers are Guids derived from name, type and section, so the same inputs
            // give the same Guid on every call.
            Guid members = IdentityLockItemKey.GetIdentifier(@"K2:CORP\Sales", IdentityType.Group, IdentitySection.Members);

            Assert.Equal(members, IdentityLockItemKey.GetIdentifier(@"k2:corp\SALES", IdentityType.Group, IdentitySection.Members));
            Assert.NotEqual(members, IdentityLockItemKey.GetIdentifier(@"K2:CORP\Sales", IdentityType.Group, IdentitySection.Containers));
            // The overload taking a numeric ID gives a different identifier from the name-based
            // one, even for the same section.
            Assert.NotEqual(members, IdentityLockItemKey.GetIdentifier(1, IdentitySection.Members));
            // Keys differ only in name case and search options here, yet compare equal, so
            // IgnoreCache does not take a separate lock.
            Assert.Equal(
                new IdentityLockItemKey(@"K2:CORP\Sales", IdentityType.Group, IdentitySection.Members, IdentitySearchOptions.None),
                new IdentityLockItemKey(@"k2:corp\sales", IdentityType.Group, IdentitySection.Members, IdentitySearchOptions.IgnoreCache));
        }
    }
}
