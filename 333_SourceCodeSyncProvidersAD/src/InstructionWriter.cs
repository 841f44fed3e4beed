/*
 * Turns Active Directory users, groups and unknown objects into sync instructions and writes them
 * to the sync context's controller. For each object, the identity is written first. Its
 * properties, and for a live group its member links, follow only when that write succeeded.
 * WriteAsync logs and swallows per-object failures, but rethrows cancellation of this writer's
 * token. The running counts in _result are returned as a copy by GetSyncResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.AD.Interfaces;
using Properties = SourceCode.Sync.Providers.AD.Properties;

namespace SourceCode.Sync.Providers.AD
{
    /// <summary>
    /// Writes the instructions for each directory object to the sync controller: the identity (its
    /// account name as the identifier, its manager), its mapped properties and, for a group, its
    /// member links. A failed object is logged and skipped; only cancellation ends the pass.
    /// </summary>
    internal class InstructionWriter : IInstructionWriter
    {
        private readonly ISyncContext _syncContext;
        private readonly ProviderLogger _logger;
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Accumulates identity, link and property counts over the whole pass. It is never exposed
        /// directly.
        /// </summary>
        private readonly IdentityProviderSyncResult _result = new IdentityProviderSyncResult();

        public InstructionWriter(ISyncContext syncContext, ProviderLogger logger, CancellationToken cancellationToken)
        {
            _syncContext = syncContext ?? throw new ArgumentNullException(nameof(syncContext));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cancellationToken = cancellationToken;
        }

        public IdentityProviderSyncResult GetSyncResult()
        {
            // Returns a snapshot, so later writes don't change a result already handed out.
            return new IdentityProviderSyncResult { IdentityCount = _result.IdentityCount, LinkCount = _result.LinkCount, PropertyCount = _result.PropertyCount };
        }

        /// <summary>
        /// An object of no known type is only of interest once deleted: the store then marks
        /// whatever it holds under that key as deleted.
        /// </summary>
        public async Task WriteUnknownSyncInstructionAsync(IUnknown unknownObject)
        {
            if (unknownObject.IdentityStatus == IdentityStatus.Deleted)
            {
                // The identifier is null, because only the key and the deleted status matter for
                // an unknown object.
                await WriteAsync(unknownObject, new IdentityInstruction(unknownObject.SyncKey, null, IdentityType.Unknown, IdentityStatus.Deleted));
            }
        }

        public async Task WriteUserSyncInstructionAsync(IUser userObject, IEnumerable<ProviderObjectProperty> userProperties)
        {
            // Properties are written only after the identity was accepted.
            if (await WriteAsync(userObject, CreateIdentityInstruction(userObject, IdentityType.User)))
            {
                await WritePropertyInstructionsAsync(userObject, userProperties);
            }
        }

        public async Task WriteGroupSyncInstructionAsync(IGroup groupObject, IEnumerable<ProviderObjectProperty> groupProperties)
        {
            if (await WriteAsync(groupObject, CreateIdentityInstruction(groupObject, IdentityType.Group)))
            {
                await WritePropertyInstructionsAsync(groupObject, groupProperties);
                // A deleted group gets its properties written but no member links.
                if (groupObject.IdentityStatus != IdentityStatus.Deleted)
                {
                    // Members without a key value are dropped. Foreign security principal members
                    // are added by their own keys.
                    IEnumerable<SyncKey> members = groupObject.MemberKeys.Where(k => k.HasValue)
                        .Concat(groupObject.ForeignSecurityPrincipalMembers.Select(m => m.SyncKey));
                    await WriteGroupMemberLinkInstructionAsync(groupObject.SyncKey, members, SyncOperation.ReplaceSet);
                }
            }
        }

        public async Task WritePropertyInstructionsAsync(ICoreObject coreObject, IEnumerable<ProviderObjectProperty> mappedProperties)
        {
            var properties = new List<IdentityProperty>();
            // A null property list still writes an empty property instruction.
            foreach (ProviderObjectProperty mappedProperty in mappedProperties ?? Enumerable.Empty<ProviderObjectProperty>())
            {
                try
                {
                    // An attribute missing from the search result is logged at info level and
                    // skipped, and the other properties still go out.
                    if (!coreObject.SearchResultHasKey(mappedProperty.LDAPName))
                    {
                        _logger.LogInfo(nameof(WritePropertyInstructionsAsync), Properties.Resources.LogWarningPropertyNotFoundOnSearchResult, mappedProperty.LDAPName);
                        continue;
                    }

                    // Only the first value of a multi-valued attribute is written.
                    properties.Add(new IdentityProperty(mappedProperty.CoreProperty, mappedProperty.Name, ToText(coreObject.GetSearchResultLDAPProperty(mappedProperty.LDAPName).FirstOrDefault())));
                }
                catch (Exception ex)
                {
                    // A property that fails to convert is logged and left out. The rest of the
                    // object is unaffected.
                    _logger.LogPropertyCreateError(nameof(WritePropertyInstructionsAsync), coreObject.SyncKey, coreObject.Name, mappedProperty.Name, ex.ToString());
                }
            }

            if (await WriteAsync(coreObject, new PropertyInstruction(coreObject.SyncKey, SyncOperation.Create, properties)))
            {
                // The count grows by the number of properties sent, and only when the write
                // succeeded.
                _result.PropertyCount += properties.Count;
            }
        }

        public async Task WriteGroupMemberLinkInstructionAsync(SyncKey sourceKey, IEnumerable<SyncKey> linkedKeys, SyncOperation syncOperation)
        {
            // Distinct removes duplicate keys, so a member reached both directly and as a foreign
            // principal is linked once.
            var link = new LinkInstruction(sourceKey, Sync.Enums.LinkType.Member, syncOperation, linkedKeys.Distinct());
            // Unlike WriteAsync, no exception is caught here, so a failed link write propagates to
            // the caller. LinkCount counts link instructions, not members.
            _cancellationToken.ThrowIfCancellationRequested();
            await _syncContext.Controller.WriteAsync(link, _cancellationToken);
            _result.LinkCount++;
        }

        private IdentityInstruction CreateIdentityInstruction(ICoreObject coreObject, IdentityType identityType)
        {
            // Every object passed in must implement IManaged, or the cast throws.
            var managed = (IManaged)coreObject;
            SyncKey managerKey = managed.ManagerSyncKey;
            // When the manager has no directory key, the foreign security principal manager's key
            // is used instead, if there is one.
            if (!managerKey.HasValue && managed.ForeignSecurityPrincipalManager != null)
            {
                managerKey = managed.ForeignSecurityPrincipalManager.SyncKey;
            }

            // The identifier is the account name with a leading backslash, for example "\abc". The
            // plain account name follows as the name.
            return new IdentityInstruction(coreObject.SyncKey, "\\" + coreObject.SamAccountName, coreObject.SamAccountName, coreObject.DisplayName, coreObject.Description, coreObject.Email, managerKey, identityType, coreObject.IdentityStatus);
        }

        private async Task<bool> WriteAsync(ICoreObject coreObject, ISyncInstruction instruction)
        {
            try
            {
                _cancellationToken.ThrowIfCancellationRequested();
                await _syncContext.Controller.WriteAsync(instruction, _cancellationToken);
                // Only identity instructions are counted here. Property counts are added by the
                // caller.
                if (instruction is IdentityInstruction)
                {
                    _result.IdentityCount++;
                }

                return true;
            }
            catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
            {
                _logger.LogError(nameof(WriteAsync), Properties.Resources.LogErrorOperationCanceled);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogInstructionError(nameof(WriteAsync), coreObject.SyncKey, coreObject.Name, ex.ToString());
                // Returning false tells the caller to skip the object's dependent instructions.
                return false;
            }
        }

        /// <summary>
        /// Binary values are SIDs or GUIDs, written in their text forms; anything else as text.
        /// </summary>
        private static string ToText(object value)
        {
            switch (value)
            {
                // Sixteen-byte values are read as GUIDs. Any other byte array is parsed as a SID,
                // and a value that isn't one throws, so the caller logs it and leaves the property
                // out. Null gives null.
                case byte[] bytes when bytes.Length == 16:
                    return new Guid(bytes).ToString();
                case byte[] bytes:
                    return new SecurityIdentifier(bytes, 0).Value;
                default:
                    return value?.ToString();
            }
        }
    }
}
