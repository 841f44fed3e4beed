using System;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// One condition of a query: a column (by its Name), the operator text, the value and how it
    /// joins the conditions before it.
    /// </summary>
    [Serializable]
    public class RegularFilter
    {
        /// <summary>
        /// How a condition joins the one before it; the server's criteria filters read the same
        /// names.
        /// </summary>
        public enum FilterCondition
        {
            AND,
            OR
        }

        /// <summary>
        /// The joins the filter bar offers between its conditions.
        /// </summary>
        public enum ControlFilterCondition
        {
            AND,
            OR
        }

        public FilterCondition Condition { get; set; }

        public string ColumnName { get; set; }

        /// <summary>
        /// The operator: an operator label or comparison name of the column.
        /// </summary>
        public string Comparison { get; set; }

        public object ParameterValue { get; set; }
    }
}
