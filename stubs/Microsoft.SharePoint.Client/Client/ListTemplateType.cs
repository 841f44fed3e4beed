// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum ListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101,
        ExternalList = 600,
        Contacts = 105,
        Events = 106,
        WebPartCatalog = 113,
    }
}
