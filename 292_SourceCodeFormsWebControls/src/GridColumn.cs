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

  using SourceCode.Forms.Web.Controls.Properties;


  /// <summary>
  /// GridColumn is a plain settings holder, not a control. Each column carries its display, sizing
  /// and sort flags plus optional edit and display templates.
  /// </summary>
  [ToolboxData("<{0}:GridColumn runat=server></{0}:GridColumn>")]
  public class GridColumn
  {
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
      date,
      // The name the management control pack's column grid uses (its own member: the grid writes the name to the client).
      Number
    }

    public string DisplayText
    {
      get { return _displayText; }
      set { _displayText = value; }
    }
    private string _displayText = "";

    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }
    private string _description = "";


    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }
    private string _name = "";

    public string HeaderName
    {
      get { return _headerName; }
      set { _headerName = value; }
    }
    private string _headerName = "";

    public bool Sortable
    {
      get { return _sortable; }
      set { _sortable = value; }
    }
    private bool _sortable = true;

    public bool Resizable
    {
      get { return _resizable; }
      set { _resizable = value; }
    }
    private bool _resizable = true;

    public bool Modulus
    {
      get { return _modulus; }
      set { _modulus = value; }
    }
    private bool _modulus = false;

    public bool Hidden
    {
      get { return _hidden; }
      set { _hidden = value; }
    }
    private bool _hidden = false;

    public bool Enabled
    {
      get { return _enabled; }
      set { _enabled = value; }
    }
    private bool _enabled = true;

    public string Width
    {
      get { return _width; }
      set { _width = value; }
    }
    /// <summary>
    /// Width stays a string so CSS values such as "auto", "120px" or "20%" pass through unparsed.
    /// When no width is given it is "auto".
    /// </summary>
    private string _width = "auto";

    public bool WrapText
    {
      get { return _wrapText; }
      set { _wrapText = value; }
    }
    private bool _wrapText = false;

    public bool LiteralVal { get; set; }

    public Alignment Align
    {
    get { return _alignment; }
    set { _alignment = value; }
    }
    /// <summary>
    /// Columns are left-aligned by default, not "none".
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

    private ITemplate _editTemplate;
    /// <summary>
    /// Because of TemplateInstance.Single, the template is instantiated once, so controls inside it
    /// can be reached by ID.
    /// </summary>
    [PersistenceMode(PersistenceMode.InnerProperty)]
    [TemplateContainer(typeof(TemplateControl))]
    [TemplateInstance(TemplateInstance.Single)]
    public ITemplate EditTemplate
    {
      get { return _editTemplate; }
      set {  _editTemplate = value;}
    }

    private ITemplate _displayTemplate;
    [PersistenceMode(PersistenceMode.InnerProperty)]
    [TemplateContainer(typeof(TemplateControl))]
    [TemplateInstance(TemplateInstance.Single)]
    public ITemplate DisplayTemplate
    {
      get { return _displayTemplate; }
      set { _displayTemplate = value;}
    }

    /// <summary>
    /// Each constructor overload sets one more property. Anything not passed keeps its field
    /// default: Sortable and Resizable true, Width "auto", Hidden false. Passing null for width
    /// replaces "auto" with null.
    /// </summary>
    public GridColumn()
    {
    }

    public GridColumn(string displayText)
    {
      this.DisplayText = displayText;
    }

    public GridColumn(string displayText, string name)
    {
      this.DisplayText = displayText;
      this.Name = name;
    }

    public GridColumn(string displayText, string name, string width)
    {
      this.DisplayText = displayText;
      this.Name = name;
      this.Width = width;
    }

    public GridColumn(string displayText, string name, string width, string headerName)
    {
      this.DisplayText = displayText;
      this.Name = name;
      this.Width = width;
      this.HeaderName = headerName;
    }

    public GridColumn(string displayText, string name, string width, string headerName, bool wrapText)
    {
      this.DisplayText = displayText;
      this.Name = name;
      this.Width = width;
      this.HeaderName = headerName;
      this.WrapText = wrapText;
    }

    public GridColumn(string displayText, string name, string width, string headerName, bool wrapText, bool enabled)
    {
      this.DisplayText = displayText;
      this.Name = name;
      this.Width = width;
      this.HeaderName = headerName;
      this.WrapText = wrapText;
      this.Enabled = enabled;
    }
  }

  /// <summary>
  /// Typed wrapper over CollectionBase. Add and Insert go through List, so CollectionBase's
  /// validation hooks run and null items are rejected.
  /// </summary>
  public class GridColumnsCollection : CollectionBase
  {
    public GridColumnsCollection()
    {
    }

    public GridColumn this[int index]
    {
      get
      {
        return (GridColumn)List[index];
      }
      set
      {
        List[index] = value;
      }
    }

    public int IndexOf(GridColumn item)
    {
      return List.IndexOf(item);
    }

    public int Add(GridColumn item)
    {
      return List.Add(item);
    }

    /// <summary>
    /// Goes through InnerList, so the hooks are skipped and removing an item that is not present
    /// does nothing.
    /// </summary>
    public void Remove(GridColumn item)
    {
      InnerList.Remove(item);
    }

    public void CopyTo(Array array, int index)
    {
      List.CopyTo(array, index);
    }

    /// <summary>
    /// Appends in source order and keeps duplicates. A null argument throws NullReferenceException.
    /// </summary>
    public void AddRange(GridColumnsCollection collection)
    {
      for (int i = 0; i < collection.Count; i++)
      {
        List.Add(collection[i]);
      }
    }

    public void AddRange(GridColumn[] collection)
    {
      for (int i = 0; i < collection.Length; i++)
      {
        List.Add(collection[i]);
      }
    }

    public bool Contains(GridColumn item)
    {
      return List.Contains(item);
    }

    public void Insert(int index, GridColumn item)
    {
      List.Insert(index, item);
    }
  }
}
