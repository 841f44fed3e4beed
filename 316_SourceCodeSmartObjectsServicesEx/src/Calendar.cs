/*
 * Exposes Exchange calendar entries as a service object: callers set the properties below as
 * inputs and then call NewMeeting or NewAppointment. Each method reads the "Exchange Version"
 * setting from ServiceConfiguration and picks the Exchange 2007 or the Exchange 2010 EWS helper.
 * It then passes the whole instance to that helper, so the properties act as the only channel
 * between caller and helper. The same instance is returned, so the returned Id and ChangeKey are
 * whatever the object holds after the helper call. Any version string matching neither family
 * stops the call with an exception.
 */
using System;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

using SourceCode.SmartObjects.Services.ExchangeManagementService;
using SourceCode.SmartObjects.Services.ExchangeAdminService;

using SourceCode.SmartObjects.Services.ExchangeService;
using SourceCode.SmartObjects.Services.ExchangeService.Properties;

namespace SourceCode.SmartObjects.Services.ExchangeService
{
    /// <summary>
    /// "ExchangeCalendar" is the system name; the Property and Method attributes below define which
    /// members the service SDK exposes on it.
    /// </summary>
    [ServiceObject("ExchangeCalendar", "Exchange Calendar", "Calendar Object")]
    public class Calendar : ICalendar
    {

        /// <summary>
        /// Must be assigned before either method runs, because both read the "Exchange Version" key
        /// from it before doing anything else.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        [Property("Id", SoType.Text, "Id", "Id of the Calendar object")]
        public string Id { get; set; }

        [Property("ChangeKey", SoType.Text, "Change Key", "ChangeKey of the Calendar object")]
        public string ChangeKey { get; set; }

        [Property("OnBehalfOf", SoType.Text, "On Behalf Of", "On Behalf Of of the Calendar object")]
        public string OnBehalfOf { get; set; }

        /// <summary>
        /// Memo rather than Text, so a long list of attendees fits in one value.
        /// </summary>
        [Property("RequiredAttendees", SoType.Memo, "Required Attendees", "Required Attendees of the Calendar object")]
        public string RequiredAttendees { get; set; }

        [Property("OptionalAttendees", SoType.Memo, "Optional Attendees", "Optional Attendees of the Calendar object")]
        public string OptionalAttendees { get; set; }

        [Property("Resources", SoType.Memo, "Resources", "Resources of the Calendar object")]
        public string Resources { get; set; }

        [Property("Subject", SoType.Text, "Subject", "Subject of the Calendar object")]
        public string Subject { get; set; }

        [Property("Body", SoType.Text, "Body", "Body of the Calendar object")]
        public string Body { get; set; }

        /// <summary>
        /// Nullable like the other flags and dates, so an input that is not supplied stays null
        /// instead of becoming false or DateTime.MinValue.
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
        /// The three arrays are the required properties, the accepted inputs and the returned
        /// properties. A meeting cannot be created without OnBehalfOf, RequiredAttendees and both
        /// dates.
        /// </summary>
        [Method("NewMeeting", MethodType.Create, "New Meeting", "Create new meeting in calendar", new String[] { "OnBehalfOf", "RequiredAttendees", "StartDateTime", "EndDateTime" }, new String[] { "OnBehalfOf", "RequiredAttendees", "OptionalAttendees", "Resources", "Subject", "Body", "BodyAsHtml", "StartDateTime", "EndDateTime", "Location", "AllDayEvent", "ShowReminder", "ReminderMinBeforeStart", "ShowTimeAs", "Importance", "IsPrivate" }, new String[] { "Id", "ChangeKey" })]
        public ICalendar NewMeeting()
        {
            // The version is matched case-insensitively by substring. For example, the default
            // "Exchange2007_SP1" becomes "exchange2007_sp1" and takes this branch. Because this
            // test comes first, a value containing both "exchange2007" and a later name still uses
            // the 2007 helper.
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // OnBehalfOf is given as both the second and third constructor arguments. The
                // using block disposes the helper when the call ends, including when it throws.
                using (var ews = new ExchangeManagementService.Exchange2007.EWSHelper(ServiceConfiguration, OnBehalfOf, OnBehalfOf))
                {
                    ews.CreateCalendarItem(ExchangeManagementService.Exchange2007.EWSHelper.CalendarTypes.CalendarItem, this);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // Exchange 2010, 2013 and 2016 all share the Exchange 2010 helper. For example,
                // "Exchange2013_SP1" reaches this branch.
                using (var ews = new ExchangeManagementService.Exchange2010.EWSHelper(ServiceConfiguration, OnBehalfOf, OnBehalfOf))
                {
                    ews.CreateCalendarItem(ExchangeManagementService.Exchange2010.EWSHelper.CalendarTypes.CalendarItem, this);
                }
            }
            else
            {
                // Reached by any string matching none of the four names, such as "Exchange2019".
                // The message text comes from the project resources.
                throw new Exception(string.Format(Properties.Resources.errorVersionNotSupported));
            }

            // Returning the same instance lets the SDK read Id and ChangeKey from it as the
            // method's return properties.
            return this;
        }

        /// <summary>
        /// Unlike NewMeeting, this method takes no attendee or resource inputs, and only OnBehalfOf
        /// and the two dates are required.
        /// </summary>
        [Method("NewAppointment", MethodType.Create, "New Appointment", "Create new appointment in calendar", new String[] { "OnBehalfOf", "StartDateTime", "EndDateTime" }, new String[] { "OnBehalfOf", "Subject", "Body", "BodyAsHtml", "StartDateTime", "EndDateTime", "Location", "AllDayEvent", "ShowReminder", "ReminderMinBeforeStart", "ShowTimeAs", "Importance", "IsPrivate" }, new String[] { "Id", "ChangeKey" })]
        public ICalendar NewAppointment()
        {
            // Uses the same version dispatch as NewMeeting, so the rules for case and substring
            // matching, and the exception for unknown versions, apply here too.
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                using (var ews = new ExchangeManagementService.Exchange2007.EWSHelper(ServiceConfiguration, OnBehalfOf, OnBehalfOf))
                {
                    // Both calls go through one helper in one using block, first with the
                    // Appointment type and then with CalendarItem, each given the same instance.
                    ews.CreateCalendarItem(ExchangeManagementService.Exchange2007.EWSHelper.CalendarTypes.Appointment, this);
                    ews.CreateCalendarItem(ExchangeManagementService.Exchange2007.EWSHelper.CalendarTypes.CalendarItem, this);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                using (var ews = new ExchangeManagementService.Exchange2010.EWSHelper(ServiceConfiguration, OnBehalfOf, OnBehalfOf))
                {
                    ews.CreateCalendarItem(ExchangeManagementService.Exchange2010.EWSHelper.CalendarTypes.Appointment, this);
                    ews.CreateCalendarItem(ExchangeManagementService.Exchange2010.EWSHelper.CalendarTypes.CalendarItem, this);
                }
            }
            else
            {
                throw new Exception(string.Format(Properties.Resources.errorVersionNotSupported));
            }

            // Id and ChangeKey are read from this instance after both helper calls have run.
            return this;
        }
    }
}
