// Stand-in for the bindings of an IIS site; a binding added with a certificate is an https binding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class BindingCollection : IEnumerable<Binding>
    {
        private readonly XElement _bindings;

        internal BindingCollection(XElement bindings)
        {
            _bindings = bindings;
        }

        public int Count => _bindings.Elements("binding").Count();

        public Binding this[int index] => new Binding(_bindings.Elements("binding").ElementAt(index));

        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            var binding = new XElement("binding",
                new XAttribute("protocol", "https"),
                new XAttribute("bindingInformation", bindingInformation),
                new XAttribute("certificateHash", Convert.ToBase64String(certificateHash)),
                new XAttribute("certificateStoreName", certificateStoreName));
            _bindings.Add(binding);
            return new Binding(binding);
        }

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var binding = new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation));
            _bindings.Add(binding);
            return new Binding(binding);
        }

        /// <summary>
        /// Puts a binding, new or removed from a collection, at the index.
        /// </summary>
        public void AddAt(int index, Binding element)
        {
            element.Element.Remove();
            var bindings = _bindings.Elements("binding").ToList();
            if (index < bindings.Count)
                bindings[index].AddBeforeSelf(element.Element);
            else
                _bindings.Add(element.Element);
        }

        public void Remove(Binding element)
        {
            element.Element.Remove();
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            return _bindings.Elements("binding").Select(b => new Binding(b)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
