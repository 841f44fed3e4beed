/*
 * Builds SharePoint client commands that update a role definition or change which users and groups
 * belong to a role. Each factory writes its arguments as named properties onto the dynamic plan
 * data of the given execution plan context. It then wraps a RoleFunctions method in a query
 * delegate and returns an SPClientCommand bound to that same context, so the values reach the
 * function through the plan data rather than as arguments. The isTerminal flag is passed through
 * to the command unchanged.
 */
using SourceCode.Logging.Tracing;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public static class UpdateCommands
    {
        public static SPClientCommand UpdateRoleCommand(ClientExecutionPlanContext clientExecutionPlanContext, string roleName, string description, string order, string basePermissions, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // These properties stay on the shared plan data, so building a second command on the
            // same context replaces RoleName and the other values the first command would read.
            planData.RoleName = roleName;
            planData.RoleDescription = description;
            // Order and base permissions are stored as the strings given, with no parsing or
            // checks here.
            planData.RoleOrder = order;
            planData.RoleBasePermissions = basePermissions;

            // UpdateRole yields a RoleDefinition, so it is wrapped in a typed result query; the
            // other commands use void queries.
            RunResultQuery<RoleDefinition> runResultQuery = new RunResultQuery<RoleDefinition>(new RoleFunctions().UpdateRole);

            return new SPClientCommand(isTerminal, runResultQuery, clientExecutionPlanContext);
        }

        public static SPClientCommand AddUserToRoleCommand(ClientExecutionPlanContext clientExecutionPlanContext, string userLoginName, string roleName, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            if (clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals") == false)
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalRoleRetrievals();

            // The user is identified by login name, while the group commands below use a numeric
            // id.
            planData.RoleName = roleName;
            planData.UserLoginName = userLoginName;

            RunVoidQuery runVoidQuery = new RunVoidQuery(new RoleFunctions().AddUserToRole);

            return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
        }

        public static SPClientCommand RemoveUserFromGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext, string userLoginName, string roleName, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            if (clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals") == false)
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalRoleRetrievals();

            planData.RoleName = roleName;
            planData.UserLoginName = userLoginName;

            // The command is built on RemoveUserFromRole, so it takes the user out of the named
            // role.
            RunVoidQuery runVoidQuery = new RunVoidQuery(new RoleFunctions().RemoveUserFromRole);

            return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
        }

        public static SPClientCommand AddGroupToRoleCommand(ClientExecutionPlanContext clientExecutionPlanContext, int groupId, string roleName, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            if (clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals") == false)
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalRoleRetrievals();

            planData.RoleName = roleName;
            // GroupId is stored as an int, unlike the string role values.
            planData.GroupId = groupId;

            RunVoidQuery runVoidQuery = new RunVoidQuery(new RoleFunctions().AddGroupToRole);

            return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
        }

        public static SPClientCommand RemoveGroupFromRoleCommand(ClientExecutionPlanContext clientExecutionPlanContext, int groupId, string roleName, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            if (clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals") == false)
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalRoleRetrievals();

            planData.RoleName = roleName;
            planData.GroupId = groupId;

            RunVoidQuery runVoidQuery = new RunVoidQuery(new RoleFunctions().RemoveGroupFromRole);

            return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
        }
    }
}
