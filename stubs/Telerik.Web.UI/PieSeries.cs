// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class PieSeries : SeriesBase
    {
        public string ExplodeField { get; set; }
    }
}
