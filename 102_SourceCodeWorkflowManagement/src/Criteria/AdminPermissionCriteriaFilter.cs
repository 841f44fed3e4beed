/*
 * Declares the empty filter type that the admin permission collection holds.
 */
namespace SourceCode.Workflow.Management.Criteria
{
    public class AdminPermissionCriteriaFilter
    {
    }
}
