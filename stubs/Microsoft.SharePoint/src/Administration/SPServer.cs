// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A server of the farm.
    /// </summary>
    public class SPServer : SPPersistedObject
    {
        public SPServer(string name)
            : base(name, null)
        {
        }

        public SPServerRole Role { get; set; }

        public SPServiceInstanceCollection ServiceInstances { get; private set; }
    }
}
