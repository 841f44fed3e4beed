/*
 * Tells a folder request which predefined set of folder properties the reply should carry.
 */
using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    [XmlType(Namespace = ExchangeServiceBinding.Types)]
    public class FolderResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }
}
