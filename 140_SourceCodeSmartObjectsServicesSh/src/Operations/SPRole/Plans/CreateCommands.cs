/*
 * Builds the command that creates a SharePoint role definition. It writes the role's name,
 * description, order and base permissions into the context's shared plan data, then wraps the
 * role-creation query in a command that reads that data when the plan runs.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint.Operations;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public static class CreateCommands
    {
        public static SPClientCommand CreateRoleCommand(ClientExecutionPlanContext clientExecutionPlanContext, 
            string roleName, 
            string description, 
            string order,
            string basePermissions, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.RoleName = roleName;
            planData.RoleDescription = description;
            // Order arrives already formatted as text, so any numeric conversion happens before
            // this call.
            planData.RoleOrder = order;
            planData.RoleBasePermissions = basePermissions;

            // Only a missing retrieval list is filled with the full set, so a list placed earlier
            // by a caller is kept.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals"))
            {
                planData.RoleRetrievals = PropertyRetrievals.GetRoleRetrievals();
            }

            RunResultQuery<RoleDefinition> command = new RoleFunctions().CreateRole;

            return new SPClientCommand(isTerminal, command, clientExecutionPlanContext);
        }
    }
}
