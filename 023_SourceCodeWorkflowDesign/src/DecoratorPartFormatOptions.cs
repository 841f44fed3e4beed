namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// The format used when writing a decorator part's output.
    /// </summary>
    public enum DecoratorPartFormatOptions : byte
    {
        /// <summary>
        /// HTML.
        /// </summary>
        Html,

        /// <summary>
        /// Plain text.
        /// </summary>
        PlainText,
        ResolveSmartFieldAsText,
        None
    }
}
