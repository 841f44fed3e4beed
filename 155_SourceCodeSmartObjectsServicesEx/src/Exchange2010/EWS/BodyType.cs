/*
 * An item body: the element's text, plus an attribute saying whether that text is HTML or plain
 * text.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class BodyType
    {
        /// <summary>
        /// Named BodyType1 because C# forbids a member named like its enclosing class; the
        /// attribute keeps the name BodyType and is always written, defaulting to HTML.
        /// </summary>
        [XmlAttribute("BodyType")]
        public BodyTypeType BodyType1;

        [XmlText]
        public string Value;
    }
}
