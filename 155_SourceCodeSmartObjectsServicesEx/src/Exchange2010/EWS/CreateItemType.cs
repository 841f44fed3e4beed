/*
 * The CreateItem request: the target folder, the items to create, and two attributes that control
 * sending.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Messages)]
    public class CreateItemType : BaseRequestType
    {
        public TargetFolderIdType SavedItemFolderId;

        public NonEmptyArrayOfAllItemsType Items;

        /// <summary>
        /// MessageDisposition and SendMeetingInvitations are written only when their Specified
        /// flags are true; otherwise the attributes are left out, not sent as SaveOnly or
        /// SendToNone.
        /// </summary>
        [XmlAttribute]
        public MessageDispositionType MessageDisposition;

        [XmlIgnore]
        public bool MessageDispositionSpecified;

        [XmlAttribute]
        public CalendarItemCreateOrDeleteOperationType SendMeetingInvitations;

        [XmlIgnore]
        public bool SendMeetingInvitationsSpecified;
    }
}
