namespace SourceCode.Workflow.Design.Filters
{
    /// <summary>
    /// List of filter operator options.
    /// </summary>
    public enum FilterOperation : int
    {
        #region Constants
        /// <summary>
        /// 'Equals' operator.
        /// </summary>
        Equals,

        /// <summary>
        /// 'Not equals' operator.
        /// </summary>
        NotEquals,

        /// <summary>
        /// 'Greater than' operator.
        /// </summary>
        GreaterThan,

        /// <summary>
        /// 'Less than' operator.
        /// </summary>
        LessThan,

        /// <summary>
        /// 'Starts with' operator.
        /// </summary>
        StartsWith,

        /// <summary>
        /// 'Ends with' operator.
        /// </summary>
        EndsWith,

        /// <summary>
        /// 'Contains' operator.
        /// </summary>
        Contains,

        /// <summary>
        /// 'Is null' operator.
        /// </summary>
        IsNull,

        /// <summary>
        /// 'Not is null' operator.
        /// </summary>
        NotIsNull
        #endregion
    }
}
