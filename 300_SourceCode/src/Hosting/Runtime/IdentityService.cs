/*
 * Provides a remotable hosted service for identity lookups, role maintenance and user, group and
 * role searches. It hands cache reads, resolve requests and server locks to a shared static
 * ResolverManager. Init must run before any other call: it wires the security manager, marshalling
 * objects, logger and cache configuration, creates the ResolverManager, records this server's ID
 * and frees that server's locks. Lookups fetch an identity from the cache, then either run resolve
 * requests inline or queue them, depending on cache status and the Synchronous flag. Uncached
 * searches query role providers and their group providers directly. Property bags pass through
 * EnsureProperties, which turns the "_scnull_" marker into null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

using SourceCode.Logging;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Runtime.Interfaces;
using SourceCode.Threading;

namespace SourceCode.Hosting.Runtime
{
    /// <summary>
    /// Hosted identity service exposed through IIdentityService; the last constructed instance is
    /// reachable through Default, and static state is shared by all instances.
    /// </summary>
    [ServiceInterfaceType(typeof(IIdentityService))]
    public sealed class IdentityService : MarshalByRefObject, IIdentityService, IHostableService, IHostableType
    {
        #region Constants
        /// <summary>
        /// Marker string standing for null in property values; EnsureName maps a value equal to it
        /// to a real null.
        /// </summary>
        internal const string SCNull = "_scnull_";
        #endregion

        #region Members
        /// <summary>
        /// Set in Init from the load-balanced server manager; Init frees this server's locks before
        /// any resolution work starts.
        /// </summary>
        internal static int ServerID;
        internal static int ServerLockTimeout;
        internal static ILogger Logger;
        /// <summary>
        /// Static and shared by every instance; created in Init and disposed and cleared in
        /// Dispose, so calls made after Unload find it null.
        /// </summary>
        internal static ResolverManager ResolverManager;

        /// <summary>
        /// Security manager context taken from the service marshalling in Init; it supplies role
        /// provider and group provider contexts per label.
        /// </summary>
        internal ISecurityManager _manager;
        internal IServerMarshaling _serverMarshalling;
        internal IServiceMarshalling _serviceMarshalling;
        internal ICacheConfiguration _cacheConfig;
        internal IRoleManager _roleManager;
        internal IIdentityManager _identityManager;

        /// <summary>
        /// Guards RemotingServices.Disconnect so Dispose disconnects this object at most once.
        /// </summary>
        bool _disconnected;
        #endregion

        /// <summary>
        /// Points at the most recently constructed instance; ProviderFindGroups reads group
        /// properties through it, and Dispose clears it only if it still refers to the disposing
        /// instance.
        /// </summary>
        public static IdentityService Default = null;

        public IdentityService()
        {
            Default = this;
        }

        public override object InitializeLifetimeService()
        {
            // return null to indicate that this object wants to exist forever
            return null;
        }

        #region Role users
        /// <summary>
        /// Builds a key-only map of the user properties the label's role provider reports, with
        /// every value null; an unknown label (null context) yields an empty map.
        /// </summary>
        public IDictionary<string, object> QueryUserProperties(string label)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            var roleCtx = GetRoleProviderContext(label);
            if (roleCtx != null)
            {
                foreach (KeyValuePair<string, string> prop in roleCtx.QueryUserProperties())
                    properties[prop.Key] = null;
            }

            // All values are null at this point, so EnsureProperties leaves the map unchanged.
            EnsureProperties(properties);
            return properties;
        }

        public IDictionary<string, object> QueryRoleProperties()
        {
            // Hardcode UserRole.Role properties
            return new Dictionary<string, object>()
                {
                    {"Description", null},
                    {"CreatedBy", null},
                    {"CreatedDate", null},
                    {"ModifiedBy", null}
                };
        }

        /// <summary>
        /// Returns the union of the group property names known to the label's role provider and to
        /// each of its group providers, all with null values; a key reported by several providers
        /// appears once.
        /// </summary>
        public IDictionary<string, object> QueryGroupProperties(string label)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            var roleCtx = GetRoleProviderContext(label);
            if (roleCtx != null)
            {
                foreach (KeyValuePair<string, string> prop in roleCtx.QueryGroupProperties())
                    properties[prop.Key] = null;

                foreach (string groupProviderName in GetLabelGroupProviders(label))
                {
                    var groupCtx = GetGroupProviderContext(label, groupProviderName);
                    if (groupCtx != null)
                    {
                        IDictionary<string, object> queryProps = groupCtx.QueryGroupProperties();
                        foreach (KeyValuePair<string, object> prop in queryProps)
                            properties[prop.Key] = null;
                        // The provider's dictionary is emptied once its keys have been copied into
                        // the result.
                        queryProps.Clear();
                    }
                }

            }

            EnsureProperties(properties);
            return properties;
        }
        #endregion

        #region Role
        /// <summary>
        /// Returns the cached role, or null when the ResolverManager reports no match.
        /// </summary>
        public IRole GetRole(FQName fqn)
        {
            IRole role = null;
            if (ResolverManager.GetRole(fqn, ref role))
                return role;
            return null;
        }

        /// <summary>
        /// Creates the role or re-enables a disabled one; Dynamic and ProviderData are set on the
        /// fetched or new identity before the existence check.
        /// </summary>
        public IRole CreateRole(FQName fqn, bool dynamic, string providerData)
        {
            ICachedIdentity identity = SqlCacheManager.CreateIdentity(fqn, IdentityType.Role) as IRole;
            bool hasRole = ResolverManager.GetIdentity(ref identity);
            identity.Dynamic = dynamic;
            identity.ProviderData = providerData;
            // Example: an existing enabled role gives hasRole true and Enabled true, so the
            // condition is false and the method falls through to the throw; a missing or disabled
            // role is enabled and saved.
            if ((hasRole && !identity.Enabled) || (!hasRole))
            {
                identity.Enabled = true;
                IRole role = (IRole)identity;
                if (ResolverManager.UpdateRole(ref role))
                    return role;
            }

            // Also reached when UpdateRole returns false, so a failed save reports the same
            // "already exists" error.
            throw new Exception(String.Format(Resources.ErrorRoleAlreadyExists, identity.FullyQualifiedName.FQN));
        }

        /// <summary>
        /// After a successful save, the role's user section is resolved again so cached members
        /// reflect the change; a failed save skips this.
        /// </summary>
        public bool UpdateRole(IRole role)
        {
            bool updated = ResolverManager.UpdateRole(ref role);
            if (updated)
                ResolveIdentity(role.FullyQualifiedName, IdentityType.Role, IdentitySection.Users);
            return updated;
        }

        /// <summary>
        /// Deleting a role triggers the same member re-resolution as an update, but only when the
        /// delete succeeds.
        /// </summary>
        public bool DeleteRole(IRole role)
        {
            bool deleted = ResolverManager.DeleteRole(role);
            if (deleted)
                ResolveIdentity(role.FullyQualifiedName, IdentityType.Role, IdentitySection.Users);
            return deleted;
        }
        #endregion

        #region Identities
        /// <summary>
        /// Looks up the identity by ID first; an unknown ID yields null, which the overload below
        /// turns into a null result.
        /// </summary>
        public ICollection<ICachedIdentity> GetIdentityMembers(int identityId, IdentitySearchOptions options)
        {
            return GetIdentityMembers(GetIdentityFromId(identityId), options);
        }

        /// <summary>
        /// Makes sure members are resolved and fresh enough, then reads them from the cache; a null
        /// identity returns null.
        /// </summary>
        public ICollection<ICachedIdentity> GetIdentityMembers(ICachedIdentity identity, IdentitySearchOptions options)
        {
            if (identity != null)
            {
                bool sync = (options & IdentitySearchOptions.Synchronous) == IdentitySearchOptions.Synchronous;

                // A never-resolved member list is resolved inline before anything else, whatever
                // the Synchronous flag says.
                if (!identity.MembersResolved)
                    ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((ICachedIdentity)((Identity)identity).Clone(), IdentitySection.Users));

                // A stale or missing member cache is refreshed: inline when Synchronous is set,
                // otherwise queued through Execute with Block.
                if (identity.MembersCacheStatus != IdentityCacheStatus.Cached)
                {
                    if (sync)
                        ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((ICachedIdentity)((Identity)identity).Clone(), IdentitySection.Users));
                    else
                        ResolverManager.Execute(new IdentityResolveRequest((ICachedIdentity)((Identity)identity).Clone(), IdentitySection.Users), OperationSyncOption.Block);
                }

                // Reads members from the cache, so with a queued refresh the result may still hold
                // the previous membership.
                return ResolverManager.GetIdentityMembers(identity, null, options);
            }

            return null;
        }

        public int GetIdentityIdFromName(FQName fqn, IdentityType type)
        {
            return ResolverManager.GetIdentityIdFromName(fqn, type);
        }

        public ICachedIdentity GetIdentityFromId(int identityId)
        {
            ICachedIdentity identity = null;
            if (ResolverManager.GetIdentity(identityId, ref identity))
                return identity;
            return null;
        }

        public ICollection<ICachedIdentity> GetIdentityContainers(int identityId, IdentitySearchOptions options)
        {
            return GetIdentityContainers(GetIdentityFromId(identityId), options);
        }

        /// <summary>
        /// Mirrors GetIdentityMembers for the Groups section, and also refreshes dynamic
        /// identities' containers before reading the cache.
        /// </summary>
        public ICollection<ICachedIdentity> GetIdentityContainers(ICachedIdentity identity, IdentitySearchOptions options)
        {
            if (identity != null)
            {
                bool sync = (options & IdentitySearchOptions.Synchronous) == IdentitySearchOptions.Synchronous;

                if (!identity.ContainersResolved)
                    ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((ICachedIdentity)((Identity)identity).Clone(), IdentitySection.Groups));

                if (identity.ContainersCacheStatus != IdentityCacheStatus.Cached)
                {
                    if (sync)
                        ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((ICachedIdentity)((Identity)identity).Clone(), IdentitySection.Groups));
                    else
                        ResolverManager.Execute(new IdentityResolveRequest((ICachedIdentity)((Identity)identity).Clone(), IdentitySection.Groups), OperationSyncOption.Block);
                }

                // We need to resolve dynamic containers to the GetIdentityContainer cache. This is the reason for having the above
                // code refresh the Group cache if the identity.ContainersCacheStatus != IdentityCacheStatus.Cached check
                ProviderCacheDynamicContainers(sync);

                return ResolverManager.GetIdentityContainers(identity, null, options);
            }

            return null;
        }


        public ICachedIdentity GetIdentityFromName(FQName fqn, IdentityType type, string extraData)
        {
            return GetIdentityFromName(fqn, type, extraData, IdentitySearchOptions.None);
        }

        /// <summary>
        /// Builds a lookup identity for the name and type, loads whatever the cache holds into it,
        /// then resolves it depending on its cache status; a null name returns null.
        /// </summary>
        public ICachedIdentity GetIdentityFromName(FQName fqn, IdentityType type, string extraData, IdentitySearchOptions options)
        {
            if (fqn == null)
                return null;

            bool sync;
            ICachedIdentity identity = SqlCacheManager.CreateIdentity(fqn, type);
            identity.ProviderData = extraData;
            ResolverManager.GetIdentity(ref identity);
            // A never-resolved identity is always handled synchronously, even without the
            // Synchronous option.
            sync = (!identity.Resolved || (options & IdentitySearchOptions.Synchronous) == IdentitySearchOptions.Synchronous);

            // Nothing cached: resolve inline and reload, so the caller always gets a populated
            // result in this case.
            if (identity.CacheStatus == IdentityCacheStatus.None)
            {
                ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest(identity, IdentitySection.Identity));
                ResolverManager.GetIdentity(ref identity);
            }
            else if (identity.CacheStatus == IdentityCacheStatus.Expired)
            {
                // Expired entries are refreshed inline on the same object when sync, or queued on
                // a clone otherwise; in the queued case the expired data is returned as-is.
                if (sync)
                    ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest(identity, IdentitySection.Identity));
                else
                    ResolverManager.Execute(new IdentityResolveRequest((ICachedIdentity)((Identity)identity).Clone(), IdentitySection.Identity), OperationSyncOption.Block);

                if (sync)
                    ResolverManager.GetIdentity(ref identity);
            }

            return identity;
        }

        /// <summary>
        /// Queues a Groups-section resolve for every dynamic identity the ResolverManager reports;
        /// sync maps to OperationSyncOption.Null and async to Block, matching ResolveIdentity.
        /// </summary>
        private void ProviderCacheDynamicContainers(bool sync)
        {
            //Get dynamic identities that need to be resolved
            IDictionary<FQName, IdentityType> identities = ResolverManager.GetDynamicIdentities();
            HashSet<IdentityResolveRequest> requests = null;

            if (sync)
                requests = new HashSet<IdentityResolveRequest>();

            foreach (KeyValuePair<FQName, IdentityType> pair in identities)
            {
                // A fresh identity object is created from each name and type, so the request does
                // not depend on any cached instance.
                IdentityResolveRequest request = new IdentityResolveRequest(SqlCacheManager.CreateIdentity(pair.Key, pair.Value), IdentitySection.Groups);
                ResolverManager.Execute(request, sync ? OperationSyncOption.Null : OperationSyncOption.Block);

                if (sync)
                    requests.Add(request);
            }
        }

        /// <summary>
        /// Translates the boolean switches into IdentitySearchOptions flags and forwards to the
        /// flag-based overload.
        /// </summary>
        public ICollection<ICachedIdentity> FindIdentities(IDictionary<string, object> searchProperties, bool useCache, bool includeUsers, bool includeGroups, bool includeRoles)
        {
            IdentitySearchOptions options = IdentitySearchOptions.None;
            options &= IdentitySearchOptions.Synchronous;
            if (useCache)
                options |= IdentitySearchOptions.Cached;
            if (includeUsers)
                options |= IdentitySearchOptions.Users;
            if (includeGroups)
                options |= IdentitySearchOptions.Groups;
            if (includeRoles)
                options |= IdentitySearchOptions.Roles;

            return FindIdentities(searchProperties, options);
        }

        /// <summary>
        /// Searches either the cache (Cached flag) or the providers directly, adding results for
        /// users, then groups, then roles into one set.
        /// </summary>
        public ICollection<ICachedIdentity> FindIdentities(IDictionary<string, object> searchProperties, IdentitySearchOptions options)
        {
            HashSet<ICachedIdentity> identities = null;

            // Normalises the caller's dictionary in place: non-null values become strings and
            // "_scnull_" becomes null, which the provider searches rely on when they cast Label
            // and RowCount to string.
            EnsureProperties(searchProperties);

            if ((options & IdentitySearchOptions.Cached) == IdentitySearchOptions.Cached)
            {
                // A cached search returns null rather than an empty set when the ResolverManager
                // reports failure.
                if (ResolverManager.FindIdentities(searchProperties, ref identities, options))
                    return identities;
                return null;
            }
            else
            {
                // If users are in search options
                if ((options & IdentitySearchOptions.Users) == IdentitySearchOptions.Users)
                    ProviderFindUsers(searchProperties, ref identities);

                // If groups are in search options
                if ((options & IdentitySearchOptions.Groups) == IdentitySearchOptions.Groups)
                    ProviderFindGroups(searchProperties, ref identities);

                // If roles are in search options
                if ((options & IdentitySearchOptions.Roles) == IdentitySearchOptions.Roles)
                    ResolverManager.FindIdentities(searchProperties, ref identities, IdentitySearchOptions.Roles);
            }
            // Can be null when none of Users, Groups or Roles is requested, because only the
            // provider searches create the set.
            return identities;
        }

        /// <summary>
        /// Looks up the identity by name, then resolves it through the IdentitySection overload.
        /// </summary>
        public bool ResolveIdentity(FQName fqn, IdentityType type, IdentitySection section)
        {
            return ResolveIdentity(GetIdentityFromName(fqn, type, null), section);
        }

        public bool ResolveIdentity(FQName fqn, IdentityType type, IdentityResolveOptions options)
        {
            return ResolveIdentity(GetIdentityFromName(fqn, type, null), options);
        }

        /// <summary>
        /// Resolves the selected parts of an identity (ID, containers, members), optionally
        /// recursing, and returns whether the parts checked succeeded.
        /// </summary>
        public bool ResolveIdentity(ICachedIdentity identity, IdentityResolveOptions options)
        {
            bool resolved = true;
            bool sync = (options & IdentityResolveOptions.Synchronous) == IdentityResolveOptions.Synchronous;
            OperationSyncOption synOpt = sync ? OperationSyncOption.Null : OperationSyncOption.Block;
            // With Update, only parts that were already resolved are refreshed. Example:
            // Containers|Update on a user whose containers were never resolved does nothing and
            // returns true.
            bool updateExisting = (options & IdentityResolveOptions.Update) == IdentityResolveOptions.Update;
            bool includeMembers = (options & IdentityResolveOptions.Members) == IdentityResolveOptions.Members;
            // The part flags are read before the null check; a null identity returns false.
            bool includeContainers = (options & IdentityResolveOptions.Containers) == IdentityResolveOptions.Containers;

            if (identity == null)
                return false;

            // Resolve identity ID
            if ((options & IdentityResolveOptions.Id) == IdentityResolveOptions.Id)
            {
                if (!updateExisting || identity.Resolved)
                {
                    // The final true argument and synOpt go to the request; with sync the
                    // identity's Resolved flag decides the result.
                    ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest(identity, IdentitySection.Identity, synOpt, true));
                    if (sync)
                        resolved = identity.Resolved;
                }
            }

            // Resolve containers
            if ((identity.Type == IdentityType.User || identity.Type == IdentityType.Group) && includeContainers)
            {
                if (!updateExisting || identity.ContainersResolved)
                {
                    ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest(identity, IdentitySection.Groups, synOpt, true));
                    if (sync)
                        resolved &= identity.ContainersResolved;
                }
            }

            // Resolve members
            if ((identity.Type == IdentityType.Group || identity.Type == IdentityType.Role) && includeMembers)
            {
                if (!updateExisting || identity.MembersResolved)
                {
                    ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest(identity, IdentitySection.Users, synOpt, true));
                    if (sync)
                        resolved &= identity.MembersResolved;
                }
            }

            // Resolve identities recursively
            if ((options & IdentityResolveOptions.Recursive) == IdentityResolveOptions.Recursive)
            {
                // Resolve containers and add them to identity queue
                if (includeContainers && identity.Type == IdentityType.User)
                {
                    // Each container is resolved recursively with the same options, and each
                    // recursive result is ORed into the overall result.
                    if (!updateExisting || identity.ContainersResolved)
                    {
                        foreach (ICachedIdentity container in ResolverManager.GetIdentityContainers(identity, null, IdentitySearchOptions.Containers | IdentitySearchOptions.Groups | IdentitySearchOptions.Roles | IdentitySearchOptions.Cached))
                            resolved |= ResolveIdentity(container, options);
                    }
                }
                if (includeMembers && identity.Type != IdentityType.User)
                {
                    if (!updateExisting || identity.MembersResolved)
                    {
                        // Members are read from the cache including groups but not roles, then
                        // resolved recursively in the same way.
                        foreach (ICachedIdentity member in ResolverManager.GetIdentityMembers(identity, null, IdentitySearchOptions.Containers | IdentitySearchOptions.Groups | IdentitySearchOptions.Cached))
                            resolved |= ResolveIdentity(member, options);
                    }
                }
            }

            // Log exceptions if identity not found
            if (identity == null || (!identity.Enabled && identity.ID > 0))
            {
                LogMessage("ResolveIdentity", LogMessages.eIdentityNotFound, new string[] { identity.Type.ToString(), identity.FullyQualifiedName.FQN });
                resolved = false;
            }
            return resolved;
        }

        /// <summary>
        /// Marks identities expired according to the flags, then asks the ResolverManager to
        /// resolve the expired ones; None is rejected with ArgumentException.
        /// </summary>
        public void ExpireIdentities(IdentityExpireOptions options)
        {
            if (options == IdentityExpireOptions.None)
                throw new ArgumentException("options");

            ResolverManager.ExpireIdentities(options);
            ResolverManager.TriggerResolvedExpiredIdentities();
        }
        #endregion

        #region Internal
        internal IRoleProvider GetRoleProviderContext(string label)
        {
            return _manager.GetRoleProviderContext(label);
        }

        /// <summary>
        /// Returns one of the three fields when T is assignable to its interface type, checked in
        /// order; any other type is requested from the service marshalling.
        /// </summary>
        internal T GetHostedService<T>()
        {
            if (typeof(ISecurityManager).IsAssignableFrom(typeof(T)))
                return (T)_manager;

            if (typeof(IServerMarshaling).IsAssignableFrom(typeof(T)))
                return (T)_serverMarshalling;

            if (typeof(IServiceMarshalling).IsAssignableFrom(typeof(T)))
                return (T)_serviceMarshalling;

            return (T)_serviceMarshalling.GetHostedService(typeof(T));
        }

        internal IEnumerable<string> GetLabelGroupProviders(string label)
        {
            return _manager.GetLabelGroupProviders(label);
        }

        /// <summary>
        /// A null or empty provider name yields null instead of calling the security manager.
        /// </summary>
        internal IGroupProvider GetGroupProviderContext(string label, string groupProvider)
        {
            if (!string.IsNullOrEmpty(groupProvider))
                return _manager.GetGroupProviderContext(label, groupProvider);
            return null;
        }

        /// <summary>
        /// Prefixes the method name with "IdentityService." and does nothing when no logger was
        /// obtained in Init.
        /// </summary>
        internal void LogMessage(string methodName, LogMessages message, string[] parameters)
        {
            if (Logger != null)
                Logger.LogMessage("IdentityService." + methodName, (int)message, parameters);
        }

        internal TimeSpan GetDefaultTimespan(IdentityType type, bool dynamic, IdentitySection section)
        {
            return _cacheConfig.GetDefaultTimespan(type, dynamic, section);
        }

        internal TimeSpan GetDefaultTimespan(string settingName)
        {
            return _cacheConfig.GetDefaultTimespan(settingName);
        }

        /// <summary>
        /// Logs the exception message with a fixed message code; does nothing without a logger.
        /// </summary>
        internal void LogErrorMessage(string methodName, Exception ex)
        {
            if (Logger != null)
                Logger.LogExceptionMsg("IdentityService." + methodName, 64007L, new string[] { ex.Message }, ex);
        }

        internal int GetServerID(string server)
        {
            return ResolverManager.GetServerID(server);
        }

        internal void FreeServerLocks(int serverId)
        {
            ResolverManager.FreeServerLocks(serverId);
        }

        /// <summary>
        /// Static helpers that use the shared ResolverManager, so they work without an instance but
        /// only after Init.
        /// </summary>
        internal static bool ReleaseSQLLockForIdentity(int id, IdentitySection section)
        {
            return ResolverManager.ReleaseLockForIdentity(id, section);
        }

        internal static int WaitForIdentityLock(ref ICachedIdentity identity, IdentitySection section)
        {
            return ResolverManager.WaitForIdentityLock(ref identity, section);
        }

        /// <summary>
        /// For each search key, copies the search value when the provider knows the key and adds
        /// the key with null otherwise; result is changed in place and returned. Example: search
        /// {Name:"a", Label:"x"} with provider {Name:null, Email:null} gives {Name:"a", Email:null,
        /// Label:null}.
        /// </summary>
        private IDictionary<string, object> IntersectProperties(IDictionary<string, object> source, IDictionary<string, object> result)
        {
            // Intersect the properties
            foreach (KeyValuePair<string, object> prop in source)
            {
                if (result.ContainsKey(prop.Key))
                    result[prop.Key] = prop.Value;
                else
                    result[prop.Key] = null;
            }
            return result;
        }

        /// <summary>
        /// Searches users through role providers, either the single label named in
        /// searchProperties["Label"] or every role provider label.
        /// </summary>
        private void ProviderFindUsers(IDictionary<string, object> searchProperties, ref HashSet<ICachedIdentity> items)
        {
            Exception err = null;
            if (items == null)
                items = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

            List<string> labels = new List<string>();
            if (searchProperties.ContainsKey("Label") && !String.IsNullOrEmpty((string)searchProperties["Label"]))
                labels.Add((string)searchProperties["Label"]);
            else
                labels.AddRange(_manager.ListAllRoleProviderLabels());

            // A RowCount value that is missing or does not parse leaves rowCount at 0.
            bool rowCountDefined = searchProperties.ContainsKey("RowCount");
            int rowCount = 0;
            if (rowCountDefined)
                int.TryParse((string)searchProperties["RowCount"], out rowCount);

            
            foreach (string label in labels)
            {
                try
                {
                    IRoleProvider roleCtx = GetRoleProviderContext(label);
                    if (roleCtx != null)
                    {
                        // The provider receives its own user property names, with the matching
                        // search values filled in.
                        IUserCollection users = roleCtx.FindUsers(null, IntersectProperties(searchProperties, QueryUserProperties(label)));
                        if (users != null)
                        {
                            foreach (IUser user in users)
                            {
                                // User identities are named by label and user ID, then given the
                                // provider's properties.
                                ICachedIdentity identity = SqlCacheManager.CreateIdentity(new FQName(label, user.UserID), IdentityType.User);
                                identity.IntersectProperties(user.Properties);
                                identity.CopyProperties(user.Properties);
                                // The set uses IdentityEqualityComparer, so an identity already
                                // found under another label is not added twice.
                                if (!items.Contains(identity))
                                    items.Add(identity);
                                // if we provided RowCount as search property, we need to return RowCount number of identities
                                if (rowCountDefined && items.Count == rowCount)
                                    break;
                            }
                        }
                    }
                    // The items.Count > 0 guard keeps a RowCount of 0 from stopping the label loop
                    // before anything is found.
                    if (rowCountDefined && items.Count > 0 && items.Count == rowCount)
                        break;
                }
                catch (Exception _ex)
                {
                    // One failing label does not stop the search; only the last exception is kept.
                    err = _ex;
                }
            }

            // Errors are logged only when the whole search returned nothing; partial results hide
            // earlier failures.
            if (items.Count == 0 && err != null)
            {
                LogMessage(
                    "ProviderFindUsers",
                    LogMessages.eIdentityServiceError,
                    new string[] { string.Format("An error occurred during Group provider search, and no results were returned {0}", err.Message) }
                );
            }
        }

        /// <summary>
        /// Searches groups through each label's role provider and then through that label's group
        /// providers, with the same Label and RowCount handling as ProviderFindUsers.
        /// </summary>
        private void ProviderFindGroups(IDictionary<string, object> searchProperties, ref HashSet<ICachedIdentity> items)
        {
            Exception err = null;
            if (items == null)
                items = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

            List<string> labels = new List<string>();
            if (searchProperties.ContainsKey("Label") && !String.IsNullOrEmpty((string)searchProperties["Label"]))
                labels.Add((string)searchProperties["Label"]);
            else
                labels.AddRange(_manager.ListAllRoleProviderLabels());
            
            bool rowCountDefined = searchProperties.ContainsKey("RowCount");
            int rowCount = 0;
            if (rowCountDefined)
                int.TryParse((string)searchProperties["RowCount"], out rowCount);

            try
            {
                // The "IS_ResumeOnError" thread data slot is set to true for the whole search, and
                // the finally block frees it even if an exception escapes.
                System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("IS_ResumeOnError"), true);

                foreach (string label in labels)
                {
                    try
                    {
                        IRoleProvider roleCtx = GetRoleProviderContext(label);

                        if (roleCtx != null)
                        {
                            IGroupCollection roleGroups = roleCtx.FindGroups(null, IntersectProperties(searchProperties, Default.QueryGroupProperties(label)));

                            if (roleGroups != null)
                            {
                                foreach (IGroup _group in roleGroups)
                                {
                                    // Group identities are named by group ID alone, without the
                                    // label used for users.
                                    ICachedIdentity identity = SqlCacheManager.CreateIdentity(new FQName(_group.GroupID), IdentityType.Group);
                                    identity.IntersectProperties(_group.Properties);
                                    identity.CopyProperties(_group.Properties);
                                    if (!items.Contains(identity))
                                        items.Add(identity);

                                    // if we provided RowCount as search property, we need to return RowCount number of identities
                                    if (rowCountDefined && items.Count == rowCount)
                                        break;
                                }
                            }
                        }

                        if (rowCountDefined && items.Count == rowCount)
                            break;

                        // Group providers are queried only when the role provider step did not
                        // already reach RowCount for this label.
                        foreach (string groupProviderName in GetLabelGroupProviders(label))
                        {
                            IGroupProvider groupCtx = GetGroupProviderContext(label, groupProviderName);
                            if (groupCtx != null)
                            {
                                // Each group provider gets the search values matched against its
                                // own group property names.
                                IGroupCollection groups = groupCtx.GetGroups(IntersectProperties(searchProperties, groupCtx.QueryGroupProperties()));
                                if (groups != null)
                                {
                                    foreach (IGroup _group in groups)
                                    {
                                        ICachedIdentity identity = SqlCacheManager.CreateIdentity(new FQName(_group.GroupID), IdentityType.Group);
                                        identity.IntersectProperties(_group.Properties);
                                        identity.CopyProperties(_group.Properties);
                                        if (!items.Contains(identity))
                                            items.Add(identity);

                                        // if we provided RowCount as search property, we need to return RowCount number of identities
                                        if (rowCountDefined && items.Count == rowCount)
                                            break;
                                    }
                                }
                            }

                            // if we provided RowCount as search property, we need to return RowCount number of identities
                            if (rowCountDefined && items.Count == rowCount)
                                break;
                        }

                    }
                    catch (Exception _ex)
                    {
                        err = _ex;
                    }
                    // Checked after the try/catch so the label loop stops once RowCount is
                    // reached, even when a provider threw part-way through.
                    if (rowCountDefined && items.Count > 0 && items.Count == rowCount)
                        break;
                }
            }
            finally
            {
                System.Threading.Thread.FreeNamedDataSlot("IS_ResumeOnError");
            }

            if (items.Count == 0 && err != null)
            {
                LogMessage(
                    "ProviderFindGroups",
                    LogMessages.eIdentityServiceError,
                    new string[] { String.Format("An error occurred during Group provider search, and no results were returned {0}", err.Message) }
                );
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Keys are copied to a list first because assigning values while enumerating the
        /// dictionary's Keys would invalidate the enumeration. Example: {A:"_scnull_", B:5} becomes
        /// {A:null, B:"5"}.
        /// </summary>
        private void EnsureProperties(IDictionary<string, object> properties)
        {
            List<string> keys = new List<string>(properties.Keys);
            foreach (string key in keys)
            {
                if (properties[key] != null)
                    properties[key] = EnsureName(properties[key].ToString());
            }

            keys.Clear();
        }

        /// <summary>
        /// Only an exact match with SCNull becomes null; other strings pass through unchanged.
        /// </summary>
        private string EnsureName(string name)
        {
            if (name == SCNull)
                return null;
            return name;
        }
        #endregion

        #region Events
        public event ServiceEvent serviceEvent;

        /// <summary>
        /// Raises serviceEvent with the event ID and this instance as the sender; no subscribers
        /// means nothing happens.
        /// </summary>
        private void OnEvent(int eventId)
        {
            if (serviceEvent != null)
                serviceEvent(eventId, this);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Only the disposing path does work: it disposes the shared ResolverManager, clears
        /// Default if it still points here, disconnects from remoting once and nulls the static
        /// field.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ResolverManager != null)
                    ResolverManager.Dispose();

                if (Default == this)
                    Default = null;

                if (!_disconnected)
                {
                    RemotingServices.Disconnect(this);
                    _disconnected = true;
                }

                ResolverManager = null;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it releases nothing; cleanup happens only through Dispose
        /// or Unload.
        /// </summary>
        ~IdentityService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IHostableService Members
        public void SetSessionManager(ISessionManager sessionManager)
        {
        }

        /// <summary>
        /// Order matters: the cache configuration is loaded before its thread count and batch size
        /// build the ResolverManager, and the ResolverManager and ServerID must both exist before
        /// FreeServerLocks runs.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _manager = serviceMarshalling.GetSecurityManagerContext();
            _serverMarshalling = serverMarshaling;
            _serviceMarshalling = serviceMarshalling;
            // Logger is static, so the most recent Init sets the logger for every instance.
            Logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));

            _cacheConfig = new CacheConfiguration();
            _cacheConfig.Load();

            int threadCount = _cacheConfig.GetCacheThreadCount();
            ResolverManager = new ResolverManager(this, threadCount, _cacheConfig.BatchSize);

            ServerID = _serviceMarshalling.GetLoadBalancedServerManagerContext().CurrentServerId;

            // Clears locks this server still holds, before any resolution can start.
            FreeServerLocks(ServerID);

            ServerLockTimeout = _cacheConfig.GetServerLockTimeout();

            LogMessage("Init", LogMessages.iIdentityInitialized, null);
        }

        /// <summary>
        /// Called by the host when unloading; disposes the shared resolver and detaches from
        /// remoting.
        /// </summary>
        public void Unload()
        {
            Dispose();
        }

        #endregion
    }
}
