/*
 * Finds the first exported type in an assembly that can be assigned to IRequestMethods, or null
 * when no exported type qualifies.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  internal static class AssemblyExtensions
  {
    public static Type GetProxyType(this Assembly assembly)
    {
      if (assembly == default(Assembly))
      {
        throw new ArgumentNullException(nameof(assembly));
      }

      return assembly.GetExportedTypes().FirstOrDefault(t => typeof(IRequestMethods).IsAssignableFrom(t));
    }
  }
}
