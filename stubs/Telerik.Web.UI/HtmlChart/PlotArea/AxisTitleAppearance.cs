// Stand-in (see the project file).
namespace Telerik.Web.UI.HtmlChart.PlotArea
{
    public class AxisTitleAppearance
    {
        public string Text { get; set; }
    }
}
