// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        InvalidType = -1,
        GenericList = 100,
        DocumentLibrary = 101,
        ExtendedList = 600,
        ExternalList = 600,
        WebPartCatalog = 113
    }
}
