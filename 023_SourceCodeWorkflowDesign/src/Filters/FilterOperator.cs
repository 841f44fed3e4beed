namespace SourceCode.Workflow.Design.Filters
{
    /// <summary>
    /// List of filter operator options.
    /// </summary>
    public enum FilterOperator : int
    {
        #region Constants
        /// <summary>
        ///Filters with an AND operator
        /// </summary>
        And,

        /// <summary>
        ///Filters with an OR operator
        /// </summary>
        Or,
        #endregion
    }
}
