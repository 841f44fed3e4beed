/*
 * Identifies the account an impersonation header acts for, using one chosen element.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class ConnectingSIDType
    {
        /// <summary>
        /// XmlChoiceIdentifier makes ItemElementName decide the element name; its only value is
        /// PrimarySmtpAddress, so Item must then be a string.
        /// </summary>
        [XmlElement("PrimarySmtpAddress", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item;

        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }
}
