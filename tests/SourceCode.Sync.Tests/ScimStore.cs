/*
 * An in-memory IScimRepository for validator tests: Add appends ScimIdentity records to a public
 * list and every lookup is a LINQ query over that list. Provider and instance names, subattribute
 * flags and result limits are accepted but ignored, so every identity is visible to every
 * provider. Lookups by SCIM id or by key compare case-sensitively and also on IdentityType,
 * returning null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Tests
{
    /// <summary>
    /// The identities the SCIM validators look up, held in memory in place of the SQL Server store.
    /// </summary>
    internal sealed class ScimStore : IScimRepository
    {
        public readonly List<ScimIdentity> Identities = new List<ScimIdentity>();

        /// <summary>
        /// The key doubles as Name and DisplayName; status defaults to Enabled, and tests change it
        /// later through the returned object or the Identities list.
        /// </summary>
        public ScimIdentity Add(string scimId, string key, IdentityType type, IdentityStatus status = IdentityStatus.Enabled)
        {
            var identity = new ScimIdentity { ScimID = scimId, Key = key, Name = key, DisplayName = key, Type = type, Status = status };
            Identities.Add(identity);
            return identity;
        }

        /// <summary>
        /// FirstOrDefault returns the earliest added match, so with duplicate SCIM ids the first
        /// one wins.
        /// </summary>
        public Task<IScimIdentity> GetIdentityAsync(string providerName, string providerInstanceName, string scimId, IdentityType identityType, bool includeSubattributes, int? maxResults)
            => Task.FromResult<IScimIdentity>(Identities.FirstOrDefault(i => i.ScimID == scimId && i.Type == identityType));

        public Task<IScimIdentity> GetIdentityAsync(string providerName, string providerInstanceName, string scimId, IdentityType identityType, bool includeSubattributes)
            => GetIdentityAsync(providerName, providerInstanceName, scimId, identityType, includeSubattributes, null);

        public Task<IScimIdentity> GetIdentityByKeyAsync(string providerName, string providerInstanceName, string key, IdentityType identityType, bool includeSubattributes, int? maxResults)
            => Task.FromResult<IScimIdentity>(Identities.FirstOrDefault(i => i.Key == key && i.Type == identityType));

        public Task<IScimIdentity> GetIdentityByKeyAsync(string providerName, string providerInstanceName, string key, IdentityType identityType, bool includeSubattributes)
            => GetIdentityByKeyAsync(providerName, providerInstanceName, key, identityType, includeSubattributes, null);

        /// <summary>
        /// Properties are always empty, whatever id is asked for.
        /// </summary>
        public Task<IEnumerable<IScimIdentityProperty>> GetIdentityPropertiesAsync(int identityId)
            => Task.FromResult(Enumerable.Empty<IScimIdentityProperty>());

        /// <summary>
        /// Filters, sorting and paging in the options are ignored; every identity of the type comes
        /// back in one page.
        /// </summary>
        public Task<IPagedResult<IScimIdentity>> QueryIdentitiesAsync(string providerName, string providerInstanceName, IdentityType identityType, ScimRequestOptions scimRequestOptions)
            => Task.FromResult<IPagedResult<IScimIdentity>>(new PagedResult<IScimIdentity> { Results = Identities.Where(i => i.Type == identityType).ToList<IScimIdentity>() });

        /// <summary>
        /// Identities of any type match, unknown ids are simply skipped, and the Where is deferred,
        /// so the result reflects the list when it is enumerated rather than when this is called.
        /// </summary>
        public Task<IEnumerable<IScimIdentity>> GetIdentitiesAsync(string providerName, string providerInstanceName, IEnumerable<string> scimIds)
            => Task.FromResult(Identities.Where(i => scimIds.Contains(i.ScimID)).Cast<IScimIdentity>());
    }
}
