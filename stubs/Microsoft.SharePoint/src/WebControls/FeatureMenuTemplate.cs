// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// A menu template to which features add their custom actions for a group and location.
    /// </summary>
    public class FeatureMenuTemplate : MenuTemplate
    {
        public string GroupId { get; set; }

        public string Location { get; set; }
    }
}
