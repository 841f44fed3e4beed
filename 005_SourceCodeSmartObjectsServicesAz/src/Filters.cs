#region Imports

using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.Azure.ActiveDirectory.GraphClient;

#endregion Imports

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory
{
    /// <summary>
    /// Filters in UserInformation
    /// </summary>
    public static class Filters
    {
        #region Internal Methods

        /// <summary>
        /// Add equals expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="propertyName">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        internal static void AddEqualsExpression<T>(this FilterGenerator filter,
            string propertyName,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            // The name is matched case-insensitively, so "displayname" resolves the same as
            // "DisplayName". A name that is not a GraphProperty member throws ArgumentException
            // before the filter is touched.
            var graphProperty = (GraphProperty)Enum.Parse(typeof(GraphProperty), propertyName, true);
            AddEqualsExpression<T>(filter, graphProperty, propertyValue, expressionType);
        }

        /// <summary>
        /// Add equals expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="graphProperty">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        internal static void AddEqualsExpression<T>(FilterGenerator filter,
            GraphProperty graphProperty,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            // Single quotes are doubled so that a value such as O'Brien becomes O''Brien and stays
            // inside its quoted literal. Null, empty and non-string values pass through unchanged.
            if (propertyValue is string str && !string.IsNullOrEmpty(str))
            {
                var value = new StringBuilder(str);
                value.Replace("'", "''");
                propertyValue = value.ToString();
            }

            var eqExpr = ExpressionHelper.CreateEqualsExpression(typeof(T), graphProperty, propertyValue);

            // The first condition becomes the whole filter. Each later one is joined onto the
            // existing filter, so calls nest left to right: a, b, c give ((a op b) op c).
            if (filter.QueryFilter == null)
            {
                filter.QueryFilter = eqExpr;
            }
            else
            {
                filter.QueryFilter = ExpressionHelper.JoinExpressions(filter.QueryFilter, eqExpr, expressionType);
            }
        }

        /// <summary>
        /// Add starts with expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="propertyName">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        internal static void AddStartsWithExpression<T>(this FilterGenerator filter,
            string propertyName,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            var graphProperty = (GraphProperty)Enum.Parse(typeof(GraphProperty), propertyName, true);
            AddStartsWithExpression<T>(filter, graphProperty, propertyValue, expressionType);
        }

        /// <summary>
        /// Add starts with expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="graphProperty">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        private static void AddStartsWithExpression<T>(FilterGenerator filter,
            GraphProperty graphProperty,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            // Only string values can take a prefix match. Any other type falls back to an equality
            // condition with the same join. A null value throws here, because GetType is called on
            // it.
            if (propertyValue.GetType() != typeof(string))
            {
                AddEqualsExpression<T>(filter, graphProperty, propertyValue, expressionType);
                return;
            }

            if (propertyValue is string str && !string.IsNullOrEmpty(str))
            {
                var value = new StringBuilder(str);
                value.Replace("'", "''");
                propertyValue = value.ToString();
            }

            // The value is converted with ToString after escaping, so the doubled quotes reach the
            // expression.
            var startsWithExpr = ExpressionHelper.CreateStartsWithExpression(typeof(T), graphProperty, propertyValue.ToString());

            if (filter.QueryFilter == null)
            {
                filter.QueryFilter = startsWithExpr;
            }
            else
            {
                filter.QueryFilter = ExpressionHelper.JoinExpressions(filter.QueryFilter, startsWithExpr, expressionType);
            }
        }

        /// <summary>
        /// Add lessThan expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="propertyName">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        internal static void AddLessThanExpression<T>(this FilterGenerator filter,
            string propertyName,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            var graphProperty = (GraphProperty)Enum.Parse(typeof(GraphProperty), propertyName, true);
            AddLessThanExpression<T>(filter, graphProperty, propertyValue, expressionType);
        }

        /// <summary>
        /// Add lessThan expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="graphProperty">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        private static void AddLessThanExpression<T>(FilterGenerator filter,
            GraphProperty graphProperty,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            if (propertyValue is string str && !string.IsNullOrEmpty(str))
            {
                var value = new StringBuilder(str);
                value.Replace("'", "''");
                propertyValue = value.ToString();
            }

            var lessThanExpr = ExpressionHelper.CreateLessThanEqualsExpression(typeof(T), graphProperty, propertyValue);
            //// Join the newly created lessThan expression. 
            if (filter.QueryFilter == null)
            {
                filter.QueryFilter = lessThanExpr;
            }
            else
            {
                filter.QueryFilter = ExpressionHelper.JoinExpressions(filter.QueryFilter, lessThanExpr, expressionType);
            }
        }

        /// <summary>
        /// Add greaterThan expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="propertyName">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        internal static void AddGreaterThanExpression<T>(this FilterGenerator filter,
            string propertyName,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            var graphProperty = (GraphProperty)Enum.Parse(typeof(GraphProperty), propertyName, true);
            AddGreaterThanExpression<T>(filter, graphProperty, propertyValue, expressionType);
        }

        /// <summary>
        /// Add greaterThan expression to query filter
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filter">The filter generator</param>
        /// <param name="graphProperty">The graph user property</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="expressionType">Type of expression</param>
        private static void AddGreaterThanExpression<T>(FilterGenerator filter,
            GraphProperty graphProperty,
            Object propertyValue,
            ExpressionType expressionType = ExpressionType.And)
        {
            if (propertyValue is string str && !string.IsNullOrEmpty(str))
            {
                var value = new StringBuilder(str);
                value.Replace("'", "''");
                propertyValue = value.ToString();
            }

            var greaterThanExpr = ExpressionHelper.CreateGreaterThanEqualsExpression(typeof(T), graphProperty, propertyValue);
            //// Join the newly created greaterThan expression. 
            if (filter.QueryFilter == null)
            {
                filter.QueryFilter = greaterThanExpr;
            }
            else
            {
                filter.QueryFilter = ExpressionHelper.JoinExpressions(filter.QueryFilter, greaterThanExpr, expressionType);
            }
        }

        /// <summary>
        /// Parse the xml for filter expressions
        /// </summary>
        /// <typeparam name="T">Entity Type</typeparam>
        /// <param name="filterGenerator">The filter generator instance</param>
        /// <param name="xml">XElement for filter xml</param>
        /// <returns>Query secified by expression</returns>
        internal static FilterGenerator ParseFilterXML<T>(FilterGenerator filterGenerator, XElement xml)
        {
            //If no And and Or Tags available, that means no grouping of filters
            if (xml.Element("and") == null && xml.Element("or") == null)
            {
                // Without an and/or grouping, the conditions are resolved with an empty join. So
                // if a filter already exists, they are joined to it with Or.
                ResolveFilterXML<T>(filterGenerator, xml, "");
            }
            else
            {
                // Each child is an and/or element. Its name becomes the join for the right side
                // only.
                foreach (var elem in xml.Elements())
                {
                    var join = elem.Name.ToString();
                    var leftExpression = elem.Element("left");

                    //Check for any grouping in left expression
                    if (leftExpression != null)
                    {
                        if (leftExpression.Element("and") != null || leftExpression.Element("or") != null)
                        {
                            // Nested groups recurse into the same generator, so every condition
                            // lands in one flat chain of joins, in document order, rather than in
                            // a separate sub-expression.
                            ParseFilterXML<T>(filterGenerator, leftExpression);
                        }
                        else
                        {
                            // The left side gets an empty join. If this is not the first condition
                            // overall, it is therefore joined with Or to what came before.
                            ResolveFilterXML<T>(filterGenerator, leftExpression, "");
                        }
                    }

                    var rightExpression = elem.Element("right");

                    if (rightExpression != null)
                    {
                        //Check for any grouping in right expression
                        if (rightExpression.Element("and") != null || rightExpression.Element("or") != null)
                        {
                            // A nested right-side group is built on its own and then joined as one
                            // unit using this element's name.
                            var nested = ParseFilterXML<T>(new FilterGenerator(), rightExpression);
                            if (nested.QueryFilter != null)
                            {
                                filterGenerator.QueryFilter = filterGenerator.QueryFilter == null
                                    ? nested.QueryFilter
                                    : ExpressionHelper.JoinExpressions(filterGenerator.QueryFilter, nested.QueryFilter,
                                        join.Equals("and", StringComparison.InvariantCultureIgnoreCase) ? ExpressionType.And : ExpressionType.Or);
                            }
                        }
                        else
                        {
                            // The right side is joined to everything built so far using this
                            // element's name. For example, <and> with left A and right B gives (A
                            // and B).
                            ResolveFilterXML<T>(filterGenerator, rightExpression, join);
                        }
                    }
                }
            }

            // The same instance that was passed in is returned, so callers can chain on it or
            // ignore the return value.
            return filterGenerator;
        }

        /// <summary>
        /// Fecth filter expression from filter xml
        /// </summary>
        /// <typeparam name="T">Type of filter</typeparam>
        /// <param name="filterGenerator">The filter generator instance</param>
        /// <param name="xml">XElement for filter xml</param>
        /// <param name="join">Join type of expression</param>
        private static void ResolveFilterXML<T>(FilterGenerator filterGenerator, XElement xml, string join)
        {
            // Each child is expected to be a comparison element named after its operator, with
            // left and right children. A comparison missing either child throws
            // NullReferenceException in the checks below.
            foreach (var elem in xml.Elements())
            {
                var cmpType = elem.Name.ToString();
                var filterField = string.Empty;
                var filterValue = string.Empty;

                //Runtime Filter Values
                if (elem.Element("left").Element("propertyexp") != null &&
                    elem.Element("right").Element("valueexp") != null)
                {
                    // The property may appear on either side of the comparison. Both orders are
                    // normalised to field and value, so "Surname equals 'x'" and "'x' equals
                    // Surname" give the same condition.
                    filterField = elem.Element("left").Element("propertyexp").Attribute("name").Value;
                    filterValue = elem.Element("right").Element("valueexp").Value;
                }
                else if (elem.Element("left").Element("valueexp") != null &&
                         elem.Element("right").Element("propertyexp") != null)
                {
                    filterField = elem.Element("right").Element("propertyexp").Attribute("name").Value;
                    filterValue = elem.Element("left").Element("valueexp").Value;
                }

                // A comparison between two values or two properties leaves the field empty and is
                // skipped.
                if (!string.IsNullOrEmpty(filterField))
                {
                    //Check for valid property in the type
                    object currentValue = null;
                    // The property lookup is exact and case-sensitive against T. Unknown names and
                    // non-string properties are silently skipped, so no Enum.Parse failure can
                    // come from a name missing on T.
                    var propInfo = typeof(T).GetProperty(filterField);

                    if (propInfo != null && propInfo.PropertyType == typeof(string))
                    {
                        var propInfoType = propInfo.PropertyType;
                        // Because only string properties get here, this conversion is string to
                        // string. The Nullable unwrap only matters if the type check above is
                        // widened.
                        propInfoType = Nullable.GetUnderlyingType(propInfoType) ?? propInfoType;
                        currentValue = Convert.ChangeType(filterValue, propInfoType);
                        // Any join other than "and", including the empty join used for ungrouped
                        // or left-side conditions, is joined with Or.
                        var exprType = ExpressionType.Or;

                        //Join of one filter with other
                        if (join.Equals("and", StringComparison.InvariantCultureIgnoreCase))
                        {
                            exprType = ExpressionType.And;
                        }
                        else
                        {
                            exprType = ExpressionType.Or;
                        }

                        // Operator names are compared upper-cased with the invariant culture, so
                        // "equals", "Equals" and "EQUALS" all match regardless of machine locale.
                        switch (cmpType.ToUpper(CultureInfo.InvariantCulture))
                        {
                            case "EQUALS":
                                AddEqualsExpression<T>(filterGenerator, filterField, currentValue, exprType);
                                // Returning here means only the first supported comparison under
                                // this element is added, and later siblings are ignored.
                                return;

                            case "STARTSWITH":
                                AddStartsWithExpression<T>(filterGenerator, filterField, currentValue, exprType);
                                return;

                            case "ENDSWITH":
                                AddEqualsExpression<T>(filterGenerator, filterField, currentValue, exprType);
                                return;

                            case "CONTAINS":
                                AddStartsWithExpression<T>(filterGenerator, filterField, currentValue, exprType);
                                return;

                            case "LESSTHAN":
                                AddLessThanExpression<T>(filterGenerator, filterField, currentValue, exprType);
                                return;

                            case "GREATERTHAN":
                                AddGreaterThanExpression<T>(filterGenerator, filterField, currentValue, exprType);
                                return;

                            // Unrecognised operators add nothing to the filter.
                            default:
                                return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to find out if user property filter supported
        /// </summary>
        /// <param name="propName">Property Name</param>
        /// <returns>filter supported or not</returns>
        private static bool UserPropertyFilterSupported(string propName)
        {
            return false;
        }

        #endregion Internal Methods
    }
}
