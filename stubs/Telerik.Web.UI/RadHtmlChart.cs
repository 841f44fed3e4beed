using System.Web.UI;
using System.Web.UI.WebControls;

// Stand-in (see the project file): a chart that keeps its plot area, series and appearance and renders its element
// with the chart title; the drawing is done client side by the suite.
namespace Telerik.Web.UI
{
    public class RadHtmlChart : WebControl
    {
        public RadHtmlChart()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public PlotArea PlotArea { get; } = new PlotArea();

        public ChartTitle ChartTitle { get; } = new ChartTitle();

        public ChartLegend Legend { get; } = new ChartLegend();

        public bool Transitions { get; set; } = true;

        public string OnClientSeriesClicked { get; set; }

        public string OnClientSeriesHovered { get; set; }

        public bool EnableEmbeddedScripts { get; set; } = true;

        public bool RegisterWithScriptManager { get; set; } = true;

        public object DataSource { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(ChartTitle.Text ?? string.Empty);
        }
    }
}
