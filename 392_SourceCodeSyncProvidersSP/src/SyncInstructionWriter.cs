/*
 * Turns a SharePoint change log into identity, property and link instructions, sends them to the
 * sync controller, and saves the last change token as sync state. ProcessSyncInstructions walks
 * each change-log entry and looks its principal up in ChangedIdentityIndex's changed-user and
 * changed-group maps. It then hands the entry to the user, group or deletion builders, which
 * append to three lists held by the instance. After the walk it writes identities, then
 * properties, then links, flushes them, reports progress through
 * SpoIdentityProvider.NotifyStatusChanged and stores the token. Property values pass through
 * AddMappedProperties, which renames them or spreads them over several targets using
 * SpoIdentityProvider's mapping dictionaries. The lists are never cleared, so a second call on the
 * same instance writes the first call's instructions again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.SP.Entities;

namespace SourceCode.Sync.Providers.SP
{
    internal class SyncInstructionWriter
    {
        public const string InitialSyncDoneState = "initialsyncdone";

        internal Guid EnvironmentId { get; }

        /// <summary>
        /// These buffers fill during the change-log walk and are written only after it ends. Their
        /// counts become the IdentityCount, LinkCount and PropertyCount in every status and in the
        /// returned result.
        /// </summary>
        private readonly IList<IdentityInstruction> _identityInstructions = new List<IdentityInstruction>();
        private readonly IList<LinkInstruction> _linkInstructions = new List<LinkInstruction>();
        /// <summary>
        /// Unlike the other two lists, this one is internal, so other code in the assembly can read
        /// it or add to it before the write phase.
        /// </summary>
        internal readonly IList<PropertyInstruction> PropertyInstructions = new List<PropertyInstruction>();

        internal SyncInstructionWriter(Guid environmentId)
        {
            EnvironmentId = environmentId;
        }

        /// <summary>
        /// Returns the counts of the instructions it wrote. Cancellation is checked before each
        /// entry and between write phases. Any exception, cancellation included, is logged as a
        /// failure and rethrown, and the finally block always logs the stop event.
        /// </summary>
        internal async Task<IdentityProviderSyncResult> ProcessSyncInstructions(ChangeLogResult changeLogResult, ISyncContext syncContext, OnStatusChanged onStatusChanged, CancellationToken cancellationToken)
        {
            ISyncProviderProgress syncProviderProgress = null;
            try
            {
                SpoIdentityProvider.Logger?.ProcessSyncInstructionsStart(EnvironmentId, changeLogResult, syncContext);

                // The progress dependency is optional. If none is registered, null is passed to
                // every NotifyStatusChanged call below.
                if (syncContext.Dependencies.TryGet<ISyncProviderProgress>(out ISyncProviderProgress progress))
                {
                    syncProviderProgress = progress;
                }

                await SpoIdentityProvider.NotifyStatusChanged(onStatusChanged, syncProviderProgress, new StatusInfo
                {
                    CurrentStatus = Status.WritingSyncInstructions,
                    SyncEvents = $"Changed Users: {changeLogResult.ChangedUserIds.Count}, " +
                                $"Changed Groups and Links: {changeLogResult.ChangedGroupIds.Count}",
                }, EnvironmentId, cancellationToken).ConfigureAwait(false);

                foreach (var changedObj in changeLogResult.ChangeLogEntries)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (changedObj.IdentityType == IdentityType.User)
                    {
                        if (ChangedIdentityIndex.ChangedUsers.TryGetValue(changedObj.PrincipalId, out SpUser user))
                        {
                            ProcessUserSyncInstruction(user, changedObj.ChangeLogEvent);
                        }

                        // A user entry with MemberChanged also rewrites the member set of a group
                        // whose id equals this PrincipalId, when the group index holds one.
                        if (changedObj.ChangeLogEvent == ChangeLogEvent.MemberChanged
                            && ChangedIdentityIndex.ChangedGroups.TryGetValue(changedObj.PrincipalId, out SpGroup group))
                        {
                            ProcessGroupSyncInstruction(group, changedObj.ChangeLogEvent);
                        }
                    }

                    // This is not an else branch. It runs for Group entries on their own and needs
                    // the group to be present in ChangedGroups.
                    if (changedObj.IdentityType == IdentityType.Group && ChangedIdentityIndex.ChangedGroups.TryGetValue(changedObj.PrincipalId, out SpGroup grp))
                    {
                        ProcessGroupSyncInstruction(grp, changedObj.ChangeLogEvent);
                    }

                    // Deletion needs only the id and the type, so it adds a delete instruction
                    // even when the principal is absent from both index maps.
                    if (changedObj.ChangeLogEvent == ChangeLogEvent.Deleted)
                    {
                        ProcessIdentityDeletedInstruction(changedObj.PrincipalId, changedObj.IdentityType);
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Identities are written before the properties and links that refer to their
                // SyncKeys.
                foreach (var instruction in _identityInstructions)
                {
                    await syncContext.Controller.WriteAsync(instruction, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();

                foreach (var instruction in PropertyInstructions)
                {
                    await syncContext.Controller.WriteAsync(instruction, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();

                foreach (var instruction in _linkInstructions)
                {
                    await syncContext.Controller.WriteAsync(instruction, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();

                // The buffered writes are flushed before InstructionFlushDone is reported, so that
                // status means the instructions reached the controller.
                await syncContext.Controller.FlushAsync(cancellationToken).ConfigureAwait(false);
                var instructionWriteStatus = new StatusInfo
                {
                    CurrentStatus = Status.InstructionFlushDone,
                    IdentityCount = _identityInstructions.Count,
                    LinkCount = _linkInstructions.Count,
                    PropertyCount = PropertyInstructions.Count,
                    ChangeTokenValue = changeLogResult?.LastChangeToken?.StringValue,
                    SyncEvents = $"IdentityCount:{_identityInstructions.Count}, LinkCount:{_linkInstructions.Count}, PropertyCount:{PropertyInstructions.Count}"
                };

                await SpoIdentityProvider.NotifyStatusChanged(onStatusChanged, syncProviderProgress,
                    instructionWriteStatus, EnvironmentId, cancellationToken).ConfigureAwait(false);

                // Saving State
                syncContext.Controller.SetState(changeLogResult?.LastChangeToken?.StringValue);
                // State is saved only after the instruction flush succeeds. Any exception before
                // this point skips SetState for this run. A missing result or token passes null as
                // the state.
                await syncContext.Controller.FlushSyncStateAsync(cancellationToken);

                var savingState = new StatusInfo
                {
                    CurrentStatus = Status.SavingState,
                    IdentityCount = _identityInstructions.Count,
                    LinkCount = _linkInstructions.Count,
                    PropertyCount = PropertyInstructions.Count,
                    ChangeTokenValue = changeLogResult?.LastChangeToken?.StringValue
                    ,
                };

                await SpoIdentityProvider.NotifyStatusChanged(onStatusChanged, syncProviderProgress, savingState,
                    EnvironmentId, cancellationToken).ConfigureAwait(false);

                var syncResult = new IdentityProviderSyncResult
                {
                    IdentityCount = _identityInstructions.Count,
                    LinkCount = _linkInstructions.Count,
                    PropertyCount = PropertyInstructions.Count
                };

                // When deleted objects were skipped and nothing was written (for example 0 + 0 + 0
                // == 0 with SkippedDeletedObjects true), the sync state is flushed a second time.
                if (changeLogResult.SkippedDeletedObjects && syncResult.IdentityCount + syncResult.LinkCount + syncResult.PropertyCount == 0)
                {
                    await syncContext.Controller.FlushSyncStateAsync(cancellationToken);
                }

                return syncResult;
            }
            catch (Exception exception)
            {
                SpoIdentityProvider.Logger?.ProcessSyncInstructionsFailed(EnvironmentId, exception);
                // A bare throw rethrows with the original stack trace after the failure is logged.
                throw;
            }
            finally
            {
                SpoIdentityProvider.Logger?.ProcessSyncInstructionsStop(EnvironmentId);
            }
        }

        /// <summary>
        /// Ids of zero or below throw ArgumentOutOfRangeException, which aborts the whole run
        /// through the caller's catch. Types other than User and Group add nothing. Deleted
        /// identities carry an empty name.
        /// </summary>
        private void ProcessIdentityDeletedInstruction(int identityId, IdentityType identityType)
        {
            if (identityId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(identityId));
            }

            var idKey = SyncKey.Create(identityId);

            if (identityType == IdentityType.User)
            {
                var userdeleteInstruction = new IdentityInstruction(idKey, string.Empty, IdentityType.User, IdentityStatus.Deleted);
                _identityInstructions.Add(userdeleteInstruction);
            }
            else if (identityType == IdentityType.Group)
            {
                var groupDeleteInstruction = new IdentityInstruction(idKey, string.Empty, IdentityType.Group, IdentityStatus.Deleted);
                _identityInstructions.Add(groupDeleteInstruction);
            }
        }

        // SharePoint user groups not AD groups
        private void ProcessGroupSyncInstruction(SpGroup group, ChangeLogEvent changeLogEvent)
        {
            var groupIdKey = SyncKey.Create(group.Id);
            // The full name is a backslash followed by the title, so "Site Owners" becomes "\Site
            // Owners".
            var groupFullName = @"\" + group.Title;

            switch (changeLogEvent)
            {
                // Changed writes the identity, its properties and its members with a Create
                // operation. Members are added only when Users is not null.
                case ChangeLogEvent.Changed:
                    var groupCreateInsruction = new IdentityInstruction(groupIdKey, groupFullName, group.LoginName, group.Title, string.Empty, IdentityType.Group, IdentityStatus.Enabled);
                    _identityInstructions.Add(groupCreateInsruction);

                    PropertyInstructions.Add(BuildGroupPropertyInstruction(group, groupIdKey));

                    if (group.Users != null)
                    {
                        this.ProcessGroupMemberLinkInstructions(groupIdKey, group.Users, SyncOperation.Create);
                    }
                    break;
                // MemberChanged writes links only, and replaces the whole member set. A null Users
                // list becomes an empty set that clears the membership.
                case ChangeLogEvent.MemberChanged:
                    this.ProcessGroupMemberLinkInstructions(groupIdKey, group.Users, SyncOperation.ReplaceSet);
                    break;
                // AllChanged matches Changed but uses ReplaceSet for members, so a null Users list
                // also clears the membership here.
                case ChangeLogEvent.AllChanged:
                    var entireGRoupCreateInsruction = new IdentityInstruction(groupIdKey, groupFullName, group.LoginName, group.Title, string.Empty, IdentityType.Group, IdentityStatus.Enabled);
                    _identityInstructions.Add(entireGRoupCreateInsruction);

                    PropertyInstructions.Add(BuildGroupPropertyInstruction(group, groupIdKey));

                    this.ProcessGroupMemberLinkInstructions(groupIdKey, group.Users, SyncOperation.ReplaceSet);
                    break;
                // Any other event, Deleted included, throws here and aborts the run.
                default:
                    throw new ArgumentException(changeLogEvent.ToString());
            }
        }

        /// <summary>
        /// Adds an enabled identity with properties for Changed, one link per group for
        /// MemberChanged, and a delete identity for Deleted. Any other event throws.
        /// </summary>
        private void ProcessUserSyncInstruction(SpUser user, ChangeLogEvent changeLogEvent)
        {
            var userIdKey = SyncKey.Create(user.Id);
            var writeInstructionResult = new InstructionWriteResult();
            var userFullName = @"\" + user.Title;

            switch (changeLogEvent)
            {
                case ChangeLogEvent.Changed:
                    // A principal held in the user map whose directory type is not User is written
                    // as a Group identity.
                    var identityType = user.DirectoryIdentityType == DirectoryIdentityType.User
                        ? IdentityType.User
                        : IdentityType.Group;

                    var instruction = new IdentityInstruction(
                        userIdKey,
                        userFullName,
                        user.LoginName,
                        user.Title,
                        string.Empty,
                        user.Email,
                        identityType,
                        IdentityStatus.Enabled)
                    {
                        IdentityType = identityType,
                        IdentityStatus = IdentityStatus.Enabled,
                    };

                    _identityInstructions.Add(instruction);

                    PropertyInstructions.Add(BuildUserPropertyInstruction(user, userIdKey));
                    break;
                case ChangeLogEvent.MemberChanged:
                    // Each group of the user gets its own ReplaceSet link whose member array holds
                    // only this user's key. A null Groups collection throws.
                    foreach (var group in user.Groups)
                    {
                        ++writeInstructionResult.LinkCount;

                        var link = new LinkInstruction(SyncKey.Create(group.Id), LinkType.Member, SyncOperation.ReplaceSet,
                            new[] { userIdKey })
                        {
                            IdentityLinkType = IdentityLinkType.GroupMember,
                        };

                        _linkInstructions.Add(link);
                    }
                    break;
                case ChangeLogEvent.Deleted:
                    var identityTypeDel = user.DirectoryIdentityType == DirectoryIdentityType.User
                        ? IdentityType.User
                        : IdentityType.Group;

                    // Unlike ProcessIdentityDeletedInstruction, this delete carries the "\Title"
                    // full name and the directory-based identity type.
                    var deleteInstruction = new IdentityInstruction(userIdKey, userFullName, identityTypeDel, IdentityStatus.Deleted);

                    _identityInstructions.Add(deleteInstruction);
                    break;
                default:
                    throw new ArgumentException(changeLogEvent.ToString());
            }
        }

        /// <summary>
        /// Builds a single member link for the group from the users' ids, in input order and with
        /// duplicates kept. A null users list always gives a ReplaceSet with an empty array,
        /// whatever operation was asked for.
        /// </summary>
        private void ProcessGroupMemberLinkInstructions(SyncKey groupIdKey, IEnumerable<SpUser> users, SyncOperation syncOperation)
        {
            var userIdKeys = new List<SyncKey>();

            if (users == null)
            {
                this._linkInstructions.Add(new LinkInstruction(groupIdKey, LinkType.Member, SyncOperation.ReplaceSet, Array.Empty<SyncKey>())
                {
                    IdentityLinkType = IdentityLinkType.GroupMember
                });

                return;
            }

            foreach (var user in users)
            {
                var userIdKey = SyncKey.Create(user.Id);
                userIdKeys.Add(userIdKey);
            }

            this._linkInstructions.Add(new LinkInstruction(groupIdKey, LinkType.Member, syncOperation, userIdKeys.ToArray())
            {
                IdentityLinkType = IdentityLinkType.GroupMember
            });
        }

        /// <summary>
        /// Builds a ReplaceSet of the mapped Email, LoginName and Title. It adds the last
        /// login-name segment and, when that segment parses as a SID, an ObjectSID. The Id is added
        /// only when it is positive. A null Email, LoginName or Title throws inside
        /// AddMappedProperties when its type is read.
        /// </summary>
        private PropertyInstruction BuildUserPropertyInstruction(SpUser user, SyncKey syncKey)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var properties = new List<IdentityProperty>();

            properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedUserProperties, "Email", user.Email));
            properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedUserProperties, "LoginName", user.LoginName));
            properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedUserProperties, "Title", user.Title));

            // The last '|' segment of the login name is kept, so "a|b|c" gives "c". A blank login
            // name yields null and adds nothing.
            var badgerIdProperty = DecodeLoginName(user.LoginName);
            if (badgerIdProperty != null)
            {
                properties.Add(badgerIdProperty);
            }

            // The decoded segment is tested as a SID, so only login names whose last segment is a
            // SID string gain an ObjectSID property.
            if (badgerIdProperty != null && badgerIdProperty.HasValue)
            {
                var adSidProperty = TryParseLoginNameAsObjectSid(badgerIdProperty.Value.ToString());
                if (adSidProperty != null)
                {
                    properties.Add(adSidProperty);
                }
            }

            // An id of zero or below is left out, not sent as a property.
            if (user.Id > 0)
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedUserProperties, "Id", user.Id));
            }

            return new PropertyInstruction(syncKey, SyncOperation.ReplaceSet, properties);
        }

        /// <summary>
        /// LoginName and Title are always added. Text fields are added only when not blank, and
        /// nullable flags only when set. Booleans are stored as their ToString text, "True" or
        /// "False".
        /// </summary>
        private PropertyInstruction BuildGroupPropertyInstruction(SpGroup group, SyncKey syncKey)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            var properties = new List<IdentityProperty>();

            properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "LoginName", group.LoginName));
            properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "Title", group.Title));
            if (!string.IsNullOrWhiteSpace(group.Description))
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "Description", group.Description));
            }

            if (group.Id > 0)
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "Id", group.Id));
            }

            if (!string.IsNullOrWhiteSpace(group.IsHiddenInUI))
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "IsHiddenInUI", group.IsHiddenInUI));
            }

            if (!string.IsNullOrWhiteSpace(group.OwnerTitle))
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "OwnerTitle", group.OwnerTitle));
            }

            if (!string.IsNullOrWhiteSpace(group.RequestToJoinLeaveMailSetting))
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "RequestToJoinLeaveEmailSetting", group.RequestToJoinLeaveMailSetting));
            }

            if (group.AllowRequestToJoinLeave.HasValue)
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "AllowRequestToJoinLeave", group.AllowRequestToJoinLeave.Value));
            }

            if (group.AutoAcceptRequestToJoinLeave.HasValue)
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "AutoAcceptRequestToJoinLeave", group.AutoAcceptRequestToJoinLeave.Value));
            }

            if (group.OnlyAllowMembersViewMembership.HasValue)
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "OnlyAllowMembersViewMembership", group.OnlyAllowMembersViewMembership.Value));
            }

            if (group.AllowMembersEditMembership.HasValue)
            {
                properties.AddRange(AddMappedProperties(SpoIdentityProvider.MappedGroupProperties, "AllowMembersEditMembership", group.AllowMembersEditMembership.Value));
            }

            return new PropertyInstruction(syncKey, SyncOperation.ReplaceSet, properties);
        }

        /// <summary>
        /// String.Split always returns at least one element, so a login name without '|' is
        /// returned whole as the property value.
        /// </summary>
        internal static IdentityProperty DecodeLoginName(string loginName)
        {
            if (!string.IsNullOrWhiteSpace(loginName))
            {
                var loginNameSegments = loginName.Split('|');
                if (loginNameSegments.Length > 0)
                {
                    return new IdentityProperty(CoreProperty.None, "Badger|LoginName", loginNameSegments[loginNameSegments.Length - 1]);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null unless the text starts with "S-" (ignoring case) at position 0 and the
        /// SecurityIdentifier constructor accepts it. Every parse exception becomes null, and the
        /// stored value is sid.Value.
        /// </summary>
        internal static IdentityProperty TryParseLoginNameAsObjectSid(string loginName)
        {
            if (string.IsNullOrWhiteSpace(loginName))
            {
                return null;
            }

            if (loginName.IndexOf("S-", System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            SecurityIdentifier sid = null;
            try
            {
                sid = new SecurityIdentifier(loginName);
            }
            catch (Exception)
            {
                return null;
            }

            return new IdentityProperty(CoreProperty.None, "ObjectSID", sid.Value);
        }

        /// <summary>
        /// A mapping entry lists target names for a source name, and each target becomes one
        /// property. For each target, the CoreProperty is parsed from the target name; when the
        /// parse fails, TryParse sets it to the enum's default value. When there is no mapping, a
        /// single property keeps the source name and None.
        /// </summary>
        IEnumerable<IdentityProperty> AddMappedProperties(Dictionary<string, HashSet<string>> mappedProperties, string targetPropName, object propValue)
        {
            var result = new HashSet<IdentityProperty>();
            CoreProperty corePropType = CoreProperty.None;

            // The local function reads the captured corePropType and targetPropName, so both must
            // be set before each call.
            void AddIdentityProperty()
            {
                // Dispatch is by exact runtime type name, so only string, int and bool are accepted.
                switch (propValue.GetType().FullName)
                {
                    case "System.String":
                    case "System.Boolean":
                        result.Add(new IdentityProperty(corePropType, targetPropName, propValue.ToString()));
                        break;
                    case "System.Int32":
                        // The integer is passed as an int, not as text.
                        result.Add(new IdentityProperty(corePropType, targetPropName, int.Parse(propValue.ToString())));
                        break;
                    default:
                        // Any other type, such as a long or a DateTime, throws. A null value fails
                        // earlier, at GetType.
                        throw new Exception("Type not handled.");
                }
            }

            if (mappedProperties != null && mappedProperties.ContainsKey(targetPropName))
            {
                foreach (var targetprop in mappedProperties[targetPropName])
                {
                    Enum.TryParse<CoreProperty>(targetprop, out corePropType);
                    // This reassigns the captured name, so the property built next is named after
                    // the mapped target.
                    targetPropName = targetprop;

                    AddIdentityProperty();
                }
            }
            else // default
            {
                AddIdentityProperty();
            }
            return result;
        }
    }
}
