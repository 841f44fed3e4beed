namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// The Logical Operators
    /// </summary>
    public enum LogicalOperator
    {
        /// <summary>
        ///  None
        /// </summary>
        None,

        /// <summary>
        /// And
        /// </summary>
        And,

        /// <summary>
        /// Or
        /// </summary>
        Or,

        /// <summary>
        /// No operator joins the condition to the next.
        /// </summary>
        NotApplicable
    }

    /// <summary>
    /// Operators for comparing two values
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// INVALID
        /// </summary>
        None,

        /// <summary>
        /// Has changed
        /// </summary>
        Changed,

        /// <summary>
        /// Equal to
        /// </summary>
        Equals,

        /// <summary>
        /// Not equal to
        /// </summary>
        NotEqualTo,

        /// <summary>
        /// Less than
        /// </summary>
        LessThan,

        /// <summary>
        /// Greater than
        /// </summary>
        GreaterThan,

        /// <summary>
        /// Less than or equal to
        /// </summary>
        LessThanOrEqualTo,

        /// <summary>
        /// Greater than or equal to
        /// </summary>
        GreaterThanOrEqualTo,

        /// <summary>
        /// Contains
        /// </summary>
        Contains,

        /// <summary>
        /// Starts with
        /// </summary>
        StartsWith,

        /// <summary>
        /// Ends with
        /// </summary>
        EndsWith,

        /// <summary>
        /// Is empty
        /// </summary>
        IsEmpty,

        /// <summary>
        /// Is not empty
        /// </summary>
        IsNotEmpty,

        /// <summary>
        /// Is not null
        /// </summary>
        NotIsNull,

        /// <summary>
        /// Is null
        /// </summary>
        IsNull
    }
}
