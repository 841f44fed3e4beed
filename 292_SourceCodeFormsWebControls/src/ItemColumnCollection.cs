namespace SourceCode.Forms.Web.Controls
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.Script.Serialization;

  using Log = SourceCode.Forms.Utilities.Logging.Log;

  /// <summary>
  /// Typed list of columns inside one summary row. Add and Insert reject null through
  /// CollectionBase validation.
  /// </summary>
  public class ItemColumnCollection : CollectionBase
  {
    public ItemColumnCollection()
    {
    }

    public ItemColumn this[int index]
    {
      get
      {
        return (ItemColumn)List[index];
      }
      set
      {
        List[index] = value;
      }
    }

    public int IndexOf(ItemColumn item)
    {
      return List.IndexOf(item);
    }

    public int Add(ItemColumn item)
    {
      return List.Add(item);
    }

    public void Remove(ItemColumn item)
    {
      // Goes through InnerList, so removing a missing item is silently ignored.
      InnerList.Remove(item);
    }

    public void CopyTo(Array array, int index)
    {
      List.CopyTo(array, index);
    }

    public void AddRange(ItemColumnCollection collection)
    {

      for (int i = 0; i < collection.Count; i++)
      {
        List.Add(collection[i]);
      }
    }

    public void AddRange(ItemColumn[] collection)
    {
      for (int i = 0; i < collection.Length; i++)
      {
        List.Add(collection[i]);
      }
    }

    public bool Contains(ItemColumn item)
    {
      return List.Contains(item);
    }

    public void Insert(int index, ItemColumn item)
    {
      List.Insert(index, item);
    }
  }

  [ToolboxData("<{0}:ItemColumn runat=server></{0}:ItemColumn>")]
  public class ItemColumn
  {
    /// <summary>
    /// These enums are separate types from GridColumn's. Names and order match, but converting
    /// between them needs a cast.
    /// </summary>
    public enum Alignment
    {
      none,
      left,
      center,
      right,
      justify
    }

    public enum DataTypes
    {
      text,
      number,
      date
    }

    public Alignment Align
    {
    get { return _alignment; }
    set { _alignment = value; }
    }
    /// <summary>
    /// Defaults to left, the same as GridColumn.
    /// </summary>
    private Alignment _alignment = Alignment.left;

    public DataTypes DataType
    {
     get { return _dataType; }
         set 
      {
        _dataType = value;
      }
    }

    private DataTypes _dataType = DataTypes.text;

    private ITemplate _contentTemplate;
    /// <summary>
    /// The template is instantiated once, so controls inside it can be reached directly by ID.
    /// </summary>
    [PersistenceMode(PersistenceMode.InnerProperty)]
    [TemplateContainer(typeof(TemplateControl))]
    [TemplateInstance(TemplateInstance.Single)]
    public ITemplate ContentTemplate
    {
      get { return _contentTemplate; }
      set {  _contentTemplate = value;}
    }

    public ItemColumn()
    {
    }
  }
}
