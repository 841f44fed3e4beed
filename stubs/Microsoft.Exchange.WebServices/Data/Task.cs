// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Task : Item
    {
        public Task(ExchangeService service)
            : base(service)
        {
        }

        internal override string XmlElementName
        {
            get { return "Task"; }
        }

        internal override Type Schema
        {
            get { return typeof(TaskSchema); }
        }

        public DateTime? StartDate
        {
            get { return Get<DateTime?>(TaskSchema.StartDate); }
            set { Set(TaskSchema.StartDate, value); }
        }

        public DateTime? DueDate
        {
            get { return Get<DateTime?>(TaskSchema.DueDate); }
            set { Set(TaskSchema.DueDate, value); }
        }

        public DateTime? CompleteDate
        {
            get { return Get<DateTime?>(TaskSchema.CompleteDate); }
            set { Set(TaskSchema.CompleteDate, value); }
        }

        public int? TotalWork
        {
            get { return Get<int?>(TaskSchema.TotalWork); }
            set { Set(TaskSchema.TotalWork, value); }
        }

        public int? ActualWork
        {
            get { return Get<int?>(TaskSchema.ActualWork); }
            set { Set(TaskSchema.ActualWork, value); }
        }

        public string Mileage
        {
            get { return Get<string>(TaskSchema.Mileage); }
            set { Set(TaskSchema.Mileage, value); }
        }

        public string BillingInformation
        {
            get { return Get<string>(TaskSchema.BillingInformation); }
            set { Set(TaskSchema.BillingInformation, value); }
        }

        public TaskStatus Status
        {
            // In this stub a status that was neither loaded nor set reads as NotStarted, unlike
            // the EWS managed API, which throws ServiceObjectPropertyException; PercentComplete
            // and IsComplete below likewise give 0 and false.
            get { return Get<TaskStatus?>(TaskSchema.Status) ?? TaskStatus.NotStarted; }
            set { Set(TaskSchema.Status, value); }
        }

        public double PercentComplete
        {
            get { return Get<double?>(TaskSchema.PercentComplete) ?? 0; }
            set { Set(TaskSchema.PercentComplete, value); }
        }

        public bool IsComplete
        {
            get { return Get<bool?>(TaskSchema.IsComplete) ?? false; }
        }

        public StringList Contacts
        {
            get { return Get<StringList>(TaskSchema.Contacts); }
        }

        public StringList Companies
        {
            get { return Get<StringList>(TaskSchema.Companies); }
        }

        public static new Task Bind(ExchangeService service, ItemId id)
        {
            return Bind<Task>(service, id, null);
        }

        public static new Task Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return Bind<Task>(service, id, propertySet);
        }

        public new void Delete(DeleteMode deleteMode)
        {
            Delete(deleteMode, writer => writer.WriteAttributeString("AffectedTaskOccurrences", "AllOccurrences"));
        }
    }
}
