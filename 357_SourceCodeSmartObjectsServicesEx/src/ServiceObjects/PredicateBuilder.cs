/*
 * Combines two boolean lambda expressions into one with short-circuit Or or And, so
 * CategoryServiceObject can chain filter parts into a single tree.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    internal static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                             Expression<Func<T, bool>> expr2)
        {
            // Invoking the second lambda with the first's parameters makes both bodies share one
            // parameter, which the new lambda then declares, so p1 Or p2 becomes p => body1 ||
            // expr2(p).
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
                  (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                              Expression<Func<T, bool>> expr2)
        {
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
                  (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }
    }
}
