// Stand-in (see the project file): a series drawn as columns.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class ColumnSeries : DataPointSeries
    {
        protected override DataPoint CreateDataPoint()
        {
            return new ColumnDataPoint();
        }
    }
}
