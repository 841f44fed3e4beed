// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// A drop-down menu anchor that opens the menu template whose ID it names.
    /// </summary>
    public class Menu : Control
    {
        public string TemplateId { get; set; }

        public string Text { get; set; }

        public MenuFormat MenuFormat { get; set; }

        public MenuAlignment MenuAlignment { get; set; }

        public string HoverCellActiveCssClass { get; set; }

        public string HoverCellInActiveCssClass { get; set; }

        public string AccessKey { get; set; }

        public string ArrowImageUrl { get; set; }
    }
}
