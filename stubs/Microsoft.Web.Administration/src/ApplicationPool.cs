// Stand-in for an IIS application pool: its name and the identity its worker process runs as.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element)
        {
        }

        public string Name => (string)Element.Attribute("name");

        public ApplicationPoolProcessModel ProcessModel => new ApplicationPoolProcessModel(Child("processModel"));
    }
}
