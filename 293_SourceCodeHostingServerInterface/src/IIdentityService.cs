using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Identity service interface.
    /// </summary>
    public interface IIdentityService
    {
        /// <summary>
        /// The bool overload spells out the cache use and the identity kinds that
        /// IdentitySearchOptions carries in the other overload.
        /// </summary>
        ICollection<ICachedIdentity> FindIdentities(IDictionary<string, object> searchProperties, IdentitySearchOptions options);
        ICollection<ICachedIdentity> FindIdentities(IDictionary<string, object> searchProperties, bool useCache, bool includeUsers, bool includeGroups, bool includeRoles);
        ICollection<ICachedIdentity> GetIdentityContainers(ICachedIdentity identity, IdentitySearchOptions options);
        ICollection<ICachedIdentity> GetIdentityContainers(int identityId, IdentitySearchOptions options);
        /// <summary>
        /// The overload without options takes no IdentitySearchOptions.
        /// </summary>
        ICachedIdentity GetIdentityFromName(FQName fqn, IdentityType type, string extraData, IdentitySearchOptions options);
        ICachedIdentity GetIdentityFromName(FQName fqn, IdentityType type, string extraData);
        ICollection<ICachedIdentity> GetIdentityMembers(ICachedIdentity identity, IdentitySearchOptions options);
        ICollection<ICachedIdentity> GetIdentityMembers(int identityId, IdentitySearchOptions options);
        /// <summary>
        /// Resolve can start from a cached identity or from a name and type. The third overload
        /// limits the work to one IdentitySection.
        /// </summary>
        bool ResolveIdentity(ICachedIdentity identity, IdentityResolveOptions options);
        bool ResolveIdentity(FQName fqn, IdentityType type, IdentityResolveOptions options);
        bool ResolveIdentity(FQName fqn, IdentityType type, IdentitySection section);
        void ExpireIdentities(IdentityExpireOptions options);
        /// <summary>
        /// Converts a name and type into an id. GetIdentityFromId goes the other way.
        /// </summary>
        int GetIdentityIdFromName(FQName fqn, IdentityType type);
        ICachedIdentity GetIdentityFromId(int identityId);

        /// <summary>
        /// Whether the service resolves identities against their providers.
        /// </summary>
        bool ResolvingEnabled { get; }

        /// <summary>
        /// Queries the group properties for a security provider.
        /// </summary>
        /// <param name="label">Label name to query.</param>
        IDictionary<string, object> QueryGroupProperties(string label);

        /// <summary>
        /// Queries the role properties.
        /// </summary>
        IDictionary<string, object> QueryRoleProperties();

        /// <summary>
        /// Queries the user properties for a security provider.
        /// </summary>
        /// <param name="label">The label.</param>
        IDictionary<string, object> QueryUserProperties(string label);

        /// <summary>
        /// dynamic and providerData are passed through on creation. Update and Delete report the
        /// outcome as a bool.
        /// </summary>
        IRole CreateRole(FQName fqn, bool dynamic, string providerData);
        IRole CreateRole(FQName fqn, bool dynamic, System.Guid guid, string providerData);
        bool DeleteRole(IRole role);
        bool UpdateRole(IRole role);
        IRole GetRole(FQName fqn);
    }
}
