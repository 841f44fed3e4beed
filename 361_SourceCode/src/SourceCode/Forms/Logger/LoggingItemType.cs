namespace SourceCode.Forms.Logger
{
    /// <summary>
    /// The logging item type.
    /// </summary>
    internal enum LoggingItemType
    {
        /// <summary>
        /// The logged item is a form load.
        /// </summary>
        Form,

        /// <summary>
        /// The logged item is a view load, part of a form log.
        /// </summary>
        View
    }
}
