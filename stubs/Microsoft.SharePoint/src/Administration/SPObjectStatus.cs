// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus
    {
        Online,
        Disabled,
        Offline,
        Unprovisioning,
        Provisioning,
        Upgrading
    }
}
