// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public class CamlQuery : ClientValue
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }
        public static CamlQuery CreateAllItemsQuery() => new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query></View>" };
    }
}
