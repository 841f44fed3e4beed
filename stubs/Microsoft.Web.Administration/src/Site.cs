// Stand-in for an IIS site: its name and id, bindings, applications and the defaults of new applications.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element)
        {
        }

        public string Name => (string)Element.Attribute("name");

        public long Id => (long)Element.Attribute("id");

        public BindingCollection Bindings => new BindingCollection(Child("bindings"));

        public ApplicationCollection Applications => new ApplicationCollection(Element);

        public ApplicationDefaults ApplicationDefaults => new ApplicationDefaults(Child("applicationDefaults"));
    }
}
