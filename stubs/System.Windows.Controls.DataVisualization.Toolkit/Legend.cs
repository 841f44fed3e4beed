// Stand-in (see the project file): the chart's legend, the series' titles.
namespace System.Windows.Controls.DataVisualization
{
    public class Legend : HeaderedItemsControl
    {
    }
}
