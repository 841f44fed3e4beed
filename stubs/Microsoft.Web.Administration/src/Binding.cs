// Stand-in for a binding of an IIS site: its protocol, "ip:port:host" and, for https, its certificate.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element)
        {
        }

        public string Protocol
        {
            get { return (string)Element.Attribute("protocol"); }
            set { Element.SetAttributeValue("protocol", value); }
        }

        public string BindingInformation
        {
            get { return (string)Element.Attribute("bindingInformation"); }
            set { Element.SetAttributeValue("bindingInformation", value); }
        }

        public byte[] CertificateHash
        {
            get
            {
                var hash = (string)Element.Attribute("certificateHash");
                return hash == null ? null : Convert.FromBase64String(hash);
            }
        }

        public string CertificateStoreName => (string)Element.Attribute("certificateStoreName");
    }
}
