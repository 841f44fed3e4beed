/*
 * Loads an embedded resource from this assembly as a string, accepting either a full name with the
 * namespace prefix or a name suffix that is resolved by searching the manifest.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SourceCode.Forms.Web.Controls
{
  internal class Utilities
  {
    /// <summary>
    /// Reads the resource.
    /// </summary>
    /// <param name="name">The name.</param>
    internal static string ReadResource(string name)
    {
      var assembly = Assembly.GetExecutingAssembly();
      var resourceName = name;

      if (!name.StartsWith("SourceCode.Forms.Web.Controls."))
      {
        // Single throws unless exactly one manifest resource name ends with the given suffix.
        resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(name));
      }

      using (var stream = assembly.GetManifestResourceStream(resourceName))
      {
        using (var reader = new StreamReader(stream))
          return reader.ReadToEnd();
      }
    }
  }
}
