/*
 * Joins the elements of any array into one delimited string. Each element is written in its
 * default string form followed by the separator, and the trailing separator is then trimmed off.
 */
using System;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class ArrayExtensions
  {
    public static string ToCsvString(this Array array) => ToCsvString(array, ",");

    public static string ToCsvString(this Array array, string separator)
    {
      if (array == default(Array))
      {
        throw new ArgumentNullException(nameof(array));
      }

      if (string.IsNullOrWhiteSpace(separator))
      {
        throw new ArgumentNullException(nameof(separator));
      }

      var builder = new StringBuilder();
      foreach (var item in array)
      {
        builder.AppendFormat("{0}{1}", item, separator);
      }

      // TrimEnd treats the separator as a set of characters and strips every trailing one in that
      // set, so with "," the items a and b build "a,b," and return "a,b".
      return builder.ToString().TrimEnd(separator.ToCharArray());
    }
  }
}
