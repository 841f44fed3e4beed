// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class ItemView
    {
        public ItemView(int pageSize)
            : this(pageSize, 0)
        {
        }

        public ItemView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
            OrderBy = new OrderByCollection();
        }

        /// <summary>
        /// PageSize is settable in the EWS Managed API; here only the constructor sets it.
        /// </summary>
        public int PageSize { get; private set; }
        public int Offset { get; set; }
        public ItemTraversal Traversal { get; set; }
        public PropertySet PropertySet { get; set; }
        public OrderByCollection OrderBy { get; private set; }
    }
}
