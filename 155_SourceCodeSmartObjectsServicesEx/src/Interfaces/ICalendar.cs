using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces
{
    /// <summary>
    /// A calendar item as the EWS helpers read it to create a meeting or appointment; they set Id
    /// and ChangeKey from the server's answer.
    /// </summary>
    public interface ICalendar
    {
        ServiceConfiguration ServiceConfiguration { get; set; }
        string Id { get; set; }
        string ChangeKey { get; set; }
        string OnBehalfOf { get; set; }
        string RequiredAttendees { get; set; }
        string OptionalAttendees { get; set; }
        string Resources { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        bool? BodyAsHtml { get; set; }
        DateTime? StartDateTime { get; set; }
        DateTime? EndDateTime { get; set; }
        string Location { get; set; }
        bool? AllDayEvent { get; set; }
        bool? ShowReminder { get; set; }
        int? ReminderMinBeforeStart { get; set; }
        string ShowTimeAs { get; set; }
        string Importance { get; set; }
        bool? IsPrivate { get; set; }
    }
}
