// Stand-in (see the project file): a column of a column series.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class ColumnDataPoint : DataPoint
    {
    }
}
