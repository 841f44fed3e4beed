// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// One page of a collection the service returned.
    /// </summary>
    public interface ICollectionPage<T> : IList<T>
    {
        IList<T> CurrentPage { get; }
    }
}
