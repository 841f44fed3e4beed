using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    /// <summary>
    /// The ways a folder is named in a request.
    /// </summary>
    [XmlInclude(typeof(DistinguishedFolderIdType))]
    [XmlType(Namespace = ExchangeServiceBinding.Types)]
    public abstract class BaseFolderIdType
    {
    }
}
