// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class GridClientEvents
    {
        public string OnColumnClick { get; set; }
        public string OnCommand { get; set; }
        public string OnRowDblClick { get; set; }
        public string OnRowClick { get; set; }
        public string OnRowDataBound { get; set; }
        public string OnHierarchyExpanding { get; set; }
        public string OnColumnMouseOver { get; set; }
    }
}
