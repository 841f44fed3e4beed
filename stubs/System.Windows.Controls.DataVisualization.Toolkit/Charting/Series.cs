// Stand-in (see the project file): a series of a chart, with its title.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public abstract class Series : Control
    {
        public object Title { get; set; }
    }
}
