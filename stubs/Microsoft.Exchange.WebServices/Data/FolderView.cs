// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
            Traversal = FolderTraversal.Shallow;
        }

        public int PageSize { get; private set; }
        public int Offset { get; set; }
        public FolderTraversal Traversal { get; set; }
        public PropertySet PropertySet { get; set; }
    }
}
