/*
 * Permission levels numbered implicitly from zero, with None first, so a default-initialized value
 * is None.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    public enum ManagementSitePermission
    {
        None,

        WorkflowAdmin,

        ServerAdmin,

        SecurityAdmin,

        SecurityWorkflowAdmin,
        UserWithServiceInstanceOrServiceTypeAccess
    }
}
