using System.Collections.ObjectModel;

// Stand-in (see the project file): the grid's columns.
namespace Telerik.Web.UI
{
    public class GridColumnCollection : Collection<GridColumn>
    {
    }
}
