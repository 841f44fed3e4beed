namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    /// Provides a collection of field types a value can be bound to.
    /// </summary>
    public enum BindFieldTypes
    {
        /// <summary>Process data field.</summary>
        ProcessDataField = 0,
        /// <summary>Process XML field.</summary>
        ProcessXmlField = 1,
        /// <summary>Activity data field.</summary>
        ActivityDataField = 2,
        /// <summary>Activity XML field.</summary>
        ActivityXmlField = 3,
        Field
    }

    /// <summary>
    /// Provides a collection of data directions.
    /// </summary>
    public enum DataDirections
    {
        /// <summary>In.</summary>
        In = 0,
        /// <summary>Out.</summary>
        Out = 1,
        /// <summary>In and out.</summary>
        InOut = 2
    }
}
