using System;
using System.Data;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// One condition of a WHERE clause: column, comparison and the named parameter that carries
    /// the value.
    /// </summary>
    [Serializable]
    public class RegularFilter
    {
        /// <summary>
        /// How the filter joins the one before it. The _OPEN members also open a bracket before
        /// the filter and the _CLOSE members close one after it.
        /// </summary>
        public enum FilterCondition
        {
            AND,
            OR,
            AND_OPEN,
            OR_OPEN,
            AND_CLOSE,
            OR_CLOSE
        }

        private FilterCondition condition;
        private string columnName;
        private Comparison comparison;
        private object parameterValue;
        private string parameterName;
        private DbType dbType;

        /// <summary>
        /// The SQL text of a comparison, padded with spaces so it sits between a column and a
        /// value. Equals and any comparison not listed give " = ".
        /// </summary>
        public static string GetComparisonOperator(Comparison comp)
        {
            switch (comp)
            {
                case Comparison.Blank: return " ";
                case Comparison.NotEquals: return " <> ";
                case Comparison.Like: return " LIKE ";
                case Comparison.NotLike: return " NOT LIKE ";
                case Comparison.GreaterThan: return " > ";
                case Comparison.GreaterOrEquals: return " >= ";
                case Comparison.LessThan: return " < ";
                case Comparison.LessOrEquals: return " <= ";
                case Comparison.Is: return " IS ";
                case Comparison.IsNot: return " IS NOT ";
                default: return " = ";
            }
        }

        public FilterCondition Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public Comparison Comparison
        {
            get { return comparison; }
            set { comparison = value; }
        }

        public object ParameterValue
        {
            get { return parameterValue; }
            set { parameterValue = value; }
        }

        /// <summary>
        /// Falls back to the column name while no parameter name has been set.
        /// </summary>
        public string ParameterName
        {
            get { return parameterName ?? columnName; }
            set { parameterName = value; }
        }

        public DbType DbType
        {
            get { return dbType; }
            set { dbType = value; }
        }
    }
}
