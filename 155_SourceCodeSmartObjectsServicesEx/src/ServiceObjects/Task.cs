/*
 * Exposes Exchange task creation as a SmartObject service object. Attribute-mapped properties
 * carry the task fields, and NewTask picks a version-specific helper from the configured Exchange
 * version. The flow mirrors Calendar, with the To recipient used in place of OnBehalfOf when the
 * helper is built. ServiceConfiguration must be set before NewTask runs, because the version is
 * read from it and it is also passed to the helper.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Properties;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.ServiceObjects
{
    [ServiceObject("ExchangeTask", "Exchange Task", "Task Object")]
    public class Task : ITask
    {
        /// <summary>
        /// This property has no Property attribute, so it is not a SmartObject field. NewTask reads
        /// the Exchange version from it and passes it on to the helper.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        /// <summary>
        /// Used both as a task input and as the two helper constructor arguments in NewTask.
        /// </summary>
        [Property("To", SoType.Text, "To", "Recipient of the Calendar object")]
        public string To { get; set; }

        [Property("Id", SoType.Text, "Id", "Id of the Calendar object")]
        public string Id { get; set; }

        [Property("ChangeKey", SoType.Text, "Change Key", "ChangeKey of the Calendar object")]
        public string ChangeKey { get; set; }

        [Property("Subject", SoType.Text, "Subject", "Subject of the Calendar object")]
        public string Subject { get; set; }

        [Property("Body", SoType.Text, "Body", "Body of the Calendar object")]
        public string Body { get; set; }

        [Property("BodyAsHtml", SoType.YesNo, "Body Is Html", "Body Is Html of the Calendar object")]
        public bool? BodyAsHtml { get; set; }

        [Property("StartDateTime", SoType.DateTime, "Start Date Time", "Start Date & Time of the Calendar object")]
        public DateTime? StartDateTime { get; set; }

        [Property("DueDateTime", SoType.DateTime, "Due Date Time", "Due Date & Time of the Calendar object")]
        public DateTime? DueDateTime { get; set; }

        [Property("Status", SoType.Text, "Status", "Status of the Calendar object")]
        public string Status { get; set; }

        [Property("Importance", SoType.Text, "Importance", "Importance of the Calendar object")]
        public string Importance { get; set; }

        /// <summary>
        /// The SmartObject type is Decimal but the value is held in a double?. Null means no value
        /// was supplied.
        /// </summary>
        [Property("PercentComplete", SoType.Decimal, "Percent Complete", "Percent Complete of the Calendar object")]
        public double? PercentComplete { get; set; }

        [Property("NotifyComplete", SoType.Text, "Notify Complete", "Notify Complete of the Calendar object")]
        public string NotifyComplete { get; set; }

        [Property("IsPrivate", SoType.YesNo, "Is Private", "Is Private of the Calendar object")]
        public bool? IsPrivate { get; set; }

        [Property("ShowReminder", SoType.YesNo, "Show Reminder", "Show Reminder of the Calendar object")]
        public bool? ShowReminder { get; set; }

        [Property("ReminderMinBeforeStart", SoType.Number, "Reminder Minute Before Start", "Reminder Minute Before Start of the Calendar object")]
        public int? ReminderMinBeforeStart { get; set; }


        /// <summary>
        /// A task requires To, StartDateTime and DueDateTime and returns Id and ChangeKey.
        /// NotifyComplete, IsPrivate, ShowReminder and ReminderMinBeforeStart do not appear in the
        /// input list.
        /// </summary>
        [Method("NewTask", MethodType.Create, "New Task", "Create new task in calendar", new[] { "To", "StartDateTime", "DueDateTime" }, new[] { "To", "Subject", "Body", "BodyAsHtml", "StartDateTime", "DueDateTime", "Status", "Importance", "PercentComplete" }, new[] { "Id", "ChangeKey" })]
        public ITask NewTask()
        {
            // This is the same version test as in Calendar. For example, "Exchange2007_SP1"
            // lowercased contains "exchange2007" and selects the 2007 helper, and this check runs
            // before the 2010, 2013 and 2016 names are tried.
            if (ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // To fills both helper arguments, and the using block disposes the helper on
                // success or on exception.
                using (var EWSHelper = new Exchange2007.EWSHelper(this.ServiceConfiguration, this.To, this.To))
                {
                    EWSHelper.CreateTask(this);
                }
            }
            else if (ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // The 2010, 2013 and 2016 settings all use the 2010 helper. For example,
                // "Exchange2016" reaches this branch.
                using (var EWSHelper = new Exchange2010.EWSHelper(this.ServiceConfiguration, this.To, this.To))
                {
                    EWSHelper.CreateTask(this);
                }
            }
            else
            {
                // An unrecognised version stops here before any helper is built, so nothing is
                // created in Exchange.
                throw new Exception(String.Format(Resources.errorVersionNotSupported));
            }
            // Returns this instance, so whatever the helper set on it, such as Id or ChangeKey,
            // goes back to the caller.
            return this;
        }
    }
}
