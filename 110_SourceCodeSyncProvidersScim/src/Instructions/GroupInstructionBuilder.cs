/*
 * Turns SCIM group resources and group patches into sync instructions for a Group identity. Create
 * and Replace build an identity instruction and a property instruction that share one attribute
 * set holding the display name and external id. They add a member link instruction whose keys are
 * resolved through IScimIdentityService. Update loads the stored group by key and applies the
 * patch. When the patch reports a change, it hands the patched group to ReplaceOperation, so both
 * paths emit the same kind of instructions. The non-generic overloads cast with as, so a resource
 * of another type reaches the generic overload as null and is rejected with ArgumentNullException.
 */
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Patching;
using SourceCode.Sync.Core.Extensions;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.Scim.Interfaces;
using SourceCode.Sync.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Sync.Providers.Scim.Instructions
{
    internal class GroupInstructionBuilder : IInstructionBuilder<ScimGroup, ScimGroupPatch>
    {
        public IEnumerable<ISyncInstruction> CreateOperation(string resourceId, ScimResource resourceObj, Action<string> setResourceId, IScimIdentityService identityService)
        {
            return CreateOperation(resourceId, resourceObj as ScimGroup, setResourceId, identityService);
        }

        /// <summary>
        /// setResourceId is called only when resourceId is null, empty or whitespace, and
        /// identityService is touched only when the group lists members.
        /// </summary>
        public IEnumerable<ISyncInstruction> CreateOperation<TInput>(string resourceId, TInput resourceObj, Action<string> setResourceId, IScimIdentityService identityService) where TInput : ScimGroup
        {
            if (resourceObj == null)
                throw new ArgumentNullException(nameof(resourceObj));

            var result = new HashSet<ISyncInstruction>();

            // The generated key is reported through setResourceId before it is used, so the caller
            // learns the id that every instruction below is keyed on.
            if (string.IsNullOrWhiteSpace(resourceId))
            {
                resourceId = resourceObj.GenerateKey();
                setResourceId(resourceId);
            }

            // One attribute set feeds both the identity instruction and the property instruction,
            // so both carry the same display name and external id.
            var key = SyncKey.Create(resourceId);
            var identityAttributes = new HashSet<IdentityProperty>
            {
                new IdentityProperty(CoreProperty.DisplayName, nameof(ScimGroup.DisplayName), resourceObj.DisplayName),
                new IdentityProperty(nameof(ScimResource.ExternalId), resourceObj.ExternalId),
            };

            var displayName = resourceObj.DisplayName;
            // Groups are stored as identities of type Group.
            result.Add(new IdentityInstruction(key, displayName, identityAttributes, IdentityType.Group, IdentityStatus.Enabled)
            {
                ExternalID = resourceObj.ExternalId,
                Options = IdentityInstructionOptions.IncrementBatchSize,
            });

            // Properties go out with SyncOperation.Create here, whereas ReplaceOperation sends the
            // same attributes with ReplaceSet.
            result.Add(new PropertyInstruction(key, SyncOperation.Create, identityAttributes));

            // This guard matters because ScimIdentityService.GetMemberKeys throws
            // ArgumentNullException on an empty id list; a new group without members simply gets
            // no link instruction.
            if (resourceObj.Members != null && resourceObj.Members.Any())
            {
                var members = GetMemberKeys(resourceObj.Members, identityService);
                result.Add(new LinkInstruction(key, LinkType.Member, SyncOperation.ReplaceSet, members));
            }

            return result;
        }

        public IEnumerable<ISyncInstruction> UpdateOperation(string resourceId, ScimPatch resourceObj, IScimIdentityService identityService)
        {
            return UpdateOperation(resourceId, resourceObj as ScimGroupPatch, identityService);
        }

        /// <summary>
        /// Unlike CreateOperation, a blank resourceId is an error here, because the stored group
        /// has to be found by that key before the patch can be applied.
        /// </summary>
        public IEnumerable<ISyncInstruction> UpdateOperation<TInput>(string resourceId, TInput resourceObj, IScimIdentityService identityService) where TInput : ScimGroupPatch
        {
            if (string.IsNullOrWhiteSpace(resourceId))
                throw new ArgumentNullException(nameof(resourceId));

            if (resourceObj == null)
                throw new ArgumentNullException(nameof(resourceObj));

            if (identityService == null)
                throw new ArgumentNullException(nameof(identityService));

            // When no group has this key, GetIdentityByKey throws a 404
            // ScimRequestProcessingException, so patching an unknown group fails before any
            // instruction is built.
            var resource = identityService.GetIdentityByKey(resourceId, IdentityType.Group).ToScimGroup();
            resource = resourceObj.Apply(resource);

            // HasChanged is read from the patch after Apply has run; when it is false, the result
            // is an empty set and nothing is synced.
            if (resourceObj.HasChanged)
            {
                return ReplaceOperation(resourceId, resource, identityService);
            }

            return new HashSet<ISyncInstruction>();
        }

        public IEnumerable<ISyncInstruction> ReplaceOperation(string resourceId, ScimResource resourceObj, IScimIdentityService identityService)
        {
            return ReplaceOperation(resourceId, resourceObj as ScimGroup, identityService);
        }

        public IEnumerable<ISyncInstruction> ReplaceOperation<TInput>(string resourceId, TInput resourceObj, IScimIdentityService identityService) where TInput : ScimGroup
        {
            if (string.IsNullOrWhiteSpace(resourceId))
                throw new ArgumentNullException(nameof(resourceId));

            if (resourceObj == null)
                throw new ArgumentNullException(nameof(resourceObj));

            var key = SyncKey.Create(resourceId);
            var identityAttributes = new HashSet<IdentityProperty>
            {
                new IdentityProperty(CoreProperty.DisplayName, nameof(ScimGroup.DisplayName), resourceObj.DisplayName),
                new IdentityProperty(nameof(ScimResource.ExternalId), resourceObj.ExternalId),
            };

            // The options differ from CreateOperation only by the added ClearBeforeSync flag.
            var identityInstruction = new IdentityInstruction(key, resourceObj.DisplayName, identityAttributes, IdentityType.Group, IdentityStatus.Enabled)
            {
                ExternalID = resourceObj.ExternalId,
                Options = IdentityInstructionOptions.ClearBeforeSync | IdentityInstructionOptions.IncrementBatchSize,
            };

            var propertyInstruction = new PropertyInstruction(key, SyncOperation.ReplaceSet, identityAttributes);

            ISyncInstruction linkInstruction;
            // A link instruction is always emitted. With no members it carries an empty key array,
            // so a replacement that drops every member still sends a ReplaceSet. The empty case
            // also skips GetMemberKeys, which rejects empty input.
            if (resourceObj.Members == null || resourceObj.Members.Length == 0)
            {
                var emptyMembers = Array.Empty<SyncKey>();
                linkInstruction = new LinkInstruction(key, LinkType.Member, SyncOperation.ReplaceSet, emptyMembers);
            }
            else
            {
                var members = GetMemberKeys(resourceObj.Members, identityService);
                linkInstruction = new LinkInstruction(key, LinkType.Member, SyncOperation.ReplaceSet, members);
            }

            return new HashSet<ISyncInstruction>
            {
                identityInstruction,
                propertyInstruction,
                linkInstruction,
            };
        }

        public IEnumerable<ISyncInstruction> DeleteOperation(string resourceId)
        {
            var result = new HashSet<ISyncInstruction>();
            var key = SyncKey.Create(resourceId);
            // Deletion marks the Group identity as Deleted and sends no property or link
            // instructions.
            result.Add(new IdentityInstruction(key, null, IdentityType.Group, IdentityStatus.Deleted));
            return result;
        }

        public ScimResource LoadFromJsonString(string jsonString)
        {
            return InstructionBuilderFactory.LoadFromJsonString<ScimGroup>(jsonString);
        }

        public ScimPatch LoadPatchResourceFromJsonString(string jsonString)
        {
            return InstructionBuilderFactory.LoadFromJsonString<ScimGroupPatch>(jsonString);
        }

        /// <summary>
        /// Each member's GetLookupValue(false) is sent to the service as a SCIM id. The service
        /// call runs immediately, so its missing-member error is thrown here. Wrapping each key in
        /// a SyncKey is deferred until the caller enumerates the result.
        /// </summary>
        internal IEnumerable<SyncKey> GetMemberKeys(ScimMember[] members, IScimIdentityService identityService)
        {
            var scimIds = members.Select(x => x.GetLookupValue(false));
            return identityService
                .GetMemberKeys(scimIds)
                .Select(x => SyncKey.Create(x));
        }
    }
}
