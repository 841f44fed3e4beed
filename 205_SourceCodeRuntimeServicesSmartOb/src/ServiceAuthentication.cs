/*
 * Holds the authentication settings of a service configuration and moves them to and from XML.
 * ReadXml fills the properties from an existing element, and WriteXml emits a matching
 * serviceauthentication element. The security provider and the three flags travel as attributes,
 * while user name, password and extra travel as child elements, so the two methods mirror each
 * other.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace SourceCode.Runtime.Services.SmartObjects
{
    internal class ServiceAuthentication : IServiceAuthentication
    {
        public ServiceAuthentication()
        {
        }

        public bool EnforceImpersonation { get; set; }

        public string Extra { get; set; }

        public bool Impersonate { get; set; }

        public bool IsRequired { get; set; }

        public string Password { get; set; }

        public string SecurityProvider { get; set; }

        public string UserName { get; set; }

        public void ReadXml(XElement element)
        {
            // A null element leaves every property at its current value. ServiceConfiguration
            // passes whatever the Element lookup returns, which is null when there is no
            // serviceauthentication child.
            if (element == null)
            {
                return;
            }

            XAttribute attribute = null;
            attribute = element.Attribute("securityprovider");
            if (attribute != null)
            {
                this.SecurityProvider = attribute.Value;
            }

            // Each attribute or element is read only when present, so absent ones keep their
            // earlier values. bool.Parse throws FormatException on anything but true or false, in
            // any letter case.
            attribute = element.Attribute("impersonate");
            if (attribute != null)
            {
                this.Impersonate = bool.Parse(attribute.Value);
            }

            attribute = element.Attribute("isrequired");
            if (attribute != null)
            {
                this.IsRequired = bool.Parse(attribute.Value);
            }

            attribute = element.Attribute("enforceimpersonation");
            if (attribute != null)
            {
                this.EnforceImpersonation = bool.Parse(attribute.Value);
            }

            var userNameElement = element.Element("username");
            if (userNameElement != null)
            {
                this.UserName = userNameElement.Value;
            }

            var passwordElement = element.Element("password");
            if (passwordElement != null)
            {
                this.Password = passwordElement.Value;
            }

            var extraElement = element.Element("extra");
            if (extraElement != null)
            {
                this.Extra = extraElement.Value;
            }
        }

        public void WriteXml(XmlTextWriter writer)
        {
            // All attributes are written before the first child element, because an XML writer
            // cannot add attributes to an element once its content has started.
            writer.WriteStartElement("serviceauthentication");
            writer.WriteAttributeString("securityprovider", this.SecurityProvider);
            // Booleans are lower-cased to "true" or "false", which bool.Parse in ReadXml accepts.
            writer.WriteAttributeString("impersonate", this.Impersonate.ToString().ToLower());
            writer.WriteAttributeString("isrequired", this.IsRequired.ToString().ToLower());
            writer.WriteAttributeString("enforceimpersonation", this.EnforceImpersonation.ToString().ToLower());
            writer.WriteElementString("username", this.UserName);
            writer.WriteElementString("password", this.Password);
            writer.WriteElementString("extra", this.Extra);
            writer.WriteEndElement();
        }
    }
}
