/*
 * Creates an Exchange task for the mailbox named in To. The caller first sets the task properties,
 * then calls NewTask. NewTask reads "Exchange Version" from ServiceConfiguration and chooses the
 * Exchange 2007 or Exchange 2010 EWS helper, giving it this instance. The helper gets its task
 * data from this instance. Id and ChangeKey are returned from the same instance after the call,
 * and an unsupported version throws before any helper is built.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces;
using SourceCode.SmartObjects.Services.ExchangeService.Properties;

namespace SourceCode.SmartObjects.Services.ExchangeService
{
    [ServiceObject("ExchangeTask", "Exchange Task", "Task Object")]
    public class Task : ITask
    {
        /// <summary>
        /// Has to be set before NewTask runs, because the version is read from it first.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        /// <summary>
        /// Used both as task data and as the mailbox identity given to the EWS helper in NewTask.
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

        /// <summary>
        /// Nullable, so a date that is not supplied stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [Property("StartDateTime", SoType.DateTime, "Start Date Time", "Start Date & Time of the Calendar object")]
		public DateTime? StartDateTime { get; set; }

        [Property("DueDateTime", SoType.DateTime, "Due Date Time", "Due Date & Time of the Calendar object")]
		public DateTime? DueDateTime { get; set; }

        [Property("Status", SoType.Text, "Status", "Status of the Calendar object")]
		public string Status { get; set; }

        [Property("Importance", SoType.Text, "Importance", "Importance of the Calendar object")]
		public string Importance { get; set; }

        /// <summary>
        /// Declared as a Decimal in the schema but held as a nullable double here.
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
        /// To, StartDateTime and DueDateTime are required. The nine listed inputs are the only
        /// properties a caller can pass to this method, and Id and ChangeKey are its returned
        /// properties.
        /// </summary>
        [Method("NewTask", MethodType.Create, "New Task", "Create new task in calendar", new String[] { "To", "StartDateTime", "DueDateTime" }, new String[] { "To", "Subject", "Body", "BodyAsHtml", "StartDateTime", "DueDateTime", "Status", "Importance", "PercentComplete" }, new String[] { "Id", "ChangeKey" })]
        public ITask NewTask()
        {
            // The version is lowercased and matched by substring. For example, "Exchange2007_SP1"
            // matches "exchange2007" here, and "Exchange2016" matches only the next test.
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // To is passed as both the second and third constructor arguments. The using block
                // disposes the helper after CreateTask, even when it throws.
                using (var ews = new ExchangeManagementService.Exchange2007.EWSHelper(ServiceConfiguration, To, To))
                {
                    ews.CreateTask(this);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // Exchange 2010, 2013 and 2016 share this helper.
                using (var ews = new ExchangeManagementService.Exchange2010.EWSHelper(ServiceConfiguration, To, To))
                {
                    ews.CreateTask(this);
                }
            }
            else
            {
                // Any other version string, such as "Exchange2019", ends the call here with the
                // message from the project resources.
                throw new Exception(string.Format(Resources.errorVersionNotSupported));
            }

            // The caller reads Id and ChangeKey from the returned instance as they stand after the
            // helper call.
            return this;
        }
    }
}
