/*
 * Describes one column filter made of a column, a comparison operator and a value, and renders the
 * operator as its SQL-style symbol for the list queries that take these filters.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Client.SmartObjects.Model
{
    public class AdoFilter
    {
        public string Column { get; set; }
        public AdoComparisonOperator Comparison { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// Maps each of the six operators to its symbol, for example NotEqual gives "&lt;&gt;"; any
        /// other value throws an Exception naming it.
        /// </summary>
        public string ComparisonCharacter()
        {
            switch (Comparison)
            {
                case AdoComparisonOperator.Equal:
                    return "=";
                case AdoComparisonOperator.NotEqual:
                    return "<>";
                case AdoComparisonOperator.LessThan:
                    return "<";
                case AdoComparisonOperator.LessThanOrEqualTo:
                    return "<=";
                case AdoComparisonOperator.GreaterThan:
                    return ">";
                case AdoComparisonOperator.GreaterThanOrEqualTo:
                    return ">=";
                default:
                    throw new Exception("ComparisonChartacter is not defined for " + Comparison.ToString());
            }
        }
    }
}
