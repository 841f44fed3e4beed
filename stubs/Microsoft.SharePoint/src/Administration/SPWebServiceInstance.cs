// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A web service running on one server of the farm.
    /// </summary>
    public class SPWebServiceInstance : SPPersistedObject
    {
        SPWebServiceInstance()
        {
        }

        public SPObjectStatus Status { get; private set; }

        public SPService Service { get; private set; }
    }
}
