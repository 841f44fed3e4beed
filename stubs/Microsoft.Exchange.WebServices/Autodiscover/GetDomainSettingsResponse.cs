// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>The settings autodiscover gave for a domain.</summary>
    public class GetDomainSettingsResponse
    {
        public IDictionary<DomainSettingName, object> Settings { get; } = new Dictionary<DomainSettingName, object>();
    }
}
