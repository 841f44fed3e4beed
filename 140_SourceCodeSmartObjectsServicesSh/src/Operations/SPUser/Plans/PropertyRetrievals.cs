using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans
{
    /// <summary>
    /// Property retrievals for SharePoint entities used in connector plans
    /// </summary>
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Gets the user retrievals.
        /// </summary>
        public static Expression<Func<User, object>>[] GetUserRetrievals()
        {
            // The full set loads every user field that CreateTableRowForFields writes, plus
            // UserId.
            return new Expression<Func<User, object>>[]
            {
                u => u.Id,
                u => u.Title,
                u => u.Email,
                u => u.LoginName,
                u => u.IsSiteAdmin,
                u => u.PrincipalType,
                u => u.UserId
            };
        }

        /// <summary>
        /// Gets the user retrievals minimal.
        /// </summary>
        public static Expression<Func<User, object>>[] GetMinimalUserRetrievals()
        {
            // Only Id and LoginName are loaded, so other user fields stay unavailable unless the
            // caller supplies its own retrievals.
            return new Expression<Func<User, object>>[]
            {
                u => u.Id,
                u => u.LoginName
            };
        }

    

        /// <summary>
        /// Gets the user values with the groups the user is in.
        /// </summary>
        public static Expression<Func<User, object>>[] GetUserGroupsRetrievals()
        {
            return new Expression<Func<User, object>>[]
            {
                u => u.Id,
                u => u.Title,
                u => u.Email,
                u => u.LoginName,
                u => u.PrincipalType,
                u => u.Groups
            };
        }
    }
}
