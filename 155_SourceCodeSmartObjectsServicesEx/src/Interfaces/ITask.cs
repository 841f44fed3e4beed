using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces
{
    /// <summary>
    /// A task as the EWS helpers read it to create it in the mailbox of To; they set Id and
    /// ChangeKey from the server's answer.
    /// </summary>
    public interface ITask
    {
        ServiceConfiguration ServiceConfiguration { get; set; }
        string To { get; set; }
        string Id { get; set; }
        string ChangeKey { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        bool? BodyAsHtml { get; set; }
        DateTime? StartDateTime { get; set; }
        DateTime? DueDateTime { get; set; }
        string Status { get; set; }
        string Importance { get; set; }
        double? PercentComplete { get; set; }
        bool? IsPrivate { get; set; }
        bool? ShowReminder { get; set; }
        int? ReminderMinBeforeStart { get; set; }
    }
}
