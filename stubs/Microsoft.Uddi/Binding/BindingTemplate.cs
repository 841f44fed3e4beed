// Stand-in for a UDDI binding template: where and how a service is reached.
using System.Xml;

namespace Microsoft.Uddi.Binding
{
    public class BindingTemplate
    {
        private readonly DescriptionCollection _descriptions = new DescriptionCollection();
        private readonly AccessPoint _accessPoint = new AccessPoint();

        public DescriptionCollection Descriptions { get { return _descriptions; } }

        public AccessPoint AccessPoint { get { return _accessPoint; } }

        internal static BindingTemplate FromXml(XmlElement element, XmlNamespaceManager ns)
        {
            BindingTemplate template = new BindingTemplate();
            foreach (XmlElement description in element.SelectNodes("u:description", ns))
                template._descriptions.Add(new Description { Text = description.InnerText });
            XmlElement accessPoint = (XmlElement)element.SelectSingleNode("u:accessPoint", ns);
            // The accessPoint's URLType attribute and each description's xml:lang are not read, so
            // only the texts are kept.
            template._accessPoint.Text = (accessPoint == null) ? string.Empty : accessPoint.InnerText.Trim();
            return template;
        }
    }
}
