// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class TodoTask : Entity
    {
        public string Title { get; set; }

        public ItemBody Body { get; set; }

        public DateTimeTimeZone DueDateTime { get; set; }

        public DateTimeTimeZone CompletedDateTime { get; set; }

        public DateTimeTimeZone ReminderDateTime { get; set; }

        public bool? IsReminderOn { get; set; }

        public Importance? Importance { get; set; }

        public TaskStatus? Status { get; set; }

        public DateTimeOffset? CreatedDateTime { get; set; }

        public DateTimeOffset? LastModifiedDateTime { get; set; }

        public IEnumerable<string> Categories { get; set; }
    }
}
