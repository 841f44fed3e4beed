namespace SourceCode.Hosting.Runtime.IdentityService
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using SourceCode.Authorization.Interfaces;
	using SourceCode.Hosting.Runtime.IdentityService.Interfaces;
	using SourceCode.Hosting.Server.Interfaces;
	using KSI = SourceCode.Hosting.Server.Interfaces;
	using SOMessage = SourceCode.Hosting.Runtime.IdentityService.LogMessages;
	using SOResources = SourceCode.Hosting.Runtime.Resources;

	/// <summary>
	/// IdentityService hosted inside the Host Server service.
	/// </summary>
	[KSI.ServiceInterfaceType(typeof(KSI.IIdentityService))]
	public sealed class IdentityService : MarshalByRefObject, KSI.IIdentityService, KSI.IHostableService
	{
		#region Constant Strings
		
		/// <summary>
		/// Message ID logged when maintenance mode stops resolving.
		/// </summary>
		private const long ServiceNotStarted = 1061L;
		
		#endregion
		#region Static Fields and Properties
		
		/// <summary>
		/// Sentinel string that EnsureName maps back to null in property dictionaries.
		/// </summary>
		internal const string SCNull = "_scnull_";

		/// <summary>
		/// Gets or sets the ID of the server running the current IdentityService instance.
		/// </summary>
		internal static int ServerID;
		
		/// <summary>
		/// Set from the cache configuration during Init.
		/// </summary>
		internal static int ServerLockTimeout;

		/// <summary>
		/// Identity-specific logger (internal)
		/// </summary>
		internal static SourceCode.Logging.ILogger Logger;

		/// <summary>
		/// Resolver manager, responsible for dealing with requests to resolve identities.
		/// </summary>
		internal static ResolverManager ResolverManager;
		
		#endregion
		#region Instance Fields and Properties

		internal KSI.ISecurityManager _manager;
		internal KSI.IServerMarshaling _serverMarshalling;
		internal KSI.IServiceMarshalling _serviceMarshalling;
		internal ICacheConfiguration _cacheConfig;
		internal IRoleManager _roleManager;
		internal IIdentityManager _identityManager;
		private bool _resolvingEnabled;
		/// <summary>
		/// Gets whether resolving is enabled in the current service instance.
		/// </summary>
		public bool ResolvingEnabled
		{
			get { return this._resolvingEnabled; }
		}
		private bool _disconnected;

		/// <summary>
		/// Primary instance access to the IdentityService.
		/// </summary>
		public static IdentityService Default;
		/// <summary>
		/// Initializes a new instance of the <see cref="IdentityService"/> class.
		/// </summary>
		public IdentityService()
		{
			// The most recently constructed instance becomes Default.
			Default = this;
		}

		#endregion
		#region Lifetime

		/// <summary>
		/// Specifies not to expire.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// A null lifetime lease keeps the remoted object alive for as long as the process
			// runs.
			return null;
		}

		#endregion

		#region IIdentityService

		/// <summary>
		/// Returns the list of User Profile Properties for a given label name
		/// </summary>
		/// <param name="label">The label name</param>
		/// <returns>A list of properties of the user object acquisited from the security provider</returns>
		public IDictionary<string, object> QueryUserProperties(string label)
		{
			// When resolving is on, only the provider's property names are returned, each with a
			// null value. When it is off, a fixed set of names is returned.
			var results = new Dictionary<string, object>();
			if (this._resolvingEnabled)
			{
				var roleProviderContext = this.GetRoleProviderContext(label);
				if (roleProviderContext != null)
				{
					foreach (var pair in roleProviderContext.QueryUserProperties())
					{
						results[pair.Key] = null; // Add key only
					}
				}
			}
			else
			{
				results["Name"] = null;
				results["DisplayName"] = null;
				results["Description"] = null;
				results["Email"] = null;
				results["Manager"] = null;
			}

			this.EnsureProperties(results);
			return results;
		}

		/// <summary>
		/// Returns the list of Role Properties for a given label name
		/// </summary>
		/// <returns>A dictionary of properties of the Role.</returns>
		public IDictionary<string, object> QueryRoleProperties()
		{
			return new Dictionary<string, object>
			{
				{ "Description", null },
				{ "CreatedBy", null },
				{ "CreatedDate", null },
				{ "ModifiedBy", null }
			};
		}

		/// <summary>
		/// Returns the list of Group Properties for a given label name
		/// </summary>
		/// <param name="label">The label name.</param>
		/// <returns>A list of properties of the Group object acquisited from the security provider.</returns>
		public IDictionary<string, object> QueryGroupProperties(string label)
		{
			var results = new Dictionary<string, object>();
			if (this._resolvingEnabled)
			{
				var roleProviderContext = this.GetRoleProviderContext(label);
				if (roleProviderContext != null)
				{
					foreach (var pair in roleProviderContext.QueryGroupProperties())
					{
						results[pair.Key] = null; // Add key only
					}

					// Group provider property names are merged with the role provider's. A name
					// both supply appears once.
					foreach (var item in this.GetLabelGroupProviders(label))
					{
						var groupProvider = this.GetGroupProviderContext(label, item);
						if (groupProvider != null)
						{
							var r = groupProvider.QueryGroupProperties();
							foreach (var i in r)
							{
								results[i.Key] = null;
							}

							// The keys have already been copied into results, so clearing the
							// provider's dictionary does not affect what is returned.
							r.Clear();
						}
					}
				}
			}
			else
			{
				results["Name"] = null;
				results["DisplayName"] = null;
				results["Description"] = null;
				results["Email"] = null;
			}

			this.EnsureProperties(results);
			return results;
		}

		/// <summary>
		/// Returns a role from a <paramref name="fqn"/>.
		/// </summary>
		/// <param name="fqn">The fully qualified name of the role.</param>
		/// <returns>The specified role.</returns>
		public KSI.IRole GetRole(KSI.FQName fqn)
		{
			KSI.IRole role = null;
			return ResolverManager.GetRole(fqn, ref role) ? role : null;
		}

		/// <summary>
		/// Deprecated overload.
		/// </summary>
		public KSI.IRole CreateRole(KSI.FQName fqn, bool dynamic, string providerData)
		{
			return CreateRole(fqn, dynamic, Guid.Empty, providerData);
		}

		/// <summary>
		/// Create a role from a <paramref name="fqn"/>.
		/// </summary>
		/// <param name="fqn"></param>
		/// <param name="dynamic">Whether the current role is a dynamic role.</param>
		/// <returns>The role specified by <paramref name="fqn"/>.</returns>
		/// <param name="guid">Use passed in GUID for role, instead of  random one.</param>
		/// <param name="providerData">The provider data for the dynamic role.</param>
		public KSI.IRole CreateRole(KSI.FQName fqn, bool dynamic, Guid guid, string providerData)
		{
			KSI.ICachedIdentity identity = SqlCacheManager.CreateIdentity(fqn, KSI.IdentityType.Role) as KSI.IRole;
			var resolved = ResolverManager.GetIdentity(ref identity);
			// These values are set before the existence check, so they are applied to the instance
			// even when the method then throws.
			identity.Dynamic = dynamic;
			identity.ProviderData = providerData;
			// This is equivalent to "not (resolved and enabled)". An existing enabled role falls
			// through to the exception, and a disabled or unresolved one is re-enabled and saved.
			if (resolved && !identity.Enabled || !resolved)
			{
				identity.Enabled = true;
				KSI.IRole role = (KSI.IRole)identity;
				// An empty GUID leaves AuthorizationGuid as it is.
				if (!guid.Equals(System.Guid.Empty))
				{
					if (role.Properties.ContainsKey("AuthorizationGuid"))
					{
						role.Properties["AuthorizationGuid"] = guid;
					}
					else
					{
						role.Properties.Add("AuthorizationGuid", guid);
					}
				}

				if (ResolverManager.UpdateRole(ref role))
				{
					return role;
				}
			}

			// This is reached both for an existing enabled role and when UpdateRole fails. Both
			// cases report the role as already existing.
			throw new Exception(string.Format(SOResources.ErrorRoleAlreadyExists, identity.FullyQualifiedName.FQN));
		}

		/// <summary>
		/// Updates a role, saving it both in cache and the database if persistable.
		/// </summary>
		/// <param name="role">The modified instance of <see cref="IRole"/> to save.</param>
		/// <returns>Whether the update operation was successful.</returns>
		public bool UpdateRole(KSI.IRole role)
		{
			var result = ResolverManager.UpdateRole(ref role);

			if (result)
			{
				// With resolving enabled, the members are re-read from the provider synchronously,
				// because the section is resolved with IgnoreCache. Without resolving, the role's
				// own member list is written to the cache directly.
				if (this._resolvingEnabled)
				{
					// re-resolve the roles members
					ResolveIdentity(role.FullyQualifiedName, KSI.IdentityType.Role, KSI.IdentitySection.Members);
				}
				else
				{
					ResolverManager.CacheRoleMembers(role);
				}
			}

			return result;
		}

		/// <summary>
		/// Deletes an existing role.
		/// </summary>
		/// <param name="role">The role to delete.</param>
		/// <returns>Whether the deletion was successful.</returns>
		public bool DeleteRole(KSI.IRole role)
		{
			bool retVal = ResolverManager.DeleteRole(role);
			if (retVal)
			{
				// When resolving is disabled, ResolveIdentity returns false at once and nothing is
				// refreshed.
				ResolveIdentity(role.FullyQualifiedName, KSI.IdentityType.Role, KSI.IdentitySection.Members);
			}

			return retVal;
		}

		/// <summary>
		/// Gets all members of an identity based upon a members containers identity ID.
		/// </summary>
		/// <param name = "identityId"></param>
		/// <param name = "options">Bit flagged <see cref = "KSI.IdentitySearchOptions"/> controlling flags under which to perform the search.</param>
		/// <returns></returns>
		public ICollection<KSI.ICachedIdentity> GetIdentityMembers(int identityId, KSI.IdentitySearchOptions options)
		{
			return this.GetIdentityMembers(GetIdentityFromId(identityId), options);
		}

		/// <summary>
		/// Gets all members of an identity based upon a members containers identity ID.
		/// </summary>
		/// <param name = "identity">An identity instance to operate on.</param>
		/// <param name = "options">Bit flagged <see cref = "KSI.IdentitySearchOptions"/> controlling flags under which to perform the search.</param>
		/// <returns></returns>
		public ICollection<KSI.ICachedIdentity> GetIdentityMembers(KSI.ICachedIdentity identity, KSI.IdentitySearchOptions options)
		{
			// A null identity, for example an unknown ID, returns null instead of an empty
			// collection.
			if (identity != null)
			{
				if (this._resolvingEnabled)
				{
					// IgnoreCache turns a stale member list into a blocking resolve. Without it,
					// the refresh is queued and the currently cached members are returned.
					bool IGNORE_CACHE = (options & KSI.IdentitySearchOptions.IgnoreCache) == KSI.IdentitySearchOptions.IgnoreCache;
					if (!identity.MembersResolved)
					{
						// Each request gets a clone, so the resolver works on its own instance and
						// not on the caller's.
						ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((KSI.ICachedIdentity)((Identity)identity).Clone(), KSI.IdentitySection.Members), options);
					}

					if (identity.MembersCacheStatus != KSI.IdentityCacheStatus.Cached)
					{
						if (IGNORE_CACHE)
						{
							ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((KSI.ICachedIdentity)((Identity)identity).Clone(), KSI.IdentitySection.Members), options);
						}
						else
						{
							// The resolve is queued without waiting, so this call returns the
							// cached members as they are now.
							ResolverManager.Execute(new IdentityResolveRequest((KSI.ICachedIdentity)((Identity)identity).Clone(), KSI.IdentitySection.Members), SourceCode.Threading.OperationSyncOption.NoWait);
						}
					}
				}

				return ResolverManager.GetIdentityMembers(identity, null, options);
			}

			return null;
		}

		/// <summary>
		/// Gets the identity ID based on its name and type.
		/// </summary>
		/// <param name = "fqn">Fully Qualified name of the principal.</param>
		/// <param name = "type">Identity type of the principal.</param>
		/// <returns>The resulting identity ID.</returns>
		public int GetIdentityIdFromName(FQName fqn, KSI.IdentityType type)
		{
			return ResolverManager.GetIdentityIdFromName(fqn, type);
		}

		/// <summary>
		/// Gets the identity instance based on its ID.
		/// </summary>
		/// <param name="identityId"></param>
		/// <returns>Identity instance, or null if no match was found.</returns>
		public KSI.ICachedIdentity GetIdentityFromId(int identityId)
		{
			KSI.ICachedIdentity identity = null;
			return ResolverManager.GetIdentity(identityId, ref identity) ? identity : null;
		}

		/// <summary>
		/// Gets all containers of an identity based upon its identity ID.
		/// </summary>
		/// <param name = "identityId">The identity ID.</param>
		/// <param name = "options">Bit flagged <see cref = "IdentitySearchOptions"/> controlling flags under which to perform the search.</param>
		/// <returns>A collection of containers for the specified identity.</returns>
		public ICollection<KSI.ICachedIdentity> GetIdentityContainers(int identityId, KSI.IdentitySearchOptions options)
		{
			return this.GetIdentityContainers(GetIdentityFromId(identityId), options);
		}

		/// <summary>
		/// Gets all containers of an identity.
		/// </summary>
		/// <param name = "identity">An identity instance to operate on.</param>
		/// <param name = "options">Bit flagged <see cref = "IdentitySearchOptions"/> controlling flags under which to perform the search.</param>
		/// <returns>A collection of containers for the specified identity.</returns>
		public ICollection<KSI.ICachedIdentity> GetIdentityContainers(KSI.ICachedIdentity identity, KSI.IdentitySearchOptions options)
		{
			if (identity != null)
			{
				if (this._resolvingEnabled)
				{
					bool IGNORE_CACHE = (options & KSI.IdentitySearchOptions.IgnoreCache) == KSI.IdentitySearchOptions.IgnoreCache;
					if (!identity.ContainersResolved)
					{
						ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((KSI.ICachedIdentity)((Identity)identity).Clone(), KSI.IdentitySection.Containers), options);
					}

					if (identity.ContainersCacheStatus != KSI.IdentityCacheStatus.Cached)
					{
						if (IGNORE_CACHE)
						{
							ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((KSI.ICachedIdentity)((Identity)identity).Clone(), KSI.IdentitySection.Containers), options);
						}
						else
						{
							ResolverManager.Execute(new IdentityResolveRequest((KSI.ICachedIdentity)((Identity)identity).Clone(), KSI.IdentitySection.Containers), SourceCode.Threading.OperationSyncOption.NoWait);
						}
					}

					// Cache the dynamic containers, this has to happen in case of user deletions.
					ProviderCacheDynamicContainers(IGNORE_CACHE);
				}

				return ResolverManager.GetIdentityContainers(identity, null, options);
			}

			return null;
		}

		/// <summary>
		/// Get the identity based upon its name and type.
		/// </summary>
		/// <param name = "fqn">The fully qualified name.</param>
		/// <param name = "type">The type of identity.</param>
		/// <param name="extraData">Your own value, eg provider name</param>
		/// <returns></returns>
		public KSI.ICachedIdentity GetIdentityFromName(KSI.FQName fqn, KSI.IdentityType type, string extraData)
		{
			return this.GetIdentityFromName(fqn, type, extraData, KSI.IdentitySearchOptions.None);
		}

		/// <summary>
		/// Get the identity based upon its name and type.
		/// </summary>
		/// <param name = "fqn">The fully qualified name.</param>
		/// <param name = "type">The type of identity.</param>
		/// <param name="extraData">Your own value, eg provider name</param>
		/// <returns></returns>
		public KSI.ICachedIdentity GetIdentityFromName(KSI.FQName fqn, KSI.IdentityType type, string extraData, KSI.IdentitySearchOptions options)
		{
			// A null name returns null before any cache lookup.
			if (fqn == null)
			{
				return null;
			}

			KSI.ICachedIdentity identity = SqlCacheManager.CreateIdentity(fqn, type);
			identity.ProviderData = extraData;
			ResolverManager.GetIdentity(ref identity);

			if (this._resolvingEnabled)
			{
				// An identity that has never been resolved is always refreshed synchronously, even
				// without IgnoreCache, so the caller never gets back an empty shell.
				bool sync = !identity.Resolved || (options & KSI.IdentitySearchOptions.IgnoreCache) == KSI.IdentitySearchOptions.IgnoreCache;

				// The identity may not be in the cache, or maybe it expired.
				if (identity.CacheStatus == KSI.IdentityCacheStatus.NotCached)
				{
					// A missing cache entry is always resolved synchronously, whatever the
					// options, and then reread from the cache.
					ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((KSI.ICachedIdentity)identity, KSI.IdentitySection.Default), options);
					ResolverManager.GetIdentity(ref identity);
				}
				else if (identity.CacheStatus == KSI.IdentityCacheStatus.Expired)
				{
					if (sync)
					{
						ResolverManager.ResolveIdentityRequest(new IdentityResolveRequest((KSI.ICachedIdentity)identity, KSI.IdentitySection.Default), options);
					}
					else
					{
						// An expired entry that was already resolved is refreshed in the
						// background on a clone. The stale cached values are returned now.
						ResolverManager.Execute(new IdentityResolveRequest((KSI.ICachedIdentity)((Identity)identity).Clone(), KSI.IdentitySection.Default), SourceCode.Threading.OperationSyncOption.NoWait);
					}

					if (sync)
					{
						ResolverManager.GetIdentity(ref identity);
					}
				}
			}

			return identity;
		}

		/// <summary>
		/// Processes dynamic group identity members.
		/// </summary>
		/// <param name="sync">Whether the method should update cache synchronously or asynchronously. This will also force refresh/requery members for dynamic groups.</param>
		private void ProviderCacheDynamicContainers(bool sync)
		{
			if (this._resolvingEnabled)
			{
				IDictionary<KSI.FQName, KSI.IdentityType> dynamicGroups = ResolverManager.GetDynamicIdentities();
				HashSet<IdentityResolveRequest> requests = null;
				if (sync)
				{
					requests = new HashSet<IdentityResolveRequest>();
				}

				foreach (var dynamicGroup in dynamicGroups)
				{
					var req = new IdentityResolveRequest(SqlCacheManager.CreateIdentity(dynamicGroup.Key, dynamicGroup.Value), KSI.IdentitySection.Containers);
					// In sync mode each dynamic identity is resolved one after another. Otherwise
					// they are all only queued.
					ResolverManager.Execute(req, sync ? SourceCode.Threading.OperationSyncOption.WaitForResult : SourceCode.Threading.OperationSyncOption.NoWait);

					if (sync)
					{
						requests.Add(req);
					}
				}
			}
		}

		/// <summary>
		/// Find a list of identities that match the specified criteria.
		/// </summary>
		/// <param name = "searchProperties"></param>
		/// <param name = "useCache"></param>
		/// <param name = "includeUsers"></param>
		/// <param name = "includeGroups"></param>
		/// <param name = "includeRoles"></param>
		/// <returns></returns>
		public ICollection<KSI.ICachedIdentity> FindIdentities(IDictionary<string, object> searchProperties, bool useCache, bool includeUsers, bool includeGroups, bool includeRoles)
		{
			KSI.IdentitySearchOptions searchOptions = KSI.IdentitySearchOptions.None;
			searchOptions &= KSI.IdentitySearchOptions.IgnoreCache; // Don't apply IGNORE_CACHE by default
			if (useCache)
			{
				searchOptions |= KSI.IdentitySearchOptions.UseCacheOnly;
			}

			if (includeUsers)
			{
				searchOptions |= KSI.IdentitySearchOptions.Users;
			}

			if (includeGroups)
			{
				searchOptions |= KSI.IdentitySearchOptions.Groups;
			}

			if (includeRoles)
			{
				searchOptions |= KSI.IdentitySearchOptions.Roles;
			}

			return FindIdentities(searchProperties, searchOptions);
		}

		/// <summary>
		/// Find a list of identities that match the specified criteria.
		/// </summary>
		/// <param name = "searchProperties"></param>
		/// <param name = "options"></param>
		/// <returns></returns>
		public ICollection<KSI.ICachedIdentity> FindIdentities(IDictionary<string, object> searchProperties, KSI.IdentitySearchOptions options)
		{
			HashSet<KSI.ICachedIdentity> identities = null;
			this.EnsureProperties(searchProperties);

			// The cache is the only source when UseCacheOnly is set or resolving is off. A false
			// return from the manager yields null, not an empty collection.
			if ((options & KSI.IdentitySearchOptions.UseCacheOnly) == KSI.IdentitySearchOptions.UseCacheOnly || !this._resolvingEnabled)
			{
				if (!ResolverManager.FindIdentities(searchProperties, ref identities, options))
				{
					return null;
				}
			}
			else
			{
				// Users and groups come from the providers, but roles are always read from the
				// cache. If no type flag is set, the result stays null.
				if ((options & KSI.IdentitySearchOptions.Users) == KSI.IdentitySearchOptions.Users)
				{
					this.ProviderFindUsers(searchProperties, ref identities);
				}

				if ((options & KSI.IdentitySearchOptions.Groups) == KSI.IdentitySearchOptions.Groups)
				{
					this.ProviderFindGroups(searchProperties, ref identities);
				}

				if ((options & KSI.IdentitySearchOptions.Roles) == KSI.IdentitySearchOptions.Roles)
				{
					ResolverManager.FindIdentities(searchProperties, ref identities, KSI.IdentitySearchOptions.Roles);
				}
			}

			return identities;
		}

		/// <summary>
		/// Method used to resolve the specified identity in <paramref name="fqn"/>,
		/// from the associated security provider
		/// </summary>
		/// <param name = "fqn">The FQN of the identity.</param>
		/// <param name = "type">The <see cref = "KSI.IdentityType"/> of the identity.</param>
		/// <param name = "section">The partial <see cref = "KSI.IdentitySection"/> to be resolved if the identity was not previously resolved.</param>
		/// <returns></returns>
		public bool ResolveIdentity(KSI.FQName fqn, KSI.IdentityType type, KSI.IdentitySection section)
		{
			// The section value is cast straight into the resolve options, so this relies on the
			// IdentitySection values matching the bits of IdentityResolveOptions. IgnoreCache is
			// always added, which makes the resolve below wait for its result instead of queueing
			// it.
			return this.ResolveIdentity(this.GetIdentityFromName(fqn, type, null), (KSI.IdentityResolveOptions)((int)section | (int)KSI.IdentityResolveOptions.IgnoreCache));
		}

		/// <summary>
		/// Method used to resolve the specified identity in <paramref name="fqn"/>,
		/// from the associated security provider
		/// </summary>
		/// <param name = "fqn">The FQN of the identity.</param>
		/// <param name = "type">The <see cref = "KSI.IdentityType"/> of the identity.</param>
		/// <param name = "options">The <see cref = "KSI.IdentityResolveOptions"/> to be resolved if the identity was not previously resolved.</param>
		/// <returns></returns>
		public bool ResolveIdentity(KSI.FQName fqn, KSI.IdentityType type, KSI.IdentityResolveOptions options)
		{
			return this.ResolveIdentity(this.GetIdentityFromName(fqn, type, null), options);
		}

		/// <summary>
		/// Method used to resolve the specified identity in <paramref name="identity"/>,
		/// from the associated security provider
		/// </summary>
		/// <param name = "identity">The identity to resolve.</param>
		/// <param name = "options">The <see cref = "KSI.IdentityResolveOptions"/> controlling what is resolved.</param>
		/// <returns><c>True</c> if the resolve was succesful</returns>
		public bool ResolveIdentity(KSI.ICachedIdentity identity, KSI.IdentityResolveOptions options)
		{
			// When resolving is disabled or there is no identity, nothing is resolved and the
			// caller gets false.
			if (!this._resolvingEnabled || identity == null)
			{
				return false;
			}

			bool result = true;

			if (this._resolvingEnabled)
			{
				// IgnoreCache means every requested section is resolved synchronously and its
				// outcome feeds the result. Without IgnoreCache, the requests are only queued and
				// the result stays true.
				bool await = (options & KSI.IdentityResolveOptions.IgnoreCache) == KSI.IdentityResolveOptions.IgnoreCache;
				SourceCode.Threading.OperationSyncOption syncOption = await ? SourceCode.Threading.OperationSyncOption.WaitForResult : SourceCode.Threading.OperationSyncOption.NoWait;
				bool expandOnlyExpired = (options & KSI.IdentityResolveOptions.ExpandExpiredOnly) == KSI.IdentityResolveOptions.ExpandExpiredOnly;
				bool expandMembers = (options & KSI.IdentityResolveOptions.Members) == KSI.IdentityResolveOptions.Members;
				bool expandContainers = (options & KSI.IdentityResolveOptions.Containers) == KSI.IdentityResolveOptions.Containers;
				IdentityResolveRequest identityExpandOptions = null;

				if ((options & KSI.IdentityResolveOptions.RequestSelf) == KSI.IdentityResolveOptions.RequestSelf)
				{
					// With ExpandExpiredOnly, only an identity that was already resolved is
					// refreshed. One that was never resolved is left alone.
					if (!expandOnlyExpired || identity.Resolved)
					{
						identityExpandOptions = new IdentityResolveRequest(identity, KSI.IdentitySection.Default, syncOption, true);
						if (await)
						{
							ResolverManager.ResolveIdentityRequest(identityExpandOptions);
							// This assignment sets the baseline from the identity itself. The
							// later sections AND into it, so the result is true only if every
							// awaited section resolved.
							result = identity.Resolved;
						}
						else
						{
							ResolverManager.Execute(identityExpandOptions, syncOption);
						}
					}
				}

				if ((identity.Type == KSI.IdentityType.User || identity.Type == KSI.IdentityType.Group) && expandContainers)
				{
					if (!expandOnlyExpired || identity.ContainersResolved)
					{
						identityExpandOptions = new IdentityResolveRequest(identity, KSI.IdentitySection.Containers, syncOption, true);
						if (await)
						{
							ResolverManager.ResolveIdentityRequest(identityExpandOptions);
							result &= identity.ContainersResolved;
						}
						else
						{
							ResolverManager.Execute(identityExpandOptions, syncOption);
						}
					}
				}

				if ((identity.Type == KSI.IdentityType.Group || identity.Type == KSI.IdentityType.Role) && expandMembers)
				{
					if (!expandOnlyExpired || identity.MembersResolved)
					{
						identityExpandOptions = new IdentityResolveRequest(identity, KSI.IdentitySection.Members, syncOption, true);
						if (await)
						{
							ResolverManager.ResolveIdentityRequest(identityExpandOptions);
							result &= identity.MembersResolved;
						}
						else
						{
							ResolverManager.Execute(identityExpandOptions, syncOption);
						}
					}
				}

				if ((options & KSI.IdentityResolveOptions.Recurse) == KSI.IdentityResolveOptions.Recurse)
				{
					if (expandContainers && identity.Type == KSI.IdentityType.User)
					{
						if (!expandOnlyExpired || identity.ContainersResolved)
						{
							// Resolve identity containers recursively
							foreach (KSI.ICachedIdentity ident in ResolverManager.GetIdentityContainers(identity, null, KSI.IdentitySearchOptions.Default | KSI.IdentitySearchOptions.Groups | KSI.IdentitySearchOptions.Roles | KSI.IdentitySearchOptions.UseCacheOnly))
							{
								result |= ResolveIdentity(ident, options);
							}
						}
					}

					if (expandMembers && identity.Type != KSI.IdentityType.User)
					{
						if (!expandOnlyExpired || identity.MembersResolved)
						{
							// Resolve identity members recursively
							foreach (KSI.ICachedIdentity ident in ResolverManager.GetIdentityMembers(identity, null, KSI.IdentitySearchOptions.Default | KSI.IdentitySearchOptions.Groups | KSI.IdentitySearchOptions.UseCacheOnly))
							{
								result |= ResolveIdentity(ident, options);
							}
						}
					}
				}

				// We should do a second check on the identity
				if (identity == null || (!identity.Enabled && identity.ID > 0))
				{
					LogMessage("ResolveIdentity", SOMessage.eIdentityNotFound, new[] { identity.Type.ToString(), identity.FullyQualifiedName.FQN });
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Expires cached identities according to the specified options.
		/// </summary>
		public void ExpireIdentities(KSI.IdentityExpireOptions options)
		{
			// None is rejected because it would expire nothing.
			if (options == KSI.IdentityExpireOptions.None)
			{
				throw new ArgumentException("options");
			}

			ResolverManager.ExpireIdentities(options);
			// Expired identities are handed to the resolver only after they have been marked.
			ResolverManager.TriggerResolvedExpiredIdentities();
		}

		#endregion

		#region Child Methods

		#region Internal accessors down to SecurityManager

		/// <summary>
		/// Get's the context to the label role provider instance from security management
		/// </summary>
		/// <param name="label"></param>
		/// <returns></returns>
		internal KSI.IRoleProvider GetRoleProviderContext(string label)
		{
			return this._manager.GetRoleProviderContext(label);
		}
		/// <summary>
		/// Get's the hosted service by <see cref = "Type"/>.
		/// </summary>
		/// <typeparam name = "T"></typeparam>
		/// <returns></returns>
		internal T GetHostedService<T>()
		{
			// The checks ask whether T is assignable from each interface. For a T that several of
			// them satisfy, such as object, the first branch wins, so the order matters.
			if (typeof(KSI.ISecurityManager).IsAssignableFrom(typeof(T)))
			{
				return (T)this._manager;
			}
			else if (typeof(KSI.IServerMarshaling).IsAssignableFrom(typeof(T)))
			{
				return (T)this._serverMarshalling;
			}
			else if (typeof(KSI.IServiceMarshalling).IsAssignableFrom(typeof(T)))
			{
				return (T)(KSI.IServiceMarshalling)this._serviceMarshalling;
			}

			// Any other service type is looked up through the service marshalling.
			return (T)this._serviceMarshalling.GetHostedService(typeof(T));
		}
		internal string[] GetLabelGroupProviders(string label)
		{
			return this._manager.GetLabelGroupProviders(label).ToArray();
		}
		internal KSI.IGroupProvider GetGroupProviderContext(string label, string groupProvider)
		{
			// An empty or null provider name yields null without asking the security manager.
			if (!string.IsNullOrEmpty(groupProvider))
			{
				return this._manager.GetGroupProviderContext(label, groupProvider);
			}

			return null;
		}
		/// <summary>
		/// Messages are dropped while no logger has been obtained.
		/// </summary>
		internal void LogMessage(string methodName, LogMessages message, params string[] parameters)
		{
			if (IdentityService.Logger != null)
			{
				IdentityService.Logger.LogMessage("IdentityService." + methodName, (long)message, parameters);
			}
		}
		/// <summary>
		/// Get's the default TimeSpan to cache for an Identity type and section
		/// </summary>
		/// <param name="type"></param>
		/// <param name="dynamic"></param>
		/// <param name="section">The section to cache for. Go either with "Default" (resolving the identity), Members or Containers</param>
		/// <returns></returns>
		internal TimeSpan GetDefaultTimespan(KSI.IdentityType type, bool dynamic, KSI.IdentitySection section)
		{
			return this._cacheConfig.GetDefaultTimespan(type, dynamic, section);
		}
		/// <summary>
		/// Gets the timespan out of a Setting name in the SourceCode.Hosting.Runtime.IdentityService appsetting
		/// </summary>
		/// <param name="settingName"></param>
		/// <returns></returns>
		internal TimeSpan GetDefaultTimespan(string settingName)
		{
			return this._cacheConfig.GetDefaultTimespan(settingName);
		}
		internal void LogErrorMessage(string methodName, Exception ex)
		{
			if (IdentityService.Logger != null)
			{
				IdentityService.Logger.LogExceptionMsg("IdentityService." + methodName, 0xFA07L, new[] { ex.Message }, ex);
			}
		}
		/// <summary>
		/// Gets the ID of a named server
		/// </summary>
		/// <param name="server"></param>
		/// <returns></returns>
		internal int GetServerID(string server)
		{
			return ResolverManager.GetServerID(server);
		}
		internal void FreeServerLocks()
		{
			ResolverManager.FreeServerLocks();
		}

		internal static bool ReleaseSQLLockForIdentity(int id, KSI.IdentitySection section, KSI.IdentitySearchOptions searchOptions)
		{
			return IdentityService.ResolverManager.ReleaseLockForIdentity(id, section, searchOptions);
		}

		internal static int WaitForIdentityLock(ref KSI.ICachedIdentity identity, KSI.IdentitySection section)
		{
			return IdentityService.ResolverManager.WaitForIdentityLock(ref identity, section);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Every source key ends up in result. The source value is kept only where result already
		/// had that key, and every other key gets null. Example: source {Name:"a", X:1} and result
		/// {Name:null} give {Name:"a", X:null}. The result dictionary is changed in place and
		/// returned.
		/// </summary>
		private IDictionary<string, object> IntersectProperties(IDictionary<string, object> source, IDictionary<string, object> result)
		{
			foreach (var pair in source)
			{
				if (result.ContainsKey(pair.Key))
				{
					result[pair.Key] = pair.Value;
				}
				else
				{
					result[pair.Key] = null;
				}
			}

			return result;
		}

		private void ProviderFindUsers(IDictionary<string, object> searchProperties, ref HashSet<KSI.ICachedIdentity> items)
		{
			if (this._resolvingEnabled)
			{
				if (items == null)
				{
					items = new HashSet<KSI.ICachedIdentity>(IdentityEqualityComparer.Default);
				}

				// This is used to get the label name of the results so we can make a proper FQN
				var labels = new List<string>();

				// Check for a label, unless we need to search Users across all label providers
				if (searchProperties.ContainsKey("Label") && !string.IsNullOrEmpty((string)searchProperties["Label"]))
				{
					labels.Add((string)searchProperties["Label"]);
				}
				else
				{
					labels.AddRange(this._manager.ListAllRoleProviderLabels());
				}

				bool limitRows = searchProperties.ContainsKey("RowCount");
				int rowCount = 0;
				if (limitRows)
				{
					// If RowCount does not parse, rowCount stays 0. The limit is checked only
					// right after an add, so a count of 0 never stops the loop.
					int.TryParse((string)searchProperties["RowCount"], out rowCount);
				}

				Exception lastError = null;
				foreach (var label in labels)
				{
					try
					{
						var roleProviderContext = this.GetRoleProviderContext(label);
						if (roleProviderContext != null)
						{
							var results = roleProviderContext.FindUsers(null, this.IntersectProperties(searchProperties, this.QueryUserProperties(label)));
							if (results != null)
							{
								foreach (KSI.IUser item in results)
								{
									// A user FQN combines the searched label with the provider's
									// UserID. Group FQNs below are built from GroupID alone.
									var identity = SqlCacheManager.CreateIdentity(new FQName(label, item.UserID), KSI.IdentityType.User);
									identity.IntersectProperties(item.Properties);
									identity.CopyProperties(item.Properties);
									if (!items.Contains(identity))
									{
										items.Add(identity);
									}

									if (limitRows && items.Count == rowCount)
									{
										break;
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failure in one label does not stop the search of the others. Only the
						// last error is kept, and it is logged only when nothing at all was found.
						lastError = ex;
					}

					if (limitRows && rowCount > 0 && items.Count == rowCount)
					{
						break;
					}
				}

				if (items.Count == 0 && lastError != null)
				{
					LogMessage("ProviderFindUsers", SOMessage.eIdentityServiceError, new[] { string.Format("An error occurred during Group provider search, and no results were returned {0}", lastError.Message) });
				}
			}
		}
		private void ProviderFindGroups(IDictionary<string, object> searchProperties, ref HashSet<KSI.ICachedIdentity> items)
		{
			if (this._resolvingEnabled)
			{
				if (items == null)
				{
					items = new HashSet<KSI.ICachedIdentity>(IdentityEqualityComparer.Default);
				}

				// This is used to get the label name of the results so we can make a proper FQN
				var labels = new List<string>();

				// Check for a label, unless we need to search Groups across all label providers
				if (searchProperties.ContainsKey("Label") && !string.IsNullOrEmpty((string)searchProperties["Label"]))
				{
					labels.Add((string)searchProperties["Label"]);
				}
				else
				{
					labels.AddRange(this._manager.ListAllRoleProviderLabels());
				}

				bool limitRows = searchProperties.ContainsKey("RowCount");
				int rowCount = 0;
				if (limitRows)
				{
					int.TryParse((string)searchProperties["RowCount"], out rowCount);
				}

				Exception lastError = null;

				try
				{
					// Set thread state in case SmartObject level calls need to do error handling.
					System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("IS_ResumeOnError"), true);

					foreach (var label in labels)
					{
						try
						{
							var roleProviderContext = this.GetRoleProviderContext(label);
							if (roleProviderContext != null)
							{
								var results = roleProviderContext.FindGroups(null, this.IntersectProperties(searchProperties, Default.QueryGroupProperties(label)));
								if (results != null)
								{
									foreach (KSI.IGroup item in results)
									{
										var identity = SqlCacheManager.CreateIdentity(new FQName(item.GroupID), KSI.IdentityType.Group);
										identity.IntersectProperties(item.Properties);
										identity.CopyProperties(item.Properties);
										if (!items.Contains(identity))
										{
											items.Add(identity);
										}

										if (limitRows && items.Count == rowCount)
										{
											break;
										}
									}
								}
							}

							// Reaching the row limit from the role provider skips this label's
							// group providers and the remaining labels.
							if (limitRows && items.Count == rowCount)
							{
								break;
							}

							// Also enumerate through the other label group providers, if any exist
							foreach (var groupProviderName in this.GetLabelGroupProviders(label))
							{
								var groupProvider = this.GetGroupProviderContext(label, groupProviderName);
								if (groupProvider != null)
								{
									// Group providers are searched with their own property set,
									// intersected with the search criteria.
									var results = groupProvider.GetGroups(this.IntersectProperties(searchProperties, groupProvider.QueryGroupProperties()));
									if (results != null)
									{
										foreach (KSI.IGroup item in results)
										{
											var identity = SqlCacheManager.CreateIdentity(new FQName(item.GroupID), KSI.IdentityType.Group);
											identity.IntersectProperties(item.Properties);
											identity.CopyProperties(item.Properties);
											if (!items.Contains(identity))
											{
												items.Add(identity);
											}

											if (limitRows && items.Count == rowCount)
											{
												break;
											}
										}
									}
								}

								if (limitRows && items.Count == rowCount)
								{
									// Reaching the row limit inside a group provider stops the
									// remaining group providers of this label.
									break;
								}
							}
						}
						catch (Exception ex)
						{
							lastError = ex;
						}

						if (limitRows && items.Count == rowCount)
						{
							break;
						}
					}
				}
				finally
				{
					// The slot is freed even when a provider throws, so the flag does not outlive
					// this search on the thread.
					Thread.FreeNamedDataSlot("IS_ResumeOnError");
				}

				if (items.Count == 0 && lastError != null)
				{
					LogMessage("ProviderFindGroups", SOMessage.eIdentityServiceError, new[] { string.Format("An error occurred during Group provider search, and no results were returned {0}", lastError.Message) });
				}
			}
		}

		private void EnsureProperties(IDictionary<string, object> properties)
		{
			// The keys are copied first because writing through the indexer while enumerating Keys
			// would invalidate the enumerator.
			List<string> keys = new List<string>(properties.Keys);
			foreach (var key in keys)
			{
				if (properties[key] != null)
				{
					// Non-null values are turned into strings, and the "_scnull_" sentinel becomes
					// a real null.
					properties[key] = this.EnsureName(properties[key].ToString());
				}
			}

			keys.Clear();
		}

		private string EnsureName(string name)
		{
			if (name == IdentityService.SCNull)
			{
				return null;
			}

			return name;
		}
		#endregion
		#endregion

		#region Event

		/// <summary>
		/// Fires an event.
		/// </summary>
		/// <param name="eventId">The ID of the event to fire.</param>
		private void OnEvent(int eventId)
		{
			if (this.serviceEvent != null)
			{
				this.serviceEvent(eventId, this);
			}
		}

		#endregion

		#region Disposable

		/// <summary>
		/// Disposes the object.
		/// </summary>
		/// <param name="disposing">true if called explicitly (Dispose) instead of by the garbage collector</param>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (ResolverManager != null)
				{
					ResolverManager.Dispose();
				}

				// Default is cleared only if it still points at this instance, so a newer instance
				// keeps it.
				if (Default == this)
				{
					Default = null;
				}

				// The object is disconnected from remoting at most once, even if Dispose is called
				// repeatedly.
				if (!this._disconnected)
				{
					System.Runtime.Remoting.RemotingServices.Disconnect(this);
					this._disconnected = true;
				}

				// The static ResolverManager is cleared only on the explicit path.
				IdentityService.ResolverManager = null;
			}
		}

		~IdentityService()
		{
			Dispose(false);
		}

		/// <summary>
		/// Disposes all assets belonging to the object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Dispose has already run here, so the finalizer would have nothing left to do.
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Unimplemented
		/// <summary>
		/// IIdentityService. Nop.
		/// </summary>
		/// <param name="sessionManager"></param>
		public void SetSessionManager(KSI.ISessionManager sessionManager)
		{
		}

		public event KSI.ServiceEvent serviceEvent;

		#endregion
		#region IHostedService

		/// <summary>
		/// Initialize this service instance.
		/// </summary>
		/// <param name="serviceMarshalling">The service marshalling instance.</param>
		/// <param name="serverMarshaling">The server marshaling instance.</param>
		public void Init(KSI.IServiceMarshalling serviceMarshalling, KSI.IServerMarshaling serverMarshaling)
		{
			// Services we need
			this._manager = serviceMarshalling.GetSecurityManagerContext();

			// Marshaling stuffs
			this._serverMarshalling = serverMarshaling;
			this._serviceMarshalling = serviceMarshalling;

			//	Initialize the Logger
			IdentityService.Logger = (SourceCode.Logging.ILogger)this._serviceMarshalling.GetHostedService(typeof(SourceCode.Logging.ILogger));

			// Check AppConfig
			this._cacheConfig = new CacheConfiguration();
			// The configuration must be loaded before any of its values are read below.
			this._cacheConfig.Load();
			int minResolveThreadCount = this._cacheConfig.GetCacheThreadCount();
			// The maintenance override below runs after this, so maintenance mode wins over
			// configuration. The ResolverManager is built only after both have been applied, so it
			// receives the final flag.
			this._resolvingEnabled = this._cacheConfig.ResolvingEnabled;

			// Disable the link service feature while resolving is enabled
			if (this._resolvingEnabled && serviceMarshalling.GetConfigurationManagerContext().GetFeatureStatus("BadgerLinkService"))
			{
				// This check runs before the maintenance override below, so the link service
				// feature stays switched off even when maintenance mode later turns resolving off.
				serviceMarshalling.GetConfigurationManagerContext().SetFeatureStatus("BadgerLinkService", false);
			}

			// #INFRA-1668
			if (Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") == "1")
			{
				// Maintenance mode: disable resolving
				this._resolvingEnabled = false;
				// Logs the service as not started when the maintenance environment variable is
				// "1".
				Logger.LogMessage("IdentityService", ServiceNotStarted, new string[] { "IdentityService" });
			}

			// Initialize the ResolverManager
			ResolverManager = new ResolverManager(this, minResolveThreadCount, this._cacheConfig.BatchSize, this._resolvingEnabled);
			// ServerID comes from the load-balanced server manager and is shared by all instances
			// through a static field.
			ServerID = this._serviceMarshalling.GetLoadBalancedServerManagerContext().CurrentServerId;
			// This needs the static ResolverManager created just above, because it delegates to
			// it.
			FreeServerLocks();
			ServerLockTimeout = this._cacheConfig.GetServerLockTimeout();
			this.LogMessage("Init", SOMessage.iIdentityInitialized, null);
		}

		/// <summary>
		/// Unload this instance.
		/// </summary>
		public void Unload()
		{
			// Unloading disposes the instance, which also tears down the shared ResolverManager.
			Dispose();
		}
		#endregion
	}
}
