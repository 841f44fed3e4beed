// Stand-in (see the project file): a label of an axis.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class AxisLabel : Control
    {
    }
}
