/*
 * Builds commands that delete a role or remove permissions from one. Each builder stores its
 * inputs in the context's shared plan data, and the role query named in the command reads them
 * back when the plan runs.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public static class DeleteCommands
    {
        public static SPClientCommand DeleteRoleCommand(ClientExecutionPlanContext clientExecutionPlanContext, string roleName, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.RoleName = roleName;

            RunVoidQuery command = new RoleFunctions().DeleteRole;

            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }

        public static SPClientCommand DeleteRolePermissionCommand(ClientExecutionPlanContext clientExecutionPlanContext, string roleName, string rolePermission, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.RoleName = roleName;

            // The minimal Id and BasePermissions set replaces a retrieval list only when one is
            // already in the plan data; if none exists, none is added here.
            if (clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals"))
            {
                planData.RoleRetrievals = PropertyRetrievals.GetMinimalRoleRetrievals();
            }

            // A semicolon anywhere makes it the only separator, otherwise commas are used. For
            // example, "A;B,C" yields "A" and "B,C", and "A,,B" yields "A" and "B" because empty
            // entries are dropped.
            string delimiter = rolePermission.Contains(";") ? ";" : ",";
            string[] permissions = rolePermission.Split(new string[] { delimiter }, System.StringSplitOptions.RemoveEmptyEntries);
            planData.BasePermissions = permissions.ToList();

            RunVoidQuery command = new RoleFunctions().DeleteRolePermission;

            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }
    }
}
