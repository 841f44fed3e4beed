/*
 * Supplies lists of Group property expressions that the plans store under GroupRetrievals in plan
 * data. The full list, used on create, covers identity, membership and join/leave settings, the
 * current user's rights and the owner. The minimal list, used on delete, covers only id, title and
 * login name. Each call returns a new array.
 */
using System;
using System.Linq.Expressions;
using Group = Microsoft.SharePoint.Client.Group;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    internal static class PropertyRetrievals
    {
        /// <summary>
        /// Owner.LoginName reaches through the related owner principal rather than a value held on
        /// the group itself.
        /// </summary>
        public static Expression<Func<Group, object>>[] GetGroupRetrievals() {
            return new Expression<Func<Group, object>>[]
            {
                g => g.Id,
                g => g.Title,
                g => g.Description,
                g => g.AllowMembersEditMembership,
                g => g.AllowRequestToJoinLeave,
                g => g.AutoAcceptRequestToJoinLeave,
                g => g.CanCurrentUserEditMembership,
                g => g.CanCurrentUserManageGroup,
                g => g.CanCurrentUserViewMembership,
                g => g.Owner.LoginName,
                g => g.OwnerTitle,
                g => g.OnlyAllowMembersViewMembership,
                g => g.PrincipalType,
                g => g.RequestToJoinLeaveEmailSetting
            };
        }
        public static Expression<Func<Group, object>>[] GetMinimalGroupRetrievals()
        {
            return new Expression<Func<Group, object>>[]
            {
                g => g.Id,
                g => g.Title,
                g => g.LoginName
            };
        }
    }
}
