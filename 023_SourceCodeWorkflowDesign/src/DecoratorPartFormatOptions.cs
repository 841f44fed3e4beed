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
        None,
        // How the web designer's dynamic events lay out a decorated value: for an e-mail body or
        // subject, as an unordered list or separated by spaces.
        FormatForEmailContent,
        FormatForEmailSubject,
        UnorderedList,
        Space
    }
}
