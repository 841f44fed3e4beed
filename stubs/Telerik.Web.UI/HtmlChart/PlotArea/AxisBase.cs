using System.Collections.ObjectModel;

// Stand-in (see the project file).
namespace Telerik.Web.UI.HtmlChart.PlotArea
{
    public class AxisBase
    {
        public GridLines MajorGridLines { get; } = new GridLines();

        public GridLines MinorGridLines { get; } = new GridLines();

        public AxisLabelsAppearance LabelsAppearance { get; } = new AxisLabelsAppearance();

        public AxisTitleAppearance TitleAppearance { get; } = new AxisTitleAppearance();

        public Collection<AxisItem> Items { get; } = new Collection<AxisItem>();
    }
}
