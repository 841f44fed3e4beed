/*
 * A list entry that pairs an id with display text. Optional SmartObject and method details are
 * attached later through settable properties.
 */
namespace SourceCode.Workflow.SmartWizards.Framework
{
  public class WizardListItem
  {
    private string _value;

    private string _id;

    private object _smartObjectName;

    private object _methodName;
    private object _methodType;
    private object _methodTypeIsNotList;

    /// <summary>
    /// The SmartObject and method properties start null until they are assigned.
    /// </summary>
    public WizardListItem(string id, string value)
    {
      this._id = id;
      this._value = value;
      this._smartObjectName = null;
      this._methodName = null;
      this._methodType = null;
    }

    /// <summary>
    /// Returns the display value, so controls that show items by ToString display this text.
    /// </summary>
    public override string ToString()
    {
      return this._value;
    }

    public string id
    {
      get
      {
        return this._id;
      }
    }

    public string value
    {
      get
      {
        return this._value;
      }
    }

    public object SmartObjectName
    {
      get { return _smartObjectName; }
      set { _smartObjectName = value; }
    }

    public object MethodName
    {
      get { return _methodName; }
      set { _methodName = value; }
    }

    public object MethodType
    {
      get { return _methodType; }
      set { _methodType = value; }
    }

    /// <summary>
    /// Like the other method properties, this is an untyped object, so callers must cast it back to
    /// whatever type they stored.
    /// </summary>
    public object MethodTypeIsNotList
    {
      get { return _methodTypeIsNotList; }
      set { _methodTypeIsNotList = value; }
    }

  }
}
