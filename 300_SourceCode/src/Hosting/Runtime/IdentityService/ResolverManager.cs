/*
 * Keeps a SQL-backed cache of user, group and role identities up to date by querying role and
 * group providers. It resolves each identity in three separate sections: its own record, its
 * containers and its members. A request reaches ResolveIdentityRequest either from the base worker
 * queue through OnExecuteItem or directly. It takes a lock for that identity and section, checks
 * the cache status again, and then sends the work to a resolver chosen by identity type. The
 * resolvers query providers, fall back to cached data when a provider throws, and synchronously
 * resolve each identity they discover. The results are written through SqlCacheManager. A thread
 * started in the constructor regularly pulls batches of expired identities, queues them through
 * base.Execute, and waits for the whole batch before marking it complete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Configuration;
using System.Data.Common;

using SourceCode.Logging;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Collections.Concurrent;
using SourceCode.Threading;
using SourceCode.Hosting.Runtime.IdentityService.Threading;

namespace SourceCode.Hosting.Runtime.IdentityService
{
	/// <summary>
	/// Worker queue of IdentityResolveRequest items; cacheThreadCount goes to the base queue, and
	/// the base queue calls OnExecuteItem for each queued item.
	/// </summary>
	class ResolverManager : AsyncSyncWorkerQueue<IdentityResolveRequest>
	{
		/// <summary>
		/// Set once in the constructor and cleared by Dispose; both the background loop and the
		/// batch method poll it so they can stop part way through.
		/// </summary>
		bool _runCacheExpiredItems = false;
		Thread _cacheThread = null;
		/// <summary>
		/// Paces the background loop. TriggerResolvedExpiredIdentities and Dispose set it to end
		/// the current wait early; being auto-reset, one Set releases one wait.
		/// </summary>
		AutoResetEvent _cacheEvent = new AutoResetEvent(false);
		/// <summary>
		/// Created with the same enabled flag as the manager and set to null by Dispose, which is
		/// why ReleaseLockForIdentity and WaitForIdentityLock test it for null.
		/// </summary>
		internal SqlCacheManager _sqlCacheManager = null;
		IdentityService _identityService = null;
		/// <summary>
		/// Both delegates are bound in the constructor to the group-provider resolvers below.
		/// </summary>
		Func<ICachedIdentity, OperationSyncOption, IdentitySection, IGroupProvider, IEnumerable<ICachedIdentity>> _delAsyncGetGroupProviderGroup;
		Func<ICachedIdentity, IdentitySection, IGroupProvider, IEnumerable<ICachedIdentity>> _delAsyncGetGroupProviderUser;
		/// <summary>
		/// Issues lock sessions keyed on identity, section and search options, so each section of
		/// an identity is locked on its own.
		/// </summary>
		IdentityLockManager _lockManager = null;
		/// <summary>
		/// When false, resolving returns early or throws, the expiry thread is never started, and
		/// only CacheRoleMembers does any work.
		/// </summary>
		internal bool _resolvingEnabled = false;
		/// <summary>
		/// Maximum number of expired identities fetched per pass of the background loop; the
		/// constructor rejects values below 1.
		/// </summary>
		internal int _batchSize = 150;
		/// <summary>
		/// One set per thread, created lazily because a thread-static field starts as null on every
		/// thread. It holds the attached roles being expanded on the current thread, so a role
		/// reached again through its own chain is skipped instead of recursing without end.
		/// </summary>
		[ThreadStatic]
		static HashSet<ICachedIdentity> _rolesInResolve;

		public ResolverManager(IdentityService identityService, int cacheThreadCount, int batchSize, bool resolvingEnabled = true)
			: base(cacheThreadCount)
		{
			// A batch size of 0 would fetch nothing, so each expiry pass would do no work.
			if (batchSize < 1)
				throw new ArgumentOutOfRangeException("batchSize");

			_batchSize = batchSize;
			_resolvingEnabled = resolvingEnabled;
			_sqlCacheManager = new SqlCacheManager( resolvingEnabled );
			_identityService = identityService;
			_delAsyncGetGroupProviderGroup = AsyncResolveGroupGroupProvider;
			_delAsyncGetGroupProviderUser = AsyncResolveUserGroupProvider;

			// The same setting also sets the loop interval in ResolveExpiredItems. The expiry
			// process is also turned off when resolving is disabled, because every request it
			// queued would return at once.
			TimeSpan cacheExpiredItems = _identityService.GetDefaultTimespan("ResolvedExpiredIdentities");
			// If the cache period is '00:00:00' then we don't run the expired items process
			_runCacheExpiredItems = cacheExpiredItems.TotalMilliseconds != 0 && resolvingEnabled;
			// Start our process to resolve expired identities.
			if (_runCacheExpiredItems && _cacheThread == null)
			{
				// The thread runs until Dispose clears _runCacheExpiredItems. Its first wait of up
				// to 60 seconds comes before any batch, and _lockManager is only created after
				// Start below.
				_cacheThread = new Thread(ResolveExpiredItems);
				_cacheThread.Start();
			}
			_lockManager = new IdentityLockManager();
		}

		/// <summary>
		/// Called by the base queue and also directly by the resolvers, which use it to recurse
		/// inline on the current thread. The cache-status test here filters requests before any
		/// lock is taken. A Section value that combines flags matches no case and does nothing,
		/// which is why ResolveExpiredItems splits combined sections into single requests.
		/// </summary>
		protected override void OnExecuteItem(IdentityResolveRequest workItem)
		{
			try
			{
				switch (workItem.Section)
				{
					case IdentitySection.User:
						if (workItem.Identity.CacheStatus != IdentityCacheStatus.Cached || workItem.ManualRefresh)
							ResolveIdentityRequest(workItem);
						break;
					case IdentitySection.Containers:
						if (workItem.Identity.ContainersCacheStatus != IdentityCacheStatus.Cached || workItem.ManualRefresh)
							ResolveIdentityRequest(workItem);
						break;
					case IdentitySection.Members:
						if (workItem.Identity.MembersCacheStatus != IdentityCacheStatus.Cached || workItem.ManualRefresh)
							ResolveIdentityRequest(workItem);
						break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown, so one failing identity does not end a
				// resolver loop that is recursing through OnExecuteItem.
				_identityService.LogErrorMessage("OnExecuteItem:" + Enum.GetName(typeof(IdentitySection), workItem.Section), ex);
			}
		}

		/// <summary>
		/// Caches the requested region of the identity using community defined provider services.
		/// </summary>
		/// <param name="identity"></param>
		bool ProviderCacheIdentity(ICachedIdentity identity)
		{
			// Returns true when the identity's record was found and stored. Roles are never sent
			// to a provider: a cached role is read, written back, and its Enabled flag is
			// returned. Groups use the group provider named in the identity's name first and fall
			// back to the label's role provider. Users use only the role provider. Unlike
			// ResolveIdentityRequest, this method throws when resolving is disabled.
			if (!_resolvingEnabled)
				throw new NotSupportedException("Resolving is currently disabled.");

			// One stopwatch covers whichever provider call runs; its elapsed time only feeds the
			// log messages.
			IRoleProvider rp = null;
			Stopwatch sw = new Stopwatch();

			switch (identity.Type)
			{
				case IdentityType.Role:

					// GetIdentity fills the local reference from the cache; a role not in the
					// cache reaches the final return false.
					if (_sqlCacheManager.GetIdentity(ref identity))
					{
						_sqlCacheManager.UpdateIdentity(ref identity);
						return identity.Enabled;
					}
					break;

				case IdentityType.Group:
					// A null context means no group provider serves this label and provider name,
					// so the role provider branch below is used instead.
					IGroupProvider gp = _identityService.GetGroupProviderContext(identity.FullyQualifiedName.Label, identity.FullyQualifiedName.ProviderName);

					IGroup group = null;
					bool exceptionOccurred = false;

					if (gp != null)
					{
						try
						{
							sw.Start();
							group = gp.GetGroup(identity.FullyQualifiedName.FQN);
							sw.Stop();
							if (group != null)
								_identityService.LogMessage("ProviderCacheIdentity:GroupProvider.GetGroup", LogMessages.dProviderQueryCompleted, identity.FullyQualifiedName.FQN, group != null ? "1" : "0", sw.Elapsed.ToString());
							else
								_identityService.LogMessage("ProviderCacheIdentity:GroupProvider.GetGroup", LogMessages.eIdentityServiceError, string.Format(Resources.DebugProviderItemNotFound, identity.FullyQualifiedName.FQN, "GetGroup"));
						}
						catch (Exception ex)
						{
							exceptionOccurred = true;
							_identityService.LogMessage("ProviderCacheIdentity:GroupProvider.GetGroup", LogMessages.eResolvingException, identity.FullyQualifiedName.FQN, ex.Message);
						}
					}
					else
					{
						// With neither a group provider nor a role provider, the group cannot be
						// resolved and false is returned without touching the cache.
						rp = _identityService.GetRoleProviderContext(identity.FullyQualifiedName.Label);
						if (rp == null)
							return false;
						try
						{
							sw.Start();
							group = rp.GetGroup(identity.FullyQualifiedName.FQN, null);
							sw.Stop();
							if (group != null)
								_identityService.LogMessage("ProviderCacheIdentity:RoleProvider.GetGroup", LogMessages.dProviderQueryCompleted, identity.FullyQualifiedName.FQN, group != null ? "1" : "0", sw.Elapsed.ToString());
							else
								_identityService.LogMessage("ProviderCacheIdentity:RoleProvider.GetGroup", LogMessages.eIdentityServiceError, string.Format(Resources.DebugProviderItemNotFound, identity.FullyQualifiedName.FQN, "GetGroup"));
						}
						catch (Exception ex)
						{
							exceptionOccurred = true;
							_identityService.LogMessage("ProviderCacheIdentity:RoleProvider.GetGroup", LogMessages.eResolvingException, identity.FullyQualifiedName.FQN, ex.Message);
						}
					}

					// A provider that throws does not disable anything. The cached copy is
					// reloaded and the result of that read is returned, so a cached group survives
					// provider outages.
					if (exceptionOccurred)
					{
						// Load from cache
						return _sqlCacheManager.GetIdentity(ref identity);
					}
					else if (group != null)
					{
						// The label's configured group property set is applied with
						// IntersectProperties before the provider's values are copied in, so the
						// provider's values are written last. Enabled is then set true and the
						// write result is returned.
						identity.IntersectProperties(_identityService.QueryGroupProperties(identity.FullyQualifiedName.Label));
						// Update Properties 
						identity.CopyProperties(group.Properties);
						identity.Enabled = true;

						return _sqlCacheManager.UpdateIdentity(ref identity);
					}
					else
					{
						// The provider answered but did not find the group. An existing cache
						// entry is kept but marked disabled rather than deleted, and the method
						// still returns false.
						if (_sqlCacheManager.GetIdentity(ref identity))
						{
							identity.Enabled = false;

							_sqlCacheManager.UpdateIdentity(ref identity);
						}
					}
					break;

				case IdentityType.User:

					// Users are resolved only through the label's role provider; group providers
					// are not asked for user records.
					rp = _identityService.GetRoleProviderContext(identity.FullyQualifiedName.Label);
					if (rp == null)
						return false;

					IUser user = null;
					exceptionOccurred = false;
					try
					{
						sw.Start();
						user = rp.GetUser(identity.FullyQualifiedName.FQN, null);
						sw.Stop();
						if (user != null)
							_identityService.LogMessage("ProviderCacheIdentity:RoleProvider.GetUser", LogMessages.dProviderQueryCompleted, identity.FullyQualifiedName.FQN, user != null ? "1" : "0", sw.Elapsed.ToString());
						else
							_identityService.LogMessage("ProviderCacheIdentity:RoleProvider.GetUser", LogMessages.eIdentityServiceError, string.Format(Resources.DebugProviderItemNotFound, identity.FullyQualifiedName.FQN, "GetUser"));
					}
					catch (Exception ex)
					{
						exceptionOccurred = true;
						_identityService.LogMessage("ProviderCacheIdentity:RoleProvider.GetUser", LogMessages.eResolvingException, identity.FullyQualifiedName.FQN, ex.Message);
					}
					// Same three outcomes as for groups: a provider error reloads from the cache,
					// a found user is merged and enabled, and a user that is not found has its
					// cached entry disabled.
					if (exceptionOccurred)
					{
						// Load from cache
						return _sqlCacheManager.GetIdentity(ref identity);
					}
					else if (user != null)
					{
						identity.IntersectProperties(_identityService.QueryUserProperties(identity.FullyQualifiedName.Label));
						// Update Properties 
						identity.CopyProperties(user.Properties);
						identity.Enabled = true;

						return _sqlCacheManager.UpdateIdentity(ref identity);
					}
					else
					{
						if (_sqlCacheManager.GetIdentity(ref identity))
						{
							identity.Enabled = false;

							_sqlCacheManager.UpdateIdentity(ref identity);
						}
					}
					break;
			}

			// Reached for an uncached role, a group or user the provider did not find, or any
			// other identity type.
			return false;
		}

		/// <summary>
		/// Resolves the given identity request
		/// </summary>
		/// <param name="request"></param>
		public void ResolveIdentityRequest(IdentityResolveRequest request)
		{
			// Same as the two-argument overload with IdentitySearchOptions.None, which is also the
			// option that OnExecuteItem requests use.
			ResolveIdentityRequest(request, IdentitySearchOptions.None);
		}

		/// <summary>
		/// Resolves the given identity request
		/// </summary>
		/// <param name="request"></param>
		/// <param name="searchOptions">When a provisioning login occurs we need to know that we are provisioning the current identity.</param>
		public void ResolveIdentityRequest(IdentityResolveRequest request, IdentitySearchOptions searchOptions)
		{
			// Unlike ProviderCacheIdentity this does not throw when resolving is disabled; the
			// request is silently ignored.
			if (!_resolvingEnabled)
				return;
			try
			{
				//Lock on the identity we are about to resolve
				using (LockSession<IdentityLockItemKey, ICachedIdentity> session = _lockManager.AcquireLock(new IdentityLockItemKey(request.Identity, request.Section, searchOptions), request.Identity))
				{
					// AcquireLock can return a session that does not hold the lock yet, so Lock is
					// called before the cache status is tested again.
					if (!session.IsLocked)
						session.Lock();
					// Check if the item is in a resolved state and that the item was not manually set to refresh.
					switch (request.Section)
					{
						// OnExecuteItem already tested this status, but only before locking.
						// Testing again under the lock lets a request that waited behind another
						// thread return once that thread has cached the same section.
						case IdentitySection.User:
							if (request.Identity.CacheStatus == IdentityCacheStatus.Cached && !request.ManualRefresh)
								return;
							break;
						case IdentitySection.Containers:
							if (request.Identity.ContainersCacheStatus == IdentityCacheStatus.Cached && !request.ManualRefresh)
								return;
							break;
						case IdentitySection.Members:
							if (request.Identity.MembersCacheStatus == IdentityCacheStatus.Cached && !request.ManualRefresh)
								return;
							break;
					}

					// It stays null for an identity type with no case. A user's User or Members
					// section gets an empty set, because ProviderCacheUserSection only fills
					// Containers.
					IEnumerable<ICachedIdentity> resolvedItems = null;
					switch (request.Identity.Type)
					{
						case IdentityType.User:
							// The section resolvers work on session.LockedItem, while the resolved
							// flags and expiry below are written to request.Identity.
							resolvedItems = ProviderCacheUserSection(session.LockedItem, request.CurrentSyncOption, request.Section);
							break;
						case IdentityType.Group:
							resolvedItems = ProviderCacheGroupSection(session.LockedItem, request.CurrentSyncOption, request.Section);
							break;
						case IdentityType.Role:
							resolvedItems = ProviderCacheRoleSection(session.LockedItem, request.CurrentSyncOption, request.Section);
							break;
					}

					// The flag and expiry are set before BulkUpdateIdentityContainer, which is
					// given the request. Example: at 10:00 with a one-hour default for this type,
					// Dynamic flag and section, ContainersExpireOn becomes 11:00.
					if (request.Section == IdentitySection.Containers)
					{
						request.Identity.ContainersResolved = true;
						// Our cache request for identity containers is not fully resolved till all groups have been resolved against the providers.
						request.Identity.ContainersExpireOn = DateTime.Now.Add(_identityService.GetDefaultTimespan(request.Identity.Type, request.Identity.Dynamic, request.Section));

						_sqlCacheManager.BulkUpdateIdentityContainer(resolvedItems, request, DateTime.Now, true, true);
					}
					else if (request.Section == IdentitySection.Members)
					{
						// Same pattern as Containers, using the members expiry and
						// BulkUpdateIdentityMembers, with the timespan looked up for the Members
						// section.
						request.Identity.MembersResolved = true;
						// Our cache request for identity members is not fully resolved till all members have been resolved against the providers.
						request.Identity.MembersExpireOn = DateTime.Now.Add(_identityService.GetDefaultTimespan(request.Identity.Type, request.Identity.Dynamic, request.Section));
						_sqlCacheManager.BulkUpdateIdentityMembers(resolvedItems, request, DateTime.Now, true, true, true);
					}
					else
					{
						// The User section only refreshes the identity's own record; no related
						// identities are collected.
						ProviderCacheIdentity(session.LockedItem);
					}
				}

				//Equesed members or containers the need to have the underlying identity available for use.
				if (request.Section == IdentitySection.Containers
					|| request.Section == IdentitySection.Members)
				{
					// This second lock is taken only after the first using block has released the
					// section lock, so the two locks are never held together. The return below
					// exits the whole method when the record is already cached.
					using (LockSession<IdentityLockItemKey, ICachedIdentity> session = _lockManager.AcquireLock(new IdentityLockItemKey(request.Identity, IdentitySection.User, searchOptions), request.Identity))
					{
						if (!session.IsLocked)
							session.Lock();

						if (request.Identity.CacheStatus == IdentityCacheStatus.Cached)
							return;
						
						ProviderCacheIdentity(session.LockedItem);
					}
				}

			}
			catch (Exception ex)
			{
				_identityService.LogErrorMessage("ResolverManager.ResolveIdentityRequest", ex);
				_identityService.LogMessage("ResolverManager.ResolveIdentityRequest", LogMessages.eResolvingException, request.Identity.ID.ToString(), request.Identity.FullyQualifiedName.FQN);
			}
		}

		/// <summary>
		/// Only the Containers section gathers anything; for any other section the returned set is
		/// empty. Containers come from three sources in order: the label's role provider, each
		/// group provider configured for the label, and cached roles that already list the user.
		/// Each identity new to the set is resolved synchronously before the set is returned. The
		/// comparer removes duplicates across sources, so a group reported by two providers is
		/// resolved once.
		/// </summary>
		private IEnumerable<ICachedIdentity> ProviderCacheUserSection(ICachedIdentity identity, OperationSyncOption priority, IdentitySection section)
		{
			HashSet<ICachedIdentity> resolvedItems = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			if (section == IdentitySection.Containers)
			{
				HashSet<IdentityReference> queue = new HashSet<IdentityReference>();

				/*
				 * Resolve User Containers Roles and Groups
				 */

				#region Role & Group Containers

				try
				{
					// HashSet.Add returns false for an item another source already supplied, which
					// skips the second recursive resolve.
					foreach (ICachedIdentity item in AsyncResolveUserContainersRoleProvider(identity))
					{
						if (resolvedItems.Add(item))
						{
							queue.Add(item as IdentityReference);
							// The container is resolved for the same Containers section, which
							// walks up the container hierarchy. Each recursive call takes its own
							// lock for that identity.
							OnExecuteItem(new IdentityResolveRequest(item, section) { CurrentSyncOption = OperationSyncOption.Synchronous });
						}
					}
				}
				catch (Exception ex)
				{
					_identityService.LogErrorMessage("ResolverManager.ProviderCacheUserSection:GetRoleProvider", ex);
				}

				// Each provider has its own try block, so a provider that throws does not stop the
				// providers after it.
				string[] groupProviders = _identityService.GetLabelGroupProviders(identity.FullyQualifiedName.Label);
				foreach (string provider in groupProviders)
				{
					try
					{
						IGroupProvider gp = _identityService.GetGroupProviderContext(identity.FullyQualifiedName.Label, provider);
						List<ICachedIdentity> asyncResults = AsyncResolveUserGroupProvider(identity, section, gp).ToList();
						for (int i = 0; i < asyncResults.Count; i++)
						{
							ICachedIdentity pair = asyncResults[i];
							if (!resolvedItems.Contains(pair))
							{
								resolvedItems.Add(pair);
								OnExecuteItem(new IdentityResolveRequest(pair, section) { CurrentSyncOption = OperationSyncOption.Synchronous });
							}
						}
					}
					catch (Exception ex)
					{
						_identityService.LogErrorMessage("ResolverManager.ProviderCacheUserSection:GetGroupProviderUserGroups", ex);
					}
				}

				#endregion

				/*
				 * Resolve Roles for User Queue
				 */
				try
				{
					// This reads only the cache: roles found in the SQL cache that contain the
					// user. Resolving their Members section rebuilds those roles' user lists.
					List<ICachedIdentity> asyncResults = AsyncResolveRolesForUsers(identity).ToList();
					for (int i = 0; i < asyncResults.Count; i++)
					{
						ICachedIdentity pair = asyncResults[i];
						if (!resolvedItems.Contains(pair))
						{
							resolvedItems.Add(pair);
							OnExecuteItem(new IdentityResolveRequest(pair, IdentitySection.Members){ CurrentSyncOption = OperationSyncOption.Synchronous });
						}
					}
				}
				catch (Exception ex)
				{
					_identityService.LogErrorMessage("ResolverManager.ProviderCacheUserSection:GetRoles", ex);
				}
			}
			return resolvedItems;
		}

		/// <summary>
		/// Containers: role-provider containers are collected but not resolved here, while
		/// group-provider containers are resolved recursively on clones. Members: the group's own
		/// group provider is used if there is one; otherwise the label's role provider is asked for
		/// users by the group's full name. The User section returns an empty set.
		/// </summary>
		private IEnumerable<ICachedIdentity> ProviderCacheGroupSection(ICachedIdentity identity, OperationSyncOption priority, IdentitySection section)
		{
			HashSet<ICachedIdentity> resolvedItems = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

			if (section == IdentitySection.Containers || section == IdentitySection.Members)
			{
				if (section == IdentitySection.Containers)
				{
					HashSet<IdentityReference> queue = new HashSet<IdentityReference>();

					/*
					 * Resolve Group Containers Roles and Groups
					 */

					#region Role & Group Containers

					try
					{
						foreach (ICachedIdentity item in AsyncResolveGroupContainersRoleProvider(identity))
						{
							if (resolvedItems.Add(item))
							{
								queue.Add((IdentityReference)item);
							}
						}
					}
					catch (Exception ex)
					{
						_identityService.LogErrorMessage("ResolverManager.ProviderCacheGroupSection:GetRoleProvider", ex);
					}

					string[] groupProviders = _identityService.GetLabelGroupProviders(identity.FullyQualifiedName.Label);
					foreach (string provider in groupProviders)
					{
						try
						{
							IGroupProvider gp = _identityService.GetGroupProviderContext(identity.FullyQualifiedName.Label, provider);
							List<ICachedIdentity> asyncResults = AsyncResolveGroupGroupProvider(identity, priority, section, gp).ToList();
							for (int i = 0; i < asyncResults.Count; i++)
							{
								ICachedIdentity pair = asyncResults[i];
								if (!resolvedItems.Contains(pair))
								{
									resolvedItems.Add(pair);
									// A clone is queued, so status changes made while resolving it
									// land on the copy and not on the instance already in
									// resolvedItems.
									OnExecuteItem(new IdentityResolveRequest((ICachedIdentity)((Identity)pair).Clone(), section) { CurrentSyncOption = OperationSyncOption.Synchronous });
								}
							}
						}
						catch (Exception ex)
						{
							_identityService.LogErrorMessage("ResolverManager.ProviderCacheGroupSection:GetGroupProviderGroups", ex);
						}
					}
					#endregion
				}
				else
				{
					// This branch is reached only for Members, so the condition below reduces to
					// pair.Type != User: nested groups are resolved recursively, and user members
					// are returned without being resolved.
					IGroupProvider gp = _identityService.GetGroupProviderContext(identity.FullyQualifiedName.Label, identity.FullyQualifiedName.ProviderName);
					if (gp != null)
					{
						List<ICachedIdentity> asyncResults = AsyncResolveGroupGroupProvider(identity, priority, section, gp).ToList();
						for (int i = 0; i < asyncResults.Count; i++)
						{
							ICachedIdentity pair = asyncResults[i];
							if (!resolvedItems.Contains(pair))
							{
								resolvedItems.Add(pair);
								if (pair.Type != IdentityType.User || section != IdentitySection.Containers && section != IdentitySection.Members)
									OnExecuteItem(new IdentityResolveRequest((ICachedIdentity)((Identity)pair).Clone(), section) { CurrentSyncOption = OperationSyncOption.Synchronous });
							}
						}
					}
					else
					{
						// With no group provider, membership comes from the role provider's
						// FindUsers, which searches by the group's full name with the label's
						// configured user properties.
						IRoleProvider rp = _identityService.GetRoleProviderContext(identity.FullyQualifiedName.Label);
						if (rp != null)
						{
							Stopwatch sw = new Stopwatch();
							sw.Start();
							IUserCollection providerResults = null;
							try
							{
								providerResults = rp.FindUsers(identity.FullyQualifiedName.FullName, _identityService.QueryUserProperties(identity.FullyQualifiedName.Label), identity.ProviderData);
							}
							catch
							{
								// Couldn't query the provider so we default back to looking up the members out of the cache.
								foreach (ICachedIdentity item in GetIdentityMembers(identity, null, IdentitySearchOptions.RetrieveAssociatedGroupsOnly | IdentitySearchOptions.RetrieveAssociatedUsersOnly))
								{
									resolvedItems.Add(item);
								}
							}
							sw.Stop();
							_identityService.LogMessage("ProviderCacheGroupSection", LogMessages.dCacheResolvingMembershipCompleted, identity.FullyQualifiedName.FQN, sw.Elapsed.ToString());
							if (providerResults != null)
							{
								foreach (IUser user in providerResults)
								{
									// A user ID that parses with an empty Label gets the group's
									// label, so the new identity is qualified under the same
									// label.
									FQName fqn = new FQName(user.UserID);
									if (string.IsNullOrEmpty(fqn.Label))
										fqn.Label = identity.FullyQualifiedName.Label;

									// New identity objects are built from provider data here and
									// are not loaded from or written to the cache.
									ICachedIdentity userItem = SqlCacheManager.CreateIdentity(fqn, IdentityType.User);
									userItem.IntersectProperties(user.Properties);
									userItem.CopyProperties(user.Properties);
									if (!resolvedItems.Contains(userItem))
										resolvedItems.Add(userItem);
								}
							}
						}
					}
				}
			}

			return resolvedItems;
		}

		private ICollection<ICachedIdentity> AsyncResolveRolesForUsers(ICachedIdentity identity)
		{
			// Runs no provider calls: only roles that the SQL cache already links to the identity
			// are returned.
			ICollection<ICachedIdentity> results = _sqlCacheManager.GetIdentityContainers(identity, null, IdentitySearchOptions.RetrieveAssociatedRolesOnly);
			return results;
		}

		private HashSet<ICachedIdentity> AsyncResolveUserContainersRoleProvider(ICachedIdentity identity)
		{
			// Uses the label's role provider. A membership provider reports containers of any type
			// directly; any other provider is searched with FindGroups by the identity's full
			// name. A null provider gives an empty set, and any other exception is logged and
			// whatever was collected so far is returned.
			HashSet<ICachedIdentity> results = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			try
			{
				Stopwatch sw = new Stopwatch();
				IRoleProvider rp = _identityService.GetRoleProviderContext(identity.FullyQualifiedName.Label);
				if (rp != null)
				{
					IGroupCollection providerResults = null;
					sw.Start();
					try
					{
						if (rp is IMembershipProvider)
						{
							// GetContainers takes an array of references; the containers of every
							// returned collection are merged, keeping the type each item reports.
							foreach (ICollection<IdentityData> items in ((IMembershipProvider)rp).GetContainers(new IdentityReference[] { identity as IdentityReference }).Values)
							{
								foreach (IdentityData group in items)
								{
									ICachedIdentity groupItem = SqlCacheManager.CreateIdentity(group.FullyQualifiedName, group.Type);
									groupItem.IntersectProperties(group.Properties);
									groupItem.CopyProperties(group.Properties);
									results.Add(groupItem);
								}
							}
						}
						else
							providerResults = rp.FindGroups(identity.FullyQualifiedName.FullName, _identityService.QueryGroupProperties(identity.FullyQualifiedName.Label), identity.ProviderData);
					}
					catch
					{
						_identityService.LogMessage("ResolverManager.AsyncResolveUserContainersRoleProvider", LogMessages.eUserContainerResolvingExpception, identity.FullyQualifiedName.FullName, identity.FullyQualifiedName.Label);
						// Couldn't Find the User so we default back to looking up the containers out of the cache.
						foreach (ICachedIdentity item in GetIdentityContainers(identity, null, IdentitySearchOptions.RetrieveAssociatedGroupsOnly))
						{
							results.Add(item);
						}
					}
					sw.Stop();
					_identityService.LogMessage("ResolverManager.AsyncResolveUserContainersRoleProvider:GetRoleProviderUserGroups", LogMessages.dCacheRoleProviderResolvingContainersCompleted, identity.FullyQualifiedName.FQN, sw.Elapsed.ToString());
					// Only the FindGroups path sets providerResults; on the membership path it
					// stays null and this loop is skipped.
					if (providerResults != null)
					{
						foreach (IGroup item in providerResults)
						{
							FQName fqn = new FQName(item.GroupID);
							if (string.IsNullOrEmpty(fqn.Label))
								fqn.Label = identity.FullyQualifiedName.Label;

							ICachedIdentity groupItem = SqlCacheManager.CreateIdentity(fqn, IdentityType.Group);
							groupItem.IntersectProperties(item.Properties);
							groupItem.CopyProperties(item.Properties);

							if (!results.Contains(groupItem))
								results.Add(groupItem);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_identityService.LogErrorMessage("ResolverManager.AsyncResolveUserContainersRoleProvider", ex);
			}

			return results;
		}

		IEnumerable<ICachedIdentity> AsyncResolveUserGroupProvider(ICachedIdentity identity, IdentitySection section, IGroupProvider groupProvider)
		{
			// Returns group containers of a user from one group provider. Any other section, or a
			// null provider, returns an empty set. A membership provider reports containers of any
			// type; otherwise GetGroups is called with the fully qualified name rather than the
			// full name used by the role-provider path.
			HashSet<ICachedIdentity> results = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			try
			{
				if (section == IdentitySection.Containers && groupProvider != null)
				{
					Stopwatch sw = new Stopwatch();

					sw.Start();
					IGroupCollection providerResults = null;
					if (section == IdentitySection.Containers)
					{
						try
						{
							if (groupProvider is IMembershipProvider)
							{
								foreach (ICollection<IdentityData> items in ((IMembershipProvider)groupProvider).GetContainers(new IdentityReference[] { identity as IdentityReference }).Values)
								{
									foreach (IdentityData item in items)
									{
										ICachedIdentity group = SqlCacheManager.CreateIdentity(item.FullyQualifiedName, item.Type);
										group.IntersectProperties(item.Properties);
										group.CopyProperties(item.Properties);
										results.Add(group);
									}
								}
							}
							else
								providerResults = groupProvider.GetGroups(identity.FullyQualifiedName.FQN);
						}
						catch
						{
							// On failure the cached group containers are returned instead, after
							// the error is logged.
							_identityService.LogMessage("ResolverManager.AsyncResolveUserGroupProvider", LogMessages.eGroupGroupProviderContainersResolvingException, identity.FullyQualifiedName.FullName, identity.FullyQualifiedName.Label);
							// Couldn't Find the User so we default back to looking up the groups out of the cache.
							foreach (ICachedIdentity item in GetIdentityContainers(identity, null, IdentitySearchOptions.RetrieveAssociatedGroupsOnly))
							{
								results.Add(item);
							}
						}
					}
					sw.Stop();

					_identityService.LogMessage(string.Format("ResolverManager.AsyncResolveUserGroupProvider(\"{0}\")", identity.FullyQualifiedName.ProviderName), LogMessages.dCacheGroupProviderResolvingContainersCompleted, identity.FullyQualifiedName.FQN, sw.Elapsed.ToString());
					if (providerResults != null)
					{
						foreach (IGroup item in providerResults)
						{
							// A group ID whose parsed Label is empty gets the user's label.
							FQName fqn = new FQName(item.GroupID);
							if (string.IsNullOrEmpty(fqn.Label))
								fqn.Label = identity.FullyQualifiedName.Label;

							ICachedIdentity groupItem = SqlCacheManager.CreateIdentity(fqn, IdentityType.Group);
							groupItem.IntersectProperties(item.Properties);
							groupItem.CopyProperties(item.Properties);
							results.Add(groupItem);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_identityService.LogErrorMessage("ResolverManager.AsyncResolveUserGroupProvider", ex);
			}

			return results;
		}

		private HashSet<ICachedIdentity> AsyncResolveGroupContainersRoleProvider(ICachedIdentity identity)
		{
			// Only role providers that implement IMembershipProvider add containers here; any
			// other role provider leaves the set empty. On a failed call, the cached group
			// containers are used, and a null provider also gives an empty set.
			HashSet<ICachedIdentity> results = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			try
			{
				Stopwatch sw = new Stopwatch();
				IRoleProvider rp = _identityService.GetRoleProviderContext(identity.FullyQualifiedName.Label);
				if (rp != null)
				{
					IGroupCollection providerResults = null;
					sw.Start();
					try
					{
						if (rp is IMembershipProvider)
						{
							foreach (ICollection<IdentityData> items in ((IMembershipProvider)rp).GetContainers(new IdentityReference[] { identity as IdentityReference }).Values)
							{
								foreach (IdentityData group in items)
								{
									ICachedIdentity groupItem = SqlCacheManager.CreateIdentity(group.FullyQualifiedName, group.Type);
									groupItem.IntersectProperties(group.Properties);
									groupItem.CopyProperties(group.Properties);
									results.Add(groupItem);
								}
							}
						}
					}
					catch
					{
						// Logged with the same message key as the user path, then falls back to
						// the group containers already in the cache.
						_identityService.LogMessage("ResolverManager.AsyncResolveGroupContainersRoleProvider", LogMessages.eUserContainerResolvingExpception, identity.FullyQualifiedName.FullName, identity.FullyQualifiedName.Label);
						// Couldn't Find the Group so we default back to looking up the containers out of the cache.
						foreach (ICachedIdentity item in GetIdentityContainers(identity, null, IdentitySearchOptions.RetrieveAssociatedGroupsOnly))
						{
							results.Add(item);
						}
					}
					sw.Stop();
					_identityService.LogMessage("ResolverManager.AsyncResolveGroupContainersRoleProvider:GetRoleProviderUserGroups", LogMessages.dCacheRoleProviderResolvingContainersCompleted, identity.FullyQualifiedName.FQN, sw.Elapsed.ToString());
					if (providerResults != null)
					{
						foreach (IGroup item in providerResults)
						{
							FQName fqn = new FQName(item.GroupID);
							if (string.IsNullOrEmpty(fqn.Label))
								fqn.Label = identity.FullyQualifiedName.Label;

							ICachedIdentity groupItem = SqlCacheManager.CreateIdentity(fqn, IdentityType.Group);
							groupItem.IntersectProperties(item.Properties);
							groupItem.CopyProperties(item.Properties);
							results.Add(groupItem);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_identityService.LogErrorMessage("ResolverManager.AsyncResolveGroupContainersRoleProvider", ex);
			}

			return results;
		}

		IEnumerable<ICachedIdentity> AsyncResolveGroupGroupProvider(ICachedIdentity identity, OperationSyncOption priority, IdentitySection section, IGroupProvider groupProvider)
		{
			// Collects a group's containers or members from one group provider. A membership
			// provider returns typed items; nested groups among them are resolved recursively for
			// the same section on clones. Other providers return a name-to-type dictionary, and
			// each entry has its own record resolved before it is added. On failure the cached
			// data is used: groups and roles for Containers, groups and users for Members.
			HashSet<ICachedIdentity> results = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			try
			{
				//If we are only looking for user info we can skip the group container lookup
				//This is because we are already in a group container lookup and the group provider query does not 
				//allow picking out individual users from a group container query. Users would also already have to exist in the cache.
				if (section != IdentitySection.User && groupProvider != null)
				{
					Stopwatch sw = new Stopwatch();
					// Starts as an empty dictionary and not null, so on the membership path or
					// after a failure the dictionary loop below simply does nothing.
					IDictionary<string, IdentityType> providerResults = new Dictionary<string, IdentityType>();
					sw.Start();
					if (section == IdentitySection.Containers)
					{
						try
						{
							if (groupProvider is IMembershipProvider)
							{
								foreach (ICollection<IdentityData> items in ((IMembershipProvider)groupProvider).GetContainers(new IdentityReference[] { identity as IdentityReference }).Values)
								{
									foreach (IdentityData item in items)
									{
										ICachedIdentity group = SqlCacheManager.CreateIdentity(item.FullyQualifiedName, item.Type);
										group.IntersectProperties(item.Properties);
										group.CopyProperties(item.Properties);
										results.Add(group);
										// Only groups recurse; users and other types are collected
										// without being resolved here.
										if (group.Type == IdentityType.Group)
											OnExecuteItem(new IdentityResolveRequest((ICachedIdentity)((Identity)group).Clone(), section) { CurrentSyncOption = OperationSyncOption.Synchronous });
									}
								}
							}
							else
								providerResults = groupProvider.GetGroupContainers(identity.FullyQualifiedName.FQN);
						}
						catch
						{
							_identityService.LogMessage("ResolverManager.AsyncResolveGroupGroupProvider", LogMessages.eGroupGroupProviderContainersResolvingException, identity.FullyQualifiedName.FullName, identity.FullyQualifiedName.Label);
							// Couldn't Find the Group so we default back to looking up the containers out of the cache.
							foreach (ICachedIdentity item in GetIdentityContainers(identity, null, IdentitySearchOptions.RetrieveAssociatedGroupsOnly | IdentitySearchOptions.RetrieveAssociatedRolesOnly))
							{
								results.Add(item);
							}
						}
					}
					else if (section == IdentitySection.Members)
					{
						try
						{
							if (groupProvider is IMembershipProvider)
							{
								foreach (ICollection<IdentityData> items in ((IMembershipProvider)groupProvider).GetMembers(new IdentityReference[] { identity as IdentityReference }).Values)
								{
									foreach (IdentityData item in items)
									{
										ICachedIdentity group = SqlCacheManager.CreateIdentity(item.FullyQualifiedName, item.Type);
										group.IntersectProperties(item.Properties);
										group.CopyProperties(item.Properties);
										results.Add(group);
										if (group.Type == IdentityType.Group)
											OnExecuteItem(new IdentityResolveRequest((ICachedIdentity)((Identity)group).Clone(), section) { CurrentSyncOption = OperationSyncOption.Synchronous });
									}
								}
							}
							else
								providerResults = groupProvider.GetGroupMembers(identity.FullyQualifiedName.FQN);
						}
						catch
						{
							_identityService.LogMessage("ResolverManager.AsyncResolveGroupGroupProvider", LogMessages.eGroupGroupProviderMembersResolvingException, identity.FullyQualifiedName.FullName, identity.FullyQualifiedName.Label);
							// Couldn't Find the Group so we default back to looking up the members out of the cache.
							foreach (ICachedIdentity item in GetIdentityMembers(identity, null, IdentitySearchOptions.RetrieveAssociatedGroupsOnly | IdentitySearchOptions.RetrieveAssociatedUsersOnly))
							{
								results.Add(item);
							}
						}
					}
					sw.Stop();
					if (section == IdentitySection.Containers)
						_identityService.LogMessage(string.Format("ResolverManager.AsyncResolveGroupGroupProvider(\"{0}\")", identity.FullyQualifiedName.ProviderName), LogMessages.dCacheGroupProviderResolvingContainersCompleted, identity.FullyQualifiedName.FQN, sw.Elapsed.ToString());
					else if (section == IdentitySection.Members)
						_identityService.LogMessage(string.Format("ResolverManager.AsyncResolveGroupGroupProvider(\"{0}\")", identity.FullyQualifiedName.ProviderName), LogMessages.dCacheResolvingMembershipCompleted, identity.FullyQualifiedName.FQN, sw.Elapsed.ToString());

					if (providerResults != null)
					{
						foreach (KeyValuePair<string, IdentityType> pair in providerResults)
						{
							// A key whose parsed Label is empty gets this group's label.
							FQName fqn = new FQName(pair.Key);
							if (string.IsNullOrEmpty(fqn.Label))
								fqn.Label = identity.FullyQualifiedName.Label;

							ICachedIdentity groupItem = SqlCacheManager.CreateIdentity(fqn, pair.Value);
							// Only the record (User section) of each dictionary entry is resolved,
							// not its own containers or members. OnExecuteItem skips the call when
							// that record is already cached.
							OnExecuteItem(new IdentityResolveRequest(groupItem, IdentitySection.User) { CurrentSyncOption = OperationSyncOption.Synchronous });
							if (!results.Contains(groupItem))
								results.Add(groupItem);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_identityService.LogErrorMessage("ResolverManager.AsyncResolveGroupGroupProvider", ex);
			}

			return results;
		}

		IEnumerable<ICachedIdentity> ProviderCacheRoleSection(ICachedIdentity identity, OperationSyncOption priority, IdentitySection section)
		{
			// Only the Members section does work; Containers and User return an empty set. A role
			// with an empty label is expanded from its own role items. A labelled role asks its
			// role provider for names through ResolveQueue and looks each one up as a user; if
			// that provider call throws, it falls back to the cached recursive user members.
			HashSet<ICachedIdentity> results = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			//If we are asking for containers or just the user we can skip the rest of stuff on role calls.
			if (section == IdentitySection.Members)
			{
				IRole role = identity as IRole;
				// The cached definition is loaded when the identity is not an IRole, is not
				// cached, or has no role items. If that load fails, the result stays empty.
				bool success = true;
				// Get from Cache if we don't have it
				if (role == null 
					|| role.CacheStatus == IdentityCacheStatus.NotCached
					|| role.RoleItems.Count == 0)
					success = _sqlCacheManager.GetRole(identity.FullyQualifiedName, ref role);

				if (success)
				{
					//We keep track of what has already been captured by what containers the role is associated with.
					HashSet<ICachedIdentity> exclusionContainerList = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

					if (string.IsNullOrEmpty(((ICachedIdentity)role).FullyQualifiedName.Label))
					{
						// ResolveRoleItem expands attached roles, members, SIDs and SmartObject
						// queries into identities that have already been resolved.
						List<ICachedIdentity> asyncResults = ResolveRoleItem(role.RoleItems).ToList();
						for (int i = 0; i < asyncResults.Count; i++)
						{
							ICachedIdentity roleItem = asyncResults[i];
							FQName fqn = roleItem.FullyQualifiedName;
							if (string.IsNullOrEmpty(fqn.Label))
								fqn.Label = ((ICachedIdentity)role).FullyQualifiedName.Label;

							ICachedIdentity item = roleItem;
							// An identity not yet cached is resolved first so that its Enabled
							// flag reflects the provider before it is filtered.
							if (item.CacheStatus == IdentityCacheStatus.NotCached)
							{
								OnExecuteItem(new IdentityResolveRequest(item, IdentitySection.User) { CurrentSyncOption = OperationSyncOption.Synchronous });
							}
							// Disabled identities are dropped. Users are added directly; any other
							// type has its members resolved and its enabled and recursive user
							// members read from the cache.
							if (item != null && item.Enabled)
							{
								if (item.Type == IdentityType.User)
								{
									if (!exclusionContainerList.Contains(item) && !results.Contains(item))
										results.Add(item);
								}
								else
								{
									// This request sets no CurrentSyncOption, but OnExecuteItem is
									// called directly, so it still runs inline on this thread.
									OnExecuteItem(new IdentityResolveRequest(item, IdentitySection.Members));
									foreach (ICachedIdentity member in GetIdentityMembers(item, null, IdentitySearchOptions.Recursive | IdentitySearchOptions.RetrieveAssociatedUsersOnly))
									{
										if (!exclusionContainerList.Contains(member) && !results.Contains(member))
											results.Add(member);
									}
								}
							}
						}
					}
					else
					{
						IRoleProvider rp = _identityService.GetRoleProviderContext(((ICachedIdentity)role).FullyQualifiedName.Label);
						if (rp != null)
						{
							try
							{
								// ResolveQueue is given the role's provider data and returns names
								// as objects; each is cast to a string and parsed as a fully
								// qualified name.
								foreach (object roleItem in rp.ResolveQueue(((ICachedIdentity)role).ProviderData))
								{
									FQName fqn = new FQName((string)roleItem);
									if (string.IsNullOrEmpty(fqn.Label))
										fqn.Label = ((ICachedIdentity)role).FullyQualifiedName.Label;

									// Each name is looked up as a user through the identity
									// service; null and disabled results are skipped.
									ICachedIdentity item = _identityService.GetIdentityFromName(fqn, IdentityType.User, (string)null);
									if (item != null && item.Enabled)
									{
										if (!results.Contains(item))
											results.Add(item);
									}
								}
							}
							catch
							{
								// If the provider throws, the cached recursive user members of the
								// role are used as they are.
								foreach (ICachedIdentity member in GetIdentityMembers(role, null, IdentitySearchOptions.Recursive | IdentitySearchOptions.RetrieveAssociatedUsersOnly))
								{
									results.Add(member);
								}
							}
						}
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Expands role items into identities. An attached role recurses through
		/// ProviderCacheRoleSection, and a role already being expanded on this thread is skipped.
		/// An exception in one item is logged and the remaining items are still expanded.
		/// </summary>
		private IEnumerable<ICachedIdentity> ResolveRoleItem(IEnumerable<IRoleItem> items)
		{
			// The set removes duplicates across all items, so an identity reached through two
			// items is added, and for most types resolved, only once.
			HashSet<ICachedIdentity> identities = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			try
			{
				List<IRoleItem> asyncResults = items.ToList();
				for (int i = 0; i < asyncResults.Count; i++)
				{
					IRoleItem roleItem = asyncResults[i];
					// The identity is built from the item's name and type only, without a cache
					// read.
					ICachedIdentity item = SqlCacheManager.CreateIdentity(roleItem.FullyQualifiedName, roleItem.Type);
					try
					{
					switch (roleItem.Type)
					{
						case RoleItemType.AttachedRole:
							// Created on the first attached role seen by this thread; later calls
							// on the same thread reuse the set.
							if (_rolesInResolve == null)
								_rolesInResolve = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
							// Example: role A attaches B, and B attaches A. Expanding A adds B and
							// expands it; B's item adds A and expands it; A's item then fails to
							// add B again and is skipped, so the recursion stops.
							if (!_rolesInResolve.Add(item))
								break;
							try
							{
								foreach (ICachedIdentity identity in ProviderCacheRoleSection(item, OperationSyncOption.Synchronous, IdentitySection.Members))
								{
									if (!identities.Contains(identity))
										identities.Add(identity);
								}
							}
							finally
							{
								// Removed in finally, so the set only holds the current chain. Two
								// separate items that both attach role C each expand C, and an
								// exception does not leave C marked.
								_rolesInResolve.Remove(item);
							}
							break;
						case RoleItemType.Member:
							// Member items resolve the identity's members inline, then read its
							// recursive user members from the cache, including disabled users.
							OnExecuteItem(new IdentityResolveRequest(item, IdentitySection.Members));
							foreach (ICachedIdentity identity in GetIdentityMembers(item, null, IdentitySearchOptions.Recursive | IdentitySearchOptions.RetrieveAssociatedUsersOnly | IdentitySearchOptions.IncludeDisabled))
							{
								if (!identities.Contains(identity))
									identities.Add(identity);
							}
							break;
						case RoleItemType.Sid:
						// A single identity has its record resolved synchronously the first time
						// it is seen in this call.
						case RoleItemType.SimpleIdentity:
							if (!identities.Contains(item))
							{
								OnExecuteItem(new IdentityResolveRequest(item, IdentitySection.User) { CurrentSyncOption = OperationSyncOption.Synchronous });
								identities.Add(item);
							}
							break;
						case RoleItemType.SmartObject:
							// The SmartObject definition is read from the item's data. Each user
							// the query returns is resolved and added once.
							foreach (ICachedIdentity identity in ExecuteSmartObject(SmartObjectRoleItem.FromReader(roleItem.Data)))
							{
								if (!identities.Contains(identity))
								{
									OnExecuteItem(new IdentityResolveRequest(identity, IdentitySection.User) { CurrentSyncOption = OperationSyncOption.Synchronous });
									identities.Add(identity);
								}
							}
							break;
					}
					}
					catch (Exception ex)
					{
						// An exception in one item, including one thrown by ExecuteSmartObject, is
						// logged here and the loop moves on to the next item.
						_identityService.LogErrorMessage("RoleManager.ResolveRoleItem", ex);
					}

				}
			}
			catch (Exception ex)
			{
				// Covers failures outside the per-item handler, such as enumerating the input
				// items.
				_identityService.LogErrorMessage("RoleManager.ResolveRoleItem", ex);
			}
			return identities;
		}

		private IEnumerable<ICachedIdentity> ExecuteSmartObject(SmartObjectRoleItem so)
		{
			// Nested SmartObject inputs are executed first, and the FQN of the first non-null
			// identity they return becomes the parameter value. If a nested query returns nothing,
			// that key gets no parameter. Other input types pass their item as the value.
			List<ISDbParameter> parameters = new List<ISDbParameter>();
			foreach (KeyValuePair<string, InputValue> param in so.Inputs)
			{
				switch (param.Value.Type)
				{
					case RoleItemType.SmartObject:
						foreach (ICachedIdentity identity in ExecuteSmartObject((SmartObjectRoleItem)param.Value.Item))
						{
							if (identity != null)
							{
								parameters.Add(new ISDbParameter("@" + param.Key, identity.FullyQualifiedName.FQN));
								break;
							}
						}
						break;
					case RoleItemType.Member:
					case RoleItemType.AttachedRole:
					case RoleItemType.Sid:
					case RoleItemType.SimpleIdentity:
						parameters.Add(new ISDbParameter("@" + param.Key, param.Value.Item));
						break;
				}
			}

			// Example: property UserName, object Emp, method List and one input Dept give the
			// lines SELECT, UserName, FROM, [Emp].[List] and HAVING [Dept] = @Dept. A second input
			// would add an AND clause.
			StringBuilder sbSQL = new StringBuilder();
			//Build the query for the smart object
			sbSQL.AppendLine("SELECT ");
			sbSQL.AppendLine(so.PropertyName);
			sbSQL.AppendLine(" FROM ");
			if (!string.IsNullOrEmpty(so.MethodName))
				sbSQL.AppendLine("[" + so.SmartObjectName + "]." + "[" + so.MethodName + "]");
			else
				sbSQL.AppendLine("[" + so.SmartObjectName + "]");

			if (parameters.Count > 0)
			{
				bool isFirst = true;
				// The first input opens the HAVING clause and every later input adds an AND
				// clause, each compared with the parameter named after its key.
				foreach (KeyValuePair<string, InputValue> param in so.Inputs)
				{
					sbSQL.AppendLine(isFirst ? " HAVING [" + param.Key + "] = @" + param.Key : " AND [" + param.Key + "] = @" + param.Key);
					isFirst = false;
				}
			}

			//Execute the SmartObject and return the ICachedIdentities
			HashSet<ICachedIdentity> identities = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
			SmartObjectClientServer soCli = new SmartObjectClientServer();
			try
			{
				soCli.CreateConnection();
				// Connects with the HostServer connection string from the application
				// configuration.
				soCli.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
				using (SmartObjectReader reader = soCli.ExecuteSQLQueryReader(sbSQL.ToString(), parameters.ToArray(), true))
				{
					if (reader.HasRows)
					{
						while (reader.Read())
						{
							// Only the first column is read. Null values are skipped, each value
							// is parsed into a user identity through the manager's name parser,
							// and the set collapses duplicates.
							if (!reader.IsDBNull(0))
								identities.Add(SqlCacheManager.CreateIdentity(_identityService._manager.GetFullyQualifiedName(reader[0].ToString()), IdentityType.User));
						}
					}
				}
			}
			finally
			{
				// The connection is closed even when the query throws; the exception still reaches
				// the caller.
				soCli.Connection.Close();
			}

			return identities;
		}

		/// <summary>
		/// Wakes the expired identities process so it runs straight away.
		/// </summary>
		internal void TriggerResolvedExpiredIdentities()
		{
			// Dispose sets the event to null, so a trigger that arrives after disposal does
			// nothing.
			if (_cacheEvent != null)
				_cacheEvent.Set();
		}

		private void ResolveExpiredItems()
		{
			// The interval is read once when the thread starts; changing the setting later does
			// not affect a running loop.
			TimeSpan interval = _identityService.GetDefaultTimespan("ResolvedExpiredIdentities");
			// The result of WaitOne is ignored: a trigger and a 60-second timeout both lead to the
			// first pass.
			_cacheEvent.WaitOne(new TimeSpan(0, 0, 60));
			while (_runCacheExpiredItems)
			{
				try
				{
					// The delegate is bound to the base class Execute. Any exception from a batch
					// is logged, and the loop then waits and tries again.
					ResolveExpiredItems(base.Execute);
				}
				catch (Exception ex)
				{
					_identityService.LogErrorMessage("ResolveExpiredItems", ex);
				}
				finally
				{
					// The wait is in finally, so a failing batch still waits a full interval.
					// Dispose sets the event to wake it, and the while test then ends the loop.
					_cacheEvent.WaitOne(interval, false);
				}
			}
		}

		/// <summary>
		/// Queues a batch of expired identities for resolving and waits for them to complete.
		/// </summary>
		/// <param name="execute">Queues a single resolve request.</param>
		/// <returns>False when the process was stopped while running.</returns>
		internal bool ResolveExpiredItems(Func<IdentityResolveRequest, OperationSyncOption, bool> execute)
		{
			// Each tuple pairs an identity with a flags value saying which of its sections
			// expired. Example: a group with User, Members and Containers gives three requests; a
			// user with Members and Containers gives only Containers; a role with User and
			// Containers gives only User.
			ICollection<Tuple<ICachedIdentity, IdentitySection>> expiredItems = _sqlCacheManager.GetExpiredIdentities(_batchSize);
			List<IdentityResolveRequest> requests = new List<IdentityResolveRequest>();
			foreach (Tuple<ICachedIdentity, IdentitySection> expiredItem in expiredItems)
			{
				ICachedIdentity identity = expiredItem.Item1;
				IdentitySection sections = expiredItem.Item2;
				IdentityResolveRequest request = null;
				if ((sections & IdentitySection.User) == IdentitySection.User)
				{
					// The bool that execute returns is ignored; every request is recorded so that
					// the loop below waits on it.
					execute(request = new IdentityResolveRequest(identity, IdentitySection.User, OperationSyncOption.Asynchronous), OperationSyncOption.Asynchronous);
					requests.Add(request);
				}
				if (identity.Type != IdentityType.User && (sections & IdentitySection.Members) == IdentitySection.Members)
				{
					execute(request = new IdentityResolveRequest(identity, IdentitySection.Members, OperationSyncOption.Asynchronous), OperationSyncOption.Asynchronous);
					requests.Add(request);
				}
				if (identity.Type != IdentityType.Role && (sections & IdentitySection.Containers) == IdentitySection.Containers)
				{
					execute(request = new IdentityResolveRequest(identity, IdentitySection.Containers, OperationSyncOption.Asynchronous), OperationSyncOption.Asynchronous);
					requests.Add(request);
				}
				// Checked after each identity, so Dispose stops queuing part way through a batch
				// and returns without waiting.
				if (!_runCacheExpiredItems)
					return false;
			}

			// Waits on the head of the list in one-second slices and removes it only when it has
			// finished. The total wait is about as long as the slowest request, and the stop flag
			// is checked every second.
			while (requests.Count > 0)
			{
				if (requests[0].AsyncWaitHandle.WaitOne(1000))
					requests.RemoveAt(0);
				if (!_runCacheExpiredItems)
					return false;
			}

			// Runs only after every queued request has finished; a batch that stopped early never
			// reaches CompleteExpiredIdentities.
			if (expiredItems.Count > 0)
				_sqlCacheManager.CompleteExpiredIdentities(expiredItems);

			// Returns the current flag, so a stop that arrives just after the batch completed
			// still returns false.
			return _runCacheExpiredItems;
		}

		/// <summary>
		/// Extends the SourceCode.Colletions.Concurrent.SyncManager.Dispose(bool) interface
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
    	{
			// Cleared before the event is set, so the woken loop and any running batch both see
			// the stop request.
			_runCacheExpiredItems = false;

			if (disposing)
			{
				if (_cacheEvent != null)
				{
					// Setting the event ends the thread's current wait before the handle is closed
					// and the thread is aborted.
					_cacheEvent.Set();
					_cacheEvent.Close();
				}
				if (_cacheThread != null)
				{
					try
					{
						_cacheThread.Abort();
					}
					catch (ThreadAbortException) { }
				}
			}
			// The fields are set to null even when disposing is false, which is why the trigger,
			// lock and release methods test for null.
			_sqlCacheManager = null;
			_cacheEvent = null;
			_cacheThread = null;
			_lockManager = null;
			base.Dispose(disposing);
    	}

		/// <summary>
		/// Gets the associated identities based off the provided identity and list of property.
		/// </summary>
		/// <param name="identity"></param>
		/// <param name="properties">List of Names to Search For which denotes the Association.</param>
		/// <returns></returns>
		internal ICollection<ICachedIdentity> GetIdentityMembers(ICachedIdentity identity, IDictionary<string, object> properties, IdentitySearchOptions options)
		{
			// Reads members from the cache only; callers pass option flags such as Recursive with
			// RetrieveAssociatedUsersOnly to get users at every nesting level.
			return _sqlCacheManager.GetIdentityMembers(identity, properties, options);
		}

		/// <summary>
		/// Retrieves a collection of containers that are associted by the given associtation filter property and it's value.
		/// </summary>
		/// <param name="identity"></param>
		/// <returns></returns>
		internal ICollection<ICachedIdentity> GetIdentityContainers(ICachedIdentity identity, IDictionary<string, object> properties, IdentitySearchOptions options)
		{
			// Reads containers from the cache only; the resolvers use it as their fallback when a
			// provider call throws.
			return _sqlCacheManager.GetIdentityContainers(identity, properties, options);
		}

		/// <summary>
		/// The reference is passed by ref so that the cache manager can fill or replace the
		/// caller's instance; the result tells whether the identity was found.
		/// </summary>
		internal bool GetIdentity(ref ICachedIdentity identity)
		{
			return _sqlCacheManager.GetIdentity(ref identity);
		}

		/// <summary>
		/// Looks the identity up by its numeric cache ID instead of its name.
		/// </summary>
		internal bool GetIdentity(int identityId, ref ICachedIdentity identity)
		{
			return _sqlCacheManager.GetIdentity(identityId, ref identity);
		}

		/// <summary>
		/// Matches are added to the caller's set, and the result comes from the cache manager.
		/// </summary>
		internal bool FindIdentities(IDictionary<string, object> searchProperties, ref HashSet<ICachedIdentity> items, IdentitySearchOptions options)
		{
			return _sqlCacheManager.FindIdentities(searchProperties, ref items, options);
		}

		internal IDictionary<FQName, IdentityType> GetDynamicIdentities()
		{
			return _sqlCacheManager.GetDynamicIdentities();
		}

		/// <summary>
		/// Used by ProviderCacheRoleSection when the role passed in lacks items or cache status.
		/// </summary>
		internal bool GetRole(FQName fqn, ref IRole role)
		{
			return _sqlCacheManager.GetRole(fqn, ref role);
		}

		internal bool DeleteRole(IRole role)
		{
			// Takes a lock on the role's User section, so the delete does not run at the same time
			// as another holder of that same key. Any exception is logged and false is returned.
			using (LockSession<IdentityLockItemKey, ICachedIdentity> session = _lockManager.AcquireLock(new IdentityLockItemKey(role, IdentitySection.User), role))
			{
				try
				{
					if (!session.IsLocked)
						session.Lock();
					return _sqlCacheManager.DeleteRole(role);
				}
				catch (Exception ex)
				{
					_identityService.LogErrorMessage("ResolverManager.DeleteRole", ex);
					_identityService.LogMessage("ResolverManager.DeleteRole", LogMessages.eResolvingException, role.ID.ToString(), role.FullyQualifiedName.FQN);
				}
			}
			return false;
		}

		internal bool UpdateRole(ref IRole role) 
		{
			// The write works on a clone. Only when no exception is thrown is the caller's
			// reference replaced with the clone the cache manager wrote, whatever that write
			// returned; on an exception the caller keeps the original and gets false.
			IRole roleItem = (IRole)((RoleDefinition)role).Clone();
			using (LockSession<IdentityLockItemKey, ICachedIdentity> session = _lockManager.AcquireLock(new IdentityLockItemKey(role, IdentitySection.User), role))
			{
				try
				{
					if (!session.IsLocked)
						session.Lock();
					bool success = _sqlCacheManager.UpdateRole(ref roleItem);
					role = roleItem; //Swap in the new role definition
					return success;
				}
				catch (Exception ex)
				{
					_identityService.LogErrorMessage("ResolverManager.UpdateRole", ex);
					_identityService.LogMessage("ResolverManager.UpdateRole", LogMessages.eResolvingException, role.ID.ToString(), role.FullyQualifiedName.FQN);
				}
			}

			return false;
		}

		internal int GetIdentityIdFromName(FQName fqn, IdentityType type)
		{
			// Asks the cache manager for the numeric ID of the named identity of the given type.
			return _sqlCacheManager.GetIdentityIdFromName(fqn, type);
		}

		internal int GetServerID(string server)
		{
			// Asks the cache manager for the numeric ID it holds for the given server name.
			return _sqlCacheManager.GetServerID(server);
		}

		/// <summary>
		/// Frees any locks granted to a crashed server
		/// </summary>
		internal void FreeServerLocks()
		{
			_sqlCacheManager.FreeServerLocks();
		}

		internal bool ReleaseLockForIdentity(int id, IdentitySection section, IdentitySearchOptions searchOptions)
		{
			// With resolving disabled, no identity locks are taken, so releasing reports success.
			// After Dispose, when the cache manager is null, it reports false.
			if (!_resolvingEnabled)
				return true;

			return _sqlCacheManager != null && _sqlCacheManager.ReleaseLockForIdentity(id, section, searchOptions);
		}

		internal int WaitForIdentityLock(ref ICachedIdentity identity, IdentitySection section)
		{
			// Returns the fixed value 1 when resolving is disabled and 0 after Dispose; otherwise
			// it returns the cache manager's result.
			if (!_resolvingEnabled)
				return 1;
				if (_sqlCacheManager != null)
					return _sqlCacheManager.WaitForIdentityLock(ref identity, section);
				return 0;
		}

		/// <summary>
		/// Expires the given identity options
		/// </summary>
		/// <param name="options"></param>
		internal void ExpireIdentities(IdentityExpireOptions options)
		{
			// Does nothing while resolving is disabled.
			if (_resolvingEnabled)
				_sqlCacheManager.ExpireIdentities(options);
		}

		/// <summary>
		/// Caches all the members regardless of sync settings for the given role.
		/// </summary>
		/// <param name="role"></param>
		/// <remarks>
		/// This is used primarlily for when the Resolver.dll is disabled and we need some other means to update the role members from issues with the host server.
		/// </remarks>
		public void CacheRoleMembers(IRole role)
		{
			// The opposite gate to the other methods: this runs only when resolving is disabled. A
			// null role is ignored, and after Dispose the call does nothing.
			if (_resolvingEnabled || role == null)
				return;

			if (_sqlCacheManager != null)
				_sqlCacheManager.CacheRoleMembers(role.ID);
		}
	}
}
