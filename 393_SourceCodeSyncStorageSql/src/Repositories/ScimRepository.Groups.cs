/*
 * Builds the group query for SCIM reads. Without sub-attributes it yields one row per group. With
 * sub-attributes it yields one row per group and member pair, using a per-group subquery that
 * DefaultIfEmpty turns into a left join. The caller's predicate is applied last, to the combined
 * rows.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Repositories
{
	public partial class ScimRepository
	{
		/// <summary>
		/// Groups of the provider instance. With subattributes each group comes once for every
		/// enabled member link (at most MaxResults of them), or once with no member.
		/// </summary>
		internal IQueryable<GroupIdentityQueryResult> BuildGetGroupsQuery(SyncEngineContext context, string providerName, string providerInstanceName, Expression<Func<GroupIdentityQueryResult, bool>> predicate, ScimRequestOptions scimRequestOptions)
		{
			var groups = BuildGetGroupNoSubAttributeQuery(context, providerName, providerInstanceName);

			// A null options object is treated the same as one that excludes sub-attributes.
			if (scimRequestOptions == null || !scimRequestOptions.IncludeSubAttributes)
			{
				return groups
					.Select(x => new GroupIdentityQueryResult { Identity = x })
					.Where(predicate);
			}

			var identities = BuildGetIdentityNoSubAttributeQuery(context, providerName, providerInstanceName);
			// The link type is compared as a byte, matching how the Type column is stored.
			var links = context.IdentityLinks.Where(link => link.Enabled && link.Type == (byte)LinkType.Member);
			// No MaxResults means no limit. Take applies within each group, so two groups with
			// MaxResults = 5 can give up to 10 rows.
			int maxResults = scimRequestOptions.MaxResults ?? int.MaxValue;

			// A member is matched by instance id and the link's target hash key. A group with no
			// matching member still yields one row whose Member is null.
			return (from grp in groups
					from member in (from link in links
									where link.ProviderInstanceId == grp.ProviderInstanceId && link.SourceHashKey == grp.HashKey
									join identity in identities
										on new { link.ProviderInstanceId, HashKey = link.TargetHashKey } equals new { identity.ProviderInstanceId, identity.HashKey }
									select identity).Take(maxResults).DefaultIfEmpty()
					select new GroupIdentityQueryResult { Identity = grp, Member = member })
				.Where(predicate);
		}
	}
}
