/*
 * Builds execution plans that either delete a whole role or remove permissions from one role.
 * Every command is created against the same context, so the commands share their inputs through
 * its plan data rather than through parameters.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.Microsoft;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Operations;


namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Plans
{
    public class DeletePlanIndex
    {
        IList<Property> _inputProperties;
        ClientExecutionPlanContext _clientExecutionPlanContext;

        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        public IExecutionPlan DeleteRolePlanIndex()
        {
            // The name is passed on as read; no required-value check is made here.
            string roleName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);

            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            SPClientCommand deleteCommand = DeleteCommands.DeleteRoleCommand(_clientExecutionPlanContext, roleName, true);

            executionPlan.Commands.Add(deleteCommand);

            return executionPlan;
        }

        public IExecutionPlan DeleteRolePermissionPlanIndex()
        {
            string roleName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            string permission = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Permission.Name);

            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The delete command is built after the read command, so any retrieval list already in
            // plan data at that point is replaced by the minimal Id and BasePermissions set. Both
            // builders write the same role name.
            SPClientCommand getRole = ReadCommands.GetRoleByNameCommand(_clientExecutionPlanContext, roleName, true);
            SPClientCommand deleteRolePermissions = DeleteCommands.DeleteRolePermissionCommand(_clientExecutionPlanContext, roleName, permission, true);

            // Commands run in the order added, so the role is read before its permissions are
            // removed. Both commands carry a terminal flag of true.
            executionPlan.Commands.Add(getRole);
            executionPlan.Commands.Add(deleteRolePermissions);

            return executionPlan;
        }

    }
}
