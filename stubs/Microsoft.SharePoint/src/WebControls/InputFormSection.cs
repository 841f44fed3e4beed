// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// A titled section of an application page's input form.
    /// </summary>
    public class InputFormSection : UserControl
    {
        public string Description { get; set; }
    }
}
