namespace SourceCode.Framework
{
    /// <summary>
    /// Represents a list of supported programming languages.
    /// </summary>
    public enum SupportedLanguages
    {
        /// <summary>
        /// Represents Visual C#.
        /// </summary>
        CSharp,
        /// <summary>
        /// Represents Visual Basic.
        /// </summary>
        VisualBasic
    }
}
