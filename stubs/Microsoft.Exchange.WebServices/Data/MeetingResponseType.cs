// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An attendee's answer to a meeting request, as the ResponseType element names it.</summary>
    public enum MeetingResponseType
    {
        Unknown,
        Organizer,
        Tentative,
        Accept,
        Decline,
        NoResponseReceived,
    }
}
