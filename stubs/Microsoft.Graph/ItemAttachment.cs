// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class ItemAttachment : Attachment
    {
        public ItemAttachment()
        {
            ODataType = "#microsoft.graph.itemAttachment";
        }
    }
}
