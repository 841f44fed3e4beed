namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// InfoPath product versions; Office11 is InfoPath 2003 and Office12 is InfoPath 2007.
    /// </summary>
    public enum ProductVersions : int
    {
        /// <summary>
        /// Microsoft Office InfoPath 2003.
        /// </summary>
        Office11,
        /// <summary>
        /// Microsoft Office InfoPath 2007.
        /// </summary>
        Office12
    }
}
