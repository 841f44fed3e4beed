/*
 * Adds assembly references to CodeDOM compiler parameters. One overload takes names or paths
 * directly, and the other takes the file locations of the assemblies that define the given types.
 * Both reject a null target and a null or empty list, then add each entry in the order given
 * without checking for duplicates.
 */
using System;
using System.CodeDom.Compiler;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class CompilerParametersExtensions
  {
    public static void AddReferencedAssemblies(this CompilerParameters self, params string[] assemblyNames)
    {
      if (self == null)
      {
        throw new ArgumentNullException(nameof(self));
      }

      if (assemblyNames == null || assemblyNames.Length == 0)
      {
        throw new ArgumentNullException(nameof(assemblyNames));
      }

      foreach (var assemblyName in assemblyNames)
      {
        self.ReferencedAssemblies.Add(assemblyName);
      }
    }

    public static void AddReferencedAssemblies(this CompilerParameters self, params Type[] types)
    {
      if (self == null)
      {
        throw new ArgumentNullException(nameof(self));
      }

      if (types == null || types.Length == 0)
      {
        throw new ArgumentNullException(nameof(types));
      }

      foreach (var type in types)
      {
        // Passes the on-disk path of the loaded assembly that defines the type, not its display
        // name.
        self.ReferencedAssemblies.Add(type.Assembly.Location);
      }
    }
  }
}
