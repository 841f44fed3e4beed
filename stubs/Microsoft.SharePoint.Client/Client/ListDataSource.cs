// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj): the
// external data source of a list, read only as a list property.
namespace Microsoft.SharePoint.Client
{
    public class ListDataSource : ClientValue
    {
    }
}
