/*
 * Holds the items returned in a create-item response message, each read back as ItemType or a
 * subclass.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// The element name picks the type: CalendarItem gives CalendarItemType, Task gives
        /// TaskType, and Item gives plain ItemType.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        [XmlElement("Task", typeof(TaskType))]
        [XmlElement("Item", typeof(ItemType))]
        public ItemType[] Items;
    }
}
