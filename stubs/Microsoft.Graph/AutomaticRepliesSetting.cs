// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class AutomaticRepliesSetting
    {
        public AutomaticRepliesStatus? Status { get; set; }

        public ExternalAudienceScope? ExternalAudience { get; set; }

        public DateTimeTimeZone ScheduledStartDateTime { get; set; }

        public DateTimeTimeZone ScheduledEndDateTime { get; set; }

        public string InternalReplyMessage { get; set; }

        public string ExternalReplyMessage { get; set; }
    }
}
