// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum BaseType
    {
        None = -1,
        GenericList = 0,
        DocumentLibrary = 1,
        Survey = 4,
        Issue = 5,
    }
}
