// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// An application of a farm service.
    /// </summary>
    public class SPServiceApplication : SPPersistedObject
    {
    }
}
