namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// The kind of value a mapping in a design-time configuration names, written by its name into
    /// the settings that the run time reads.
    /// </summary>
    public enum K2FieldTypes
    {
        /// <summary>A data field.</summary>
        Field,
        /// <summary>A node of an XML field.</summary>
        XmlField,
        /// <summary>A literal value.</summary>
        ValueType,
        /// <summary>An XML attachment of a document.</summary>
        Attribute,
        /// <summary>A SharePoint list item's data.</summary>
        DataItem
    }
}
