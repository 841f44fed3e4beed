/*
 * Reads a custom attribute of a given type from a method parameter, including inherited ones. A
 * try-pattern wrapper reports whether such an attribute was found.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  internal static class ParameterInfoExtensions
  {
    public static bool TryGetAttribute<T>(this ParameterInfo parameterInfo, out T attribute) where T : Attribute
    {
      if (parameterInfo == default(ParameterInfo))
      {
        throw new ArgumentNullException(nameof(parameterInfo));
      }

      attribute = parameterInfo.GetAttribute<T>();
      return attribute != default(T);
    }

    public static T GetAttribute<T>(this ParameterInfo parameterInfo) where T : Attribute
    {
      if (parameterInfo == default(ParameterInfo))
      {
        throw new ArgumentNullException(nameof(parameterInfo));
      }

      object[] attributes;
      try
      {
        attributes = parameterInfo.GetCustomAttributes(typeof(T), true);
      }
      catch (TypeLoadException)
      {
        // An attribute whose type cannot be loaded is treated as absent instead of failing the
        // lookup.
        return default(T);
      }

      if (!attributes.OfType<T>().Any())
      {
        return default(T);
      }

      // GetCustomAttributes already filtered by T, so the first entry is a T. When several are
      // applied, the first one returned is used.
      return attributes.FirstOrDefault() as T;
    }
  }
}
