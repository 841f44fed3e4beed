// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// A SharePoint workflow object; workflows run only on a farm.
    /// </summary>
    public class SPWorkflowAssociation
    {
        SPWorkflowAssociation()
        {
        }

        public string Name { get; private set; }
    }
}
