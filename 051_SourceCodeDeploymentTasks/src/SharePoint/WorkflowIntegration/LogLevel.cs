/*
 * Defines three log severities, with Warning first, then Info and Error.
 */
namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration
{
    public enum LogLevel
    {
        Warning,
        Info,
        Error
    }
}
