/*
 * Builds the SharePoint client commands that read role definitions. Each method stores its inputs
 * on the context's dynamic PlanData, wraps a RoleFunctions method in a RunResultQuery delegate and
 * returns an SPClientCommand bound to that same context, so the delegate and the data it runs
 * against travel together.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public static class ReadCommands
    {
        public static SPClientCommand GetRoleByNameCommand(ClientExecutionPlanContext clientExecutionPlanContext, string roleName, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            var roleFunctions = new RoleFunctions();

            //Set the required attributes.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals"))
                planData.RoleRetrievals =
                    PropertyRetrievals.GetRoleRetrievals();

            planData.RoleName = roleName;

            var queryFunction = new RunResultQuery<RoleDefinition>(roleFunctions.GetRoleByName);

            return new SPClientCommand(isTerminal, queryFunction, clientExecutionPlanContext);
        }

        public static SPClientCommand GetRolesCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            var roleFunctions = new RoleFunctions();

            //Set the required attributes.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("RoleRetrievals"))
                planData.RoleRetrievals = PropertyRetrievals.GetRoleRetrievals();

            planData.QueryFields = queryFields;

            // QueryFields is stored before this call, which receives the same context, and the
            // query built here is then kept on PlanData as RolesQuery.
            var rolesQuery = roleFunctions.GetRolesQuery(clientExecutionPlanContext);

            planData.RolesQuery = rolesQuery;

            var queryFunction = new RunResultQuery<IEnumerable<RoleDefinition>>(roleFunctions.GetRoles);
            return new SPClientCommand(isTerminal, queryFunction, clientExecutionPlanContext);
        }
    }
}
