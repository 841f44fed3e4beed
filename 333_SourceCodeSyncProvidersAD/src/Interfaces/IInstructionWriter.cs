/*
 * Collects sync instructions, written asynchronously, for unknown objects, users, groups, their
 * mapped properties and group membership links; GetSyncResult returns an
 * IdentityProviderSyncResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;


namespace SourceCode.Sync.Providers.AD.Interfaces {
  using Identity;
  using Identity.Enums;

  internal interface IInstructionWriter {
    IdentityProviderSyncResult GetSyncResult();

    Task WriteUnknownSyncInstructionAsync(IUnknown unknownObject);

    Task WriteUserSyncInstructionAsync(IUser userObject, IEnumerable<ProviderObjectProperty> userProperties);

    Task WriteGroupSyncInstructionAsync(IGroup groupObject, IEnumerable<ProviderObjectProperty> groupProperties);

    Task WritePropertyInstructionsAsync(ICoreObject coreObject, IEnumerable<ProviderObjectProperty> mappedProperties);

    /// <summary>
    /// Links one source key to many linked keys under the given SyncOperation.
    /// </summary>
    Task WriteGroupMemberLinkInstructionAsync(
      SyncKey sourceKey,
      IEnumerable<SyncKey> linkedKeys,
      SyncOperation syncOperation);
  }
}
