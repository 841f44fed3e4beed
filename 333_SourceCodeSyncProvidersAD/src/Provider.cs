/*
 * Reads users and groups from an LDAP directory and turns them into sync instructions. Each run is
 * either full or differential, depending on whether a Base64 directory-synchronization cookie was
 * stored from an earlier run. SyncAsync calls Initialize to gather dependencies and configuration,
 * then runs one search with a fixed attribute list plus the mapped user and group attributes. Each
 * result goes to the InstructionWriter as a user, group or unknown object, while group tokens are
 * recorded in GroupCache and users' primaryGroupID values in PrimaryGroupUserCache. After a flush,
 * those caches produce primary-group link instructions, and the new cookie is saved last.
 * ProviderLogger wraps the host logger, and ProviderObjectPropertyMapper turns configured property
 * names into LDAP attribute names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Providers.AD.Interfaces;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Interfaces;
using Properties = SourceCode.Sync.Providers.AD.Properties;

namespace SourceCode.Sync.Providers.AD
{
    /// <summary>
    /// Per-run state lives in fields that Initialize resets, and the helper methods read those
    /// fields rather than taking parameters, so one instance carries the state of one SyncAsync
    /// call at a time.
    /// </summary>
    public class Provider : ISyncProvider<IIdentityProviderSyncResult>
    {
        /// <summary>
        /// Passing null makes the internal constructor fall back to the default search factory.
        /// </summary>
        public Provider() : this(null)
        {

        }

        /// <summary>
        /// Lets callers supply a different search factory; a null factory is replaced by a new
        /// K2ActiveDirectorySearchFactory.
        /// </summary>
        internal Provider(IK2ActiveDirectorySearchFactory k2ActiveDirectoryFactory)
        {
            K2ActiveDirectorySearchFactory = k2ActiveDirectoryFactory ?? new K2ActiveDirectorySearchFactory();
        }

        /// <summary>
        /// Every search in the class, main and secondary, is created through this factory.
        /// </summary>
        internal readonly IK2ActiveDirectorySearchFactory K2ActiveDirectorySearchFactory;

        /// <summary>
        /// Attributes that every main search requests; SyncAsync merges them with the mapped user
        /// and group attributes and removes duplicates.
        /// </summary>
        internal static readonly IEnumerable<string> PropertiesToLoad = new List<string>()
        {
            "name", "description", "displayName", "mail", "sAMAccountName",
            "sAMAccountType", "userAccountControl", "objectSid", "objectGUID",
            "manager", "managedBy", "member", "objectClass", "isDeleted", "primaryGroupID"
        };

        /// <summary>
        /// Filled by Initialize from the controller's "User" provider objects; it stays empty until
        /// then.
        /// </summary>
        private IEnumerable<ProviderObjectProperty> _userPropertiesToLoad = new List<ProviderObjectProperty>();

        private IEnumerable<ProviderObjectProperty> _groupPropertiesToLoad = new List<ProviderObjectProperty>();

        /// <summary>
        /// Assigned inside the using in SyncAsync, so it is disposed when the run ends, even on an
        /// exception.
        /// </summary>
        private IK2ActiveDirectorySearch _k2ActiveDirectorySearch;

        private ISyncContext _syncContext;

        private ISyncProviderProgress _syncProviderProgress;

        private CancellationToken _cancellationToken;

        private InstructionWriter _instructionWriter;

        /// <summary>
        /// Normalized by GetLDAPString and reused by the secondary searches for primary-group
        /// members and Domain Users.
        /// </summary>
        private string _path = string.Empty;

        /// <summary>
        /// Keeps users and groups but drops computers; computer objects also carry
        /// objectClass=user, so the negated clause is what excludes them.
        /// </summary>
        private readonly string _filter = "(&(!(objectClass=computer))(|(objectClass=user)(objectClass=group)))";

        private string _netBiosName = string.Empty;
        private string _connectUserName;

        private string _connectUserPassword;

        // Users and Computers specific
        private const Int32 DomainUserGroupRID = 513;

        /// <summary>
        /// Set to true when a stored state exists; it selects the differential log text and enables
        /// the primary-group re-query after the main search.
        /// </summary>
        internal bool HasCookie = false;

        /// <summary>
        /// Maps a primary group RID to the set of user keys whose primaryGroupID points at it;
        /// AddPrimaryGroupRelationshipsAsync turns each entry into one link instruction.
        /// </summary>
        internal Dictionary<Int32, HashSet<SyncKey>> PrimaryGroupUserCache;

        /// <summary>
        /// Maps a group's primary group token to its SyncKey, covering only groups returned by this
        /// run's main search; a differential run therefore holds only changed groups.
        /// </summary>
        internal Dictionary<Int32, SyncKey> GroupCache;

        internal ProviderLogger Logger;

        /// <summary>
        /// Counts UpdateSyncProgress calls since the last report; it resets to zero once it reaches
        /// the controller's PageSize.
        /// </summary>
        private int _updateSyncProgressCnt;

        /// <summary>
        /// Holds the Domain Users key after a successful lookup; if the lookup finds nothing it
        /// stays null, and the next call searches again.
        /// </summary>
        private SyncKey _domainUserGroupSyncKey;

        public async Task<IIdentityProviderSyncResult> SyncAsync(ISyncContext context, CancellationToken token)
        {
            try
            {
                // Initialize must run first: it creates Logger, the caches and the mapped property
                // lists used by every later step.
                Initialize(context, token);

                Logger.LogInfo("SyncAsync", Properties.Resources.LogInfoStarting);

                using (_k2ActiveDirectorySearch = K2ActiveDirectorySearchFactory.CreateInstance())
                {
                    byte[] directorySynchronizationCookie = null;
                    // A null or empty state means a full sync with a null cookie; any other state
                    // must be valid Base64, otherwise FormatException reaches the catch below and
                    // is rethrown.
                    if (!string.IsNullOrEmpty(_syncContext.Controller.SyncState))
                    {
                        directorySynchronizationCookie = Convert.FromBase64String(_syncContext.Controller.SyncState);
                        HasCookie = true;
                    }

                    Logger.LogInfo("SyncAsync", Properties.Resources.LogInfoSyncStateAvailable, HasCookie);

                    // Distinct later drops repeats, for example a mapped "Email" user property
                    // that resolves to "mail", which is already in the fixed list.
                    List<string> propertiesToLoad = new List<string>();
                    // Only those properties we are interested in
                    propertiesToLoad.AddRange(PropertiesToLoad);
                    // And any properties we need to load dynamically based on the legacy object mapping
                    // Enable users to request additional LDAP properties or rename local properties.
                    propertiesToLoad.AddRange(_userPropertiesToLoad.Select(x => x.LDAPName));
                    // for users and groups.
                    propertiesToLoad.AddRange(_groupPropertiesToLoad.Select(x => x.LDAPName));
                    // Load the data, but consult the cookie
                    _k2ActiveDirectorySearch.Initialize(_path, _connectUserName, _connectUserPassword, _filter, directorySynchronizationCookie, propertiesToLoad.Distinct().ToList());

                    string syncType = HasCookie ? Properties.Resources.syncTypeDifferential : Properties.Resources.SyncTypeFull;
                    Logger.LogInfo("SyncAsync", Properties.Resources.LogInfoExecuteSyncType, syncType);

                    // The writer keeps the identity, link and property counts later read by
                    // GetSyncResult and UpdateSyncProgress.
                    _instructionWriter = new InstructionWriter(_syncContext, Logger, _cancellationToken);

                    // Cancellation is checked before and inside each result, and each result and
                    // its CoreObject are disposed as soon as its instruction is built.
                    foreach (IK2SearchResult searchResult in _k2ActiveDirectorySearch.FindAll())
                    {
                        _cancellationToken.ThrowIfCancellationRequested();

                        using (searchResult)
                        {
                            _cancellationToken.ThrowIfCancellationRequested();

                            using (CoreObject adCoreObject = new CoreObject(searchResult, Logger))
                            {
                                // Insert, Update or do nothing
                                await BuildSyncInstructionAsync(adCoreObject);
                            }
                        }

                    }

                    // Flush any remaining instructions
                    await _syncContext.Controller.FlushAsync(_cancellationToken);
                    Logger.LogInfo("SyncAsync", Properties.Resources.LogInfoFlushAsync);

                    // In a full run, every user passed through TrackPrimaryGroupMembers in the
                    // main loop. A differential run only saw changed users, so members of changed
                    // groups are fetched separately; with no changed groups, the filter builder is
                    // never called with an empty set.
                    if (HasCookie && GroupCache.Count > 0)
                    {
                        QueryAndTrackPrimaryGroupMembers();
                    }

                    // Add relationships for primary groups
                    await AddPrimaryGroupRelationshipsAsync();

                    // Flush any remaining instructions
                    await _syncContext.Controller.FlushAsync(_cancellationToken);
                    Logger.LogInfo("SyncAsync", Properties.Resources.LogInfoFlushAsync);

                    // Extract changes state (this is a volatile operation)
                    _syncContext.Controller.SetState(Convert.ToBase64String(_k2ActiveDirectorySearch.GetDirectorySynchronizationCookie()));
                    await _syncContext.Controller.FlushSyncStateAsync(_cancellationToken);
                    Logger.LogInfo("SyncAsync", Properties.Resources.LogInfoWritingSyncState);

                    IdentityProviderSyncResult result = _instructionWriter.GetSyncResult();
                    Logger.LogInfo("SyncAsync", Properties.Resources.SyncResult, result.IdentityCount, result.LinkCount, result.PropertyCount);

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Logger is null if Initialize failed before creating it, as with a null context,
                // hence the null-conditional; the exception is rethrown unchanged.
                Logger?.LogError("SyncAsync", Convert.ToString(ex));
                throw;
            }
            finally
            {
                Logger?.LogInfo("SyncAsync", Properties.Resources.LogInfoComplete);
            }

        }/* End SyncAsync */

        /// <summary>
        /// Resets the caches, validates the context, takes the required logger and the optional
        /// progress sink, and reads configuration. Path and NetBiosName are required; UserName and
        /// Password are optional. The mapped property lists are built last because they need both
        /// Logger and Controller.ProviderObjects.
        /// </summary>
        internal void Initialize(ISyncContext context, CancellationToken token)
        {
            _cancellationToken = token;
            _syncContext = context;

            // The caches are recreated on every call, so entries never carry over from a previous
            // run on the same instance.
            GroupCache = new Dictionary<Int32, SyncKey>();
            PrimaryGroupUserCache = new Dictionary<Int32, HashSet<SyncKey>>();

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.Controller == null)
            {
                throw new ArgumentNullException(nameof(context.Controller));
            }

            if (context.Dependencies == null)
            {
                throw new ArgumentNullException(nameof(context.Dependencies));
            }

            if (context.Configuration == null)
            {
                throw new ArgumentNullException(nameof(context.Configuration));
            }

            // DEPENDENCIES
            ISyncProviderLogger syncProviderLogger = _syncContext.Dependencies.Get<ISyncProviderLogger>();
            if (syncProviderLogger == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.InvalidOperationMissingDependency, typeof(ISyncProviderLogger)));
            }

            Logger = new ProviderLogger(syncProviderLogger);

            // Progress reporting is optional; when it is absent, UpdateSyncProgress does nothing.
            if (_syncContext.Dependencies.TryGet(out ISyncProviderProgress syncProviderProgress))
            {
                _syncProviderProgress = syncProviderProgress;
            }

            // CONFIGURATION
            if (!_syncContext.Configuration.TryGetValue("Path", out object configPath))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.InvalidOperationMissingDependency, "Path"));
            }

            if (!_syncContext.Configuration.TryGetValue("NetBiosName", out object configNetBiosName))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.InvalidOperationMissingDependency, "NetBiosName"));
            }

            // NetBiosName is read before the path because GetLDAPString uses it as the host for a
            // path that is not an absolute URI.
            _netBiosName = configNetBiosName.ToString();
            _path = GetLDAPString(configPath.ToString(), _netBiosName);

            if (_syncContext.Configuration.TryGetValue("UserName", out object configUserName))
            {
                _connectUserName = configUserName.ToString();
            }

            if (_syncContext.Configuration.TryGetValue("Password", out object configPassword))
            {
                _connectUserPassword = configPassword.ToString();
            }

            Logger.LogInfo("Initialize", "LDAPPath: " + _path, _filter);

            _userPropertiesToLoad = MapProviderObjectProperties("User", ProviderObjectPropertyMapper.PropertyMappingType.User);
            _groupPropertiesToLoad = MapProviderObjectProperties("Group", ProviderObjectPropertyMapper.PropertyMappingType.Group);
        }

        /// <summary>
        /// Generate/Normalize the LDAP string. A path that is not an absolute
        /// URI gets the NetBIOS domain name as its host.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="netBiosName"></param>
        /// <returns></returns>
        internal string GetLDAPString(string path, string netBiosName)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            Uri ldapPathUri;

            if (!Uri.TryCreate(path, UriKind.Absolute, out ldapPathUri))
            {
                if (string.IsNullOrWhiteSpace(netBiosName))
                {
                    throw new ArgumentNullException(nameof(netBiosName));
                }

                if (path.Contains("://"))
                {
                    // The scheme is everything before the first colon, and the rest after "://"
                    // becomes the path under the NetBIOS host.
                    int colon = path.IndexOf(":");
                    string scheme = path.Substring(0, colon);
                    int prefix = colon + "://".Length;
                    string hostPath = path.Substring(prefix, path.Length - prefix);

                    UriBuilder builder = new UriBuilder(scheme, netBiosName, -1, hostPath);
                    ldapPathUri = builder.Uri;
                }
            }

            if (ldapPathUri == null)
            {
                throw new InvalidOperationException(Properties.Resources.InvalidOperationCouldNotDetermineLDAPPath);
            }

            return ldapPathUri.AbsoluteUri.Replace(ldapPathUri.Scheme + "://", ldapPathUri.Scheme.ToUpper() + "://");
        }

        /// <summary>
        /// Helper method - determines how many objects we have to find
        /// and what their primary group rids are.
        /// </summary>
        /// <param name="groups">SyncKey and GroupSid rid</param>
        /// <returns></returns>
        internal string BuildPrimaryGroupMemberFilter(Dictionary<Int32, SyncKey> groups)
        {
            string filterItem = "(primaryGroupID=[PGID])";
            string filterTemplate = groups.Count == 1 ? "(&(objectClass=user)[PGIP])" : "(&(objectClass=user)(|[PGIP]))";
            string innerQueryString = string.Empty;

            foreach (KeyValuePair<Int32, SyncKey> pair in groups)
            {
                innerQueryString += filterItem.Replace("[PGID]", pair.Key.ToString());
            }

            return filterTemplate.Replace("[PGIP]", innerQueryString);
        }

        /// <summary>
        /// Helper method - adds N-1 memberships for users where those users do not
        /// have N-1 specified on them (and is almost certain to be noise on the wire)
        /// </summary>
        /// <returns></returns>
        internal async Task AddPrimaryGroupRelationshipsAsync()
        {
            // Writer our primary group relationship instructions
            foreach (KeyValuePair<Int32, HashSet<SyncKey>> userSet in PrimaryGroupUserCache)
            {
                int primaryGroupId = userSet.Key;
                SyncKey groupSyncKey;

                if (!GroupCache.TryGetValue(primaryGroupId, out groupSyncKey))
                {
                    // If we are dealing with users that have N-1 that probably means
                    // we have a corner case - where our Domain User group is not managed.
                    // We will need to build it ourselves - all our SyncKeys
                    // should be constant through many runs.
                    if (primaryGroupId == DomainUserGroupRID)
                    {
                        groupSyncKey = GetDomainUsersPrimaryGroupSyncKey();
                    }
                    else
                    {
                        Logger.LogError("SyncAsync", string.Format(CultureInfo.InvariantCulture, Properties.Resources.LogWarningPrimaryGroupNotFound, primaryGroupId));
                    }
                }

                // groupSyncKey is still null after a failed TryGetValue on a non-513 RID, or when
                // the Domain Users lookup found no match.
                if (groupSyncKey != null)
                {
                    Logger.LogInfo("AddPrimaryGroupRelationshipsAsync", "WriteGroupMemberLinkInstructionAsync [" + groupSyncKey.StringValue + "]");

                    await _instructionWriter.WriteGroupMemberLinkInstructionAsync(groupSyncKey, userSet.Value, SyncOperation.Create);
                }

                UpdateSyncProgress();
            }

            return;
        }

        /// <summary>
        /// Called on a differential sync only. We query for primary group memberships along
        /// with the object Guid.
        /// </summary>
        internal void QueryAndTrackPrimaryGroupMembers()
        {
            using (IK2ActiveDirectorySearch pgmSearch = K2ActiveDirectorySearchFactory.CreateInstance())
            {
                string searchString = BuildPrimaryGroupMemberFilter(GroupCache);

                pgmSearch.Initialize(_path, _connectUserName, _connectUserPassword, string.Empty, null, new List<string>() { "objectGUID", "primaryGroupID" });

                foreach (IK2SearchResult resultObject in pgmSearch.FindAll(searchString))
                {
                    using (resultObject)
                    {
                        using (UserObject userObject = new UserObject(resultObject, Logger))
                        {
                            TrackPrimaryGroupMembers(userObject.PrimaryGroupID, userObject.SyncKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tokens of zero or below are ignored, and for a repeated token the first key stays. The
        /// null check fails fast before the cache is touched.
        /// </summary>
        internal void TrackGroupIds(int primaryGroupToken, SyncKey groupSyncKey)
        {
            if (groupSyncKey == null)
            {
                throw new ArgumentNullException(nameof(groupSyncKey));
            }

            if (primaryGroupToken > 0 && !GroupCache.ContainsKey(primaryGroupToken))
            {
                GroupCache.Add(primaryGroupToken, groupSyncKey);
            }
        }

        /// <summary>
        /// Ignores RIDs of zero or below. It creates the user set on the first use of a RID and
        /// adds to it on later calls.
        /// </summary>
        internal void TrackPrimaryGroupMembers(int primaryGroupId, SyncKey userSyncKey)
        {
            if (userSyncKey == null)
            {
                throw new ArgumentNullException(nameof(userSyncKey));
            }

            if (primaryGroupId > 0)
            {
                if (PrimaryGroupUserCache.TryGetValue(primaryGroupId, out HashSet<SyncKey> primaryGroupUsers))
                {
                    primaryGroupUsers.Add(userSyncKey);
                }
                else
                {
                    PrimaryGroupUserCache.Add(primaryGroupId, new HashSet<SyncKey>() { userSyncKey });
                }
            }
        }

        /// <summary>
        /// If a user's primary group is the "Domain User" group - it will not have that
        /// attribute specified. We need to build that SyncKey ourselves
        /// </summary>
        /// <returns></returns>
        internal SyncKey GetDomainUsersPrimaryGroupSyncKey()
        {
            if (_domainUserGroupSyncKey == null)
            {
                using (IK2ActiveDirectorySearch searcher = K2ActiveDirectorySearchFactory.CreateInstance())
                {
                    searcher.Initialize(_path, _connectUserName, _connectUserPassword, string.Empty, null, new List<string>() { "objectSid" });

                    string searchString = "(objectSid=" + searcher.RootDirectoryEntrySid + "-" + DomainUserGroupRID + ")";

                    foreach (IK2SearchResult result in searcher.FindAll(searchString))
                    {
                        using (result)
                        {
                            using (GroupObject groupObject = new GroupObject(result, Logger))
                            {
                                _domainUserGroupSyncKey = groupObject.SyncKey;
                            }
                        }
                    }
                }
            }

            return _domainUserGroupSyncKey;
        }

        /// <summary>
        /// Computes the action required to be taken on a provider object.
        /// </summary>
        /// <param name="coreObject"></param>
        internal async Task BuildSyncInstructionAsync(CoreObject coreObject)
        {
            // SkipDeleted is cast to bool, so when present it must hold a boolean value; a deleted
            // object is then dropped without an instruction or a progress tick.
            if (_syncContext.Configuration.TryGetValue("SkipDeleted", out object skipDeleted)
                && (bool)skipDeleted && coreObject.IdentityStatus == IdentityStatus.Deleted)
            {
                return;
            }

            Logger.LogInfo("BuildSyncInstructionAsync", string.Format(Properties.Resources.LogInfoBuildSyncInstructionAsync, coreObject.Name, coreObject.IdentityType));

            // Users are written and then tracked by primaryGroupID, and groups are written and
            // then tracked by token. Any other identity type goes to the unknown-object path with
            // no tracking.
            switch (coreObject.IdentityType)
            {
                case IdentityType.User:

                    using (UserObject userObject = new UserObject(coreObject.K2SearchResult, Logger))
                    {
                        await _instructionWriter.WriteUserSyncInstructionAsync(userObject, _userPropertiesToLoad);
                        TrackPrimaryGroupMembers(userObject.PrimaryGroupID, userObject.SyncKey);
                    }

                    break;
                case IdentityType.Group:

                    using (GroupObject groupObject = new GroupObject(coreObject.K2SearchResult, Logger))
                    {
                        await _instructionWriter.WriteGroupSyncInstructionAsync(groupObject, _groupPropertiesToLoad);
                        TrackGroupIds(groupObject.PrimaryGroupToken, groupObject.SyncKey);
                    }

                    break;

                default:

                    using (UnknownObject unknownObject = new UnknownObject(coreObject.K2SearchResult, Logger))
                    {
                        await _instructionWriter.WriteUnknownSyncInstructionAsync(unknownObject);
                    }

                    break;
            }

            UpdateSyncProgress();
        }

        /// <summary>
        /// A missing provider-object key is logged as an error, but the run continues with an empty
        /// list, which yields no mapped properties. The result is a lazy Select, so mapping reruns
        /// on each enumeration. A blank name throws ArgumentNullException at the first enumeration,
        /// which is the ToList in the logging line below.
        /// </summary>
        internal IEnumerable<ProviderObjectProperty> MapProviderObjectProperties(string providerObjectPropertKey, ProviderObjectPropertyMapper.PropertyMappingType mappingType)
        {
            if (!_syncContext.Controller.ProviderObjects.TryGetValue(providerObjectPropertKey, out IEnumerable<string> inputProperties))
            {
                Logger.LogError("Initialize", Properties.Resources.LogNoProviderPropertiesSupplied, providerObjectPropertKey);
            }

            if (inputProperties == null)
            {
                inputProperties = new List<string>();
            }

            IEnumerable<ProviderObjectProperty> outputProperties = ProviderObjectPropertyMapper.MapProperties(mappingType, inputProperties);

            Logger.LogInfo("Initialize", Properties.Resources.LogInfoPropertiesToLoad, providerObjectPropertKey);
            outputProperties.ToList().ForEach(x => Logger.LogInfo("Initialize", x.LDAPName));

            return outputProperties;
        }

        /// <summary>
        /// With PageSize 100, the 100th call reports the writer's current counts and resets the
        /// counter, so reports come every 100 calls. A PageSize of zero or below reports on every
        /// call. CallerMemberName labels each report with the calling method.
        /// </summary>
        internal void UpdateSyncProgress([CallerMemberName] string methodName = "")
        {
            if (_syncProviderProgress != null)
            {
                ++_updateSyncProgressCnt;

                if (_updateSyncProgressCnt >= _syncContext.Controller.PageSize)
                {
                    IdentityProviderSyncResult result = _instructionWriter.GetSyncResult();

                    _syncProviderProgress.UpdateProgress(result.IdentityCount, result.PropertyCount, result.LinkCount, $"{methodName} [{DateTimeOffset.Now}]");

                    _updateSyncProgressCnt = 0;
                }
            }
        }

    }
    
    /// <summary>
    /// Logging of events in the provider uses changes in the parameters to the LogXXXXX method to determine
    /// if an entry should be written to the logger. If there is no change in the parameters used to logging
    /// methods there is no need to log the same error multiple times - it just bloats the logs.
    /// </summary>
    internal class ProviderLogger : IProviderLogger
    {
        private readonly ISyncProviderLogger _logger;

        /// <summary>
        /// Holds hashes of messages already written through LogInfoOnce; it only grows, but
        /// Provider creates a new ProviderLogger on each Initialize.
        /// </summary>
        internal readonly HashSet<Int32> LocalLogInfoOnce = new HashSet<int>();

        public ProviderLogger(ISyncProviderLogger syncProviderLogger)
        {
            _logger = syncProviderLogger ?? throw new ArgumentNullException(nameof(syncProviderLogger));
        }

        /// <summary>
        /// Calls with exactly two strings bind to this overload, so the text is wrapped in the
        /// header but never passed through FormatMessage.
        /// </summary>
        public void LogInfo(string messageSource, string messageString)
        {
            _logger.LogInfoMessage(messageSource, string.Format(CultureInfo.InvariantCulture, Properties.Resources.LogInfoMessageHeader, messageString));
        }

        /// <summary>
        /// Any call with extra arguments lands here; the message is formatted first and then
        /// wrapped by the two-string overload.
        /// </summary>
        public void LogInfo(string messageSource, string resourceString, params object[] args)
        {
            string message = FormatMessage(messageSource, resourceString, args);

            LogInfo(messageSource, message);
        }

        public void LogError(string messageSource, string messageString)
        {
            _logger.LogErrorMessage(messageSource, string.Format(CultureInfo.InvariantCulture, Properties.Resources.LogErrorMessageHeader, messageString));
        }

        public void LogError(string messageSource, string resourceString, params object[] args)
        {
            string message = FormatMessage(messageSource, resourceString, args);

            LogError(messageSource, message);
        }

        /// <summary>
        /// messageSource is only checked for null and never appears in the text. With args null,
        /// the resource string is returned untouched; otherwise it goes through string.Format with
        /// the invariant culture.
        /// </summary>
        internal string FormatMessage(string messageSource, string resourceString, params object[] args)
        {
            if (messageSource == null)
            {
                throw new ArgumentNullException(nameof(messageSource));
            }

            string message = resourceString;

            if (args != null)
            {
                message = string.Format(CultureInfo.InvariantCulture, resourceString, args);
            }

            return message;
        }

        public void LogInfoOnce(string messageSource, string resourceString, params object[] args)
        {
            LogOnce(LogInfo, LocalLogInfoOnce, messageSource, resourceString, args);
        }

        /// <summary>
        /// A blank source or resource string is dropped silently. Duplicates are detected by the
        /// hash code of the formatted text alone, so identical text from two sources is logged only
        /// once.
        /// </summary>
        private void LogOnce(Action<string, string> logAction, HashSet<Int32> loglist, string messageSource, string resourceString, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(messageSource) || string.IsNullOrWhiteSpace(resourceString))
            {
                return;
            }

            string message = FormatMessage(messageSource, resourceString, args);

            int hash = new StringBuilder().Append(message).ToString().GetHashCode();

            if (!loglist.Contains(hash))
            {
                loglist.Add(hash);

                logAction.Invoke(messageSource, message);
            }
        }

        /// <summary>
        /// A null key or blank names become empty strings, so the resource format always receives
        /// its five arguments.
        /// </summary>
        public void LogPropertyCreateError(string messageSource, SyncKey key, string name, string propertyName, string exception)
        {
            LogError(messageSource, Properties.Resources.LogErrorGenericPropertyCreateError, key == null ? string.Empty : key.Hash.ToString(), key == null ? string.Empty : key.StringValue.ToString(), string.IsNullOrWhiteSpace(name) ? string.Empty : name, string.IsNullOrWhiteSpace(propertyName) ? string.Empty : propertyName, exception);
        }

        /// <summary>
        /// Same substitution as LogPropertyCreateError, but with four arguments and no property
        /// name.
        /// </summary>
        public void LogInstructionError(string messageSource, SyncKey key, string name, string exception)
        {
            LogError(messageSource, Properties.Resources.LogErrorGenericInstructionError, key == null ? string.Empty : key.Hash.ToString(), key == null ? string.Empty : key.StringValue.ToString(), string.IsNullOrWhiteSpace(name) ? string.Empty : name, exception);
        }
    }

    /// <summary>
    /// Name is the configured property name, LDAPName is the attribute actually requested, and
    /// CoreProperty marks whether it feeds a core identity field.
    /// </summary>
    internal class ProviderObjectProperty
    {
        public string Name { get; set; }

        public string LDAPName { get; set; }

        public CoreProperty CoreProperty { get; set; }

        public ProviderObjectProperty()
        {
        }
    }

    internal static class ProviderObjectPropertyMapper
    {
        internal enum PropertyMappingType
        {
            User,
            Group
        }

        /// <summary>
        /// Mapping is deferred, so each enumeration of the result calls GetProviderObjectProperty
        /// again for every input name.
        /// </summary>
        internal static IEnumerable<ProviderObjectProperty> MapProperties(PropertyMappingType propertyMappingType, IEnumerable<string> inputProperties)
        {
            return inputProperties.Select(y => GetProviderObjectProperty(y, propertyMappingType));
        }

        /// <summary>
        /// Known names are replaced by their LDAP attribute; for a user, "Email" gives LDAPName
        /// "mail" with CoreProperty.Email. Unknown names pass through unchanged with
        /// CoreProperty.None, so "department" requests "department". The lookup uses the default
        /// case-sensitive comparer, so "email" is not matched and passes through as is.
        /// </summary>
        internal static ProviderObjectProperty GetProviderObjectProperty(string propertyName, PropertyMappingType propertyMappingType)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            Dictionary<string, string> knownProperties = null;

            switch (propertyMappingType)
            {
                case PropertyMappingType.User:
                    knownProperties = s_knownLegacyUserPropertyMappings;
                    break;
                case PropertyMappingType.Group:
                    knownProperties = s_knownLegacyGroupPropertyMappings;
                    break;
            }

            ProviderObjectProperty outputObjectProperty = new ProviderObjectProperty()
            {
                Name = propertyName,
                LDAPName = propertyName,
                CoreProperty = CoreProperty.None,
            };

            if (knownProperties.TryGetValue(propertyName, out string ldapPropertyName))
            {
                outputObjectProperty.LDAPName = ldapPropertyName;
                outputObjectProperty.CoreProperty = IsCoreProperty(ldapPropertyName);
            }

            return outputObjectProperty;
        }

        /// <summary>
        /// Keyed on the LDAP name rather than the configured name, so "Name" and
        /// "K2Sync|ADLoginName" both resolve to sAMAccountName and CoreProperty.Name. Attributes
        /// such as "cn" or "manager" give CoreProperty.None.
        /// </summary>
        internal static CoreProperty IsCoreProperty(string ldapProperty)
        {
            switch (ldapProperty)
            {
                case "sAMAccountName":
                    return CoreProperty.Name;
                case "mail":
                    return CoreProperty.Email;
                case "description":
                    return CoreProperty.Description;
                case "displayName":
                    return CoreProperty.DisplayName;
                case "msRTCSIP-PrimaryUserAddress":
                    return CoreProperty.SipAddress;
                default:
                    return CoreProperty.None;
            }
        }

        /// <summary>
        /// Configured user names mapped to LDAP attributes; two entries share sAMAccountName, and
        /// Distinct in SyncAsync requests it only once.
        /// </summary>
        private static readonly Dictionary<string, string> s_knownLegacyUserPropertyMappings = new Dictionary<string, string>
        {
            {"Name", "sAMAccountName"},
            {"Description", "description"},
            {"Email", "mail"},
            {"DisplayName", "displayName"},
            {"Manager", "manager"},
            {"ObjectSID", "objectSid"},
            {"SipAccount", "msRTCSIP-PrimaryUserAddress"},
            {"CommonName", "cn"},
            {"UserPrincipalName", "userPrincipalName"},
            {"K2Sync|ADLoginName", "sAMAccountName"}
        };

        /// <summary>
        /// A smaller table for groups; a group name missing here, such as "DisplayName", is
        /// requested under its configured name.
        /// </summary>
        private static readonly Dictionary<string, string> s_knownLegacyGroupPropertyMappings = new Dictionary<string, string>()
        {
            {"Name", "sAMAccountName"},
            {"Description", "description"},
            {"Email", "mail"},
            {"ObjectSID", "objectSid"},
        };
    }

}
