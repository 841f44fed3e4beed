/*
 * Joins two arrays of property-selector expressions into one new array: every element of the
 * first, followed by every element of the second. Neither input is changed.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq.Expressions;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions
{
    public static class ExpressionExtensions
    {
        public static Expression<Func<T, Object>>[] Combine<T>(this Expression<Func<T, Object>>[] e1,
            Expression<Func<T, Object>>[] e2)
        {
            List<Expression<Func<T, Object>>> expressionList = new List<Expression<Func<T, Object>>>();
            AddToList(e1, expressionList);
            AddToList(e2, expressionList);
            return expressionList.ToArray();
        }

        private static void AddToList<T>(Expression<Func<T, Object>>[] expression,
            List<Expression<Func<T, Object>>> targetList)
        {
            // A null array makes the foreach throw, so both arguments must be non-null; empty
            // arrays are fine.
            foreach (var e in expression)
                targetList.Add(e);
        }
    }
}
