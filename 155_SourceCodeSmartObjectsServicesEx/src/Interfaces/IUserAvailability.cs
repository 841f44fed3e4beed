using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces
{
    /// <summary>
    /// A free/busy question as the EWS helpers read it: the organizer, attendees and resources,
    /// the window and meeting length; each answer carries a suggested time and the attendees with
    /// a conflict.
    /// </summary>
    public interface IUserAvailability
    {
        ServiceConfiguration ServiceConfiguration { get; set; }
        string OnBehalfOf { get; set; }
        string ClientTimeZone { get; set; }
        string RequiredAttendees { get; set; }
        string Resources { get; set; }
        DateTime? StartDateTimeFreeBusy { get; set; }
        DateTime? EndDateTimeFreeBusy { get; set; }
        DateTime? MeetingStartTime { get; set; }
        int MeetingDurationMinutes { get; set; }
        DateTime SuggestedTime { get; set; }
        string ConflictedAttendees { get; set; }
    }
}
