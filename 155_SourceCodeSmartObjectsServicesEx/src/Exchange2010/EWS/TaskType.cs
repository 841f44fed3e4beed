using System;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    /// <summary>
    /// A task; its elements follow those of the item, in the schema's order.
    /// </summary>
    [XmlType(Namespace = Namespaces.Types)]
    public class TaskType : ItemType
    {
        public DateTime DueDate;

        [XmlIgnore]
        public bool DueDateSpecified;

        public double PercentComplete;

        [XmlIgnore]
        public bool PercentCompleteSpecified;

        public DateTime StartDate;

        [XmlIgnore]
        public bool StartDateSpecified;

        public TaskStatusType Status;

        [XmlIgnore]
        public bool StatusSpecified;
    }
}
