/*
 * Contract that reports whether the current user is an admin.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface IWorkflowManagementServerContext
    {
        bool IsCurrentUserAdmin();
    }
}
