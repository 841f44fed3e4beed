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

        /// <summary>
        /// IIS does not run on these machines, so no site has a run state.
        /// </summary>
        public ObjectState State => ObjectState.Unknown;

        public Configuration GetWebConfiguration()
        {
            return new Configuration(Element.Document.Root, Name);
        }

        public BindingCollection Bindings => new BindingCollection(Child("bindings"));

        public ApplicationCollection Applications => new ApplicationCollection(Element);

        public ApplicationDefaults ApplicationDefaults => new ApplicationDefaults(Child("applicationDefaults"));
    }
}
