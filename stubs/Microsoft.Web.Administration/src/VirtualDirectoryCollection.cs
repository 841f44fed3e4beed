// Stand-in for the virtual directories of an IIS application, found by path or by position.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class VirtualDirectoryCollection : IEnumerable<VirtualDirectory>
    {
        private readonly XElement _application;

        internal VirtualDirectoryCollection(XElement application)
        {
            _application = application;
        }

        public int Count => _application.Elements("virtualDirectory").Count();

        public VirtualDirectory this[string path]
        {
            get
            {
                var directory = _application.Elements("virtualDirectory").FirstOrDefault(d => (string)d.Attribute("path") == path);
                return directory == null ? null : new VirtualDirectory(directory);
            }
        }

        public int IndexOf(VirtualDirectory element)
        {
            return _application.Elements("virtualDirectory").ToList().IndexOf(element.Element);
        }

        public void RemoveAt(int index)
        {
            _application.Elements("virtualDirectory").ElementAt(index).Remove();
        }

        public IEnumerator<VirtualDirectory> GetEnumerator()
        {
            return _application.Elements("virtualDirectory").Select(d => new VirtualDirectory(d)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
