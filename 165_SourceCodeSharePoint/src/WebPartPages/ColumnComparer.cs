using System.Collections;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// Orders view columns by their position, first to last when ascending.
    /// </summary>
    public class ColumnComparer : IComparer
    {
        private readonly SortDirection _direction;

        public ColumnComparer(SortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            int result = ((Column)x).Position.CompareTo(((Column)y).Position);
            return _direction == SortDirection.Ascending ? result : -result;
        }
    }
}
