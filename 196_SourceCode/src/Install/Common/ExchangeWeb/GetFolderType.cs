using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    /// <summary>
    /// A request for folders, by id, with the properties the shape names.
    /// </summary>
    [XmlType(Namespace = ExchangeServiceBinding.Messages)]
    public class GetFolderType
    {
        public FolderResponseShapeType FolderShape { get; set; }

        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = ExchangeServiceBinding.Types, IsNullable = false)]
        public BaseFolderIdType[] FolderIds { get; set; }
    }
}
