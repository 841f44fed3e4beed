// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class GridPagerStyle
    {
        public GridPagerMode Mode { get; set; }

        public string CssClass { get; set; }

        public bool AlwaysVisible { get; set; }
    }
}
