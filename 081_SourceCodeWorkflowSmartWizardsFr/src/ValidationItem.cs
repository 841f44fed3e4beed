/*
 * Immutable description of one validation rule: the target control, the rule name, a regular
 * expression and the error text.
 */
namespace SourceCode.Workflow.SmartWizards.Framework
{
  public class ValidationItem
  {
    /// <summary>
    /// Only the four-argument constructor sets this to true. The parameterless one leaves empty
    /// strings and an item that requires no validation.
    /// </summary>
    bool _requiresvalidation = false;
    protected string _controlname = "";
    protected string _validationname = "";
    protected string _regex = "";
    protected string _errorstring = "";

    public ValidationItem()
    {
    }

    public ValidationItem(string controlname, string validationname, string regex, string errorstring)
    {
      _controlname = controlname;
      _validationname = validationname;
      _regex = regex;
      _errorstring = errorstring;
      _requiresvalidation = true;
    }

    /// <summary>
    /// Returns the regex text, which is empty for a default item.
    /// </summary>
    public override string ToString()
    {
      return _regex;
    }

    public string ValidationName
    {
      get { return _validationname; }
    }

    public string ControlName
    {
      get { return _controlname; }
    }

    public string RegexString
    {
      get { return _regex; }
    }

    public string ErrorString
    {
      get { return _errorstring; }
    }

    public bool RequiresValidation
    {
      get { return _requiresvalidation; }
    }
  }
}
