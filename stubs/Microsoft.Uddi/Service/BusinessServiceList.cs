// Stand-in for the business services of a service detail.
using System.Collections.Generic;

namespace Microsoft.Uddi.Service
{
    public class BusinessServiceList : List<BusinessService>
    {
    }
}
