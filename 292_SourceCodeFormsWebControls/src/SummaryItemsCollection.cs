namespace SourceCode.Forms.Web.Controls
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.Script.Serialization;

  using Log = SourceCode.Forms.Utilities.Logging.Log;

  /// <summary>
  /// Typed list of summary rows, each holding its own columns.
  /// </summary>
  public class SummaryItemsCollection : CollectionBase
  {
    public SummaryItemsCollection()
    {
    }

    public SummaryItem this[int index]
    {
      get
      {
        return (SummaryItem)List[index];
      }
      set
      {
        List[index] = value;
      }
    }

    public int IndexOf(SummaryItem item)
    {
      return List.IndexOf(item);
    }

    public int Add(SummaryItem item)
    {
      return List.Add(item);
    }

    /// <summary>
    /// Goes through InnerList, so an item that is not present is ignored without error.
    /// </summary>
    public void Remove(SummaryItem item)
    {
      InnerList.Remove(item);
    }

    public void CopyTo(Array array, int index)
    {
      List.CopyTo(array, index);
    }

    public void AddRange(SummaryItemsCollection collection)
    {

      for (int i = 0; i < collection.Count; i++)
      {
        List.Add(collection[i]);
      }
    }

    public void AddRange(SummaryItem[] collection)
    {
      for (int i = 0; i < collection.Length; i++)
      {
        List.Add(collection[i]);
      }
    }

    public bool Contains(SummaryItem item)
    {
      return List.Contains(item);
    }

    public void Insert(int index, SummaryItem item)
    {
      List.Insert(index, item);
    }
  }

  public class SummaryItem
  {
    /// <summary>
    /// Persisted as nested markup, and the designer never merges this property across several
    /// selected items.
    /// </summary>
    [MergableProperty(false)]
    [PersistenceMode(PersistenceMode.InnerProperty)]
    public ItemColumnCollection Columns
    {
      get { return _columns; }
      set { _columns = value; }
    }
    /// <summary>
    /// Created eagerly so the markup parser can add columns without calling the setter. It is null
    /// only if someone assigns null.
    /// </summary>
    private ItemColumnCollection _columns = new ItemColumnCollection();

    public SummaryItem()
    {

    }
  }
}
