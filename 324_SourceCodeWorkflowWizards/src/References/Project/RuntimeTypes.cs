namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Where a referenced item comes from: a .NET assembly, a COM component or another project.
    /// </summary>
    public enum RuntimeTypes
    {
        Net,
        Com,
        Project
    }
}
