// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    /// <summary>What LoadQuery returns: the query run on the items its request loaded.</summary>
    internal class ClientQueryResult<T> : IEnumerable<T>
    {
        private readonly ClientObjectCollection _items;
        private readonly Expression _expression;

        internal ClientQueryResult(ClientObjectCollection items, Expression expression)
        {
            _items = items;
            _expression = expression;
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (!_items.AreItemsAvailable)
                throw new CollectionNotInitializedException();
            return ClientQueryProvider.Run<T>(_expression, _items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
