/*
 * XML-escapes, in place, the string form of every non-null field value and returns the same list
 * so calls can be chained.
 */
using System.Collections.Generic;
using System.Security;

namespace SourceCode.SharePoint15.Client.Extensions.System.GenericsExtensions
{
  public static class EnumerableOfRuntimeFieldExtensions
  {
    public static IList<RuntimeField> EncodeRuntimeFieldValues(this IList<RuntimeField> runtimeFields)
    {
      foreach (RuntimeField value in runtimeFields)
      {
        if (value.Value != null)
        {
          value.Value = SecurityElement.Escape(value.Value.ToString());
        }
      }

      return runtimeFields;
    }
  }
}
