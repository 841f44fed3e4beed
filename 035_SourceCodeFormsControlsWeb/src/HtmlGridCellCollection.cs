/*
 * Holds grid cells in a list in insertion order, with index access, insertion at a position and
 * lookup by grid coordinates. It implements the non-generic ICollection while also offering a
 * typed enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Custom collection class for storing grid cell
  /// The built in collections don't sort by index when rows and columns are added.
  /// </summary>
  public class HtmlGridCellCollection : ICollection
  {
    private List<GridCellInternal> _list;

    public HtmlGridCellCollection()
    {
      _list = new List<GridCellInternal>();
    }

    public GridCellInternal this[int index] => _list[index];

    public int Count => _list.Count;

    public object SyncRoot => this;

    /// <summary>
    /// Getter-only with no initializer, so this and IsSynchronized are always false.
    /// </summary>
    public bool IsReadOnly { get; }

    public bool IsSynchronized { get; }

    public void Add(GridCellInternal item)
    {
      _list.Add(item);
    }

    public void Clear()
    {
      _list.Clear();
    }

    public void CopyTo(System.Array array, int index)
    {
      ((ICollection) _list).CopyTo(array, index);
    }

    public GridCellInternal GetCell(int row, int column)
    {
      // Linear search on each cell's 1-based Row and Column. A position covered only by another
      // cell's span is not matched, and no match returns null.
      return _list.FirstOrDefault(x => x.Row == row && x.Column == column);
    }

    public IEnumerator<GridCellInternal> GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    public void Insert(int index, GridCellInternal item)
    {
      _list.Insert(index, item);
    }

    public void Remove(GridCellInternal cell)
    {
      _list.Remove(cell);
    }

    public void RemoveAt(int index)
    {
      _list.RemoveAt(index);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return ((IEnumerable) _list).GetEnumerator();
    }
  }
}
