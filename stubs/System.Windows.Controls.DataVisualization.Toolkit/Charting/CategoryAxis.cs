// Stand-in (see the project file): an axis of categories, with the style of its labels.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class CategoryAxis : Control
    {
        public Style AxisLabelStyle { get; set; }
    }
}
