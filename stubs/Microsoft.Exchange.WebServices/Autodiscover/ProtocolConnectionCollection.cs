// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>The value of a connections setting.</summary>
    public class ProtocolConnectionCollection
    {
        public List<ProtocolConnection> Connections { get; } = new List<ProtocolConnection>();
    }
}
