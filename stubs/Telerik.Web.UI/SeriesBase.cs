using System.Collections.ObjectModel;
using Telerik.Web.UI.HtmlChart;

// Stand-in (see the project file): a chart series, with its data fields, items and appearance, kept as set.
namespace Telerik.Web.UI
{
    public abstract class SeriesBase
    {
        public string Name { get; set; }

        public string DataFieldY { get; set; }

        public Collection<decimal?> Items { get; } = new Collection<decimal?>();

        public SeriesLabelsAppearance LabelsAppearance { get; } = new SeriesLabelsAppearance();

        public SeriesTooltipsAppearance TooltipsAppearance { get; } = new SeriesTooltipsAppearance();
    }
}
