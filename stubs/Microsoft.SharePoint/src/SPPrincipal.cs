// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A user or group that permission levels are assigned to.
    /// </summary>
    public abstract class SPPrincipal
    {
        public int ID { get; internal set; }

        public string Name { get; internal set; }

        public string LoginName { get; internal set; }
    }
}
