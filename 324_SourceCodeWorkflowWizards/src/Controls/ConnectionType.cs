namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// The kind of server the connection test dialog tries to reach.
    /// </summary>
    public enum ConnectionType
    {
        Unspecified,
        SharePointServer,
        SmartObjectServer,
        WorkflowServer,
        WorkflowManagementServer,
        WorkflowWebServices,
        SMTPServer,
        Custom
    }
}
