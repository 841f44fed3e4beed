namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    /// <summary>
    /// A lookup of filter values by key, as FilterIndex keeps it for the report strategies.
    /// </summary>
    internal interface IFilterIndex<TTemplateParam>
    {
        void AddFilter(string key, TTemplateParam filterValue);

        bool ContainsFilter(string key);

        TTemplateParam this[string key] { get; }

        int FilterCount { get; }
    }
}
