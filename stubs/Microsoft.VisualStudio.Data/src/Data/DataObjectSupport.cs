// Stand-in for the data tools' DataObjectSupport: names the provider's object support XML, an
// embedded resource ("<name>.xml") that Visual Studio's data tools read to learn the object types.
using System;
using System.IO;
using System.Reflection;

namespace Microsoft.VisualStudio.Data
{
    public class DataObjectSupport
    {
        public DataObjectSupport(string resourceName, Assembly assembly)
        {
            if (assembly.GetManifestResourceInfo(resourceName + ".xml") == null)
                throw new FileNotFoundException(resourceName + ".xml");
        }
    }
}
