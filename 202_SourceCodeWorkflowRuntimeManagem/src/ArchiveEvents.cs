namespace SourceCode.Workflow.Runtime.Management
{
    /// <summary>
    /// The events of the process instance log archive that follow a record class.
    /// </summary>
    internal enum ArchiveEvents
    {
        ProcInstDelete = 1,
        ProcInstDeleteAll = 2
    }
}
