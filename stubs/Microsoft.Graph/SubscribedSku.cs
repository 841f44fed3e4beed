// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// A licence product the tenant subscribes to, with its plans and seats.
    /// </summary>
    public class SubscribedSku
    {
        public string Id { get; set; }

        public Guid? SkuId { get; set; }

        public string SkuPartNumber { get; set; }

        public string CapabilityStatus { get; set; }

        public int? ConsumedUnits { get; set; }

        public LicenseUnitsDetail PrepaidUnits { get; set; }

        public IEnumerable<ServicePlanInfo> ServicePlans { get; set; }
    }
}
