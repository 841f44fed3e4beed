/*
 * Exposes two read methods, GetSpecificTime and GetMeetingSuggestions, that look up attendee
 * availability on Exchange for a SmartObject service. The service sets the property values, and
 * each method uses them as its request. Each method first checks the OnBehalfOf and
 * RequiredAttendees strings. It then drops thread impersonation, picks an EWS helper from the
 * "Exchange Version" setting in ServiceConfiguration, and passes the helper this instance. Finally
 * it restores the caller's identity and returns the helper's results as an array.
 * ServiceConfiguration must be set before either method runs.
 */
namespace SourceCode.SmartObjects.Services.ExchangeService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces;
    using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System.Security.Principal;

    /// <summary>
    /// UserAvailability class
    /// </summary>
    [ServiceObject("UserAvailability", "Exchange Meeting", "Exchange Meeting Availability Object")]
    internal class UserAvailability : IUserAvailability
    {
        #region Impersonate

        /// <summary>
        /// Ends any impersonation on the calling thread, so the thread runs under the process
        /// token. Both read methods call it before contacting Exchange and restore the captured
        /// caller identity afterwards.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets service configuration
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        /// <summary>
        /// Gets or sets Id
        /// </summary>
        [Property("Id", SoType.Text, "Id", "Id of the Exchange Meeting object")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets attendee/resource
        /// </summary>
        [Property("Attending", SoType.Text, "Attending", "Attendee/Resource of the Exchange Meeting object")]
        public string Attending { get; set; }

        /// <summary>
        /// Gets or sets On Behalf Of
        /// </summary>
        [Property("OnBehalfOf", SoType.Text, "On Behalf Of", "On Behalf Of of the Exchange Meeting object")]
        public string OnBehalfOf { get; set; }

        /// <summary>
        /// Gets or sets ClientTimeZone
        /// </summary>
        [Property("ClientTimeZone", SoType.Text, "Client Time Zone", "The time zone in which the results mus be returned")]
        public string ClientTimeZone { get; set; }

        /// <summary>
        /// Gets or sets Required Attendees
        /// </summary>
        [Property("RequiredAttendees", SoType.Memo, "Required Attendees", "Required Attendees of the Exchange Meeting object")]
        public string RequiredAttendees { get; set; }

        /// <summary>
        /// Gets or sets Optional Attendees
        /// </summary>
        [Property("OptionalAttendees", SoType.Memo, "Optional Attendees", "Optional Attendees of the Exchange Meeting object")]
        public string OptionalAttendees { get; set; }

        /// <summary>
        /// Gets or sets Resources
        /// </summary>
        [Property("Resources", SoType.Memo, "Resources", "Resources of the Exchange Meeting object")]
        public string Resources { get; set; }

        /// <summary>
        /// Gets or sets Start Date Free/Busy
        /// </summary>
        [Property("StartDateTimeFreeBusy", SoType.DateTime, "Free/Busy Start", "Start Free/Busy Date & Time of the Exchange Meeting object")]
        public DateTime? StartDateTimeFreeBusy { get; set; }

        /// <summary>
        /// Gets or sets End Date Free/Busy
        /// </summary>
        [Property("EndDateTimeFreeBusy", SoType.DateTime, "Free/Busy End", "End Free/Busy Date & Time of the Exchange Meeting object")]
        public DateTime? EndDateTimeFreeBusy { get; set; }

        /// <summary>
        /// Gets or sets Meeting Start Time
        /// </summary>
        [Property("MeetingStartTime", SoType.DateTime, "Meeting Start Time", "Meeting start time of the Exchange Meeting object")]
        public DateTime? MeetingStartTime { get; set; }

        /// <summary>
        /// Gets or sets Meeting Duration Minutes
        /// </summary>
        [Property("MeetingDurationMinutes", SoType.Number, "Duration Of Meeting", "Minute duration for meeting of the Exchange Meeting object")]
        public int MeetingDurationMinutes { get; set; }

        /// <summary>
        /// Gets or sets Suggested Time
        /// </summary>
        [Property("SuggestedTime", SoType.DateTime, "Suggested Meeting Time", "Suggested Date & Time of the Exchange Meeting object")]
        public DateTime SuggestedTime { get; set; }

        /// <summary>
        /// Gets or sets Conflicted Attendees
        /// </summary>
        [Property("ConflictedAttendees", SoType.Memo, "Attendees with Conflict", "Conflicted Attendees of the Exchange Meeting object")]
        public string ConflictedAttendees { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the UserAvailability class.
        /// </summary>
        public UserAvailability()
        {
        }

        /// <summary>
        /// Initializes a new instance of the UserAvailability class.
        /// </summary>
        /// <param name="userAvailability">User availability</param>
        public UserAvailability(IUserAvailability userAvailability)
        {
            // Copies only these seven values. Id, Attending, ClientTimeZone, OptionalAttendees,
            // SuggestedTime, ConflictedAttendees and ServiceConfiguration keep their defaults:
            // null, or DateTime.MinValue for SuggestedTime.
            this.OnBehalfOf = userAvailability.OnBehalfOf;
            this.RequiredAttendees = userAvailability.RequiredAttendees;
            this.Resources = userAvailability.Resources;
            this.StartDateTimeFreeBusy = userAvailability.StartDateTimeFreeBusy;
            this.EndDateTimeFreeBusy = userAvailability.EndDateTimeFreeBusy;
            this.MeetingStartTime = userAvailability.MeetingStartTime;
            this.MeetingDurationMinutes = userAvailability.MeetingDurationMinutes;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get specific time
        /// </summary>
        /// <returns>A value that reflects the operation status.</returns>
        [Method("GetSpecificTime", MethodType.Read, "Get Specific Time", "Check if a specific time is available for meeting", new[] { "OnBehalfOf", "RequiredAttendees", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy" }, new[] { "OnBehalfOf", "RequiredAttendees", "Resources", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy" }, new[] { "SuggestedTime", "ConflictedAttendees" })]
        public IUserAvailability[] GetSpecificTime()
        {
            if (!this.IsValidEmailAddress(this.OnBehalfOf))
            {
                throw new System.FormatException(string.Format(System.Globalization.CultureInfo.InstalledUICulture, Properties.Resources.errorInvalidEmail, "On Behalf Of"));
            }

            // RequiredAttendees is a memo that can hold several addresses, but the whole string is
            // tested at once, so a single '@' and '.' anywhere is enough to pass.
            if (!this.IsValidEmailAddress(this.RequiredAttendees))
            {
                throw new System.FormatException(string.Format(System.Globalization.CultureInfo.InstalledUICulture, Properties.Resources.errorInvalidEmail, "Required Attendees"));
            }

            var userAvailabilities = new List<IUserAvailability>();

            // Taken before RevertToSelf, because afterwards GetCurrent would report the process
            // account. The finally block needs the identity that was active on entry, which may be
            // an impersonated caller.
            var originalIdentity = WindowsIdentity.GetCurrent();

            try
            {
                // From here to the finally block the thread runs as the process account, so the
                // helper's Exchange calls are made under that account rather than the caller's.
                RevertToSelf();

                // The version test is a case-insensitive substring match on the setting's
                // ToString. For example, "Exchange2007_SP1" selects the 2007 helper. The "Exchange
                // Version" key must be present in ServiceConfiguration.
                if (this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
                {
                    // The helper is built from the configuration and the OnBehalfOf mailbox, and
                    // the using block disposes it even if the lookup throws.
                    using (var helper = new ExchangeManagementService.Exchange2007.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf))
                    {
                        // The helper reads the request fields from this instance, and its list
                        // replaces the empty one created above.
                        userAvailabilities = helper.GetSpecificTime(this);
                    }
                }
                else if (this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") ||
                    this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") ||
                    this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
                {
                    // Exchange 2010, 2013 and 2016 all share the same helper type.
                    using (var helper = new ExchangeManagementService.Exchange2010.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf))
                    {
                        userAvailabilities = helper.GetSpecificTime(this);
                    }
                }
                else
                {
                    // Any other value, such as "Exchange2019", ends here. The finally block still
                    // restores the identity before the exception leaves the method.
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InstalledUICulture, Properties.Resources.errorVersionNotSupported, this.ServiceConfiguration["Exchange Version"]));
                }
            }
            finally
            {
                // Runs on success and on every exception, so the thread never stays under the
                // process account after this method returns.
                originalIdentity.Impersonate();
            }

            // Returns an empty array when the helper reports nothing.
            return userAvailabilities.ToArray();
        }

        /// <summary>
        /// Get Meeting Suggestions
        /// </summary>
        /// <returns>Meeting Suggestions</returns>
        [Method("GetMeetingSuggestions", MethodType.Read, "Get Meeting Suggestions", "Determine available meeting times", new[] { "OnBehalfOf", "RequiredAttendees", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy", "MeetingDurationMinutes" }, new[] { "OnBehalfOf", "ClientTimeZone", "RequiredAttendees", "Resources", "StartDateTimeFreeBusy", "EndDateTimeFreeBusy", "MeetingDurationMinutes" }, new[] { "SuggestedTime", "ConflictedAttendees" })]
        public IUserAvailability[] GetMeetingSuggestions()
        {
            // Applies the same address checks as GetSpecificTime, with the same '@' and '.' rule.
            if (!this.IsValidEmailAddress(this.OnBehalfOf))
            {
                throw new System.FormatException(string.Format(System.Globalization.CultureInfo.InstalledUICulture, Properties.Resources.errorInvalidEmail, "On Behalf Of"));
            }

            if (!this.IsValidEmailAddress(this.RequiredAttendees))
            {
                throw new System.FormatException(string.Format(System.Globalization.CultureInfo.InstalledUICulture, Properties.Resources.errorInvalidEmail, "Required Attendees"));
            }

            var userAvailabilities = new List<IUserAvailability>();

            // Captured before reverting so the finally block can reapply it, exactly as in
            // GetSpecificTime.
            var originalIdentity = WindowsIdentity.GetCurrent();

            try
            {
                RevertToSelf();

                // Uses the same version dispatch as GetSpecificTime, matching case-insensitive
                // substrings of the configured value.
                if (this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
                {
                    using (var helper = new ExchangeManagementService.Exchange2007.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf))
                    {
                        // The helper also gets MeetingDurationMinutes and ClientTimeZone through
                        // this instance.
                        userAvailabilities = helper.GetMeetingSuggestions(this);
                    }
                }
                else if (this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") ||
                    this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") ||
                    this.ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
                {
                    using (var helper = new ExchangeManagementService.Exchange2010.EWSHelper(this.ServiceConfiguration, this.OnBehalfOf))
                    {
                        userAvailabilities = helper.GetMeetingSuggestions(this);
                    }
                }
                else
                {
                    // Unsupported versions throw after the finally block has restored the
                    // identity.
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InstalledUICulture, Properties.Resources.errorVersionNotSupported, this.ServiceConfiguration["Exchange Version"]));
                }
            }
            finally
            {
                // Restores the caller identity whether the suggestion lookup succeeded or failed.
                originalIdentity.Impersonate();
            }

            return userAvailabilities.OrderBy(x => x.ConflictedAttendees.Length).ThenBy(x => x.SuggestedTime).ToList().ToArray();
        }

        /// <summary>
        /// Used by both read methods; a value passes when it contains at least one '@' and at least
        /// one '.', in any order.
        /// </summary>
        private bool IsValidEmailAddress(string field)
        {
            return field.Contains('@') && field.Contains('.');
        }

        #endregion
    }
}
