// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    internal class ClientQueryable<T> : IOrderedQueryable<T>
    {
        public ClientQueryable(Expression expression)
        {
            Expression = expression;
        }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider => new ClientQueryProvider();

        public IEnumerator<T> GetEnumerator()
        {
            return Provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
