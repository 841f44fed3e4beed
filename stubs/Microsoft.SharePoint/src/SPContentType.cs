// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A content type of a list or web.
    /// </summary>
    public class SPContentType
    {
        SPContentType()
        {
        }

        public string Name { get; private set; }

        public SPEventReceiverDefinitionCollection EventReceivers { get; } = new SPEventReceiverDefinitionCollection(System.Guid.NewGuid());
    }
}
