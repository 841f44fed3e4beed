// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class TimeConstraint
    {
        public ActivityDomain? ActivityDomain { get; set; }

        public IEnumerable<TimeSlot> TimeSlots { get; set; }
    }
}
