// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>The settings autodiscover gave for a mailbox: text, or connections.</summary>
    public class GetUserSettingsResponse
    {
        public IDictionary<UserSettingName, object> Settings { get; } = new Dictionary<UserSettingName, object>();
    }
}
