/*
 * Resolves SCIM ids and identity keys through an IScimRepository, scoping each query to the
 * provider name and instance name fixed at construction. Each public method validates its input
 * and then blocks on an async counterpart through AsyncHelper.RunSync. The async counterparts
 * await with ConfigureAwait(false). A lookup that finds nothing raises
 * ScimRequestProcessingException with 404 and NoTarget. A member list containing an identity
 * without a key raises it with 400 and InvalidValue.
 */
using Newtonsoft.Json;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Async;
using SourceCode.Sync.Core.Extensions;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Providers.Scim.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.Scim
{
    public class ScimIdentityService : IScimIdentityService
    {
        private readonly IScimRepository _scimRepository;
        private readonly string _providerName;
        private readonly string _providerInstanceName;

        /// <inheritdoc />
        public string GetKeyForScimId(string scimId)
        {
            if (string.IsNullOrEmpty(scimId))
                throw new ArgumentNullException(nameof(scimId));

            return AsyncHelper.RunSync(() =>
            {
                return GetKeyForScimIdAsync(scimId);
            });
        }

        internal async Task<string> GetKeyForScimIdAsync(string scimId)
        {
            // Only identities of type User are searched here. A found identity whose Key is null
            // or empty fails the same way as no identity at all.
            var identity = await _scimRepository.GetIdentityAsync(_providerName, _providerInstanceName, scimId, IdentityType.User, false).ConfigureAwait(false);
            if (string.IsNullOrEmpty(identity?.Key))
                throw new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, errorKind: ScimErrorKind.NoTarget);


            return identity.Key;
        }

        /// <inheritdoc />
        public IScimIdentity GetIdentityByKey(string key, IdentityType identityType)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            return AsyncHelper.RunSync(() =>
            {
                return GetIdentityByKeyAsync(key, identityType);
            });
        }

        internal async Task<IScimIdentity> GetIdentityByKeyAsync(string key, IdentityType identityType)
        {
            var result = await _scimRepository.GetIdentityByKeyAsync(_providerName, _providerInstanceName, key, identityType, true).ConfigureAwait(false);
            if (result == null)
                throw new ScimRequestProcessingException("Missing resource.", HttpStatusCode.NotFound, errorKind: ScimErrorKind.NoTarget);

            return result;
        }

        /// <inheritdoc />
        public IEnumerable<string> GetMemberKeys(IEnumerable<string> scimIds)
        {
            // Any() starts enumerating the sequence here, before it is passed on, and an empty
            // list is rejected with the same exception as null.
            if (scimIds == null || !scimIds.Any())
                throw new ArgumentNullException(nameof(scimIds));

            return AsyncHelper.RunSync(() =>
            {
                return GetMemberKeysAsync(scimIds);
            });
        }

        internal async Task<IEnumerable<string>> GetMemberKeysAsync(IEnumerable<string> scimIds)
        {
            var cacheLookup = new Dictionary<string, string>();

            var resultSet = await GetIdentitiesInternalAsync(scimIds).ConfigureAwait(false);
            foreach (var item in resultSet)
            {
                // Assigning through the indexer rather than Add means repeated ScimIDs in the
                // result collapse to one entry, with the last one winning, instead of throwing.
                // For example, two results with ScimID "a" leave a single key.
                cacheLookup[item.ScimID] = item.Key;
            }

            // A single returned identity whose Key is null fails the whole request. On success,
            // one key is returned per distinct ScimID, in dictionary order rather than input
            // order.
            if (FilterOnNullValues(cacheLookup).Any())
                throw new ScimRequestProcessingException("Not all members exist.", HttpStatusCode.BadRequest, errorKind: ScimErrorKind.InvalidValue);

            return cacheLookup.Values;
        }

        internal IEnumerable<KeyValuePair<string, string>> FilterOnNullValues(Dictionary<string, string> lookup)
        {
            // The filter is lazy, and a null lookup yields an empty sequence rather than throwing.
            if (lookup != null)
                return lookup.Where(x => x.Value == null);

            return new Dictionary<string, string>();
        }

        internal async Task<IEnumerable<IScimIdentity>> GetIdentitiesInternalAsync(IEnumerable<string> scimIds)
        {
            return await _scimRepository.GetIdentitiesAsync(_providerName, _providerInstanceName, scimIds).ConfigureAwait(false);
        }

        public ScimIdentityService(IScimRepository scimRepository, string providerName, string providerInstanceName)
        {
            // Checks run in order: providerName rejects null or empty, providerInstanceName
            // rejects only null, so an empty instance name is accepted, and the repository is
            // checked last.
            if (string.IsNullOrEmpty(providerName)) throw new ArgumentNullException(nameof(providerName));
            if (providerInstanceName is null) throw new ArgumentException(nameof(providerInstanceName));

            _scimRepository = scimRepository ?? throw new ArgumentNullException(nameof(scimRepository));
            _providerName = providerName;
            _providerInstanceName = providerInstanceName;
        }
    }
}
