namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// How a column filter matches: anywhere in the text, at its start or at its end.
    /// </summary>
    public enum FilterType
    {
        ContainsAny,
        StartsWith,
        EndIn
    }
}
