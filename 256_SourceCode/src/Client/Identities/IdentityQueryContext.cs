using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Identities
{
    /// <summary>
    /// Provides an identity context for querying for identities of a specified type using LINQ.
    /// </summary>
    /// <typeparam name="TItem">The type of identity to query for.</typeparam>
    /// <remarks>
    /// The language syntax within the <see cref="IQueryable"/> returned from <see cref="IdentityContext.Users"/>.
    /// </remarks>
    internal class IdentityQueryContext<TItem> : IOrderedQueryable<TItem>
    {
        #region Implementation of IQueryable

        Type IQueryable.ElementType
        {
            get { return typeof(TItem); }
        }

        Expression IQueryable.Expression
        {
            get { return _expression; }
        }

        IQueryProvider IQueryable.Provider
        {
            get { return _queryProvider; }
        }

        #endregion Implementation of IQueryable

        private readonly Expression _expression;
        private readonly IdentityQueryProvider _queryProvider;

        protected readonly INativeUserRoleManagerConnection NativeConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityQueryContext{TItem}"/> class.
        /// </summary>
        /// <param name="nativeConnection">The URM connection.</param>
        public IdentityQueryContext(INativeUserRoleManagerConnection nativeConnection, Expression expression, UserSet rootSet)
        {
            if (nativeConnection == null)
                throw new ArgumentNullException("nativeConnection");

            this.NativeConnection = nativeConnection;
            // When no root set is given, this instance is used as the root only if it is a
            // UserSet; otherwise the root is null.
            _queryProvider = new IdentityQueryProvider(this.NativeConnection, rootSet ?? this as UserSet);
            // A null expression makes the query root a constant of this context itself.
            _expression = expression ?? Expression.Constant(this);
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<TItem> GetEnumerator()
        {
            return ((IEnumerable<TItem>)_queryProvider.Execute(_expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_queryProvider.Execute(_expression)).GetEnumerator();
        }
    }
}
