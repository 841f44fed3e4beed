// Stand-in for the UDDI descriptions of an entity.
using System.Collections.Generic;

namespace Microsoft.Uddi
{
    public class DescriptionCollection : List<Description>
    {
    }
}
