// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// One item of a menu template and what a click on it does: navigate, run a script or post
    /// back, after an optional confirmation.
    /// </summary>
    public class MenuItemTemplate : Control
    {
        public string Text { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public string ClientOnClickNavigateUrl { get; set; }

        public string ClientOnClickScript { get; set; }

        public string ClientOnClickUsingPostBackEvent { get; set; }

        public string ClientOnClickPostBackConfirmation { get; set; }

        public int MenuGroupId { get; set; }

        public int Sequence { get; set; }

        public bool UseShortId { get; set; }
    }
}
