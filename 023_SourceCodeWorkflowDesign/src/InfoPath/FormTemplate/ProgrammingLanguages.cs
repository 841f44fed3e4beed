namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// The different programming languages used in the <see cref="Solution"/>.
    /// </summary>
    public enum ProgrammingLanguages : int
    {
        /// <summary>
        /// Languages a form template solution's code can be written in.
        /// </summary>
        jscript,
        managedCode,
        other
    }
}
