namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// The scope of the process field an event's value is mapped to; the name is written into the
    /// event's configuration.
    /// </summary>
    public enum K2FieldScopeTypes
    {
        None,
        All,
        Any,
        Process,
        Activity,
        ActivityInstance
    }
}
