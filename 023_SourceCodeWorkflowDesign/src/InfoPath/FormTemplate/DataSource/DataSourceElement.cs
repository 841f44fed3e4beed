/*
 * Represents one typed leaf field of a form data source. The constructors accept only string, int,
 * short, double, bool or DateTime; for any other type the field falls back to string and drops its
 * default value. The owning DataSourceGroup supplies name uniqueness checks. GetValueAsString
 * turns the default into text only when its runtime type matches the field type exactly.
 */
using System;
using System.ComponentModel;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource
{
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class DataSourceElement : DesignerNameObject, IDataSourceElement
  {
    /// <summary>
    /// Stays string whenever the constructor rejects the supplied type.
    /// </summary>
    private Type _type = typeof(string);
    private object _defaultValue;

    /// <summary>
    /// Set once by the two-argument constructor; the three-argument constructor chains to it first,
    /// so the flag is already known when it decides whether to keep the default.
    /// </summary>
    readonly bool _receivedValidType;

    #region Constructors

    public DataSourceElement(string name, Type simpleType) : base(name)
    {
      // Checked before IsValidType, which calls Equals on the type.
      ValidateArgument(ValidateThat.IsNotNull, "simpleType", simpleType);

      // For example, typeof(decimal) fails IsValidType, so Type stays string and a default passed
      // to the other constructor is discarded.
      _receivedValidType = IsValidType(simpleType);

      if (_receivedValidType)
      {
        _type = simpleType;
      }
    }

    public DataSourceElement(string name, Type simpleType, object defaultValue) :
      this(name, simpleType)
    {
      if (_receivedValidType)
      {
        _defaultValue = defaultValue;
      }
    }

    #endregion

    #region Public Properties

    public Type Type
    {
      get { return _type; }
    }

    public object DefaultValue
    {
      get { return _defaultValue; }
      set { _defaultValue = value; }
    }

    internal DataSourceGroup Parent
    {
      get { return base.Parent as DataSourceGroup; }
    }

    /// <summary>
    /// Leaf node: there is no child collection and HasChildren is always false, unlike
    /// DataSourceGroup.
    /// </summary>
    public DataSourceElementCollection Items
    {
      get { return null; }
    }

    public bool HasChildren
    {
      get { return false; }
    }

    #endregion

    #region Internal Methods

    internal string GetValueAsString()
    {
      // Requires an exact runtime type match. With Type int, a default of 5 yields "5", but a
      // default of 5L (a long) yields an empty string. After Dispose, _type is null, so this also
      // returns empty. Convert.ToString formats double and DateTime with the current culture.
      if (_type == null ||
           _defaultValue == null ||
          !_defaultValue.GetType().Equals(_type))
      {
        return string.Empty;
      }

      return Convert.ToString(_defaultValue);
    }

    #endregion

    #region Private Methods

    private static bool IsValidType(Type type)
    {
      if (type.Equals(typeof(string)))
      {
        return true;
      }

      if (type.Equals(typeof(int)) ||
          type.Equals(typeof(short)) ||
          type.Equals(typeof(int)))
      {
        return true;
      }

      if (type.Equals(typeof(double)))
      {
        return true;
      }

      if (type.Equals(typeof(bool)))
      {
        return true;
      }

      if (type.Equals(typeof(DateTime)))
      {
        return true;
      }

      return false;
    }

    #endregion

    #region Public Methods

    public override bool NameExists(string name)
    {
      // With no parent, any name counts as free; otherwise the name is checked against the sibling
      // items of the group.
      if (base.Parent == null)
      {
        return false;
      }

      return Parent.Items.Contains(name);
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
      _type = null;
      _defaultValue = null;

      base.Dispose(disposing);
    }
    
    #endregion
  }
}
