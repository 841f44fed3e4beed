namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// <see cref="DropDownList"/> design time only entry options.
    /// </summary>
    public enum DropDownEntries : int
    {
        /// <summary>
        /// Manually configured options.
        /// </summary>
        ManualOptions,

        /// <summary>
        /// Main data source lookup.
        /// </summary>
        MainDataSourceLookUp,

        /// <summary>
        /// External data source lookup.
        /// </summary>
        ExternalDataSourceLookUp,

        /// <summary>
        /// Not chosen yet.
        /// </summary>
        Unknown
    }
}
