/*
 * Server versions a request can ask for, serialized to XML by member name.
 */
using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    [XmlType(Namespace = ExchangeServiceBinding.Types)]
    public enum ExchangeVersionType
    {
        Exchange2007,
        Exchange2007_SP1
    }
}
