// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class GridSelecting
    {
        public bool AllowRowSelect { get; set; }
    }
}
