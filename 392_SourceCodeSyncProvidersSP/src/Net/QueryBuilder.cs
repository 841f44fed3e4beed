using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using Group = Microsoft.SharePoint.Client.Group;

namespace SourceCode.Sync.Providers.SP.Net
{
    /// <summary>
    /// Responsible for building queries to obtain changes for the specified SharePoint site.
    /// </summary>
    internal static partial class QueryBuilder
    {
        private static readonly ParameterExpression IdFilterGroupParameter = Expression.Parameter(typeof(Group), "Parameter Expression");

        private static readonly ParameterExpression IdFilterUserParameter = Expression.Parameter(typeof(User), "Parameter Expression");

        /// <summary>
        /// Returns a query for obtaining changes for users, groups and membership thereby
        /// based on a token which indicates the most recent change.
        /// </summary>
        /// <param name="reliableSpContext">The reliable sp context.</param>
        /// <param name="startChangeToken">The change token.</param>
        /// <returns>Change query object.</returns>
        internal static ChangeQuery GetChangeLogQuery(IReliableSpContext reliableSpContext, ChangeToken startChangeToken)
        {
            if (reliableSpContext == null)
            {
                throw new ArgumentNullException(nameof(reliableSpContext));
            }

            // Loading the site only queues the request; nothing is fetched until the context
            // executes its query.
            Site site = reliableSpContext.SpClientContext.Site;
            reliableSpContext.SpClientContext.Load(site);

            // Principal must always be true as we need to get changes for users and groups!
            var changeQuery = new ChangeQuery(false, true)
            {
                // Which changes to get, we want User, Group and GroupMembership changes only
                ChangeTokenStart = startChangeToken,

                // Changes to users, one should also use UserDeleted
                User = true,

                // Changes to groups
                Group = true,

                // Changes types
                Add = true,
                Update = true,
                DeleteObject = true,

                // Change as a result of a SPWeb.Update() or Microsoft.SharePoint.WebControls.UserInformationService.AddUserToSite()!
                SystemUpdate = true,

                // This type of change is seldomly used but is noteworthy. It represents a change in the context of a rename
                // user or rename group operations.
                Rename = true,

                // This type of change represents a restore operation where a user is restored from the recycle bin, which could
                // potentially happen if a user account is deleted but then changes are being fetched wherein it should be picked up
                // as a restore operation instead of deleted.
                Restore = true,

                // Changes as a result of a SPGroup.AddUser() or Microsoft.SharePoint.WebControls.UserInformationService.AddUserToGroup()!
                GroupMembershipAdd = true,

                // Changes as a result of a SPGroup.RemoveUser()
                GroupMembershipDelete = true
            };

            return changeQuery;
        }

        /// <summary>
        /// Builds the REST path that lists site users rather than groups.
        /// </summary>
        internal static string GetUsersRestQuery(string siteUrl)
        {
            return GetRestQuery(true, siteUrl);
        }

        internal static string GetGroupsRestQuery(string siteUrl)
        {
            return GetRestQuery(false, siteUrl);
        }

        internal static IQueryable<Group> GetGroupsQuery(
            IEnumerable<int> groupIds,
            IReliableSpContext reliableSpContext)
        {
            if (reliableSpContext == null)
            {
                throw new ArgumentNullException(nameof(reliableSpContext));
            }

            IQueryable<Group> groupsQuery = reliableSpContext.SpClientContext.Web.SiteGroups.IncludeWithDefaultProperties(GetMinimalGroupRetrievals());

            // An empty id collection yields null here, so no Where is applied and every site group
            // is returned rather than none.
            BinaryExpression whereExpression = BuildGroupBinaryExpressionForIds(groupIds, true);

            if (whereExpression != null)
            {
                ParameterExpression pe = IdFilterGroupParameter;

                MethodCallExpression whereMethodCall = Expression.Call(
                    typeof(Queryable),
                    "Where",
                    new[] { groupsQuery.ElementType },
                    groupsQuery.Expression,
                    Expression.Lambda<Func<Group, bool>>(whereExpression, new[] { pe }));

                groupsQuery = groupsQuery.Provider.CreateQuery<Group>(whereMethodCall);
            }

            return groupsQuery.AsQueryable();
        }

        internal static IQueryable<User> GetUsersQuery(
            IEnumerable<int> userIds,
            IReliableSpContext reliableSpContext)
        {
            if (reliableSpContext == null)
            {
                throw new ArgumentNullException(nameof(reliableSpContext));
            }

            IQueryable<User> usersQuery = reliableSpContext.SpClientContext.Web.SiteUsers.IncludeWithDefaultProperties(GetMinimalUserRetrievals());

            BinaryExpression whereExpression = BuildGroupBinaryExpressionForIds(userIds, false);

            if (whereExpression != null)
            {
                ParameterExpression pe = IdFilterUserParameter;

                MethodCallExpression whereMethodCall = Expression.Call(
                    typeof(Queryable),
                    "Where",
                    new[] { usersQuery.ElementType },
                    usersQuery.Expression,
                    Expression.Lambda<Func<User, bool>>(whereExpression, new[] { pe }));

                usersQuery = usersQuery.Provider.CreateQuery<User>(whereMethodCall);
            }

            return usersQuery.AsQueryable();
        }

        /// <summary>
        /// Only the site Id is requested, keeping the load to a single property.
        /// </summary>
        internal static Expression<Func<Site, object>>[] GetMinimalSiteRetrievals() => new Expression<Func<Site, object>>[]
        {
            s => s.Id,
        };

        /// <summary>
        /// Returns the REST query path to get site groups or users depending on the value of 'userQuery' field.
        /// </summary>
        /// <param name="userQuery">
        ///   If 'true', returns the query path to get users.
        ///   If 'false', returns the query path to get groups.
        /// </param>
        /// <param name="siteUrl"> URL of the site whose users or groups are sought. </param>
        /// <returns> REST API for getting sharepoint site groups/users </returns>
        private static string GetRestQuery(bool userQuery, string siteUrl)
        {
            if (siteUrl == null)
            {
                throw new ArgumentNullException(nameof(siteUrl));
            }

            // Both paths order by Id ascending; the group path also expands Users so each group's
            // members arrive in the same response.
            string apiPath = userQuery ? "_api/web/siteusers?$select=" + SpoIdentityProvider.UserPropertiesQueryString + "&$orderby=Id asc" : "_api/web/sitegroups?$select=" + SpoIdentityProvider.GroupPropertiesQueryString + ",Users/Id,Users/Title,Users/LoginName,Users/Email&$expand=Users&$orderby=Id asc";
            return siteUrl.EndsWith("/", StringComparison.Ordinal) ? siteUrl + apiPath : siteUrl + ("/" + apiPath);
        }

        /// <summary>
        /// Builds the group binary expression for identifiers.
        /// </summary>
        /// <param name="idCollection">The identifier collection.</param>
        /// <param name="isGroup">if set to <c>true</c> [is group].</param>
        /// <returns>BinaryExpression.</returns>
        private static BinaryExpression BuildGroupBinaryExpressionForIds(IEnumerable<int> idCollection, bool isGroup)
        {
            if (idCollection == null)
            {
                throw new ArgumentNullException(nameof(idCollection));
            }

            // The flag is passed as true for groups and false for users, so the parameter type
            // matches the element type of the query being filtered.
            // The shared parameter for the element type is used, so the lambda built by the
            // caller binds the same ParameterExpression object as the body.
            ParameterExpression pe = isGroup ? IdFilterGroupParameter : IdFilterUserParameter;

            // leftParamExpression - the left hand of the expression
            Expression leftParamExpression = null;

            // rightParamExpression refers to the right hand of the expression
            // Note that we are mutating this so it starts out being null
            BinaryExpression rightParamExpression = null;

            // Ids are folded left into a chain of OrElse nodes, for example ids 3, 5, 9 give ((Id
            // == 3 || Id == 5) || Id == 9); duplicates simply add a redundant comparison.
            foreach (int idValue in idCollection)
            {
                Expression propertyNameParamaterExpression = Expression.Property(pe, "Id");
                Expression propertyValueParamaterExpression = Expression.Constant(idValue);
                rightParamExpression = Expression.Equal(propertyNameParamaterExpression, propertyValueParamaterExpression);

                if (leftParamExpression != null)
                {
                    rightParamExpression = Expression.OrElse(leftParamExpression, rightParamExpression);
                }

                leftParamExpression = rightParamExpression;
            }

            // Null when the collection is empty, which callers treat as "no filter".
            return rightParamExpression;
        }
    }
}
