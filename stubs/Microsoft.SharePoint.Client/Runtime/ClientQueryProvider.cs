// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// LINQ over a client collection: the query is kept as an expression and, when enumerated,
    /// runs on the loaded items, with Include and IncludeWithDefaultProperties passing their
    /// source through.
    /// </summary>
    internal class ClientQueryProvider : IQueryProvider
    {
        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = expression.Type.GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(ClientQueryable<>).MakeGenericType(elementType), expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new ClientQueryable<TElement>(expression);
        }

        public object Execute(Expression expression)
        {
            return Expression.Lambda(new LocalRewriter(null).Visit(expression)).Compile().DynamicInvoke();
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)Execute(expression);
        }

        /// <summary>Runs the query on the items of collection in place of its root.</summary>
        internal static IEnumerable<T> Run<T>(Expression expression, ClientObjectCollection items)
        {
            var rewritten = new LocalRewriter(items).Visit(expression);
            return (IEnumerable<T>)Expression.Lambda(rewritten).Compile().DynamicInvoke();
        }

        /// <summary>
        /// A predicate whose body uses another parameter of its parameter's type, as queries built
        /// by hand may have, with that parameter bound to its own.
        /// </summary>
        internal static LambdaExpression Rebind(LambdaExpression lambda)
        {
            if (lambda.Parameters.Count != 1)
                return lambda;
            return Expression.Lambda(lambda.Type, new ParameterRebinder(lambda.Parameters[0]).Visit(lambda.Body), lambda.Parameters);
        }

        internal static ClientObjectCollection Root(Expression expression)
        {
            while (expression is MethodCallExpression)
                expression = ((MethodCallExpression)expression).Arguments[0];
            var constant = expression as ConstantExpression;
            if (constant == null || !(constant.Value is ClientObjectCollection))
                throw new NotSupportedException("The query does not start at a client collection.");
            return (ClientObjectCollection)constant.Value;
        }

        private class LocalRewriter : ExpressionVisitor
        {
            private readonly ClientObjectCollection _items;

            internal LocalRewriter(ClientObjectCollection items)
            {
                _items = items;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                var collection = node.Value as ClientObjectCollection;
                if (collection == null)
                    return node;
                var elementType = node.Type.GetInterfaces().Concat(new[] { node.Type })
                    .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IQueryable<>)).GetGenericArguments()[0];
                // A copy of the loaded items, so that the query runs in memory and not on this
                // provider again.
                var items = ((System.Collections.IEnumerable)(_items ?? collection)).Cast<object>().ToList();
                var typed = typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(elementType).Invoke(null, new object[] { items });
                var copy = typeof(Enumerable).GetMethod("ToList").MakeGenericMethod(elementType).Invoke(null, new[] { typed });
                var queryable = typeof(Queryable).GetMethods().First(m => m.Name == "AsQueryable" && m.IsGenericMethod).MakeGenericMethod(elementType).Invoke(null, new[] { copy });
                return Expression.Constant(queryable, typeof(IQueryable<>).MakeGenericType(elementType));
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                if (node.Method.DeclaringType == typeof(ClientObjectQueryableExtension))
                    return Visit(node.Arguments[0]);
                return base.VisitMethodCall(node);
            }

            protected override Expression VisitLambda<T>(Expression<T> node)
            {
                return base.VisitLambda((Expression<T>)Rebind(node));
            }
        }

        private class ParameterRebinder : ExpressionVisitor
        {
            private readonly ParameterExpression _parameter;

            internal ParameterRebinder(ParameterExpression parameter)
            {
                _parameter = parameter;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node.Type == _parameter.Type ? _parameter : node;
            }
        }
    }
}
