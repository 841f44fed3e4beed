// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The properties of the Task element, in the order the service writes them.</summary>
    public class TaskSchema : ItemSchema
    {
        /// <summary>
        /// The EWS TaskSchema also defines further task properties, such as Owner, Recurrence and
        /// StatusDescription, which this stub lacks.
        /// </summary>
        public static readonly PropertyDefinition ActualWork = new PropertyDefinition("ActualWork", "task:ActualWork", typeof(int));
        public static readonly PropertyDefinition BillingInformation = new PropertyDefinition("BillingInformation", "task:BillingInformation", typeof(string));
        public static readonly PropertyDefinition Companies = new PropertyDefinition("Companies", "task:Companies", typeof(StringList));
        public static readonly PropertyDefinition CompleteDate = new PropertyDefinition("CompleteDate", "task:CompleteDate", typeof(DateTime));
        public static readonly PropertyDefinition Contacts = new PropertyDefinition("Contacts", "task:Contacts", typeof(StringList));
        public static readonly PropertyDefinition DueDate = new PropertyDefinition("DueDate", "task:DueDate", typeof(DateTime));
        public static readonly PropertyDefinition IsComplete = new PropertyDefinition("IsComplete", "task:IsComplete", typeof(bool), true);
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition("IsRecurring", "task:IsRecurring", typeof(bool), true);
        public static readonly PropertyDefinition IsTeamTask = new PropertyDefinition("IsTeamTask", "task:IsTeamTask", typeof(bool), true);
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("Mileage", "task:Mileage", typeof(string));
        public static readonly PropertyDefinition PercentComplete = new PropertyDefinition("PercentComplete", "task:PercentComplete", typeof(double));
        public static readonly PropertyDefinition StartDate = new PropertyDefinition("StartDate", "task:StartDate", typeof(DateTime));
        public static readonly PropertyDefinition Status = new PropertyDefinition("Status", "task:Status", typeof(TaskStatus));
        public static readonly PropertyDefinition TotalWork = new PropertyDefinition("TotalWork", "task:TotalWork", typeof(int));
    }
}
