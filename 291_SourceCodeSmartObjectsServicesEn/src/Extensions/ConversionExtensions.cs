/*
 * Converts a convertible value to a target type using the current culture, converting to the
 * underlying type when the target is Nullable.
 */
using System;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class ConversionExtensions
  {
    public static T ToType<T>(this IConvertible obj)
    {
      var type = typeof(T);

      var underlyingType = Nullable.GetUnderlyingType(type);
      if (underlyingType == default(Type))
      {
        return (T)Convert.ChangeType(obj, type, CultureInfo.CurrentCulture);
      }

      // Only for a nullable target does a null input short-circuit, so ToType<int?>(null) returns
      // null without calling Convert.
      if (obj == default(IConvertible))
      {
        return default(T);
      }

      return (T)Convert.ChangeType(obj, underlyingType, CultureInfo.CurrentCulture);
    }
  }
}
