/*
 * Represents a group node in a form data source. It holds child elements or groups and records the
 * XPath of its parent and whether it repeats. The child collection is created in the constructor
 * with the group as its parent and is released on Dispose.
 */
using System.ComponentModel;
using System.Xml;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource
{
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class DataSourceGroup : DesignerNameObject, IDataSourceElement
  {
    #region Constructors

    /// <summary>
    /// Groups created with this constructor are non-repeating.
    /// </summary>
    public DataSourceGroup(string name, string parentXpath) :
      this(name, parentXpath, false)
    {
    }

    public DataSourceGroup(string name, string parentXpath, bool isRepeating) :
      base(name)
    {
      _parentXPath = parentXpath;
      _isRepeating = isRepeating;
      _items = new DataSourceElementCollection(this);
    }

    #endregion

    #region Public Properties

    public string ParentXPath
    {
      get { return _parentXPath; }
    }

    public bool IsRepeating
    {
      get { return _isRepeating; }
    }

    public DataSourceElementCollection Items
    {
      get { return _items; }
    }

    public bool HasChildren
    {
      // False both for an empty group and after Dispose, which sets _items to null.
      get { return _items != null && _items.Count > 0; }
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
      // The child collection is disposed only on an explicit Dispose, not on the finalizer path.
      if (disposing && _items != null) _items.Dispose();
      _items = null;

      _editableNamespace = null;
      _parentXPath = null;

      base.Dispose(disposing);
    }
    
    #endregion

    #region Private Member Variables

    DataSourceElementCollection _items;
    string _parentXPath;
    bool _isRepeating;
    XmlQualifiedName _editableNamespace = XmlQualifiedName.Empty;

    #endregion
  }
}
