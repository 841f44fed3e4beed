using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SourceCode.Models.Scim.Querying;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Extensions;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Repositories
{
	/// <summary>
	/// Represents a repository for SCIM operations against a Microsoft SQL Server database.
	/// </summary>
	/// <seealso cref="SourceCode.Sync.Storage.Sql.Interfaces.IScimRepository" />
	public partial class ScimRepository : IScimRepository
	{
		internal readonly string ConnectionString;

		/// <summary>
		/// Initializes a new instance of the <see cref="ScimRepository" /> class.
		/// </summary>
		/// <param name="sqlConnectionString">The SQL connection string.</param>
		/// <exception cref="System.ArgumentNullException">sqlConnectionString</exception>
		public ScimRepository(string sqlConnectionString)
		{
			ConnectionString = sqlConnectionString ?? throw new ArgumentNullException(nameof(sqlConnectionString));
		}

		/// <summary>
		/// Gets an <see cref="IScimIdentity"/>.
		/// </summary>
		/// <param name="providerName">The name of the synchronization provider associated with this schema.</param>
		/// <param name="providerInstanceName">The name of the synchronization provider instance associated with this schema.</param>
		/// <param name="scimId">The SCIM identifier.</param>
		/// <param name="identityType">The type of identity.</param>
		/// <param name="includeSubattributes">A value indicating whether to include subattributes in the query.</param>
		/// <param name="maxResults">The maximum number of results to fetch - used for group member fetching.</param>
		/// <returns>
		///	An <see cref="IScimIdentity"/>.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// providerName
		/// or
		/// providerInstanceName
		/// or
		/// scimId
		/// or
		/// identityType
		/// </exception>
		public Task<IScimIdentity> GetIdentityAsync(string providerName, string providerInstanceName, string scimId, IdentityType identityType, bool includeSubattributes, int? maxResults)
		{
			// Whitespace-only names are rejected here, but providerInstanceName only has to be
			// non-null, so an empty instance name is allowed through.
			if (string.IsNullOrWhiteSpace(providerName))
			{
				throw new ArgumentException(nameof(providerName));
			}

			if (providerInstanceName == null)
			{
				throw new ArgumentException(nameof(providerInstanceName));
			}

			if (string.IsNullOrWhiteSpace(scimId))
			{
				throw new ArgumentException(nameof(scimId));
			}

			// Only Group and SCIMUser can be looked up. Any other type fails here before a
			// database context is opened.
			if (!identityType.Equals(IdentityType.Group) && !identityType.Equals(IdentityType.User))
			{
				throw new ArgumentException(nameof(identityType));
			}

			return GetIdentityInternalAsync(providerName, providerInstanceName, scimId, identityType, includeSubattributes, maxResults);
		}

		/// <summary>
		/// Gets an <see cref="IScimIdentity"/>.
		/// </summary>
		/// <param name="providerName">The name of the synchronization provider associated with this schema.</param>
		/// <param name="providerInstanceName">The name of the synchronization provider instance associated with this schema.</param>
		/// <param name="scimId">The SCIM identifier.</param>
		/// <param name="identityType">The type of identity.</param>
		/// <param name="includeSubattributes">A value indicating whether to include subattributes in the query.</param>
		/// <returns>
		///	An <see cref="IScimIdentity"/>.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// providerName
		/// or
		/// providerInstanceName
		/// or
		/// scimId
		/// or
		/// identityType
		/// </exception>
		public Task<IScimIdentity> GetIdentityAsync(string providerName, string providerInstanceName, string scimId, IdentityType identityType, bool includeSubattributes)
		{
			return GetIdentityAsync(providerName, providerInstanceName, scimId, identityType, includeSubattributes, default);
		}

		/// <summary>
		/// Gets a collection of <see cref="IScimIdentity" />s.
		/// </summary>
		/// <param name="providerName">The name of the synchronization provider associated with this schema.</param>
		/// <param name="providerInstanceName">The name of the synchronization provider instance associated with this schema.</param>
		/// <param name="scimIds">The collection of SCIM identifiers.</param>
		/// <returns>
		/// A collection of <see cref="IScimIdentity" />s.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// providerName
		/// or
		/// providerInstanceName
		/// or
		/// scimIds
		/// </exception>
		public Task<IEnumerable<IScimIdentity>> GetIdentitiesAsync(string providerName, string providerInstanceName, IEnumerable<string> scimIds)
		{
			if (string.IsNullOrWhiteSpace(providerName))
			{
				throw new ArgumentNullException(nameof(providerName));
			}

			if (providerInstanceName == null)
			{
				throw new ArgumentNullException(nameof(providerInstanceName));
			}

			// An empty id list is rejected the same way as a null one, so the query below always
			// has at least one id to match.
			if (scimIds == null || !scimIds.Any())
			{
				throw new ArgumentNullException(nameof(scimIds));
			}

			return GetIdentitiesInternalAsync(providerName, providerInstanceName, scimIds);
		}

		/// <summary>
		/// Gets an <see cref="IScimIdentity" />
		/// </summary>
		/// <param name="providerName">The name of the synchronization provider associated with this schema.</param>
		/// <param name="providerInstanceName">The name of the synchronization provider instance associated with this schema.</param>
		/// <param name="key">The key.</param>
		/// <param name="identityType">The type of identity.</param>
		/// <param name="includeSubattributes">A value indicating whether to include subattributes in the query.</param>
		/// <param name="maxResults">The maximum number of results to fetch - used for group member fetching.</param>
		/// <returns>
		///	An <see cref="IScimIdentity"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// providerName
		/// or
		/// providerInstanceName
		/// or
		/// key
		/// </exception>
		public Task<IScimIdentity> GetIdentityByKeyAsync(string providerName, string providerInstanceName, string key, IdentityType identityType, bool includeSubattributes, int? maxResults)
		{
			// Unlike the id lookup, the key lookup accepts whitespace-only values and does not
			// check identityType. An unsupported type is only rejected by the internal switch.
			if (string.IsNullOrEmpty(providerName))
			{
				throw new ArgumentNullException(nameof(providerName));
			}

			if (providerInstanceName == null)
			{
				throw new ArgumentNullException(nameof(providerInstanceName));
			}

			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException(nameof(key));
			}

			return GetIdentityByKeyInternalAsync(providerName, providerInstanceName, key, identityType, includeSubattributes, maxResults);
		}

		/// <summary>
		/// Gets an <see cref="IScimIdentity" />
		/// </summary>
		/// <param name="providerName">The name of the synchronization provider associated with this schema.</param>
		/// <param name="providerInstanceName">The name of the synchronization provider instance associated with this schema.</param>
		/// <param name="key">The key.</param>
		/// <param name="identityType">The type of identity.</param>
		/// <param name="includeSubattributes">A value indicating whether to include subattributes in the query.</param>
		/// <returns>
		///	An <see cref="IScimIdentity"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// providerName
		/// or
		/// providerInstanceName
		/// or
		/// key
		/// </exception>
		public Task<IScimIdentity> GetIdentityByKeyAsync(string providerName, string providerInstanceName, string key, IdentityType identityType, bool includeSubattributes)
		{
			return GetIdentityByKeyAsync(providerName, providerInstanceName, key, identityType, includeSubattributes, default);
		}

		/// <summary>
		///  Gets a collection of <see cref="IScimIdentity"/>'s.
		/// </summary>
		/// <param name="providerName">The name of the synchronization provider associated with this schema.</param>
		/// <param name="providerInstanceName">The name of the synchronization provider instance associated with this schema.</param>
		/// <param name="identityType">Type of the identity.</param>
		/// <param name="scimRequestOptions">The request options that shape the query.</param>
		/// <returns>
		/// An IScimIdentitys
		/// </returns>
		/// <exception cref="ArgumentException">
		/// providerName
		/// or
		/// providerInstanceName
		/// or
		/// identityType
		/// </exception>
		public Task<IPagedResult<IScimIdentity>> QueryIdentitiesAsync(string providerName, string providerInstanceName, IdentityType identityType, SourceCode.Models.Scim.RequestOptions.ScimRequestOptions scimRequestOptions)
		{
			if (string.IsNullOrWhiteSpace(providerName))
			{
				throw new ArgumentException(nameof(providerName));
			}

			if (providerInstanceName == null)
			{
				throw new ArgumentException(nameof(providerInstanceName));
			}

			if (!identityType.Equals(IdentityType.Group) && !identityType.Equals(IdentityType.User))
			{
				throw new ArgumentException(nameof(identityType));
			}

			return QueryIdentitiesInternalAsync(providerName, providerInstanceName, identityType, scimRequestOptions);
		}

		/// <summary>
		/// Gets a collection of <see cref="IScimIdentityProperty"/>'s.
		/// </summary>
		/// <param name="identityId">The database identity id.</param>
		/// <returns>
		/// A collection of <see cref="IScimIdentityProperty"/>'s
		/// </returns>
		/// <exception cref="ArgumentException">
		/// identityId
		/// </exception>
		public Task<IEnumerable<IScimIdentityProperty>> GetIdentityPropertiesAsync(int identityId)
		{
			// Zero is the only rejected id. Negative or unknown ids reach the database and return
			// an empty list when no identity matches.
			if (identityId == 0)
			{
				throw new ArgumentException(nameof(identityId));
			}

			return GetIdentityPropertiesInternalAsync(identityId);
		}

		internal async Task<IScimIdentity> GetIdentityInternalAsync(string providerName, string providerInstanceName, string id, IdentityType identityType, bool includeSubattributes, int? maxResults)
		{
			switch (identityType)
			{
				case IdentityType.User:
					return await GetUserInternalAsync(providerName, providerInstanceName, includeSubattributes, x => x.Identity.ScimID == id, maxResults).ConfigureAwait(false);
				case IdentityType.Group:
					return await GetGroupInternalAsync(providerName, providerInstanceName, includeSubattributes, x => x.Identity.ScimID == id, maxResults).ConfigureAwait(false);
				default:
					throw new ArgumentException(nameof(identityType));
			}
		}

		internal async Task<IScimIdentity> GetIdentityByKeyInternalAsync(string providerName, string providerInstanceName, string key, IdentityType identityType, bool includeSubattributes, int? maxResults)
		{
			switch (identityType)
			{
				case IdentityType.User:
					return await GetUserInternalAsync(providerName, providerInstanceName, includeSubattributes, x => x.Identity.Key == key, maxResults).ConfigureAwait(false);
				case IdentityType.Group:
					return await GetGroupInternalAsync(providerName, providerInstanceName, includeSubattributes, x => x.Identity.Key == key, maxResults).ConfigureAwait(false);
				default:
					throw new ArgumentException(nameof(identityType));
			}
		}

		private async Task<IEnumerable<IScimIdentity>> GetIdentitiesInternalAsync(string providerName, string providerInstanceName, IEnumerable<string> scimIds)
		{
			using (var context = new SyncEngineContext(ConnectionString))
			{
				// The id filter is applied after the projection, so scimIds.Contains is translated
				// over the projected identity. Ids with no live match are simply absent from the
				// result.
				var users = await BuildGetIdentityNoSubAttributeQuery(context, providerName, providerInstanceName)
				   .Select(x => new IdentityQueryResult { Identity = x })
				   .Where(x => scimIds.Contains(x.Identity.ScimID))
				   .ToListAsync()
				   .ConfigureAwait(false);

				// The cast runs lazily after the context is disposed. This works because the
				// identities were already materialised by ToListAsync.
				return users.Select(result => (ScimIdentity)result.Identity);
			}
		}

		internal async Task<IPagedResult<IScimIdentity>> QueryIdentitiesInternalAsync(string providerName, string providerInstanceName, IdentityType identityType, SourceCode.Models.Scim.RequestOptions.ScimRequestOptions scimRequestOptions)
		{
			switch (identityType)
			{
				case IdentityType.User:
					return await GetUsersInternalAsync(providerName, providerInstanceName, scimRequestOptions).ConfigureAwait(false);
				case IdentityType.Group:
					return await GetGroupsInternalAsync(providerName, providerInstanceName, scimRequestOptions).ConfigureAwait(false);
				default:
					throw new ArgumentException(nameof(identityType));
			}
		}

		private async Task<IEnumerable<IScimIdentityProperty>> GetIdentityPropertiesInternalAsync(int identityId)
		{
			using (var context = new SyncEngineContext(ConnectionString))
			{
				var identity = await context.Identities.FirstOrDefaultAsync(i => i.Id.Equals(identityId)).ConfigureAwait(false);

				// An unknown identity yields an empty list rather than null or an exception.
				if (identity == null)
				{
					return Enumerable.Empty<IScimIdentityProperty>();
				}

				// Properties are matched on provider instance and hash key, not on the identity
				// row id.
				var properties = await context.IdentityProperties.Where(w => w.ProviderInstanceId.Equals(identity.ProviderInstanceId) && w.HashKey.Equals(identity.HashKey)).ToListAsync().ConfigureAwait(false);
				return properties.Select(s => (ScimIdentityProperty)s).ToList<IScimIdentityProperty>();
			}
		}

		internal async Task<IPagedResult<IScimIdentity>> GetUsersInternalAsync(string providerName, string providerInstanceName, SourceCode.Models.Scim.RequestOptions.ScimRequestOptions scimRequestOptions)
		{
			using (var context = new SyncEngineContext(ConnectionString))
			{
				var pagedUsers = BuildGetUsersQuery(context, providerName, providerInstanceName, scimRequestOptions.IncludeSubAttributes, GetPredicate<UserIdentityQueryResult>(scimRequestOptions.QueryOption));
				var users = pagedUsers.ToList();

				// The single-function overload counts the same query it pages, which with
				// subattributes includes the manager join.
				var pagedUserQueryResult = await pagedUsers.ToPagedListAsync(scimRequestOptions.PagingOptions).ConfigureAwait(false);

				return AssembleScimUserIdentities(pagedUserQueryResult);
			}
		}

		internal async Task<IScimIdentity> GetGroupInternalAsync(string providerName, string providerInstanceName, bool includeSubattributes, Expression<Func<GroupIdentityQueryResult, bool>> predicate, int? maxResults)
		{
			using (var context = new SyncEngineContext(ConnectionString))
			{
				// Groups are never paged here. The options only carry includeSubattributes and
				// maxResults into the query builder.
				var query = BuildGetGroupsQuery(context, providerName, providerInstanceName, predicate, new SourceCode.Models.Scim.RequestOptions.ScimRequestOptions(null, null, includeSubattributes, maxResults));
				var results = await query.ToListAsync().ConfigureAwait(false);
				// When nothing matches, the assembled result is empty and FirstOrDefault returns
				// null.
				return AssembleScimGroupIdentities(results).Results.FirstOrDefault();
			}
		}

		internal async Task<IScimIdentity> GetUserInternalAsync(string providerName, string providerInstanceName, bool includeSubattributes, Expression<Func<UserIdentityQueryResult, bool>> predicate, int? maxResults)
		{
			using (var context = new SyncEngineContext(ConnectionString))
			{
				var users = BuildGetUsersQuery(context, providerName, providerInstanceName, includeSubattributes, predicate);
				// FirstOrDefaultAsync may return null. The list then holds a single null, which
				// the assembler skips, so the method returns null.
				var user = new List<UserIdentityQueryResult> {
					await users.FirstOrDefaultAsync().ConfigureAwait(false)
				};
				return AssembleScimUserIdentities(user).Results.FirstOrDefault();
			}
		}
		internal async Task<IPagedResult<IScimIdentity>> GetGroupsInternalAsync(string providerName, string providerInstanceName, SourceCode.Models.Scim.RequestOptions.ScimRequestOptions scimRequestOptions)
		{
			using (var context = new SyncEngineContext(ConnectionString))
			{
				var predicate = GetPredicate<GroupIdentityQueryResult>(scimRequestOptions.QueryOption);
				var pagedGroups = BuildGetGroupsQuery(context, providerName, providerInstanceName, predicate, scimRequestOptions);

				// The count comes from a query without subattributes, so member join rows do not
				// inflate the total group count.
				var getTotalCount = new Func<IQueryable<GroupIdentityQueryResult>>(() =>
				{
					return BuildGetGroupsCountQuery(context, providerName, providerInstanceName, predicate, scimRequestOptions);
				});

				var pagedGroupQueryResult = await pagedGroups.ToPagedListAsync(getTotalCount, scimRequestOptions.PagingOptions).ConfigureAwait(false);
				return AssembleScimGroupIdentities(pagedGroupQueryResult);
			}
		}

		internal IQueryable<Models.Identity> BuildGetIdentityNoSubAttributeQuery(SyncEngineContext context, string providerName, string providerInstanceName)
		{
			// Trailing slashes are trimmed from the instance name so that "name/" and "name" match
			// the same row. Identities with status 3 are always excluded from every query built on
			// this.
			return context.Identities.Include(x => x.ProviderInstance.Provider)
							   .Where(i => i.ProviderInstance.Provider.Name.Equals(providerName) && i.ProviderInstance.Name.Equals(providerInstanceName.TrimEnd('/')) && (int)i.Status != 3);
		}

		internal IQueryable<Models.Identity> BuildGetGroupNoSubAttributeQuery(SyncEngineContext context, string providerName, string providerInstanceName)
		{
			return BuildGetIdentityNoSubAttributeQuery(context, providerName, providerInstanceName).Where(identity => identity.Type == IdentityType.Group);
		}

		internal IQueryable<Models.Identity> BuildGetUsersNoSubAttributeQuery(SyncEngineContext context, string providerName, string providerInstanceName)
		{
			return BuildGetIdentityNoSubAttributeQuery(context, providerName, providerInstanceName).Where(identity => identity.Type == IdentityType.User);
		}

		internal IQueryable<UserIdentityQueryResult> BuildGetUsersQuery(SyncEngineContext context, string providerName, string providerInstanceName, bool includeSubattributes, Expression<Func<UserIdentityQueryResult, bool>> predicate)
		{
			var usersNoSubAttributes = BuildGetUsersNoSubAttributeQuery(context, providerName, providerInstanceName);

			if (!includeSubattributes)
			{
				return usersNoSubAttributes
				   .Select(x => new UserIdentityQueryResult { Identity = x })
				   .Where(predicate);
			}

			// The manager is found by self-joining users on ManagerHashKey to HashKey. The left
			// join keeps users that have no manager.
			return usersNoSubAttributes
				.GroupJoin(usersNoSubAttributes,
						identity => identity.ManagerHashKey,
						manager => (long?)manager.HashKey,
						(identity, managers) => new { User = identity, Managers = managers })
				.SelectMany(
					groupedManagersResult => groupedManagersResult.Managers.DefaultIfEmpty(),
						(previousResult, manager) => new UserIdentityQueryResult
						{
							Identity = previousResult.User,
							Manager = manager,
							Properties = context.IdentityProperties.Where(p => p.HashKey == previousResult.User.HashKey && p.ProviderInstanceId == previousResult.User.ProviderInstanceId)
						})
					.Where(i => i.Manager == null || i.Manager.ProviderInstanceId == i.Identity.ProviderInstanceId)
					.OrderBy(i => string.IsNullOrEmpty(i.Identity.DisplayName) ? i.Identity.Name : i.Identity.DisplayName)
					.Where(predicate);
		}

		/// <summary>
		/// scimRequestOptions is not used. The count only applies the filter predicate to
		/// non-deleted groups of the provider instance.
		/// </summary>
		internal IQueryable<GroupIdentityQueryResult> BuildGetGroupsCountQuery(SyncEngineContext context, string providerName, string providerInstanceName, Expression<Func<GroupIdentityQueryResult, bool>> predicate, SourceCode.Models.Scim.RequestOptions.ScimRequestOptions scimRequestOptions)
		{
			return BuildGetGroupNoSubAttributeQuery(context, providerName, providerInstanceName)
				.Select(x => new GroupIdentityQueryResult { Identity = x })
				.Where(predicate);
		}

		/// <summary>
		/// Groups and orders results.
		/// </summary>
		/// <param name="userIdentityResults">The user identity results to filter.</param>
		/// <returns>A list of SCIM users.</returns>
		private IPagedResult<IScimIdentity> AssembleScimUserIdentities(IEnumerable<UserIdentityQueryResult> userIdentityResults)
		{
			var pagedResult = new PagedResult<IScimIdentity>();

			foreach (var result in userIdentityResults)
			{
				// Null entries, such as a lookup that found nothing, are skipped rather than cast.
				if (result == null)
				{
					continue;
				}

				ScimIdentity scimIdentity = (ScimIdentity)result.Identity;
				scimIdentity.Manager = (ScimIdentity)result.Manager;
				scimIdentity.Properties = result.Properties?.Where(x => x != null).Select(x => (ScimIdentityProperty)x);

				pagedResult.Results.Add(scimIdentity);
			}

			// This count covers the assembled rows only. The paged overload overwrites it with the
			// query total.
			pagedResult.TotalRowCount = pagedResult.Results.Count;

			return pagedResult;
		}

		private IPagedResult<IScimIdentity> AssembleScimUserIdentities(PagedResult<UserIdentityQueryResult> pagedUserResult)
		{
			IPagedResult<IScimIdentity> response = AssembleScimUserIdentities(pagedUserResult.Results);
			response.TotalRowCount = pagedUserResult.TotalRowCount;
			response.StartIndex = pagedUserResult.StartIndex;
			response.PageSize = pagedUserResult.PageSize;

			return response;
		}

		private IPagedResult<IScimIdentity> AssembleScimGroupIdentities(PagedResult<GroupIdentityQueryResult> pagedGroupResult)
		{
			IPagedResult<IScimIdentity> response = AssembleScimGroupIdentities(pagedGroupResult.Results);
			// A zero total, which happens when no page was requested, falls back to the number of
			// assembled groups.
			response.TotalRowCount = pagedGroupResult.TotalRowCount == 0 ? response.Results.Count : pagedGroupResult.TotalRowCount;
			response.StartIndex = pagedGroupResult.StartIndex;
			response.PageSize = pagedGroupResult.PageSize;

			return response;
		}

		/// <summary>
		/// Groups and orders results.
		/// </summary>
		/// <param name="groupIdentityResults">The group identity results to filter.</param>
		/// <returns>A list of SCIM groups.</returns>
		private PagedResult<IScimIdentity> AssembleScimGroupIdentities(IEnumerable<GroupIdentityQueryResult> groupIdentityResults)
		{
			var pagedResult = new PagedResult<IScimIdentity>();
			// Rows are grouped by the Identity instance, which relies on EF returning one tracked
			// instance per group row. Each group's member rows then collapse into one group with
			// its Members list.
			var grouped = groupIdentityResults.GroupBy(x => x.Identity).Select(resultSet => new
			{
				Identity = resultSet.Key,
				Members = resultSet.Where(x => x.Member != null).Select(x => x.Member),
			});

			foreach (var result in grouped)
			{
				ScimIdentity scimIdentity = (ScimIdentity)result.Identity;
				scimIdentity.Members = result.Members.Select(x => (ScimIdentity)x);
				pagedResult.Results.Add(scimIdentity);
			}

			return pagedResult;
		}

		/// <summary>
		/// Builds a predicate.
		/// </summary>
		/// <param name="options">The filter options.</param>
		/// <returns>An <see cref="Expression{TDelegate}" /> for the specified collection of filter options.</returns>
		internal Expression<Func<T, bool>> GetPredicate<T>(List<ScimQueryOption> options)
			where T : IIdentityQueryResult
		{
			// A missing or empty filter list matches everything.
			if (options == null || !options.Any())
			{
				return x => true;
			}

			var predicates = new List<Expression<Func<T, bool>>>();

			foreach (var option in options)
			{
				var predicate = GetPredicate<T>(option);
				var additionalOption = option.AdditionalOption;
				while (additionalOption != null)
				{
					var additionalPredicate = GetPredicate<T>(additionalOption);
					// Options chained through AdditionalOption are ANDed. The earlier body's
					// parameter is swapped for the new lambda's parameter so that both bodies
					// share one parameter.
					predicate = Expression.Lambda<Func<T, bool>>(Expression.AndAlso(new SwapVisitor(predicate.Parameters.First(), additionalPredicate.Parameters.First()).Visit(predicate.Body), additionalPredicate.Body), additionalPredicate.Parameters);
					additionalOption = additionalOption.AdditionalOption;
				}

				predicates.Add(predicate);
			}

			// Top-level options are ORed. For example [a AND b, c] becomes (a AND b) OR c.
			var filter = predicates[0];

			for (int i = 1; i < predicates.Count; i++)
			{
				var nextPredicate = predicates[i];
				filter = Expression.Lambda<Func<T, bool>>(Expression.OrElse(new SwapVisitor(filter.Parameters.First(), nextPredicate.Parameters.First()).Visit(filter.Body), nextPredicate.Body), nextPredicate.Parameters);
			}

			return filter;
		}

		/// <summary>
		/// Builds a predicate from the corresponding filter option.
		/// </summary>
		/// <param name="option">The filter option.</param>
		/// <returns>An <see cref="Expression{TDelegate}" /> based on the supplied filter option.</returns>
		/// <exception cref="NotSupportedException">If an unsupported comparison operator is specified.</exception>
		internal Expression<Func<T, bool>> GetPredicate<T>(ScimQueryOption option)
			where T : IIdentityQueryResult
		{
			string GetScimQueryAttributeMemberValue()
			{
				// The filter attribute name is taken from its EnumMember value when one is
				// present, otherwise from the enum name. This name must match a property on
				// IScimIdentity.
				EnumMemberAttribute enumMemberAttribute = typeof(SourceCode.Models.Scim.Enums.ScimQueryAttribute).GetMember(option.Attribute.ToString()).FirstOrDefault()?.GetCustomAttributes(false).OfType<EnumMemberAttribute>().FirstOrDefault();
				if (enumMemberAttribute != null)
				{
					return enumMemberAttribute.Value;
				}

				return option.Attribute.ToString();
			}

			if (option == null)
			{
				return x => true;
			}

			var identityProperty = GetIdentityProperty(typeof(Sync.Identity.Interfaces.IScimIdentity), GetScimQueryAttributeMemberValue());
			var xparam = Expression.Parameter(typeof(T));
			PropertyDescriptor scimDescriptor = null;
			// Manager attributes are read from the Manager navigation and member attributes from
			// Member. Everything else is read from Identity. T must expose the chosen property, or
			// GetIdentityProperty throws.
			switch (option.Attribute)
			{
				case SourceCode.Models.Scim.Enums.ScimQueryAttribute.ManagerValue:
				case SourceCode.Models.Scim.Enums.ScimQueryAttribute.ManagerDisplayName:
					scimDescriptor = GetIdentityProperty(typeof(T), nameof(UserIdentityQueryResult.Manager));
					break;
				case SourceCode.Models.Scim.Enums.ScimQueryAttribute.MemberDisplay:
				case SourceCode.Models.Scim.Enums.ScimQueryAttribute.MemberValue:
					scimDescriptor = GetIdentityProperty(typeof(T), nameof(GroupIdentityQueryResult.Member));
					break;
				default:
					scimDescriptor = GetIdentityProperty(typeof(T), nameof(UserIdentityQueryResult.Identity));
					break;
			}

			var xfilter = Expression.Property(xparam, scimDescriptor.Name);
			xfilter = Expression.Property(xfilter, identityProperty.Name);
			Expression predicate;
			switch (option.Operator)
			{
				case SourceCode.Models.Scim.Enums.ComparisonOperator.Equals:
					// The constant is typed to the target property, so option.Value must be
					// convertible to that type or Expression.Constant throws.
					predicate = Expression.Equal(xfilter, Expression.Constant(option.Value, identityProperty.PropertyType));
					break;
				case SourceCode.Models.Scim.Enums.ComparisonOperator.NotEquals:
					predicate = Expression.NotEqual(xfilter, Expression.Constant(option.Value, identityProperty.PropertyType));
					break;
				case SourceCode.Models.Scim.Enums.ComparisonOperator.StartsWith:
				case SourceCode.Models.Scim.Enums.ComparisonOperator.EndsWith:
				case SourceCode.Models.Scim.Enums.ComparisonOperator.Contains:
					// The operator's enum name is used as the string method name, so StartsWith,
					// EndsWith and Contains must keep names that match System.String methods.
					predicate = Expression.Call(xfilter, option.Operator.ToString(), null, Expression.Constant(option.Value));
					break;
				default:
					throw new NotSupportedException(Enum.GetName(typeof(SourceCode.Models.Scim.Enums.ComparisonOperator), option.Operator));
			}

			return Expression.Lambda<Func<T, bool>>(predicate, xparam);
		}

		/// <summary>
		/// Gets the property descriptor.
		/// </summary>
		/// <param name="type">The type to get the descriptor from.</param>
		/// <param name="propName">Name of the property to retrieve the descriptor for.</param>
		/// <returns>A <see cref="PropertyDescriptor" /> representing the specific dotnet property.</returns>
		/// <exception cref="ArgumentException">Property with name '{0}' not found for type '{1}'.</exception>
		internal PropertyDescriptor GetIdentityProperty(Type type, string propName)
		{
			// The lookup ignores case, so a SCIM name like "displayName" finds DisplayName.
			var property = TypeDescriptor.GetProperties(type).Find(propName, true);

			if (property == null)
			{
				throw new ArgumentException($"Property with name '{propName}' not found for type '{type.Name}'");
			}

			return property;
		}
	}
}
