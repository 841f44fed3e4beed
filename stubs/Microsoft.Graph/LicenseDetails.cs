// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// A licence a user holds, with the state of each of its plans.
    /// </summary>
    public class LicenseDetails
    {
        public string Id { get; set; }

        public Guid? SkuId { get; set; }

        public string SkuPartNumber { get; set; }

        public IEnumerable<ServicePlanInfo> ServicePlans { get; set; }
    }
}
