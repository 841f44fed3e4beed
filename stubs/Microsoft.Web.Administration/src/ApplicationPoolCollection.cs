// Stand-in for the application pools of IIS, found by name.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        private readonly XElement _pools;

        internal ApplicationPoolCollection(XElement pools)
        {
            _pools = pools;
        }

        public ApplicationPool this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }

        public ApplicationPool Add(string name)
        {
            var pool = new XElement("add", new XAttribute("name", name));
            _pools.Add(pool);
            return new ApplicationPool(pool);
        }

        public void Remove(ApplicationPool element)
        {
            element.Element.Remove();
        }

        public IEnumerator<ApplicationPool> GetEnumerator()
        {
            return _pools.Elements("add").Select(p => new ApplicationPool(p)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
