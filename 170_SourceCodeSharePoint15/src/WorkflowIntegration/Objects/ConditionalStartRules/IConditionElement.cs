namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// Represents a condition element
    /// </summary>
    public interface IConditionElement
    {
        /// <summary>
        /// Gets or sets Key
        /// </summary>
        string Key { get; set; }

        /// <summary>
        /// Gets or sets value
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Gets or sets Source
        /// </summary>
        IXmlParseable Source { get; set; }
    }
}
