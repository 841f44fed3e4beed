using Telerik.Web.UI.HtmlChart.PlotArea;

// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class PlotArea
    {
        public AxisX XAxis { get; } = new AxisX();

        public AxisY YAxis { get; } = new AxisY();

        public SeriesCollection Series { get; } = new SeriesCollection();
    }
}
