namespace SourceCode.Workflow.Runtime.Management
{
    /// <summary>
    /// The archive versions of the workflow management messages: the assembly and project
    /// reference replies are version 16, the user status and worklist sharing replies answer the
    /// client's version 13, and the threshold commands go to the workflow server as version 50.
    /// </summary>
    internal enum WMVariant : sbyte
    {
        UserStatusShareVariant = 13,
        GetAssemblyVariant = 16,
        GetProjectReferences = 16,
        SetServerThreshold = 50
    }
}
