// Stand-in for the identity an IIS application pool's worker process runs as.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            get
            {
                var type = (string)Element.Attribute("identityType");
                return type == null ? ProcessModelIdentityType.ApplicationPoolIdentity : (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), type);
            }
            set { Element.SetAttributeValue("identityType", value); }
        }

        public string UserName
        {
            get { return (string)Element.Attribute("userName") ?? string.Empty; }
            set { Element.SetAttributeValue("userName", value); }
        }

        public string Password
        {
            get { return (string)Element.Attribute("password") ?? string.Empty; }
            set { Element.SetAttributeValue("password", value); }
        }
    }
}
