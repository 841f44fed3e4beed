namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// The outcome of a connection test: none until a test has ended.
    /// </summary>
    public enum ConnectionState
    {
        None,
        Succeeded,
        Failed
    }
}
