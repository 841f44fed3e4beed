using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    /// <summary>
    /// The answer to a folder request; the installer only needs that the service gave one.
    /// </summary>
    [XmlType(Namespace = ExchangeServiceBinding.Messages)]
    public class GetFolderResponseType
    {
    }
}
