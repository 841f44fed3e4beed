// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;

namespace Microsoft.Graph
{
    public class ServicePlanInfo
    {
        public Guid? ServicePlanId { get; set; }

        public string ServicePlanName { get; set; }
    }
}
