/*
 * Typed view over DesignerNameCollection for the children of a DataSourceGroup, which creates it
 * through the internal constructor.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource
{
  public class DataSourceElementCollection : DesignerNameCollection
  {
    internal DataSourceElementCollection(DataSourceGroup parent) : base(parent) {}

    #region Public Properties

    public new DataSourceElement this[int index]
    {
      // The as cast yields null when the slot holds another kind of item, such as a nested
      // DataSourceGroup.
      get { return base[index] as DataSourceElement; }
      set { base[index] = value; }
    }

    public new DataSourceElement this[string name]
    {
      get { return base[name] as DataSourceElement; }
      set { base[name] = value; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Accepts either a DataSourceElement or a DataSourceGroup, since both derive from
    /// DesignerNameObject.
    /// </summary>
    public int Add(IDataSourceElement item)
    {
      return base.Add(item as DesignerNameObject);
    }

    public void Insert (int index, IDataSourceElement item)
    {
      base.Insert(index, item as DesignerNameObject);
    }

    public bool Contains(string name)
    {
      return base.Contains(name);
    }
    
    #endregion
  }
}
