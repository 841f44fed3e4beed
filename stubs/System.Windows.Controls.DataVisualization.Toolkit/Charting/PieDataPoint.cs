// Stand-in (see the project file): a slice of a pie series.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class PieDataPoint : DataPoint
    {
    }
}
