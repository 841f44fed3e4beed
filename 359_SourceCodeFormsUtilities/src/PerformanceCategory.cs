namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The categories that performance measurements belong to.
    /// </summary>
    public enum PerformanceCategory
    {
        /// <summary>
        /// The numbers are explicit. Renumbering changes the integer each existing category
        /// converts to and from.
        /// </summary>
        FormsRuntimeWeb = 0,
        FormsRuntimeWebClient = 1,
        FormsDesignerWeb = 2,
        FormsDesignerWebClient = 3,
        FormsClient = 4,
        FormsManager = 5,
        FormsClientServer = 6,
        FormsManagementServer = 7
    }
}
