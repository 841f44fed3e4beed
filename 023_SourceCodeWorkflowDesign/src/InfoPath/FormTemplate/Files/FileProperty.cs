/*
 * Represents a single name/value property attached to a File; the name is checked for uniqueness
 * within that file's properties.
 */
using System.ComponentModel;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  [TypeConverter(typeof(ExpandableObjectConverter))]
  internal class FileProperty : DesignerNameObject
  {
    private string _value;

    #region Constructors

    internal FileProperty(string name, string value) : base(name)
    {
      // The constructor stores the value without the checks the setter applies.
      _value = value;
    }   

    #endregion

    #region Internal Properties

    internal string Name
    {
      get { return base.Name; }
    }

    internal string Value
    {
      get { return _value; }
      set
      {
        // Assigning the current value is a no-op and raises no event. Otherwise the new value is
        // validated, and PropertyChanging fires before the field changes.
        if (_value.CompareTo(value) == 0)
        {
          return;
        }

        ValidateArgument(ValidateThat.IsNotNull, "Value", value);

        PropertyEventArgs e = new PropertyEventArgs("Value", _value, value);
        OnPropertyChanging(e);
        _value = value;
      }
    }

    internal File Parent
    {
      get { return base.Parent as File; }
    }

    #endregion

    #region Public Methods

    public override bool NameExists(string name)
    {
      // Without a parent file, any name counts as free.
      if (Parent == null)
      {
        return false;
      }

      return Parent.Properties.Contains(name);
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {   
      _value = null;

      base.Dispose(disposing);
    }

    #endregion
  }
}
