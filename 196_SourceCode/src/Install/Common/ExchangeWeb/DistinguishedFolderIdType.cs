using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    /// <summary>
    /// A well-known folder of the mailbox, by name.
    /// </summary>
    [XmlType(Namespace = ExchangeServiceBinding.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id { get; set; }
    }
}
