using Telerik.Web.UI.HtmlChart;

// Stand-in (see the project file).
namespace Telerik.Web.UI.HtmlChart
{
    public class SeriesLabelsAppearance
    {
        public bool Visible { get; set; } = true;

        public string DataField { get; set; }

        public string ClientTemplate { get; set; }
    }
}
