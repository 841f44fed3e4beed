namespace SourceCode.Workflow.Runtime.Management
{
    /// <summary>
    /// The record classes of the process instance log archive.
    /// </summary>
    internal enum ArchiveClasses
    {
        ProcInst = 1,
        ProcInstAudit = 2
    }
}
