// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class ChartTitleAppearance
    {
        public ChartTitleAlign Align { get; set; }

        public bool Visible { get; set; } = true;
    }
}
