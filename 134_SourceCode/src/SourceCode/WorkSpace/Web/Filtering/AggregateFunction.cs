using System;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// Possible aggregate functions.
    /// </summary>
    [Serializable]
    public enum AggregateFunction
    {
        /// <summary>
        /// number of tuples with value in the targeted column/expression.
        /// </summary>
        Count = 0,

        /// <summary>
        /// sum of all values in the targeted column/expression.
        /// </summary>
        Sum = 1,

        /// <summary>
        /// average of all values in the targeted column/expression.
        /// </summary>
        Avg = 2,

        /// <summary>
        /// minimum value in the targeted column/expression.
        /// </summary>
        Min = 3,

        /// <summary>
        /// maximum value in the targeted column/expression.
        /// </summary>
        Max = 4,

        /// <summary>
        /// sample standard deviation of the targeted column/expression.
        /// </summary>
        StdDev = 5,

        /// <summary>
        /// sample variance of the targeted column/expression.
        /// </summary>
        Var = 6
    }
}
