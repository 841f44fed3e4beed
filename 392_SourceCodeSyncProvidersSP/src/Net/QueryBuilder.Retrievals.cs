using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using Group = Microsoft.SharePoint.Client.Group;

namespace SourceCode.Sync.Providers.SP.Net
{
    internal static partial class QueryBuilder
    {
        /// <summary>
        /// What a user query loads: its id, names, mail and principal type.
        /// </summary>
        internal static Expression<Func<User, object>>[] GetMinimalUserRetrievals() => new Expression<Func<User, object>>[]
        {
            u => u.Id,
            u => u.LoginName,
            u => u.Title,
            u => u.Email,
            u => u.PrincipalType,
        };

        /// <summary>
        /// What a group query loads: its id and names.
        /// </summary>
        internal static Expression<Func<Group, object>>[] GetMinimalGroupRetrievals() => new Expression<Func<Group, object>>[]
        {
            g => g.Id,
            g => g.LoginName,
            g => g.Title,
        };
    }
}
