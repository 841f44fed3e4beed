/*
 * The folder that a CreateItem request saves into.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class TargetFolderIdType
    {
        /// <summary>
        /// Written as DistinguishedFolderId, the only folder kind mapped here, so Item must be a
        /// DistinguishedFolderIdType.
        /// </summary>
        [XmlElement("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Namespaces.Types)]
        public BaseFolderIdType Item;
    }
}
