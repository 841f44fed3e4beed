// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class GridResizing
    {
        public bool AllowColumnResize { get; set; }
    }
}
