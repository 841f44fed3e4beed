// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public enum ChartTitleAlign
    {
        Center,
        Left,
        Right
    }
}
