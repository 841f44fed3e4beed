using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// Takes a permission level away from a user or group on the web.
    /// </summary>
    public partial class RoleFunctions
    {
        /// <summary>
        /// Removes the role definition from the principal's role assignment on the web, the
        /// reverse of adding it; the request is sent when the plan step is terminal.
        /// </summary>
        private void RemovePrincipalFromRoleDefinition(Principal principal, RoleDefinition roleDefinition, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var clientContext = clientExecutionPlanContext.Context.ClientContext;
            var roleAssignment = clientContext.Web.RoleAssignments.GetByPrincipal(principal);
            roleAssignment.RoleDefinitionBindings.Remove(roleDefinition);
            roleAssignment.Update();

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientContext.ExecuteQuery();
            }
        }
    }
}
