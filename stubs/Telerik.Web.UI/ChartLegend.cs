// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class ChartLegend
    {
        public ChartTitleAppearance Appearance { get; } = new ChartTitleAppearance();
    }
}
