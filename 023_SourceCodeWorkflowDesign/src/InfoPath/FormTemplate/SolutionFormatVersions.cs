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
        /// <summary>
        /// A format not read yet.
        /// </summary>
        Unknown = -1,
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
        InfoPath2010,
        /// <summary>
        /// Names the callers use for the formats above: the default (2003) format, the 2003
        /// service pack format, and the Office 12 (2007) and Office 14 (2010) formats.
        /// </summary>
        Default = InfoPath2003,
        STW2003 = InfoPath2003SP1,
        v12 = InfoPath2007,
        v13 = InfoPath2010
    }
}
