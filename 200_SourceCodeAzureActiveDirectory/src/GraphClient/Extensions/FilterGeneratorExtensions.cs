/*
 * Builds up a FilterGenerator's QueryFilter one comparison at a time. Each helper escapes the
 * value, asks ExpressionHelper for an equals, starts-with, greater-or-equal or less-or-equal
 * expression on the given property of T, and passes it to AddExpression. AddExpression either sets
 * that expression as the filter or joins it onto the existing filter with the chosen operator,
 * which defaults to And.
 */
using System.Linq.Expressions;
using System.Text;
using Microsoft.Azure.ActiveDirectory.GraphClient;

namespace SourceCode.Azure.ActiveDirectory.GraphClient.Extensions
{
	public static class FilterGeneratorExtensions
	{
        internal static void AddEqualsExpression<T>(this FilterGenerator filter, GraphProperty graphProperty, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            var expression = ExpressionHelper.CreateEqualsExpression(typeof(T), graphProperty, EscapeSpecialCharacters(propertyValue));
            AddExpression<T>(filter, expressionType, expression);
        }

        internal static void AddStartswithExpression<T>(this FilterGenerator filter, GraphProperty graphProperty, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            // Starts-with takes a string, so the escaped value is converted with ToString, and
            // non-string values become their ToString text.
            MethodCallExpression expression = ExpressionHelper.CreateStartsWithExpression(typeof(T), graphProperty, EscapeSpecialCharacters(propertyValue).ToString());

            AddExpression<T>(filter, expressionType, expression);
        }

        internal static void AddGreaterThanEqualsExpression<T>(this FilterGenerator filter, GraphProperty graphProperty, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            var expression = ExpressionHelper.CreateGreaterThanEqualsExpression(typeof(T), graphProperty, EscapeSpecialCharacters(propertyValue));
            AddExpression<T>(filter, expressionType, expression);
        }

        internal static void AddLessThanEqualsExpression<T>(this FilterGenerator filter, GraphProperty graphProperty, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            var expression = ExpressionHelper.CreateLessThanEqualsExpression(typeof(T), graphProperty, EscapeSpecialCharacters(propertyValue));
            AddExpression<T>(filter, expressionType, expression);
        }

        private static void AddExpression<T>(FilterGenerator filter, ExpressionType expressionType, Expression expression)
        {
            // The first expression becomes the whole filter, so the expressionType passed with
            // that first call is not used.
            if (filter.QueryFilter == null)
            {
                filter.QueryFilter = expression;
            }
            else
            {
                // The existing filter is passed first and the new expression second.
                filter.QueryFilter = (Expression)ExpressionHelper.JoinExpressions(filter.QueryFilter, expression, expressionType);
            }
        }

        private static object EscapeSpecialCharacters(object propertyValue)
        {
            // Only non-empty strings are escaped; numbers, dates and null pass through unchanged.
            if(propertyValue is string propertyValueStr && !string.IsNullOrEmpty(propertyValueStr))
            {
                var sb = new StringBuilder(propertyValueStr);
                // Doubling single quotes keeps a quote from ending the quoted literal early, so
                // O'Brien becomes O''Brien.
                sb.Replace("'", "''");
                return sb.ToString();
            }
            return propertyValue;

        }
    }
}
