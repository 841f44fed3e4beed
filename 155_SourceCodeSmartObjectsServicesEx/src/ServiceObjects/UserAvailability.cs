/*
 * Serves two Exchange availability lookups, checking a specific time and suggesting meeting times,
 * for a set of attendees within a free/busy window. Callers fill the public properties, which act
 * as the request, then call one of the two read methods. Each method checks the addresses, stores
 * the current Windows identity, drops impersonation, and hands this whole instance to the EWS
 * helper chosen by the configured "Exchange Version". The stored identity is restored in a finally
 * block, and the helper's results are returned as an array, with suggestions also sorted.
 */
using SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2007;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.ServiceObjects
{
    /// <summary>
    /// The same instance acts as both input and output type: the helpers read the request from it,
    /// and each result they return is also an IUserAvailability.
    /// </summary>
    [ServiceObject("UserAvailability", "Exchange Meeting", "Exchange Meeting Availability Object")]
    public class UserAvailability : IUserAvailability
    {
        #region Service Configuration Properties
        /// <summary>
        /// Both read methods index this with "Exchange Version" and pass it to the helper
        /// constructor, so it must be set before either method runs or that lookup fails.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }
        #endregion Service Configuration Properties

        #region Service Properties
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        [Property("Id", SoType.Text, "Id", "Id of the Exchange Meeting object")]
        public string Id { get; set; }
        [Property("Attending", SoType.Text, "Attending", "Attendee/Resource of the Exchange Meeting object")]
        public string Attending { get; set; }
        /// <summary>
        /// Gets or sets the OnBehalfOf.
        /// </summary>
        /// <value>The OnBehalfOf.</value>
        [Property("OnBehalfOf", SoType.Text, "On Behalf Of", "On Behalf Of of the Exchange Meeting object")]
        public string OnBehalfOf { get; set; }

        /// <summary>
        /// Gets or sets the client time zone.
        /// </summary>
        /// <value>The Client Time Zone.</value>
        [Property("ClientTimeZone", SoType.Text, "Client Time Zone", "The time zone in which the results mus be returned")]
        public string ClientTimeZone { get; set; }

        /// <summary>
        /// Gets or sets the RequiredAttendees.
        /// </summary>
        /// <value>The RequiredAttendees.</value>
        [Property("RequiredAttendees", SoType.Memo, "Required Attendees", "Required Attendees of the Exchange Meeting object")]
        public string RequiredAttendees { get; set; }

        /// <summary>
        /// Gets or sets the OptionalAttendees.
        /// </summary>
        /// <value>The OptionalAttendees.</value>
        [Property("OptionalAttendees", SoType.Memo, "Optional Attendees", "Optional Attendees of the Exchange Meeting object")]
        public string OptionalAttendees { get; set; }

        /// <summary>
        /// Gets or sets the Resources.
        /// </summary>
        /// <value>The Resources.</value>
        [Property("Resources", SoType.Memo, "Resources", "Resources of the Exchange Meeting object")]
        public string Resources { get; set; }

        /// <summary>
        /// Gets or sets the StartDateTimeFreeBusy.
        /// </summary>
        /// <value>The StartDateTimeFreeBusy.</value>
        [Property("StartDateTimeFreeBusy", SoType.DateTime, "Free/Busy Start", "Start Free/Busy Date & Time of the Exchange Meeting object")]
        public DateTime? StartDateTimeFreeBusy { get; set; }

        /// <summary>
        /// Gets or sets the EndDateTimeFreeBusy.
        /// </summary>
        /// <value>The EndDateTimeFreeBusy.</value>
        [Property("EndDateTimeFreeBusy", SoType.DateTime, "Free/Busy End", "End Free/Busy Date & Time of the Exchange Meeting object")]
        public DateTime? EndDateTimeFreeBusy { get; set; }

        /// <summary>
        /// Gets or sets the MeetingStartTime.
        /// </summary>
        /// <value>The MeetingStartTime.</value>
        [Property("MeetingStartTime", SoType.DateTime, "Meeting Start Time", "Meeting start time of the Exchange Meeting object")]
        public DateTime? MeetingStartTime { get; set; }

        /// <summary>
        /// Gets or sets the MeetingDurationMinutes.
        /// </summary>
        /// <value>The MeetingDurationMinutes.</value>
        [Property("MeetingDurationMinutes", SoType.Number, "Duration Of Meeting", "Minute duration for meeting of the Exchange Meeting object")]
        public int MeetingDurationMinutes { get; set; }

        /// <summary>
        /// Gets or sets the SuggestedTime.
        /// </summary>
        /// <value>The SuggestedTime.</value>
        [Property("SuggestedTime", SoType.DateTime, "Suggested Meeting Time", "Suggested Date & Time of the Exchange Meeting object")]
        public DateTime SuggestedTime { get; set; }

        /// <summary>
        /// Gets or sets the ConflictedAttendees.
        /// </summary>
        /// <value>The ConflictedAttendees.</value>
        [Property("ConflictedAttendees", SoType.Memo, "Attendees with Conflict", "Conflicted Attendees of the Exchange Meeting object")]
        public string ConflictedAttendees { get; set; }

        /// <summary>
        /// Ends any impersonation on the current thread so that the Exchange calls run under the
        /// process identity; callers ignore the returned flag.
        /// </summary>
        [DllImport(@"advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();
        #endregion Service Properties  
        /// <summary>
        /// Initializes a new instance of the <see cref="UserAvailability"/> class.
        /// </summary>
        public UserAvailability()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAvailability"/> class.
        /// </summary>
        /// <param name="userAvailability">The user availability.</param>
        public UserAvailability(IUserAvailability userAvailability)
        {
            // Only the sender, required attendees, resources, free/busy window and duration are
            // copied. Id, Attending, OptionalAttendees, ClientTimeZone, SuggestedTime and
            // ConflictedAttendees stay at their defaults.
            this.OnBehalfOf = userAvailability.OnBehalfOf;
            this.RequiredAttendees = userAvailability.RequiredAttendees;
            this.Resources = userAvailability.Resources;
            this.StartDateTimeFreeBusy = userAvailability.StartDateTimeFreeBusy;
            this.EndDateTimeFreeBusy = userAvailability.EndDateTimeFreeBusy;
            this.MeetingStartTime = userAvailability.MeetingStartTime;
            this.MeetingDurationMinutes = userAvailability.MeetingDurationMinutes;
        }

        /// <summary>
        /// Gets the user availability.
        /// </summary>
        /// <returns>An array of user availability</returns>
        [Method("GetSpecificTime", MethodType.Read, "Get Specific Time", "Check if a specific time is available for meeting", new[] { "OnBehalfOf", "RequiredAttendees", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy" }, new[] { "OnBehalfOf", "RequiredAttendees", "Resources", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy" }, new[] { "SuggestedTime", "ConflictedAttendees" })]

        public IUserAvailability[] GetSpecificTime()
        {
            // A null OnBehalfOf makes IsValidEmailAddress throw NullReferenceException instead of
            // this FormatException.
            if (!this.IsValidEmailAddress(this.OnBehalfOf))
            {
                // The field's display name is the only format argument given to the resource text.
                throw new FormatException(string.Format(Properties.Resources.errorInvalidEmail, "On Behalf Of"));
            }
            if (!this.IsValidEmailAddress(this.RequiredAttendees))
            {
                throw new FormatException(string.Format(Properties.Resources.errorInvalidEmail, "Required Attendees"));
            }
            IList<IUserAvailability> availabilities = new List<IUserAvailability>();
            // The identity is captured before RevertToSelf so that the finally block can put the
            // caller's context back afterwards.
            WindowsIdentity wid = WindowsIdentity.GetCurrent();
            try
            {
                RevertToSelf();
                // Matching is a case-insensitive substring test: "Exchange2007_SP1" selects the
                // 2007 helper. The 2007 test runs first, so a value containing both "exchange2007"
                // and "exchange2010" goes to the 2007 branch.
                if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
                {
                    // The using block disposes the helper even if GetSpecificTime throws.
                    using (Exchange2007.EWSHelper helper = new Exchange2007.EWSHelper(ServiceConfiguration, this.OnBehalfOf))
                    {
                        availabilities = helper.GetSpecificTime(this);
                    }
                }
                else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
                {
                    // The 2010 helper serves configured values containing 2010, 2013 or 2016.
                    using (Exchange2010.EWSHelper helper = new Exchange2010.EWSHelper(ServiceConfiguration, this.OnBehalfOf))
                    {
                        availabilities = helper.GetSpecificTime(this);
                    }
                }
                else
                {
                    // Any other value, for example "Exchange2019", ends here. The finally block
                    // still re-impersonates before the exception leaves.
                    throw new Exception(string.Format(Properties.Resources.errorVersionNotSupported));
                }
            }
            finally
            {
                // This runs on success and on every exception above, so the thread does not stay
                // reverted to the process identity. The impersonation context returned here is not
                // kept.
                wid.Impersonate();
            }

            // Results come back in the order the helper produced them, with no sorting, unlike
            // GetMeetingSuggestions.
            return availabilities.ToArray();
        }

        /// <summary>
        /// Gets the meeting suggestions.
        /// </summary>
        /// <returns>An array of suggested meeting times</returns>
        [Method("GetMeetingSuggestions", MethodType.Read, "Get Meeting Suggestions", "Determine available meeting times", new[] { "OnBehalfOf", "RequiredAttendees", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy", "MeetingDurationMinutes" }, new[] { "OnBehalfOf", "ClientTimeZone", "RequiredAttendees", "Resources", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy", "MeetingDurationMinutes" }, new[] { "SuggestedTime", "ConflictedAttendees" })]

        public IUserAvailability[] GetMeetingSuggestions()
        {
            // Same sender check as GetSpecificTime, and it also throws NullReferenceException when
            // OnBehalfOf is null.
            if (!this.IsValidEmailAddress(this.OnBehalfOf))
            {
                throw new FormatException(string.Format(Properties.Resources.errorInvalidEmail, "On Behalf Of"));
            }
            // Only RequiredAttendees is checked. Resources and the optional fields go to the
            // helper unchecked.
            if (!this.IsValidEmailAddress(this.RequiredAttendees))
            {
                throw new FormatException(string.Format(Properties.Resources.errorInvalidEmail, "Required Attendees"));
            }
            IList<IUserAvailability> availabilities = new List<IUserAvailability>();
            // Captured before reverting, as in GetSpecificTime, so that the finally block can
            // restore it.
            WindowsIdentity wid = WindowsIdentity.GetCurrent();
            try
            {
                // From here until the finally block, calls run without the caller's impersonated
                // token.
                RevertToSelf();

                // Same substring-based version selection as GetSpecificTime, with 2007 tested
                // first.
                if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
                {
                    using (Exchange2007.EWSHelper helper = new Exchange2007.EWSHelper(ServiceConfiguration, this.OnBehalfOf))
                    {
                        // The helper gets the whole instance, so it reads MeetingDurationMinutes,
                        // ClientTimeZone and the window straight from the current properties.
                        availabilities = helper.GetMeetingSuggestions(this);
                    }
                }
                else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
                {
                    // Serves the 2010, 2013 and 2016 configuration values through one helper type.
                    using (Exchange2010.EWSHelper helper = new Exchange2010.EWSHelper(ServiceConfiguration, this.OnBehalfOf))
                    {
                        availabilities = helper.GetMeetingSuggestions(this);
                    }
                }
                else
                {
                    // Reached for any unmatched version. The finally block below still restores
                    // the identity.
                    throw new Exception(string.Format(Properties.Resources.errorVersionNotSupported));
                }
            }
            finally
            {
                // Restores the captured identity whether the helper succeeded or threw.
                wid.Impersonate();
            }

            return availabilities.OrderBy(x => x.ConflictedAttendees.Length).ThenBy(x => x.SuggestedTime).ToList().ToArray();
        }

        /// <summary>
        /// Determines whether [is valid email address] [the specified field].
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns><c>true</c> if [is valid email address] [the specified field]; otherwise, <c>false</c>.</returns>
        private bool IsValidEmailAddress(string field)
        {
            // This is true only when both characters appear anywhere in the string: "a.b@c" passes
            // and "user@host" fails. A null field throws.
            return field.Contains('@') && field.Contains('.');
        }
    }
}
