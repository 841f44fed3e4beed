using System;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// Possible values for Aggregate Function
    /// </summary>
    [Serializable]
    public enum AggregateFunction
    {
        /// <summary>
        /// Aggregate Function - Count
        /// </summary>
        Count,

        /// <summary>
        /// Aggregate Function - Sum
        /// </summary>
        Sum,

        /// <summary>
        /// Aggregate Function - Avg
        /// </summary>
        Avg,

        /// <summary>
        /// Aggregate Function - Min
        /// </summary>
        Min,

        /// <summary>
        /// Aggregate Function - Max
        /// </summary>
        Max,

        /// <summary>
        /// Aggregate Function - StdDev
        /// </summary>
        StdDev,

        /// <summary>
        /// Aggregate Function - Var
        /// </summary>
        Var
    }

    /// <summary>
    /// Members take implicit values from 0 in declaration order, so a new member belongs at the end
    /// to keep existing numbers.
    /// </summary>
    [Serializable]
    public enum Comparison
    {
        Equals,
        NotEquals,
        Like,
        NotLike,
        GreaterThan,
        GreaterOrEquals,
        LessThan,
        LessOrEquals,
        Blank,
        Is,
        IsNot,
        /// <summary>
        /// BuildRegularQuery reads Between from two values joined by '^'.
        /// </summary>
        Between
    }

    public enum QueryType
    {
        Select,
        Update,
        Insert,
        Delete
    }

    public enum TableType
    {
        Table,
        View
    }
}
