// Stand-in for the virtual directories of an IIS application, found by path.
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class VirtualDirectoryCollection
    {
        private readonly XElement _application;

        internal VirtualDirectoryCollection(XElement application)
        {
            _application = application;
        }

        public VirtualDirectory this[string path]
        {
            get
            {
                var directory = _application.Elements("virtualDirectory").FirstOrDefault(d => (string)d.Attribute("path") == path);
                return directory == null ? null : new VirtualDirectory(directory);
            }
        }
    }
}
