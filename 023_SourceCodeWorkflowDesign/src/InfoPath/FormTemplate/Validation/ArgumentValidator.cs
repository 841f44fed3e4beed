/*
 * Static checks used in argument validation: presence, and absolute or relative URI form.
 */
using System;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation
{
  public class ArgumentValidator
  {
    #region Public Methods

    public static bool IsNotNull(object value)
    {
      // An empty string counts as missing, and an enum counts as present only when its integer
      // value is zero or more.
      if (value is string)
      {
        return !string.IsNullOrEmpty((string)value);
      }
      else if (value is Enum)
      {
        return (int)value >= 0;
      }
      else
      {
        return value != null;
      }
    }

    public static bool IsUri(string value)
    {
      // The value is unescaped and re-escaped before the check, so a raw space in the path becomes
      // %20 and does not fail it.
      return value != null &&
        Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(value)), UriKind.Absolute);
    }

    public static bool IsRelativeUri(string value)
    {
      return value != null &&
        Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(value)), UriKind.Relative);
    }

    #endregion
  }
}
