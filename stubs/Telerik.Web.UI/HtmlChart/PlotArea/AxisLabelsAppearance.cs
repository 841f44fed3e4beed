// Stand-in (see the project file).
namespace Telerik.Web.UI.HtmlChart.PlotArea
{
    public class AxisLabelsAppearance
    {
        public bool Visible { get; set; } = true;

        public int RotationAngle { get; set; }
    }
}
