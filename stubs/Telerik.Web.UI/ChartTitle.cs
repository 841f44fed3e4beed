// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class ChartTitle
    {
        public string Text { get; set; }

        public ChartTitleAppearance Appearance { get; } = new ChartTitleAppearance();
    }
}
