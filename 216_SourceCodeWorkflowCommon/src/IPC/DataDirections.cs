namespace SourceCode.Workflow.Common.IPC
{
    /// <summary>
    /// The way a field mapping of an IPC event carries data between the parent and the child
    /// process. IPCFieldMapping reads it from its member name.
    /// </summary>
    public enum DataDirections
    {
        None,
        Input,
        Output,
        InOut
    }
}
