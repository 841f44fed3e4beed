/*
 * Serves mailbox, calendar, To Do, room and mailbox-settings operations through the Microsoft
 * Graph SDK, blocking on each request so callers get synchronous results. Every request builder
 * starts from Mailbox, which picks between the token's user and another mailbox, and each request
 * is authenticated by a delegate that reads the bearer token from the settings when it is sent.
 * Changes to drafts, events and tasks follow one pattern: read the current item, build an object
 * holding only the fields to change, then send it as an update. To Do tasks are reached through
 * their list, found by searching the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Graph;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Exchange.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using Ews = Microsoft.Exchange.WebServices.Data;
using TaskStatus = Microsoft.Graph.TaskStatus;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    /// <summary>
    /// The mailbox of the signed-in user (or of the on-behalf-of address) through Microsoft Graph,
    /// with the OAuth token of the service instance.
    /// </summary>
    public class MSGraphClient : IMSGraphClient
    {
        /// <summary>
        /// Seven fractional digits and no offset or "Z": the time zone travels in its own field of
        /// DateTimeTimeZone. A time of 14:05:09.5 is written as 14:05:09.5000000.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffffff";
        private readonly ExchangeServiceSettings _serviceSettings;
        private readonly GraphServiceClient _client;

        public MSGraphClient(ExchangeServiceSettings settings)
        {
            Requires.NotNull(settings, nameof(settings));
            _serviceSettings = settings;
            _client = new GraphServiceClient(new DelegateAuthenticationProvider(request =>
            {
                // The token is read at each request, so a token replaced in the settings is used
                // by later calls without a new client.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _serviceSettings.OAuthToken);
                return Task.FromResult(0);
            }));
        }

        /// <summary>The mailbox worked on: the on-behalf-of address when the service account acts for it, else the token's user.</summary>
        private UserRequestBuilder Mailbox(string onBehalfOf = null)
        {
            // Only null falls back to the settings address; an empty string argument is kept and
            // so selects the token's user.
            onBehalfOf = onBehalfOf ?? _serviceSettings.OnBehalfOfEmail;
            // The other mailbox is used only for a service account with a non-blank address;
            // otherwise the on-behalf-of address is ignored.
            return _serviceSettings.IsServiceAccount && !string.IsNullOrWhiteSpace(onBehalfOf) ? _client.Users[onBehalfOf] : _client.Me;
        }

        private static T Run<T>(Task<T> task)
        {
            // GetAwaiter().GetResult() blocks the caller and rethrows the task's own exception
            // rather than an AggregateException.
            return task.GetAwaiter().GetResult();
        }

        private static void Run(Task task)
        {
            task.GetAwaiter().GetResult();
        }

        #region Email Operations

        public Message GetEmail(string id)
        {
            Requires.NotNullOrWhiteSpace(id, nameof(id));
            // The Expand asks Graph to return two single-value extended properties in the same
            // response, so no second request is needed.
            return Run(Mailbox().Messages[id].Request().Expand("singleValueExtendedProperties($filter=id eq 'Integer 0x36' or id eq 'Integer 0xe08')").GetAsync());
        }

        public string CreateEmail(string toAddresses = null, string subject = null, string body = null, string ccAddresses = null, string bccAddresses = null, string fromAddress = null)
        {
            // The body is always sent as HTML, blank address strings become empty recipient lists
            // rather than null, and From is left out when no address is given.
            var message = new Message
            {
                Subject = subject,
                Body = new ItemBody { ContentType = BodyType.Html, Content = body },
                ToRecipients = ToRecipients(toAddresses),
                CcRecipients = ToRecipients(ccAddresses),
                BccRecipients = ToRecipients(bccAddresses),
                From = string.IsNullOrWhiteSpace(fromAddress) ? null : ToRecipient(fromAddress)
            };
            // Adding to the Messages collection creates a draft; its id is returned for the later
            // send, attachment and recipient calls.
            return Run(Mailbox().Messages.Request().AddAsync(message)).Id;
        }

        public string CreateReplyEmail(string id, string body, bool replyAll)
        {
            Requires.NotNullOrWhiteSpace(id, nameof(id));
            var message = Mailbox().Messages[id];
            // Reply and reply-all produce a new draft with body as its comment; the id returned is
            // that of the draft, not of the original message.
            var reply = replyAll ? message.CreateReplyAll(body) : message.CreateReply(body);
            return Run(reply.Request().PostAsync()).Id;
        }

        public string CreateForwardEmail(string id, string toAddress, string body)
        {
            Requires.NotNullOrWhiteSpace(id, nameof(id));
            Requires.NotNullOrWhiteSpace(toAddress, nameof(toAddress));
            return Run(Mailbox().Messages[id].CreateForward(ToRecipients(toAddress), body).Request().PostAsync()).Id;
        }

        public void DeleteEmail(string id)
        {
            Run(Mailbox().Messages[id].Request().DeleteAsync());
        }

        public void SendEmail(string id)
        {
            Run(Mailbox().Messages[id].Send().Request().PostAsync());
        }

        public string MoveEmail(string id, string folderId)
        {
            // A moved message may get a new id, so the id of the returned message is handed back,
            // or null when Graph returns no message.
            return Run(Mailbox().Messages[id].Move(folderId).Request().PostAsync())?.Id;
        }

        private static List<Microsoft.Graph.Recipient> ToRecipients(string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
                return new List<Microsoft.Graph.Recipient>();
            return addresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => ToRecipient(a.Trim())).ToList();
        }

        private static Microsoft.Graph.Recipient ToRecipient(string address, string name = null)
        {
            return new Microsoft.Graph.Recipient { EmailAddress = new EmailAddress { Address = address, Name = name } };
        }

        #endregion

        #region Mail Folders Operations

        public List<Entity> GetFolders(string displayName, int pageSize, bool subIncl)
        {
            var folders = new List<MailFolder>();
            // Every folder is fetched before filtering, so the name filter and pageSize act on the
            // collected list, not on the requests; the name match ignores case, and a pageSize of
            // zero or less returns nothing.
            Collect(Mailbox().MailFolders, subIncl, folders);
            return folders
                .Where(f => string.IsNullOrWhiteSpace(displayName) || string.Equals(f.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                .Take(pageSize)
                .Cast<Entity>()
                .ToList();
        }

        /// <summary>The folders of one level, and with subIncl those under them.</summary>
        private void Collect(UserMailFoldersCollectionRequestBuilder builder, bool subIncl, List<MailFolder> folders)
        {
            // Depth first: a folder is followed by all its descendants before its next sibling,
            // and folders without children cost no extra request.
            foreach (var folder in Run(builder.Request().GetAsync()))
            {
                folders.Add(folder);
                if (subIncl && folder.ChildFolderCount > 0)
                    Collect(builder[folder.Id].ChildFolders, true, folders);
            }
        }

        public MailFolder GetFolder(string folderId)
        {
            return Run(Mailbox().MailFolders[folderId].Request().GetAsync());
        }

        public string CreateFolder(string displayName, string parentFolderId)
        {
            // A blank parent id creates the folder at the top level of the mailbox.
            var folders = string.IsNullOrWhiteSpace(parentFolderId) ? Mailbox().MailFolders : Mailbox().MailFolders[parentFolderId].ChildFolders;
            return Run(folders.Request().AddAsync(new MailFolder { DisplayName = displayName })).Id;
        }

        public void RenameFolder(string folderId, string folderName)
        {
            Requires.NotNullOrWhiteSpace(folderId, nameof(folderId));
            Requires.NotNullOrWhiteSpace(folderName, nameof(folderName));
            Run(Mailbox().MailFolders[folderId].Request().UpdateAsync(new MailFolder { DisplayName = folderName }));
        }

        public void DeleteFolder(string folderId)
        {
            Run(Mailbox().MailFolders[folderId].Request().DeleteAsync());
        }

        public Collection<OutlookItem> GetEmailItems(string folderId, string body, string subject, int pageSize)
        {
            return GetEmailItems(Mailbox().MailFolders[folderId].Messages, body, subject, pageSize);
        }

        public Collection<OutlookItem> GetEmailItems(string body, string subject, int pageSize)
        {
            // The inbox is reached by its well-known folder name rather than by an id.
            return GetEmailItems(Mailbox().MailFolders["inbox"].Messages, body, subject, pageSize);
        }

        private static Collection<OutlookItem> GetEmailItems(MessagesCollectionRequestBuilder messages, string body, string subject, int pageSize)
        {
            var filters = new List<string>();
            if (!string.IsNullOrWhiteSpace(subject))
                filters.Add("contains(subject,'" + subject.Replace("'", "''") + "')");
            if (!string.IsNullOrWhiteSpace(body))
                filters.Add("contains(body/content,'" + body.Replace("'", "''") + "')");
            var page = Run(messages.Request().Filter(string.Join(" and ", filters)).Top(pageSize).GetAsync());
            return new Collection<OutlookItem>(page.Cast<OutlookItem>().ToList());
        }

        #endregion

        #region Rooms

        public List<Room> GetRoomsList()
        {
            // Room lists are copied into Room objects carrying only id, name and address.
            return Run(_client.Places.RoomLists.Request().GetAsync()).Select(l => new Room { Id = l.Id, DisplayName = l.DisplayName, EmailAddress = l.EmailAddress }).ToList();
        }

        public List<Room> GetRooms(string roomListAddress)
        {
            Requires.NotNullOrWhiteSpace(roomListAddress, nameof(roomListAddress));
            return Run(_client.Places.Rooms(roomListAddress).Request().GetAsync()).ToList();
        }

        #endregion

        #region Attachments

        public Microsoft.Graph.Attachment GetAttachment(string itemId, string attachmentId)
        {
            return Run(Mailbox().Messages[itemId].Attachments[attachmentId].Request().GetAsync());
        }

        public IMessageAttachmentsCollectionPage GettAttachments(string itemId)
        {
            return Run(Mailbox().Messages[itemId].Attachments.GetPageAsync());
        }

        public void DeleteAttachment(string itemId, string attachmentId)
        {
            Run(Mailbox().Messages[itemId].Attachments[attachmentId].Request().DeleteAsync());
        }

        public byte[] GetAttachmentMIME(string itemId, string attachmentId)
        {
            return Run(Mailbox().Messages[itemId].Attachments[attachmentId].GetContentAsync());
        }

        public void AddAttachment(string itemId, string fileName, string fileContent, string contentId)
        {
            // fileContent must be base64; other text makes FromBase64String throw before any
            // request is sent.
            var attachment = new Microsoft.Graph.FileAttachment { Name = fileName, ContentBytes = Convert.FromBase64String(fileContent) };
            // A content id marks the attachment inline, so an HTML body can refer to it by that
            // id.
            if (!string.IsNullOrWhiteSpace(contentId))
            {
                attachment.IsInline = true;
                attachment.ContentId = contentId;
            }
            Run(Mailbox().Messages[itemId].Attachments.Request().AddAsync(attachment));
        }

        #endregion

        #region Recipients

        public List<Recipient> GetRecipient(string emailId)
        {
            Requires.NotNullOrWhiteSpace(emailId, nameof(emailId));
            var email = GetEmail(emailId);
            var recipients = new List<Recipient>();
            // Null lists count as empty, and a recipient without an email address gives a null
            // address; the result lists To, then Cc, then Bcc.
            Action<IEnumerable<Microsoft.Graph.Recipient>, RecipientType> add = (list, type) =>
                recipients.AddRange((list ?? Enumerable.Empty<Microsoft.Graph.Recipient>()).Select(r => new Recipient(r.EmailAddress?.Address, type) { Name = r.EmailAddress?.Name }));
            add(email.ToRecipients, RecipientType.To);
            add(email.CcRecipients, RecipientType.Cc);
            add(email.BccRecipients, RecipientType.Bcc);
            return recipients;
        }

        public void AddRecipients(string emailId, Recipient[] recipients)
        {
            Requires.NotNullOrWhiteSpace(emailId, nameof(emailId));
            Requires.NotNull(recipients, nameof(recipients));
            // An empty array returns before anything is read or sent.
            if (recipients.Length == 0)
                return;
            var email = GetDraft(emailId);
            // The update replaces each recipient list, so the current recipients come first and
            // the new ones are appended. Duplicates are not removed, and a recipient whose Type is
            // none of To, Cc and Bcc is not added.
            var update = new Message
            {
                ToRecipients = (email.ToRecipients ?? Enumerable.Empty<Microsoft.Graph.Recipient>()).Concat(recipients.Where(r => r.Type == RecipientType.To).Select(r => ToRecipient(r.Address, r.Name))).ToList(),
                CcRecipients = (email.CcRecipients ?? Enumerable.Empty<Microsoft.Graph.Recipient>()).Concat(recipients.Where(r => r.Type == RecipientType.Cc).Select(r => ToRecipient(r.Address, r.Name))).ToList(),
                BccRecipients = (email.BccRecipients ?? Enumerable.Empty<Microsoft.Graph.Recipient>()).Concat(recipients.Where(r => r.Type == RecipientType.Bcc).Select(r => ToRecipient(r.Address, r.Name))).ToList()
            };
            Run(Mailbox().Messages[emailId].Request().UpdateAsync(update));
        }

        public void RemoveRecipient(string emailId, string address, RecipientType type)
        {
            // The typed overload removes the addresses from that list only; the untyped one
            // removes them from all three lists.
            RemoveRecipient(emailId, address, (RecipientType?)type);
        }

        public void RemoveRecipient(string emailId, string address)
        {
            RemoveRecipient(emailId, address, null);
        }

        private void RemoveRecipient(string emailId, string addresses, RecipientType? type)
        {
            Requires.NotNullOrWhiteSpace(emailId, nameof(emailId));
            Requires.NotNullOrWhiteSpace(addresses, nameof(addresses));
            var email = GetDraft(emailId);
            var remove = addresses.SplitToValidEmails();
            Func<IEnumerable<Microsoft.Graph.Recipient>, RecipientType, List<Microsoft.Graph.Recipient>> keep = (list, listType) =>
                (list ?? Enumerable.Empty<Microsoft.Graph.Recipient>()).Where(r => (type.HasValue && type.Value != listType) || !remove.Contains(r.EmailAddress?.Address, StringComparer.OrdinalIgnoreCase)).ToList();
            var update = new Message { ToRecipients = keep(email.ToRecipients, RecipientType.To), CcRecipients = keep(email.CcRecipients, RecipientType.Cc), BccRecipients = keep(email.BccRecipients, RecipientType.Bcc) };
            Run(Mailbox().Messages[emailId].Request().UpdateAsync(update));
        }

        private Message GetDraft(string emailId)
        {
            var email = GetEmail(emailId);
            // An IsDraft of null counts as not a draft, since only true passes.
            if (email.IsDraft != true)
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.UnsupportedEmailActionException, CommonNameOf.ActionAddingRecipient));
            return email;
        }

        #endregion

        #region Calendar Operations

        public List<Event> GetAppointments(DateTime fromDate, DateTime toDate, int pageSize)
        {
            // The calendar view window is sent as UTC round-trip strings; pageSize caps the one
            // page requested.
            var options = new[]
            {
                new QueryOption("startDateTime", fromDate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                new QueryOption("endDateTime", toDate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))
            };
            return Run(Mailbox().CalendarView.Request(options).Top(pageSize).GetAsync()).ToList();
        }

        public Event GetAppointment(string id)
        {
            Requires.NotNullOrWhiteSpace(id, nameof(id));
            return Run(Mailbox().Events[id].Request().GetAsync());
        }

        public void UpdateAppointment(string id, AppointmentData data)
        {
            // The current event supplies the zone, start and end that data leaves out; the update
            // object then carries only what is to change.
            var meeting = GetAppointment(id);
            var update = new Event();
            // A blank subject or body text leaves the event's own value, as the field stays unset
            // in the update.
            if (!string.IsNullOrWhiteSpace(data.Subject))
                update.Subject = data.Subject;
            if (data.Body != null && !string.IsNullOrWhiteSpace(data.Body.Text))
                update.Body = new ItemBody { ContentType = BodyType.Html, Content = data.Body.Text };
            // The zone is taken from data first, then from the event's start, then falls back to
            // UTC.
            var timeZone = data.TimeZone ?? meeting.Start?.TimeZone ?? "UTC";
            var start = data.StartDate ?? Parse(meeting.Start);
            var end = data.EndDate ?? Parse(meeting.End);
            // Checked before any write: a new start of 10:00 with the event's end at 09:00 the
            // same day throws.
            if (end < start)
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.InvalidDateRangeException, CommonNameOf.PropEndDate, CommonNameOf.PropStartDate));
            SetTimes(update, data, start, end, timeZone);
            // Existing attendees are kept and new addresses appended, since the attendee list is
            // sent whole.
            var attendees = (meeting.Attendees ?? Enumerable.Empty<Attendee>()).ToList();
            AddAttendees(attendees, data.RequiredAttendees, AttendeeType.Required);
            AddAttendees(attendees, data.OptionalAttendees, AttendeeType.Optional);
            update.Attendees = attendees;
            if (!string.IsNullOrWhiteSpace(data.Location))
                update.Location = new Location { DisplayName = data.Location };
            // Zero is sent here, while a negative or missing value leaves the reminder unchanged.
            if (data.ReminderMinutesBeforeStart.HasValue && data.ReminderMinutesBeforeStart.Value >= 0)
                update.ReminderMinutesBeforeStart = data.ReminderMinutesBeforeStart.Value;
            if (!string.IsNullOrWhiteSpace(data.Category))
                update.Categories = data.Category.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // These two are sent on every update, taken from data as they are.
            update.AllowNewTimeProposals = data.AllowNewTimeProposal;
            update.ResponseRequested = data.IsResponseRequested;
            Run(Mailbox().Events[id].Request().UpdateAsync(update));
        }

        public string CreateAppointment(AppointmentData data)
        {
            Requires.NotNull(data, nameof(data));
            if (data.StartDate == null || data.EndDate == null)
                throw new BrokerException("Meeting requires that a Start and End date be supplied.");
            var meeting = new Event
            {
                Subject = data.Subject,
                Body = data.Body == null ? null : new ItemBody { ContentType = data.Body.BodyType == Ews.BodyType.Text ? BodyType.Text : BodyType.Html, Content = data.Body.Text },
                Location = string.IsNullOrWhiteSpace(data.Location) ? null : new Location { DisplayName = data.Location },
                ReminderMinutesBeforeStart = data.ReminderMinutesBeforeStart == null || data.ReminderMinutesBeforeStart < 1 ? 15 : data.ReminderMinutesBeforeStart,
                Sensitivity = Sensitivity.Normal,
                AllowNewTimeProposals = data.AllowNewTimeProposal,
                ResponseRequested = data.IsResponseRequested,
                OnlineMeetingUrl = string.IsNullOrWhiteSpace(data.OnlineMeetingUrl) ? null : data.OnlineMeetingUrl
            };
            SetTimes(meeting, data, data.StartDate.Value, data.EndDate.Value, string.IsNullOrWhiteSpace(data.TimeZone) ? "UTC" : data.TimeZone);
            var attendees = new List<Attendee>();
            AddAttendees(attendees, data.RequiredAttendees, AttendeeType.Required);
            AddAttendees(attendees, data.OptionalAttendees, AttendeeType.Optional);
            meeting.Attendees = attendees;
            if (!string.IsNullOrWhiteSpace(data.Category))
                meeting.Categories = data.Category.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // The data's on-behalf-of address takes effect only for a service account, by the rule
            // in Mailbox.
            return Run(Mailbox(data.OnBehalfOf).Events.Request().AddAsync(meeting)).Id;
        }

        private static void SetTimes(Event meeting, AppointmentData data, DateTime start, DateTime end, string timeZone)
        {
            var allDay = data.IsAllDayEvent == true;
            meeting.IsAllDay = allDay;
            meeting.Start = ToDateTimeTimeZone(allDay ? start.Date : start, timeZone);
            // An all-day event runs from midnight of the start date to midnight after the end
            // date, so 09:30 to 11:00 on one day becomes 00:00 to 00:00 the next day.
            meeting.End = ToDateTimeTimeZone(allDay ? end.Date.AddHours(24) : end, timeZone);
            Ews.LegacyFreeBusyStatus status;
            // BusyStatus is read as an EWS free/busy name, ignoring case. NoData maps to Unknown,
            // and any other value maps to the Graph status of the same name, which Enum.Parse must
            // find or it throws. A blank or unknown name gives Oof for all-day events and Busy
            // otherwise.
            if (!string.IsNullOrWhiteSpace(data.BusyStatus) && EnumHelper<Ews.LegacyFreeBusyStatus>.TryParse(data.BusyStatus, true, out status))
                meeting.ShowAs = status == Ews.LegacyFreeBusyStatus.NoData ? FreeBusyStatus.Unknown : (FreeBusyStatus)Enum.Parse(typeof(FreeBusyStatus), status.ToString(), true);
            else
                meeting.ShowAs = allDay ? FreeBusyStatus.Oof : FreeBusyStatus.Busy;
        }

        private static void AddAttendees(List<Attendee> attendees, string addresses, AttendeeType type)
        {
            if (string.IsNullOrWhiteSpace(addresses))
                return;
            foreach (var address in addresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()))
            {
                if (address.Length > 0 && !attendees.Any(a => string.Equals(a.EmailAddress?.Address, address, StringComparison.OrdinalIgnoreCase)))
                    attendees.Add(new Attendee { EmailAddress = new EmailAddress { Address = address }, Type = type });
            }
        }

        private static DateTimeTimeZone ToDateTimeTimeZone(DateTime value, string timeZone)
        {
            // The wall-clock value is written as it is, without conversion, and labelled with the
            // zone; the DateTime's Kind is ignored.
            return new DateTimeTimeZone { DateTime = value.ToString(DateTimeFormat, CultureInfo.InvariantCulture), TimeZone = timeZone };
        }

        private static DateTime Parse(DateTimeTimeZone value)
        {
            // A missing value gives DateTime.MinValue. Graph's strings carry no offset, so the
            // result's Kind is Unspecified.
            return value == null ? DateTime.MinValue : DateTime.Parse(value.DateTime, CultureInfo.InvariantCulture);
        }

        public void DeleteAppointment(string appointmentId)
        {
            Requires.NotNullOrWhiteSpace(appointmentId, nameof(appointmentId));
            Run(Mailbox().Events[appointmentId].Request().DeleteAsync());
        }

        public List<Attendee> GetAttendees(string appointmentId)
        {
            return (GetAppointment(appointmentId).Attendees ?? Enumerable.Empty<Attendee>()).ToList();
        }

        public void AddAttendee(string appointmentId, string emailAddress, bool required)
        {
            Requires.NotNullOrWhiteSpace(emailAddress, nameof(emailAddress));
            var attendees = GetAttendees(appointmentId);
            // The whole list is sent back; an address already there is not added twice, but the
            // update is still sent.
            AddAttendees(attendees, emailAddress, required ? AttendeeType.Required : AttendeeType.Optional);
            Run(Mailbox().Events[appointmentId].Request().UpdateAsync(new Event { Attendees = attendees }));
        }

        public void RemoveAttendee(string appointmentId, string email)
        {
            Requires.NotNullOrWhiteSpace(email, nameof(email));
            var attendees = GetAttendees(appointmentId);
            // The address is trimmed and compared ignoring case; nothing is sent when no attendee
            // matched.
            if (attendees.RemoveAll(a => string.Equals(a.EmailAddress?.Address, email.Trim(), StringComparison.OrdinalIgnoreCase)) > 0)
                Run(Mailbox().Events[appointmentId].Request().UpdateAsync(new Event { Attendees = attendees }));
        }

        public void AcceptAppointment(string id, bool sendResponse)
        {
            // No comment is sent; sendResponse decides whether the organizer is told of the reply.
            Run(Mailbox().Events[id].Accept(null, sendResponse).Request().PostAsync());
        }

        public void AcceptTentatively(string id, bool sendResponse)
        {
            Run(Mailbox().Events[id].TentativelyAccept(null, sendResponse).Request().PostAsync());
        }

        public void DeclineAppointment(string id, bool sendResponse)
        {
            Run(Mailbox().Events[id].Decline(null, sendResponse).Request().PostAsync());
        }

        public void CancelAppointment(string id, string reason)
        {
            var meeting = GetAppointment(id);
            // Only an organizer whose event has attendees may cancel; any other event throws
            // before a request is made.
            if (meeting.IsOrganizer != true || meeting.Attendees == null || !meeting.Attendees.Any())
                throw new BrokerException(ExceptionMessage.CancelAppointmentException);
            Run(Mailbox().Events[id].Cancel(string.IsNullOrWhiteSpace(reason) ? null : reason).Request().PostAsync());
        }

        public List<AppointmentData> GetSuggestedAppointments(MeetingSearchCriteria criteria)
        {
            var required = criteria.RequiredAttendees.SplitToValidEmails();
            if (required == null || required.Length == 0)
                throw new BrokerException(string.Format(ExceptionMessage.RequiredEmailFormat, CommonNameOf.PhraseRequiredAttendee));
            // The window must be at least one day, measured in UTC: 09:00 to 08:00 the next day is
            // 23 hours and throws.
            if (criteria.StartDate == null || criteria.EndDate == null || criteria.EndDate.Value.ToUniversalTime() - criteria.StartDate.Value.ToUniversalTime() < TimeSpan.FromDays(1))
                throw new BrokerException(string.Format(ExceptionMessage.StartAndEndDatesBothOnMidnight, CommonNameOf.PropStartDate, CommonNameOf.PropEndDate));
            // Required attendees come first, then optional ones, with resources and rooms both
            // sent as Resource attendees.
            var attendees = required.Select(e => new AttendeeBase { EmailAddress = new EmailAddress { Address = e }, Type = AttendeeType.Required })
                .Concat(criteria.OptionalAttendees.SplitToValidEmails().Select(e => new AttendeeBase { EmailAddress = new EmailAddress { Address = e }, Type = AttendeeType.Optional }))
                .Concat(criteria.Resources.SplitToValidEmails().Concat(criteria.Room.SplitToValidEmails()).Select(e => new AttendeeBase { EmailAddress = new EmailAddress { Address = e }, Type = AttendeeType.Resource }))
                .ToList();
            var timeZone = string.IsNullOrWhiteSpace(criteria.TimeZone) ? "UTC" : criteria.TimeZone;
            // The search window uses work hours and is labelled with the criteria's zone, or UTC
            // when that is blank.
            var constraint = new TimeConstraint { ActivityDomain = ActivityDomain.Work, TimeSlots = new[] { new TimeSlot { Start = ToDateTimeTimeZone(criteria.StartDate.Value, timeZone), End = ToDateTimeTimeZone(criteria.EndDate.Value, timeZone) } } };
            // A duration of zero or less means 30 minutes.
            var duration = TimeSpan.FromMinutes(criteria.MeetingDuration > 0 ? criteria.MeetingDuration : 30);
            var result = Run(Mailbox(criteria.Organizer).FindMeetingTimes(attendees, constraint, duration, 20, 0).Request().PostAsync());
            // A null result gives an empty list.
            return (result?.MeetingTimeSuggestions ?? Enumerable.Empty<MeetingTimeSuggestion>()).Select(s =>
            {
                // An attendee counts as available only when Free; every other status, Unknown
                // included, is a conflict, and TotalConflicts is the number of these.
                var available = (s.AttendeeAvailability ?? Enumerable.Empty<AttendeeAvailability>()).Where(a => a.Availability == FreeBusyStatus.Free).Select(a => a.Attendee?.EmailAddress?.Address).ToArray();
                var unavailable = (s.AttendeeAvailability ?? Enumerable.Empty<AttendeeAvailability>()).Where(a => a.Availability != FreeBusyStatus.Free).Select(a => a.Attendee?.EmailAddress?.Address).ToArray();
                return new AppointmentData
                {
                    StartDate = Parse(s.MeetingTimeSlot?.Start),
                    EndDate = Parse(s.MeetingTimeSlot?.End),
                    Quality = s.Confidence.HasValue ? s.Confidence.Value.ToString(CultureInfo.InvariantCulture) : null,
                    AvailableAttendees = string.Join(",", available),
                    UnavailableAttendees = string.Join(",", unavailable),
                    TotalConflicts = unavailable.Length
                };
            }).ToList();
        }

        #endregion

        #region Task Operations

        /// <summary>The To Do list of the id, or the default list when none is given.</summary>
        private TodoTaskListRequestBuilder TaskList(string folderId)
        {
            // With no id, the lists are fetched and the well-known default list is used, or else
            // the first list; a mailbox with no lists throws. A given id costs no request here.
            if (string.IsNullOrWhiteSpace(folderId))
            {
                var lists = Run(Mailbox().Todo.Lists.Request().GetAsync());
                var defaultList = lists.FirstOrDefault(l => l.WellknownListName == WellknownListName.DefaultList) ?? lists.FirstOrDefault();
                if (defaultList == null)
                    throw new BrokerException(ExceptionMessage.ExchangeItemNotFoundException);
                folderId = defaultList.Id;
            }
            return Mailbox().Todo.Lists[folderId];
        }

        /// <summary>The list that holds the task: To Do tasks are reached through their list only.</summary>
        private TodoTaskListRequestBuilder ListOfTask(string taskId)
        {
            // Each list is searched with its own filtered query until one holds the task, so the
            // cost grows with the number of lists; the id check after the query compares exactly.
            foreach (var list in Run(Mailbox().Todo.Lists.Request().GetAsync()))
            {
                var builder = Mailbox().Todo.Lists[list.Id];
                if (Run(builder.Tasks.Request().Filter("id eq '" + taskId.Replace("'", "''") + "'").GetAsync()).Any(t => t.Id == taskId))
                    return builder;
            }
            throw new BrokerException(ExceptionMessage.ExchangeItemNotFoundException);
        }

        public List<TodoTask> GetTasks(string folderId, Ews.SearchFilter.SearchFilterCollection filterCollection)
        {
            var filters = new List<string>();
            // Only equality filters on Subject, Status, Importance and ReminderIsSet are
            // translated; all other filters and null values are dropped. Subject = Tom's becomes
            // title eq 'Tom''s', and ReminderIsSet = true becomes isReminderOn eq true.
            foreach (var equal in (filterCollection ?? Enumerable.Empty<Ews.SearchFilter>()).OfType<Ews.SearchFilter.IsEqualTo>())
            {
                var name = (equal.PropertyDefinition as Ews.PropertyDefinition)?.Name;
                var field = name == "Subject" ? "title" : name == "Status" ? "status" : name == "Importance" ? "importance" : name == "ReminderIsSet" ? "isReminderOn" : null;
                if (field != null && equal.Value != null)
                    filters.Add(field + " eq " + (equal.Value is bool ? equal.Value.ToString().ToLowerInvariant() : "'" + Convert.ToString(equal.Value, CultureInfo.InvariantCulture).Replace("'", "''") + "'"));
            }
            // The page size comes from the service settings, not from the caller.
            return Run(TaskList(folderId).Tasks.Request().Filter(string.Join(" and ", filters)).Top(_serviceSettings.PageSize).GetAsync()).ToList();
        }

        public TodoTask GetTask(string taskId)
        {
            Requires.NotNullOrWhiteSpace(taskId, nameof(taskId));
            return Run(ListOfTask(taskId).Tasks[taskId].Request().GetAsync());
        }

        public string CreateTask(string subject, bool? isHtmlBody, string body, DateTime? reminderDate, DateTime? startDate, DateTime? dueDate, string timeZone, string sensitivity, string status, double? percentComplete,
            string contacts, string companies, int? totalWork, int? actualWork, string mileage, string billing, string parentFolderId, string onBehalfOf)
        {
            var zone = string.IsNullOrWhiteSpace(timeZone) ? "UTC" : timeZone;
            var task = new TodoTask
            {
                Title = subject,
                Body = new ItemBody { ContentType = isHtmlBody == false ? BodyType.Text : BodyType.Html, Content = body },
                DueDateTime = (dueDate ?? startDate).HasValue ? ToDateTimeTimeZone((dueDate ?? startDate).Value, zone) : null,
                IsReminderOn = reminderDate.HasValue,
                ReminderDateTime = reminderDate.HasValue ? ToDateTimeTimeZone(reminderDate.Value, zone) : null,
                Status = TaskStatusOf(status, percentComplete, TaskStatus.NotStarted)
            };
            if (startDate.HasValue)
                task.AdditionalData["startDateTime"] = ToDateTimeTimeZone(startDate.Value, zone);
            return Run(TaskList(parentFolderId).Tasks.Request().AddAsync(task)).Id;
        }

        /// <summary>The status, moved to match the percentage done as the Exchange client does.</summary>
        private static TaskStatus TaskStatusOf(string status, double? percentComplete, TaskStatus current)
        {
            TaskStatus parsed;
            // A blank or unparseable status leaves current as the starting point.
            var result = !string.IsNullOrWhiteSpace(status) && EnumHelper<TaskStatus>.TryParse(status, true, out parsed) ? parsed : current;
            // The percentage then overrides it: Completed with 50 becomes InProgress, InProgress
            // with 0 becomes NotStarted, and any status with 100 or more becomes Completed. Other
            // statuses are left alone below 100.
            if (percentComplete.HasValue)
            {
                if (percentComplete.Value <= 0 && (result == TaskStatus.InProgress || result == TaskStatus.Completed))
                    result = TaskStatus.NotStarted;
                if (percentComplete.Value > 0 && percentComplete.Value < 100 && (result == TaskStatus.NotStarted || result == TaskStatus.Completed))
                    result = TaskStatus.InProgress;
                if (percentComplete.Value >= 100)
                    result = TaskStatus.Completed;
            }
            return result;
        }

        public void CompleteTask(string taskId)
        {
            // Only the status is sent, so no other field of the task changes.
            Run(ListOfTask(taskId).Tasks[taskId].Request().UpdateAsync(new TodoTask { Status = TaskStatus.Completed }));
        }

        public void UpdateTask(string taskId, string subject, bool? isBodyHtml, string body, DateTime? reminderDate, DateTime? startDate, DateTime? dueDate, string timeZone, string sensitivity, string status, double? percentComplete,
            DateTime? completedDate, string contacts, string companies, int? totalWork, int? actualWork, string mileage, string billing)
        {
            // One request object serves both the read and the update of the same task.
            var request = ListOfTask(taskId).Tasks[taskId].Request();
            var task = Run(request.GetAsync());
            // The zone is taken from the argument first, then from the task's due date, then falls
            // back to UTC.
            var zone = string.IsNullOrWhiteSpace(timeZone) ? task.DueDateTime?.TimeZone ?? "UTC" : timeZone;
            var update = new TodoTask();
            if (!string.IsNullOrEmpty(subject))
                update.Title = subject;
            // When either body argument is given, the missing half comes from the task: the
            // content type comes from the current body when isBodyHtml is null, and the content
            // when body is null.
            if (body != null || isBodyHtml.HasValue)
                update.Body = new ItemBody { ContentType = isBodyHtml == false ? BodyType.Text : isBodyHtml == true ? BodyType.Html : task.Body?.ContentType, Content = body ?? task.Body?.Content };
            // A reminder date turns the reminder on; nothing here turns it off.
            if (reminderDate.HasValue)
            {
                update.IsReminderOn = true;
                update.ReminderDateTime = ToDateTimeTimeZone(reminderDate.Value, zone);
            }
            if (startDate.HasValue)
                update.AdditionalData["startDateTime"] = ToDateTimeTimeZone(startDate.Value, zone);
            if (dueDate.HasValue || startDate.HasValue)
                update.DueDateTime = ToDateTimeTimeZone((dueDate ?? startDate).Value, zone);
            // The status is always sent. When no new one is given, it is recomputed from the
            // task's current status, or from NotStarted when the task has none.
            update.Status = TaskStatusOf(status, percentComplete, task.Status ?? TaskStatus.NotStarted);
            if (completedDate.HasValue)
                update.CompletedDateTime = ToDateTimeTimeZone(completedDate.Value, zone);
            Run(request.UpdateAsync(update));
        }

        public void DeleteTask(string id)
        {
            // The task's list is searched first, as for every call by task id.
            Run(ListOfTask(id).Tasks[id].Request().DeleteAsync());
        }

        /// <summary>To Do has no move: the task is created in the other list and deleted from its own.</summary>
        public void MoveTask(string taskId, string folderId)
        {
            var list = ListOfTask(taskId);
            var task = Run(list.Tasks[taskId].Request().GetAsync());
            // The server-assigned fields are cleared so they are not sent with the new task.
            task.Id = null;
            task.CreatedDateTime = null;
            task.LastModifiedDateTime = null;
            // The copy is added before the original is deleted: a failed add leaves the task where
            // it was, and a failed delete leaves it in both lists. The copy's new id is not
            // returned.
            Run(TaskList(folderId).Tasks.Request().AddAsync(task));
            Run(list.Tasks[taskId].Request().DeleteAsync());
        }

        #endregion

        #region Time Zone

        public ReadOnlyCollection<TimeZoneInfo> GetTimeZones()
        {
            // Time zones come from the local machine, not from Graph.
            return TimeZoneInfo.GetSystemTimeZones();
        }

        public TimeZoneInfo GetTimeZone(string id)
        {
            Requires.NotNullOrWhiteSpace(id, nameof(id));
            // An unknown id throws TimeZoneNotFoundException.
            return TimeZoneInfo.FindSystemTimeZoneById(id);
        }

        #endregion

        #region AutomaticReply

        public AutomaticRepliesSetting GetAutomaticReply()
        {
            // Null when Graph returns no mailbox settings.
            return Run(Mailbox().MailboxSettings.Request().GetAsync())?.AutomaticRepliesSetting;
        }

        public void UpdateAutomaticReply(AutomaticRepliesSetting ars)
        {
            // Only the automatic-replies part of the mailbox settings is sent.
            Run(Mailbox().MailboxSettings.Request().UpdateAsync(new MailboxSettings { AutomaticRepliesSetting = ars }));
        }

        #endregion

        #region Category

        public List<CategoryItem> GetMasterCategoryList()
        {
            // A category id that is not a GUID gives Guid.Empty, and a colour missing from
            // ColorMap falls back to the first entry of CategoryColors.
            return Run(Mailbox().Outlook.MasterCategories.Request().GetAsync())
                .Select(c => new CategoryItem(Guid.TryParse(c.Id, out var id) ? id : Guid.Empty, c.DisplayName,
                    c.Color.HasValue && CategoryItem.ColorMap.TryGetValue(c.Color.Value, out var color) ? color : CategoryItem.CategoryColors[0]))
                .ToList();
        }

        #endregion
    }
}
