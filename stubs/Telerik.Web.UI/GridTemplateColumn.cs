using System.Web.UI;

// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class GridTemplateColumn : GridColumn
    {
        public ITemplate ItemTemplate { get; set; }

        public ITemplate HeaderTemplate { get; set; }

        public string ClientItemTemplate { get; set; }
    }
}
