/*
 * Exposes Exchange calendar creation as a SmartObject service object. SDK attributes map its
 * nullable properties to SmartObject fields and its two methods to Create operations. Each method
 * reads the configured Exchange version, picks either the Exchange2007 or the Exchange2010 helper,
 * passes the whole object to it, and returns the same instance. ServiceConfiguration has to be set
 * before either method runs, because both methods read the version from it and also pass it to the
 * helper.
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
    [ServiceObject("ExchangeCalendar", "Exchange Calendar", "Calendar Object")]
    public class Calendar : ICalendar
    {
        /// <summary>
        /// This property has no Property attribute, so it is not a SmartObject field. It holds the
        /// service settings that the methods read.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }
        [Property("Id", SoType.Text, "Id", "Id of the Calendar object")]
        public string Id { get; set; }

        [Property("ChangeKey", SoType.Text, "Change Key", "ChangeKey of the Calendar object")]
        public string ChangeKey { get; set; }

        [Property("OnBehalfOf", SoType.Text, "On Behalf Of", "On Behalf Of of the Calendar object")]
        public string OnBehalfOf { get; set; }

        /// <summary>
        /// Attendee and resource lists are typed as Xml, so each one arrives as XML text in a
        /// string.
        /// </summary>
        [Property("RequiredAttendees", SoType.Xml, "Required Attendees", "Required Attendees of the Calendar object")]
        public string RequiredAttendees { get; set; }

        [Property("OptionalAttendees", SoType.Xml, "Optional Attendees", "Optional Attendees of the Calendar object")]
        public string OptionalAttendees { get; set; }

        [Property("Resources", SoType.Xml, "Resources", "Resources of the Calendar object")]
        public string Resources { get; set; }

        [Property("Subject", SoType.Text, "Subject", "Subject of the Calendar object")]
        public string Subject { get; set; }

        [Property("Body", SoType.Text, "Body", "Body of the Calendar object")]
        public string Body { get; set; }

        /// <summary>
        /// The type is nullable, so an input left unset stays null instead of becoming false. The
        /// other bool?, DateTime? and int? properties work the same way.
        /// </summary>
        [Property("BodyAsHtml", SoType.YesNo, "Body As Html", "Body As Html of the Calendar object")]
        public bool? BodyAsHtml { get; set; }

        [Property("StartDateTime", SoType.DateTime, "Start Date Time", "Start Date & Time of the Calendar object")]
        public DateTime? StartDateTime { get; set; }

        [Property("EndDateTime", SoType.DateTime, "End Date Time", "End Date & Time of the Calendar object")]
        public DateTime? EndDateTime { get; set; }

        [Property("Location", SoType.Text, "Location", "Location of the Calendar object")]
        public string Location { get; set; }

        [Property("AllDayEvent", SoType.YesNo, "All Day Event", "All Day Event of the Calendar object")]
        public bool? AllDayEvent { get; set; }

        [Property("ShowReminder", SoType.YesNo, "Show Reminder", "Show Reminder of the Calendar object")]
        public bool? ShowReminder { get; set; }

        [Property("ReminderMinBeforeStart", SoType.Number, "Reminder Minute Before Start", "Reminder Minute Before Start of the Calendar object")]
        public int? ReminderMinBeforeStart { get; set; }

        [Property("ShowTimeAs", SoType.Text, "Show Time As", "Show Time As of the Calendar object")]
        public string ShowTimeAs { get; set; }

        [Property("Importance", SoType.Text, "Importance", "Importance of the Calendar object")]
        public string Importance { get; set; }

        [Property("IsPrivate", SoType.YesNo, "Is Private", "Is Private of the Calendar object")]
        public bool? IsPrivate { get; set; }

        /// <summary>
        /// The three arrays list, in order, the required, input and return properties. A meeting
        /// needs OnBehalfOf, required attendees and both times, and it returns Id and ChangeKey.
        /// </summary>
        [Method("NewMeeting", MethodType.Create, "New Meeting", "Create new meeting in calendar", new[] { "OnBehalfOf", "RequiredAttendees", "StartDateTime" , "EndDateTime" }, new[] { "OnBehalfOf", "RequiredAttendees", "OptionalAttendees", "Resources", "Subject", "Body", "BodyAsHtml", "StartDateTime", "EndDateTime", "Location", "AllDayEvent", "ShowReminder", "ReminderMinBeforeStart", "ShowTimeAs", "Importance", "IsPrivate" }, new[] { "Id", "ChangeKey" })]

        public ICalendar NewMeeting()
        {
            // This is a substring test on the lowercased setting. For example, "Exchange2007_SP1"
            // becomes "exchange2007_sp1" and takes this branch. It is checked first, so only
            // values without "exchange2007" reach the next test.
            if (ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // OnBehalfOf fills both helper arguments. The using block disposes the helper
                // whether creation succeeds or throws.
                using (var EWSHelper = new Exchange2007.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf, this.OnBehalfOf))
                {
                    EWSHelper.CreateCalendarItem(Exchange2007.EWSHelper.CalendarTypes.Meeting, this);
                }
            }
            else if (ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // The 2010, 2013 and 2016 settings all share the 2010 helper. For example,
                // "Exchange2013_SP1" lands here.
                using (var EWSHelper = new Exchange2010.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf, this.OnBehalfOf))
                {
                    EWSHelper.CreateCalendarItem(Exchange2010.EWSHelper.CalendarTypes.Meeting, this);
                }
            }
            else
            {
                // Any other value, such as an empty setting, ends here before a helper is built,
                // so no call reaches Exchange.
                throw new Exception(String.Format(Properties.Resources.errorVersionNotSupported));
            }
            // The method returns this instance, so whatever the helper set on it, such as Id or
            // ChangeKey, goes back to the caller.
            return this;
        }

        /// <summary>
        /// The flow is the same as NewMeeting, but with the Appointment calendar type. The input
        /// list leaves out the attendee and resource properties, so they are not offered as inputs
        /// here.
        /// </summary>
        [Method("NewAppointment", MethodType.Create, "New Appointment", "Create new appointment in calendar", new[] { "OnBehalfOf", "StartDateTime", "EndDateTime" }, new[] { "OnBehalfOf", "Subject", "Body", "BodyAsHtml", "StartDateTime", "EndDateTime", "Location", "AllDayEvent", "ShowReminder", "ReminderMinBeforeStart", "ShowTimeAs", "Importance", "IsPrivate" }, new[] { "Id", "ChangeKey" })]
        public ICalendar NewAppointment()
        {
            // Uses the same version routing as NewMeeting: "exchange2007" anywhere in the
            // lowercased setting selects the 2007 helper.
            if (ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                using (var EWSHelper = new Exchange2007.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf, this.OnBehalfOf))
                {
                    EWSHelper.CreateCalendarItem(Exchange2007.EWSHelper.CalendarTypes.Appointment, this);
                }
            }
            else if (ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration[ManagementService.ConfigExchangeVersion].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // The 2010, 2013 and 2016 settings go to the 2010 helper, which again gets
                // OnBehalfOf for both arguments.
                using (var EWSHelper = new Exchange2010.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf, this.OnBehalfOf))
                {
                    EWSHelper.CreateCalendarItem(Exchange2010.EWSHelper.CalendarTypes.Appointment, this);
                }
            }
            else
            {
                // An unrecognised version stops here without creating anything.
                throw new Exception(String.Format(Properties.Resources.errorVersionNotSupported));
            }
            // Returns this instance, carrying whatever the helper set on it.
            return this;
        }    
    }
}
