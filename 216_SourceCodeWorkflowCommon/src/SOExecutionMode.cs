namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// Where InfoPathSOMethodExecuter writes a method's results: back into the form's main data
    /// source, or into a new SmartObjectReturn document for a secondary data source.
    /// </summary>
    public enum SOExecutionMode
    {
        MainDataSource,
        SecondaryDataSource
    }
}
