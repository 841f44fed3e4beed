/*
 * Describes one grid column as a plain settings object: display and header text, name, width,
 * sorting, resizing, visibility, wrapping, alignment, data type and optional edit and display
 * templates. Each property only stores and returns its value, with no checks or side effects. The
 * constructor overloads form a chain in which each one sets the same leading properties as the one
 * before it plus one more, so anything not passed keeps its field default.
 */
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


  [ToolboxData("<{0}:GridColumn runat=server></{0}:GridColumn>")]
  public partial class GridColumn
  {
    /// <summary>
    /// Member names are lower case except Number; enum names compare case-sensitively, so number
    /// and Number are distinct values, and Enum.Parse without ignoreCase maps each spelling to its
    /// own member.
    /// </summary>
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

    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }


    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public string HeaderName
    {
      get { return _headerName; }
      set { _headerName = value; }
    }

    public bool Sortable
    {
      get { return _sortable; }
      set { _sortable = value; }
    }

    public bool Resizable
    {
      get { return _resizable; }
      set { _resizable = value; }
    }

    public bool Modulus
    {
      get { return _modulus; }
      set { _modulus = value; }
    }

    public bool Hidden
    {
      get { return _hidden; }
      set { _hidden = value; }
    }

    public bool Enabled
    {
      get { return _enabled; }
      set { _enabled = value; }
    }

    public string Width
    {
      get { return _width; }
      set { _width = value; }
    }

    public bool WrapText
    {
      get { return _wrapText; }
      set { _wrapText = value; }
    }

    public Alignment Align
    {
    get { return _alignment; }
    set { _alignment = value; }
    }
    /// <summary>
    /// Columns align left unless Align is set.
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

    /// <summary>
    /// New columns start with the text data type; no constructor overload takes a data type, so it
    /// can only be changed through DataType.
    /// </summary>
    private DataTypes _dataType = DataTypes.text;

    private ITemplate _editTemplate;
    /// <summary>
    /// InnerProperty lets page markup declare the template as a nested element of the column, and
    /// TemplateInstance.Single means the template is instantiated once, so the page can refer to
    /// the controls inside it directly.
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

    /// <summary>
    /// This is the longest overload: new GridColumn("Name", "name", "120px", "hdr", true, false)
    /// sets six properties and leaves Sortable, Resizable, Hidden, Align, DataType and both
    /// templates at their defaults.
    /// </summary>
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
}
