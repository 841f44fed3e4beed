// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class MailboxSettings
    {
        public AutomaticRepliesSetting AutomaticRepliesSetting { get; set; }

        public string TimeZone { get; set; }
    }
}
