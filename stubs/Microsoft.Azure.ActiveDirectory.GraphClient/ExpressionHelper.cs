// Stand-in for the Azure AD Graph client library (see the project file).
using System;
using System.Linq.Expressions;

namespace Microsoft.Azure.ActiveDirectory.GraphClient
{
    /// <summary>
    /// Comparisons of a property of the object type with a value, and their joins.
    /// </summary>
    public static class ExpressionHelper
    {
        public static BinaryExpression CreateEqualsExpression(Type type, GraphProperty property, object value)
        {
            return Expression.Equal(Property(type, property), Expression.Constant(value));
        }

        public static MethodCallExpression CreateStartsWithExpression(Type type, GraphProperty property, string value)
        {
            return Expression.Call(Property(type, property), typeof(string).GetMethod("StartsWith", new[] { typeof(string) }), Expression.Constant(value));
        }

        public static BinaryExpression CreateGreaterThanEqualsExpression(Type type, GraphProperty property, object value)
        {
            return Expression.GreaterThanOrEqual(Property(type, property), Expression.Constant(value));
        }

        public static BinaryExpression CreateLessThanEqualsExpression(Type type, GraphProperty property, object value)
        {
            return Expression.LessThanOrEqual(Property(type, property), Expression.Constant(value));
        }

        /// <summary>
        /// Both sides under And (the default) or Or; any other join type throws.
        /// </summary>
        public static BinaryExpression JoinExpressions(Expression left, Expression right, ExpressionType expressionType)
        {
            switch (expressionType)
            {
                case ExpressionType.And:
                case ExpressionType.AndAlso:
                    return Expression.AndAlso(left, right);
                case ExpressionType.Or:
                case ExpressionType.OrElse:
                    return Expression.OrElse(left, right);
                default:
                    throw new ArgumentOutOfRangeException("expressionType");
            }
        }

        private static MemberExpression Property(Type type, GraphProperty property)
        {
            return Expression.Property(Expression.Parameter(type, "o"), property.ToString());
        }
    }
}
