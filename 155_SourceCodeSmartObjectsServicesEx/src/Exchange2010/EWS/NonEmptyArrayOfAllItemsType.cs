/*
 * The items sent in a CreateItem request, as a sequence of elements named after each item's type.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class NonEmptyArrayOfAllItemsType
    {
        /// <summary>
        /// The runtime type picks the element: CalendarItemType writes CalendarItem, TaskType
        /// writes Task, and ItemType writes Item.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType), Namespace = Namespaces.Types)]
        [XmlElement("Task", typeof(TaskType), Namespace = Namespaces.Types)]
        [XmlElement("Item", typeof(ItemType), Namespace = Namespaces.Types)]
        public ItemType[] Items;
    }
}
