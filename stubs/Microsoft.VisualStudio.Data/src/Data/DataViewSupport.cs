// Stand-in for the data tools' DataViewSupport: names the provider's view support XML, an embedded
// resource ("<name>.xml") that Visual Studio's data tools read to build the explorer's nodes.
using System.IO;
using System.Reflection;

namespace Microsoft.VisualStudio.Data
{
    public class DataViewSupport
    {
        public DataViewSupport(string resourceName, Assembly assembly)
        {
            if (assembly.GetManifestResourceInfo(resourceName + ".xml") == null)
                throw new FileNotFoundException(resourceName + ".xml");
        }
    }
}
