// Stand-in (see the project file).
namespace Telerik.Web.UI.HtmlChart.PlotArea
{
    public class AxisX : AxisBase
    {
    }
}
