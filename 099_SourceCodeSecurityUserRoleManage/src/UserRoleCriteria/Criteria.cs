/*
 * Declares the shared enums for criteria queries: kinds of query, comparison operators with their
 * SQL forms noted inline, table versus view, and SQL aggregate functions.
 */
namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    using System;

    public enum QueryType
    {
        Select,
        Update,
        Insert,
        Delete
    }

    [Serializable()]
    public enum Comparison
    {
        Equals, // =
        NotEquals, // <>
        Like, // LIKE
        NotLike, // NOT LIKE
        GreaterThan, // >
        GreaterOrEquals, // >=
        LessThan, // <
        LessOrEquals, // <=
        /// <summary>
        /// Blank is the only comparison with no SQL operator noted beside it.
        /// </summary>
        Blank,
        Is, //Is
        IsNot, // IS NOT
        Between // Between
    }

    public enum TableType
    {
        Table,
        View
    }

    [Serializable()]
    public enum AggregateFunction
    {
        Count,
        Sum,
        Avg,
        Min,
        Max,
        StdDev,
        Var
    }
}
