// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class GridBoundColumn : GridColumn
    {
        public string DataField { get; set; }

        public string DataFormatString { get; set; }
    }
}
