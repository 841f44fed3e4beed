using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    /// <summary>
    /// Class to build expressions from a list of Config properties
    /// </summary>
    public static class ExpressionBuilder
    {
        /// <summary>
        /// Only a single public Contains(string) overload exists on .NET Framework 4.8; lookup by
        /// name alone would throw AmbiguousMatchException if more were added.
        /// </summary>
        private static readonly MethodInfo ContainsMethod = typeof(string).GetMethod("Contains");
        private static readonly MethodInfo StartsWithMethod = typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) });
        private static readonly MethodInfo EndsWithMethod = typeof(string).GetMethod("EndsWith", new Type[] { typeof(string) });
        /// <summary>
        /// The static Equals(string, string, StringComparison) overload, called with no instance,
        /// so a null member value does not throw.
        /// </summary>
        private static readonly MethodInfo EqualsOrdinalIgnoreCase = typeof(string).GetMethod("Equals", new Type[] { typeof(string), typeof(string), typeof(StringComparison) });

        /// <summary>
        /// A method that parses the config properties of a given SharePoint object
        /// </summary>
        public static Expression<Func<T, bool>> GetExpression<T>(IList<ConfigProperty> configProperties)
        {
            //If the config properties has no rules to follow, return null
            //for performance and such
            if (configProperties.Count == 0)
                return null;

            //Create our parameter
            ParameterExpression param = Expression.Parameter(typeof(T), "t");

            //Create our marker to be null. This is where we hook our properties
            Expression exp = null;

            // An empty list returns null instead of a lambda, so callers must treat null as no
            // filter.
            if (configProperties.Count == 1)//Only 1 item in our list
            {
                exp = GetExpression<T>(param, configProperties[0]);
            }
            else if (configProperties.Count == 2)//Only a pair in our list
            {
                exp = GetExpression<T>(param, configProperties[0], configProperties[1]);
            }
            else //Need to break up our properties into pairs for the Or function
            {
                // This loop removes items from the caller's list, which is empty on return. For
                // five rules it builds (r0|r1)|(r2|r3), then on the last pass r4 is left alone and
                // is ORed in.
                while (configProperties.Count > 0)
                {
                    var left = configProperties[0];
                    var right = configProperties[1];
                    if (exp == null)
                    {
                        exp = GetExpression<T>(param, configProperties[0], configProperties[1]);
                    }
                    else
                    {
                        exp = Expression.Or(exp, GetExpression<T>(param, configProperties[0], configProperties[1]));
                    }
                    // Remove takes the first item equal by value, so a duplicate rule earlier in
                    // the list would be removed instead of the one just used.
                    configProperties.Remove(left);
                    configProperties.Remove(right);
                    if (configProperties.Count == 1)
                    {
                        exp = Expression.Or(exp, GetExpression<T>(param, configProperties[0]));
                        configProperties.RemoveAt(0);
                    }
                }
            }
            // All rules are ORed, so a record passes when any single rule matches. Expression.Or
            // on bools does not short-circuit, so every test is evaluated.
            return Expression.Lambda<Func<T, bool>>(exp, param);
        }

        /// <summary>
        /// Private method to handle a single config property
        /// </summary>
        private static Expression GetExpression<T>(ParameterExpression param, ConfigProperty configProperty)
        {
            //The member on the T object we are trying to run an Expression on, e.g., field.DefaultValue
            MemberExpression memberAccess = Expression.Property(param, configProperty.Name);

            //Constant value taken from the list of the rules
            ConstantExpression constantValue = Expression.Constant(configProperty.Value);

            // Contains, BeginsWith and EndsWith are instance calls, so a null member value throws
            // NullReferenceException when the lambda runs. They and Equals are case-sensitive.
            switch (configProperty.ConfigOperator)
            {
                case InclusionOperator.Equals:
                    //Means that field.DefaultValue == config property value
                    return Expression.Equal(memberAccess, constantValue);

                case InclusionOperator.DoesNotEqual:
                    return Expression.NotEqual(memberAccess, constantValue);

                case InclusionOperator.Contains:
                    return Expression.Call(memberAccess, ContainsMethod, constantValue);

                case InclusionOperator.BeginsWith:
                    return Expression.Call(memberAccess, StartsWithMethod, constantValue);

                case InclusionOperator.EndsWith:
                    return Expression.Call(memberAccess, EndsWithMethod, constantValue);

                case InclusionOperator.EqualsOrdinalIgnoreCase:
                    ConstantExpression ignoreCase = Expression.Constant(StringComparison.OrdinalIgnoreCase);
                    return Expression.Call(EqualsOrdinalIgnoreCase, memberAccess, constantValue, ignoreCase);

                default:
                    // An operator not listed here yields null, and the Or or Lambda that receives
                    // it throws.
                    return null;
            }
        }

        /// <summary>
        /// Private method to handle a pair of config properties
        /// </summary>
        private static BinaryExpression GetExpression<T>(ParameterExpression param, ConfigProperty leftSide, ConfigProperty rightSide)
        {
            Expression left = GetExpression<T>(param, leftSide);
            Expression right = GetExpression<T>(param, rightSide);
            // Or rather than OrElse, so both sides are always evaluated.
            BinaryExpression binaryExpressionOr = Expression.Or(left, right);
            return binaryExpressionOr;
        }

        /// <summary>
        /// Determines whether the text form of a boolean equals the given string
        /// </summary>
        public static bool BoolEquals(bool boolToCompare, string stringToCompare)
        {
            // bool.ToString gives "True" or "False" and the comparison is ordinal, so "true" does
            // not match.
            return boolToCompare.ToString().Equals(stringToCompare);
        }
    }
}
