/*
 * Status of one operation result: text, code and a class attribute. XmlInclude lets
 * ItemInfoResponseMessageType stand in wherever this type is declared.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlInclude(typeof(ItemInfoResponseMessageType))]
    [XmlType(Namespace = Namespaces.Messages)]
    public class ResponseMessageType
    {
        public string MessageText;

        public ResponseCodeType ResponseCode;

        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }
}
