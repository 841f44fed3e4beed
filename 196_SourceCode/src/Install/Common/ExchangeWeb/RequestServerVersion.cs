using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    /// <summary>
    /// The SOAP header that names the schema version a request is written in.
    /// </summary>
    [XmlType(Namespace = ExchangeServiceBinding.Types)]
    [XmlRoot(Namespace = ExchangeServiceBinding.Types, IsNullable = false)]
    public class RequestServerVersion : SoapHeader
    {
        [XmlAttribute]
        public ExchangeVersionType Version { get; set; } = ExchangeVersionType.Exchange2007_SP1;
    }
}
