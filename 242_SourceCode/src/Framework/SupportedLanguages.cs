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
        VisualBasic,
        /// <summary>
        /// No language has been chosen.
        /// </summary>
        Unknown,
        /// <summary>
        /// Other names the code uses for Visual C# and Visual Basic.
        /// </summary>
        CS = CSharp,
        VB = VisualBasic,
        VBDotNet = VisualBasic
    }
}
