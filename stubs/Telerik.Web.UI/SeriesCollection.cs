using System.Collections.ObjectModel;

// Stand-in (see the project file): the chart's series.
namespace Telerik.Web.UI
{
    public class SeriesCollection : Collection<SeriesBase>
    {
    }
}
