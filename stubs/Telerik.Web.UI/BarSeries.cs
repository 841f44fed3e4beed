// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class BarSeries : SeriesBase
    {
    }
}
