// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// Hands each item of a page, then of the pages after it, to a callback until the callback
    /// answers false or the last page ends.
    /// </summary>
    public class PageIterator<T>
    {
        private ICollectionPage<T> _page;
        private Func<T, bool> _callback;

        public static PageIterator<T> CreatePageIterator(GraphServiceClient client, ICollectionPage<T> page, Func<T, bool> callback)
        {
            return new PageIterator<T> { _page = page, _callback = callback };
        }

        public async Task IterateAsync()
        {
            while (_page != null)
            {
                foreach (T item in _page.CurrentPage)
                {
                    if (!_callback(item))
                        return;
                }
                var page = _page as CollectionPage<T>;
                _page = page == null ? null : await page.GetNextPageAsync().ConfigureAwait(false);
            }
        }
    }
}
