// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
        public IList<T> CurrentPage
        {
            get { return this; }
        }
    }
}
