using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Identities
{
    /// <summary>
    /// The IQueryProvider type responsible for executing the LINQ query.
    /// </summary>
    internal class IdentityQueryProvider : IQueryProvider
    {
        private INativeUserRoleManagerConnection _nativeConnection;
        private UserSet _rootSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityQueryProvider"/> class.
        /// </summary>
        /// <param name="nativeConnection">The current URM connection.</param>
        public IdentityQueryProvider(INativeUserRoleManagerConnection nativeConnection, UserSet rootSet)
        {
            _nativeConnection = nativeConnection;
            _rootSet = rootSet;
        }

        /// <summary>
        /// Creates an IdentityQueryContext to query against.
        /// </summary>
        /// <typeparam name="TElement">The type to query on.</typeparam>
        /// <param name="expression">See below.</param>
        /// <returns>A new IdentityQueryContext to query against.</returns>
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            return new IdentityQueryContext<TElement>(_nativeConnection, expression, _rootSet);
        }

        /// <summary>
        /// Creates an IdentityQueryContext to query against.
        /// </summary>
        /// <param name="expression">See below.</param>
        /// <returns>A new IdentityQueryContext to query against.</returns>
        public IQueryable CreateQuery(Expression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // Get type arguments for IdentityQueryContext<>

            Type elementType = TypeSystem.GetElementType(expression.Type);
            // The element type comes from the expression's sequence type, so a non-generic query
            // still gets a typed context.
            return (IQueryable)Activator.CreateInstance(typeof(IdentityQueryContext<>).MakeGenericType(elementType), _nativeConnection, expression, _rootSet);
        }

        /// <summary>
        /// Executes the particular expression tree (rendered as a string based on the arguments).
        /// </summary>
        /// <typeparam name="TResult">The type to get back.</typeparam>
        /// <param name="expression">See below.</param>
        /// <returns>The result of the query.</returns>
        public TResult Execute<TResult>(Expression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // The search dictionary is built from the expression and may rewrite it through ref,
            // removing the parts the URM search already handles. The rewritten tree is the one
            // compiled below.
            IDictionary<string, object> searchProps = SearchDictionaryBuilder.GetSearchDictionary(ref expression);
            IQueryable<IUser> results = _nativeConnection.FindUsers(searchProps).AsQueryable();

            // Now apply the rest of the expression tree to our results (if any) so as to perform additional filtering on our list by InvokeMethodCall.

            return (TResult)UserSetParameterExpressionVisitor.Compile(expression, _rootSet).DynamicInvoke(new object[] { results });
        }

        /// <summary>
        /// Executes the particular expression tree (rendered as a string based on the arguments).
        /// </summary>
        /// <param name="expression">See below.</param>
        /// <returns>The result of the query.</returns>
        public object Execute(Expression expression)
        {
            return this.Execute<object>(expression);
        }
    }
}
