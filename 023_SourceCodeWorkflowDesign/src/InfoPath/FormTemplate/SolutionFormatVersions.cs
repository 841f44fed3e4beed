namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// The order runs from oldest to newest, so a later member means a later InfoPath format and
    /// members must not be reordered.
    /// </summary>
    public enum SolutionFormatVersions : int
    {
        /// <summary>
        /// Microsoft Office InfoPath 2003.
        /// </summary>
        InfoPath2003,
        /// <summary>
        /// Microsoft Office InfoPath 2003 SP1.
        /// </summary>
        InfoPath2003SP1,
        /// <summary>
        /// Microsoft Office InfoPath 2007.
        /// </summary>
        InfoPath2007,
        /// <summary>
        /// Microsoft Office InfoPath 2010.
        /// </summary>
        InfoPath2010
    }
}
