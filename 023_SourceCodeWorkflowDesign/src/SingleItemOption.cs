namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Item options.
    /// </summary>
    public enum SingleItemOption : int
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// First by index.
        /// </summary>
        First,

        /// <summary>
        /// Last by index.
        /// </summary>
        Last,

        /// <summary>
        /// By index number.
        /// </summary>
        Index,

        /// <summary>
        /// Max value.
        /// </summary>
        Max,

        /// <summary>
        /// Min value.
        /// </summary>
        Min,
        Collection,
        FirstItemWhere
    }
}
