using Telerik.Web.UI.HtmlChart;

// Stand-in (see the project file).
namespace Telerik.Web.UI.HtmlChart
{
    public class SeriesTooltipsAppearance
    {
        public bool Visible { get; set; } = true;

        public string ClientTemplate { get; set; }
    }
}
