// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    public class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(IEnumerable<TItem> items, int totalCount, bool moreAvailable)
        {
            Items = new Collection<TItem>(new List<TItem>(items));
            TotalCount = totalCount;
            MoreAvailable = moreAvailable;
        }

        public Collection<TItem> Items { get; private set; }
        public int TotalCount { get; private set; }
        /// <summary>
        /// The EWS Managed API also offers NextPageOffset for the next page; this stub has no such
        /// property.
        /// </summary>
        public bool MoreAvailable { get; private set; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
