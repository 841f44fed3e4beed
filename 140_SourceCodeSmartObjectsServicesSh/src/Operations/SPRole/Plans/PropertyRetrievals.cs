/*
 * Supplies the RoleDefinition properties that the client should load, as expression arrays kept in
 * plan data under RoleRetrievals. The full set is used when creating a role, and a two-property
 * set is used when removing permissions.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq.Expressions;
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public static class PropertyRetrievals
    {
        public static Expression<Func<RoleDefinition, object>>[] GetRoleRetrievals()
        {
            return new Expression<Func<RoleDefinition, object>>[] {
                rd => rd.Id,
                rd => rd.Name,
                rd => rd.Description,
                rd => rd.BasePermissions,
                rd => rd.Order,
                rd => rd.RoleTypeKind,
            };
        }

        /// <summary>
        /// Each call returns a new array, so a caller can change its copy without affecting other
        /// plans.
        /// </summary>
        public static Expression<Func<RoleDefinition, object>>[] GetMinimalRoleRetrievals()
        {
            return new Expression<Func<RoleDefinition, object>>[] {
                rd => rd.Id,
                rd => rd.BasePermissions,
            };
        }
    }
}
