// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    /// <summary>
    /// A licence of a user: the product and the plans of it that are turned off.
    /// </summary>
    public class AssignedLicense
    {
        public Guid? SkuId { get; set; }

        public IEnumerable<Guid> DisabledPlans { get; set; }
    }
}
