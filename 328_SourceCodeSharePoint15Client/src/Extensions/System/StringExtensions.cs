/*
 * Converts text flags to bool. "1", "true" and "yes" give true, while "0", "false", "no" and the
 * empty string give false. The word forms ignore case.
 */
using SourceCode.Framework.Utilities;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Globalization;

namespace SourceCode.SharePoint15.Client.Extensions.System
{
  public static class StringExtensions
  {
    public static bool CastToBool(this string value)
    {
      if (value != null && (value.Equals("1") || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase)))
      {
        return true;
      }
      else if (value != null && (value.Equals("0") || value.Equals("false", StringComparison.OrdinalIgnoreCase) || value.Equals("no", StringComparison.OrdinalIgnoreCase)))
      {
        return false;
      }
      else if (value == string.Empty)
      {
        return false;
      }

      // Null, whitespace and any other text, for example "Y" or " true", reach this line and
      // throw.
      throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, Resources.error_InValidCastTypeInput, value));
    }
  }
}
