using System.Reflection;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Tests.Identity
{
    /// <summary>
    /// The identity service as its Init leaves it before the database is read: the built-in cache
    /// lifetimes, with resolving on or off as the cache configuration says.
    /// </summary>
    internal static class IdentityTestService
    {
        public static IdentityService Create(bool resolvingEnabled = false)
        {
            var service = new IdentityService { _cacheConfig = new CacheConfiguration(SqlDataAccessProvider.Default) };
            typeof(IdentityService).GetField("_resolvingEnabled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, resolvingEnabled);
            return service;
        }

        public static ICachedIdentity User(string fqn, string propertyName = null, string value = null)
        {
            ICachedIdentity user = SqlCacheManager.CreateIdentity(new FQName(fqn), IdentityType.User);
            if (propertyName != null)
                user.Properties[propertyName] = value;
            return user;
        }
    }
}
