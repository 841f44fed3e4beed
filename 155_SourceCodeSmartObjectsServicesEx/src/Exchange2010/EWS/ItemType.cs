/*
 * Base of all items sent or received; XmlInclude registers CalendarItemType and TaskType so that
 * subclass instances serialize with their own fields.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    /// <summary>
    /// An item; its elements in the order the types schema gives them.
    /// </summary>
    [XmlInclude(typeof(CalendarItemType))]
    [XmlInclude(typeof(TaskType))]
    [XmlType(Namespace = Namespaces.Types)]
    public class ItemType
    {
        public ItemIdType ItemId;

        public string Subject;

        /// <summary>
        /// Sensitivity, Importance and ReminderIsSet are written only when their Specified flags
        /// are true; otherwise the Normal, Low and false defaults are left out.
        /// </summary>
        public SensitivityChoicesType Sensitivity;

        [XmlIgnore]
        public bool SensitivitySpecified;

        public BodyType Body;

        public ImportanceChoicesType Importance;

        [XmlIgnore]
        public bool ImportanceSpecified;

        public bool ReminderIsSet;

        [XmlIgnore]
        public bool ReminderIsSetSpecified;

        /// <summary>
        /// A string rather than a number, so null leaves the element out without needing a
        /// Specified flag.
        /// </summary>
        public string ReminderMinutesBeforeStart;
    }
}
