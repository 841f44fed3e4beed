// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class GridClientMessages
    {
        public string ColumnResizeTooltipFormatString { get; set; }
        public string DragToResize { get; set; }
    }
}
