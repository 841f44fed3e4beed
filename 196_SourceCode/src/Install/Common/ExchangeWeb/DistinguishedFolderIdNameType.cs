/*
 * Well-known folder names, serialized to XML; only the inbox is defined.
 */
using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    [XmlType(Namespace = ExchangeServiceBinding.Types)]
    public enum DistinguishedFolderIdNameType
    {
        inbox
    }
}
