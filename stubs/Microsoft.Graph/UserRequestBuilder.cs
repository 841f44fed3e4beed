// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Graph
{
    public class UserRequestBuilder : EntityRequestBuilder<User>
    {
        internal UserRequestBuilder(GraphServiceClient client, string url)
            : base(client, url)
        {
        }

        public MemberRequestBuilder Manager
        {
            get { return new MemberRequestBuilder(Client, RequestUrl + "/manager"); }
        }

        public CollectionRequestBuilder<DirectoryObject> DirectReports
        {
            get { return new CollectionRequestBuilder<DirectoryObject>(Client, RequestUrl + "/directReports"); }
        }

        /// <summary>
        /// The groups and roles the user is directly in.
        /// </summary>
        public CollectionRequestBuilder<DirectoryObject> MemberOf
        {
            get { return new CollectionRequestBuilder<DirectoryObject>(Client, RequestUrl + "/memberOf"); }
        }

        public CollectionRequestBuilder<LicenseDetails> LicenseDetails
        {
            get { return new CollectionRequestBuilder<LicenseDetails>(Client, RequestUrl + "/licenseDetails"); }
        }

        /// <summary>
        /// The assignLicense action: adds these licences and removes the licences of these SKU ids.
        /// </summary>
        public AssignLicenseRequestBuilder AssignLicense(IEnumerable<AssignedLicense> addLicenses, IEnumerable<System.Guid> removeLicenses)
        {
            var parameters = new Newtonsoft.Json.Linq.JObject(
                new Newtonsoft.Json.Linq.JProperty("addLicenses", Newtonsoft.Json.Linq.JArray.FromObject(addLicenses.Select(GraphServiceClient.ToJson))),
                new Newtonsoft.Json.Linq.JProperty("removeLicenses", Newtonsoft.Json.Linq.JArray.FromObject(removeLicenses)));
            return new AssignLicenseRequestBuilder(Client, RequestUrl + "/assignLicense", parameters);
        }

        /// <summary>
        /// The messages of the user's mailbox.
        /// </summary>
        public MessagesCollectionRequestBuilder Messages
        {
            get { return new MessagesCollectionRequestBuilder(Client, RequestUrl + "/messages"); }
        }

        /// <summary>
        /// The sendMail action: sends the message from the user's mailbox.
        /// </summary>
        public ActionRequestBuilder SendMail(Message message, bool? saveToSentItems = null)
        {
            var parameters = new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty("message", GraphServiceClient.ToJson(message)));
            if (saveToSentItems.HasValue)
                parameters.Add("saveToSentItems", saveToSentItems.Value);
            return new ActionRequestBuilder(Client, RequestUrl + "/sendMail", parameters);
        }

        /// <summary>
        /// The ids of the groups the user is in, directly or through other groups.
        /// </summary>
        public UserMailFoldersCollectionRequestBuilder MailFolders
        {
            get { return new UserMailFoldersCollectionRequestBuilder(Client, RequestUrl + "/mailFolders"); }
        }

        public UserEventsCollectionRequestBuilder Events
        {
            get { return new UserEventsCollectionRequestBuilder(Client, RequestUrl + "/events"); }
        }

        public CollectionRequestBuilder<Event> CalendarView
        {
            get { return new CollectionRequestBuilder<Event>(Client, RequestUrl + "/calendarView"); }
        }

        public TodoRequestBuilder Todo
        {
            get { return new TodoRequestBuilder(Client, RequestUrl + "/todo"); }
        }

        public OutlookUserRequestBuilder Outlook
        {
            get { return new OutlookUserRequestBuilder(Client, RequestUrl + "/outlook"); }
        }

        public EntityRequestBuilder<MailboxSettings> MailboxSettings
        {
            get { return new EntityRequestBuilder<MailboxSettings>(Client, RequestUrl + "/mailboxSettings"); }
        }

        /// <summary>
        /// Unlike the Graph library's FindMeetingTimes, this one has no location constraint,
        /// organizer-optional flag or suggestion-reasons flag, and every argument must be given.
        /// The duration is a TimeSpan written as an xs:duration string, where the library takes a
        /// Duration.
        /// </summary>
        public ActionRequestBuilder<MeetingTimeSuggestionsResult> FindMeetingTimes(IEnumerable<AttendeeBase> attendees, TimeConstraint timeConstraint, System.TimeSpan? meetingDuration, int? maxCandidates, double? minimumAttendeePercentage)
        {
            var parameters = new Newtonsoft.Json.Linq.JObject(
                new Newtonsoft.Json.Linq.JProperty("attendees", Newtonsoft.Json.Linq.JArray.FromObject(attendees.Select(GraphServiceClient.ToJson))),
                new Newtonsoft.Json.Linq.JProperty("timeConstraint", GraphServiceClient.ToJson(timeConstraint)));
            if (meetingDuration.HasValue)
                parameters.Add("meetingDuration", System.Xml.XmlConvert.ToString(meetingDuration.Value));
            if (maxCandidates.HasValue)
                parameters.Add("maxCandidates", maxCandidates.Value);
            if (minimumAttendeePercentage.HasValue)
                parameters.Add("minimumAttendeePercentage", minimumAttendeePercentage.Value);
            return new ActionRequestBuilder<MeetingTimeSuggestionsResult>(Client, RequestUrl + "/findMeetingTimes", parameters);
        }

        public GetMemberGroupsRequestBuilder GetMemberGroups(bool securityEnabledOnly)
        {
            return new GetMemberGroupsRequestBuilder(Client, RequestUrl + "/getMemberGroups", securityEnabledOnly);
        }
    }
}
