using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Xml;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ExchangeManagementService.Properties;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Xml;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using BodyType = SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS.BodyType;
using EmailAddress = SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS.EmailAddress;
using SuggestionQuality = SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS.SuggestionQuality;
using MeetingAttendeeType = SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS.MeetingAttendeeType;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010
{
    /// <summary>
    /// Holds one binding and its settings per instance; the binding URL can be replaced by
    /// autodiscover during a call, so instances carry state between calls and are disposable
    /// because the binding is.
    /// </summary>
    public class EWSHelper: IDisposable
    {
        /// <summary>
        /// Selects how CreateCalendarItem sends the item: Meeting sends invitations to attendees
        /// and keeps a copy, Appointment sends none and skips attendees, and CalendarItem leaves
        /// the invitation mode unspecified.
        /// </summary>
        public enum CalendarTypes
        {
            Meeting,
            Appointment,
            CalendarItem
        }

        /// <summary>
        /// SOAP proxy that carries every request; its Url, Credentials, version and impersonation
        /// header are all set on this object.
        /// </summary>
        private ExchangeServiceBinding _esb;
        /// <summary>
        /// Parsed from the "Use Auto Discovery" setting; when false, every retry path throws
        /// instead of resolving a new URL.
        /// </summary>
        private bool _autoDiscoverEnabled;
        /// <summary>
        /// Managed API service object used only for AutodiscoverUrl; its resolved Url is copied
        /// into _esb.
        /// </summary>
        private ExchangeService exchangeService;
        /// <summary>
        /// Host-provided logger, set only by the configuration constructor; the retry paths write
        /// to it.
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// Sets no fields, so _esb and _logger stay null until something else assigns them.
        /// </summary>
        internal EWSHelper() { }

        /// <summary>
        /// Chains to the configuration constructor first, because ImpersonateUser writes into the
        /// _esb object that SetExchangeServiceBinding creates.
        /// </summary>
        public EWSHelper(ServiceConfiguration serviceConfiguration, string asUser, string emailToAutodiscover)
            : this(serviceConfiguration, emailToAutodiscover)
        {
            // The impersonation header lives on _esb, so a later call to SetExchangeServiceBinding
            // replaces the binding and drops it.
            ImpersonateUser(asUser);
        }

        public EWSHelper(ServiceConfiguration serviceConfiguration, string emailToAutodiscover)
        {
            // Resolves the host's marshalling service from the current server context; outside a
            // hosted context this lookup or its casts fail before any binding exists.
            IServiceMarshalling hostApi = (IServiceMarshalling)((IServiceProvider)HostServerContext.Current).GetService(typeof(IServiceMarshalling));
            _logger = (Logger)hostApi.GetHostedService(typeof(Logger));
            SetExchangeServiceBinding(serviceConfiguration, emailToAutodiscover);            
        }

        /// <summary>
        /// Enables the impersonation for the user specified by the asUser argument
        /// </summary>
        /// <param name="asUser"></param>
        private void ImpersonateUser(string asUser)
        {
            // Builds the ExchangeImpersonation SOAP header so every later request on _esb runs as
            // the mailbox whose primary SMTP address is asUser.
            _esb.ExchangeImpersonation = new ExchangeImpersonationType();
            _esb.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
            // The address is matched as a primary SMTP address, not as a SID or user principal
            // name.
            _esb.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.PrimarySmtpAddress;
            _esb.ExchangeImpersonation.ConnectingSID.Item = asUser;
        }

        /// <summary>
        /// Setup the ews service binding using the information provided in the configuration files
        /// </summary>
        /// <param name="serviceConfiguration"></param>
        /// <param name="emailToAutodiscover">email is used when autodiscovery is enabled</param>
        public void SetExchangeServiceBinding(ServiceConfiguration serviceConfiguration, string emailToAutodiscover)
        {                        
            // Starts from a fresh binding, so any impersonation header or autodiscovered URL from
            // a previous setup is discarded.
            _esb = new ExchangeServiceBinding();

            #region Setting Request Version
            // GetExchangeVersion throws when the setting is missing or empty, so a configuration
            // without a version never reaches the credential or URL steps.
            string exchangeVersion = GetExchangeVersion(serviceConfiguration);
            if (!string.IsNullOrEmpty(exchangeVersion))
            {
                _esb.RequestServerVersionValue = new RequestServerVersion();
                // The match is case-insensitive and by substring, so values such as
                // "Exchange2013_SP1" or "exchange2016" all request the Exchange2010 schema.
                if (exchangeVersion.ToLowerInvariant().Contains("exchange2010") || exchangeVersion.ToLowerInvariant().Contains("exchange2013") || exchangeVersion.ToLowerInvariant().Contains("exchange2016"))
                {
                    _esb.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2010;
                }
                else {
                    // Any other text must equal an ExchangeVersionType member name exactly, since
                    // this Enum.Parse call is case-sensitive; otherwise it throws
                    // ArgumentException.
                    _esb.RequestServerVersionValue.Version = (ExchangeVersionType)Enum.Parse(typeof(ExchangeVersionType), exchangeVersion);
                }
            }
            #endregion

            #region Setting Credentials
            string username = string.Empty;
            string password = string.Empty;
            bool IsExchangeOnline = false;
            // The setting's ToString() runs before parsing, and text that bool.TryParse rejects
            // leaves IsExchangeOnline false, so it selects the on-premises branch below.
            bool.TryParse(serviceConfiguration["Is Exchange Online"].ToString(), out IsExchangeOnline);

            // This object is always created for Exchange2010 whatever version the binding
            // requests, and it only serves autodiscover lookups.
            exchangeService = new ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2010);

            // On-premises connections use the process's default network credentials for both the
            // binding and the autodiscover service; the configured user name and password are not
            // read here.
            if (!IsExchangeOnline)
            {
                username = emailToAutodiscover;
                exchangeService.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                _esb.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
            }
            else
            {
                // Online connections take the user name and password from the service
                // authentication settings and give the same pair to both objects: as
                // NetworkCredential to the binding and as WebCredentials to the managed service.
                username = serviceConfiguration.ServiceAuthentication.UserName;
                password = serviceConfiguration.ServiceAuthentication.Password;
                _esb.Credentials = new NetworkCredential(username, password);                
                exchangeService.Credentials = new WebCredentials(username, password); 
            }
            #endregion

            #region Setting Autodiscover
            // Parsed like the online flag: "true" in any letter case enables it, and anything
            // unparseable leaves it false.
            bool.TryParse(serviceConfiguration["Use Auto Discovery"].ToString(), out _autoDiscoverEnabled);
            #endregion

            // GetEWSURL throws when no URL is configured; autodiscover only replaces this value
            // later, during a retry.
            _esb.Url = GetEWSURL(serviceConfiguration);
        }

        private bool RedirectionUrlValidationCallback(String redirectionurl)
        {
            // This is passed to AutodiscoverUrl and decides whether a redirection is followed.
            // Only HTTPS redirects whose path ends in the standard autodiscover XML path, in any
            // letter case, are accepted; any other target stops discovery.
            Uri redirectionUri;
            return Uri.TryCreate(redirectionurl, UriKind.Absolute, out redirectionUri)
                && redirectionUri.Scheme == Uri.UriSchemeHttps
                && redirectionUri.AbsolutePath.EndsWith("/autodiscover/autodiscover.xml", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the Timezone IDent for the time zone on the client.
        /// http://msdn.microsoft.com/en-us/library/ee943815.aspx
        /// </summary>
        /// <returns></returns>
        private string GetTimezoneID()
        {
            // Picks the first system time zone whose standard name matches the local zone's
            // standard name, ignoring case; for example, a local name equal to a zone's
            // StandardName returns that zone's Id, such as a Windows id string.
            ReadOnlyCollection<TimeZoneInfo> TZ = TimeZoneInfo.GetSystemTimeZones();
            //we compare on the StandardTime name
            string serverStandardName = TimeZone.CurrentTimeZone.StandardName;

            foreach (TimeZoneInfo tzi in TZ)
            {
                //match the server time to those known by the client - could be an issue if the names don't match
                if (string.Compare(tzi.StandardName, serverStandardName, true) == 0)
                {
                    return tzi.Id;
                }
            }

            // An empty result means no system zone shares the local standard name, and the caller
            // then sends a time zone definition with an empty Id.
            return string.Empty;
        }

        #region Calendar Item

        /// <summary>
        /// Create a calendar item - meeting or appointment
        /// </summary>
        /// <param name="calendar"></param>
        public void CreateCalendarItem(CalendarTypes calendarType, ICalendar calendar)
        {
            // One CreateItem request carries exactly one calendar item; the response handling
            // below reads only the first response message.
            CreateItemType createItemCalendar = new CreateItemType();            

            // set the send invitations type (used for meeting requests) before assigning any attendees.
            switch (calendarType)
            {
                //Create a meeting then send the meeting request to attendees
                case CalendarTypes.Meeting:
                    // Invitations go out to every attendee and a copy stays in the organizer's
                    // calendar.
                    createItemCalendar.SendMeetingInvitations = CalendarItemCreateOrDeleteOperationType.SendToAllAndSaveCopy;
                    createItemCalendar.SendMeetingInvitationsSpecified = true;
                    break;
                //The item will be saved to the Calendar folder
                case CalendarTypes.Appointment:
                    // No invitations are sent, which matches the attendee block below being
                    // skipped for appointments.
                    createItemCalendar.SendMeetingInvitations = CalendarItemCreateOrDeleteOperationType.SendToNone;
                    createItemCalendar.SendMeetingInvitationsSpecified = true;
                    break;
            }

            //set the OnBehalfOf principal
            if (string.IsNullOrEmpty(calendar.OnBehalfOf))
            {
                // Without a delegate address, the item is saved to the calendar folder of the
                // connecting (or impersonated) mailbox.
                createItemCalendar.SavedItemFolderId = new TargetFolderIdType();
                createItemCalendar.SavedItemFolderId.Item = new DistinguishedFolderIdType() as BaseFolderIdType;
                (createItemCalendar.SavedItemFolderId.Item as DistinguishedFolderIdType).Id = DistinguishedFolderIdNameType.calendar;
            }
            else
            {
                // For a delegate, the target calendar is the OnBehalfOf mailbox, and the message
                // disposition is set so the request is sent and a copy saved.
                createItemCalendar.MessageDisposition = MessageDispositionType.SendAndSaveCopy;
                createItemCalendar.MessageDispositionSpecified = true;

                DistinguishedFolderIdType folder = new DistinguishedFolderIdType();
                folder.Id = DistinguishedFolderIdNameType.calendar;
                folder.Mailbox = new EmailAddressType();
                // The calendar folder is addressed by mailbox, so the connecting account needs
                // access to that mailbox's calendar or the server returns an error message.
                folder.Mailbox.EmailAddress = calendar.OnBehalfOf;

                TargetFolderIdType targetFolderId = new TargetFolderIdType();
                targetFolderId.Item = folder;

                createItemCalendar.SavedItemFolderId = targetFolderId;
            }

            CalendarItemType calenderItem = new CalendarItemType();

            //Set Subject
            if (!string.IsNullOrEmpty(calendar.Subject))
            {
                calenderItem.Subject = calendar.Subject;
            }

            //Set Body
            if (!string.IsNullOrEmpty(calendar.Body) || calendar.BodyAsHtml != null)
            {
                // A body object is created when either text or a format flag is given; with only
                // BodyAsHtml set, the body carries a type but no value.
                calenderItem.Body = new BodyType();
                if (!string.IsNullOrEmpty(calendar.Body))
                {
                    calenderItem.Body.Value = calendar.Body;
                }

                if (calendar.BodyAsHtml != null)
                {
                    // true gives HTML and false gives Text; a null flag leaves the body type unset
                    // for the server to decide.
                    calenderItem.Body.BodyType1 = calendar.BodyAsHtml == true ? BodyTypeType.HTML : BodyTypeType.Text;
                }
            }

            //Timezone handling
            TimeZoneDefinitionType timezone = new TimeZoneDefinitionType();
            // The time zone is attached only to all-day events below; timed meetings are sent with
            // Start and End and no zone definition.
            timezone.Id = GetTimezoneID();

            if (calendar.StartDateTime != null)
            {
                // Each date is marked Specified only when provided, so an unset date is left out
                // of the request rather than sent as DateTime.MinValue.
                calenderItem.Start = (DateTime)calendar.StartDateTime;
                calenderItem.StartSpecified = true;
            }

            if (calendar.EndDateTime != null)
            {
                calenderItem.End = (DateTime)calendar.EndDateTime;
                calenderItem.EndSpecified = true;
            }
            if (!string.IsNullOrEmpty(calendar.Location)) { calenderItem.Location = calendar.Location; }

            //is all day event
            if(calendar.AllDayEvent!=null)
            {
                // An explicit false is sent to the server; only a null flag leaves IsAllDayEvent
                // out.
                calenderItem.IsAllDayEvent = calendar.AllDayEvent.Value;
                calenderItem.IsAllDayEventSpecified = true;
                #region All Day event ticks time to 12.00
                if (calendar.AllDayEvent == true)
                {
                    calenderItem.StartTimeZone = timezone;
                    // Both ends are cut to midnight and the end moves to the following midnight.
                    // For example, 5 March 14:00 to 5 March 16:00 becomes 5 March 00:00 to 6 March
                    // 00:00.
                    calenderItem.Start = new DateTime(calenderItem.Start.Year, calenderItem.Start.Month, calenderItem.Start.Day);

                    calenderItem.End = new DateTime(calenderItem.End.Year, calenderItem.End.Month, calenderItem.End.Day);
                    calenderItem.End = calenderItem.End.AddDays(1);
                    calenderItem.EndTimeZone = timezone;

                    //Hack to get rid of Forbidden because start Date cannnot equal end date
                    if (calenderItem.End.Equals(calenderItem.Start))
                    {
                        calenderItem.End = calenderItem.End.AddDays(1);
                    }
                }
                #endregion
            }

            //reminder
            if (calendar.ShowReminder != null)
            {
                // The reminder flag and minutes are independent here: minutes can be sent with the
                // flag unset, and a flag can be sent with no minutes.
                calenderItem.ReminderIsSet = (bool)calendar.ShowReminder;
                calenderItem.ReminderIsSetSpecified = true;
            }
            if (calendar.ReminderMinBeforeStart != null)
            {
                // The schema field is a string, so the nullable value is converted with
                // ToString(), for example 15 becomes "15".
                calenderItem.ReminderMinutesBeforeStart = calendar.ReminderMinBeforeStart.ToString();
            }

            //employee can configure this
            if (!string.IsNullOrEmpty(calendar.ShowTimeAs))
            {
                try
                {                    
                    // Spaces are removed and case is ignored, so "busy" or "Tentative" parse;
                    // Enum.Parse also accepts numeric text, so a number string maps to the
                    // matching enum value.
                    calenderItem.LegacyFreeBusyStatus = (LegacyFreeBusyType)Enum.Parse(typeof(LegacyFreeBusyType), calendar.ShowTimeAs.Replace(" ", string.Empty), true);
                }
                catch (Exception ex)
                {
                    // Any parse failure is reported as KeyNotFoundException with the setting name
                    // and the rejected value, and the original exception is kept as the inner
                    // exception.
                    throw new KeyNotFoundException(string.Format(Resources.errorInvalidEnum, "Meeting Request Free Busy Indicator", calendar.ShowTimeAs), ex);
                }
                calenderItem.LegacyFreeBusyStatusSpecified = true;
            }

            if (!string.IsNullOrEmpty(calendar.Importance))
            {
                try
                {
                    // Parsed the same way as ShowTimeAs: "high" or "Low" match the importance
                    // names regardless of case.
                    calenderItem.Importance = (ImportanceChoicesType)Enum.Parse(typeof(ImportanceChoicesType), calendar.Importance.Replace(" ", string.Empty), true);
                }
                catch (Exception ex)
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorInvalidEnum, "Meeting Request Importance Indicator", calendar.Importance), ex);
                }
                calenderItem.ImportanceSpecified = true;
            }

            #region Attendees
            // Attendee and resource lists are attached only for meetings; for appointments and
            // plain calendar items they are ignored even when filled in.
            if (calendarType == CalendarTypes.Meeting)
            {
                if (!string.IsNullOrEmpty(calendar.RequiredAttendees))
                {
                    // Accepts either a ";" or "," separated string or an XML list, so one attendee
                    // per returned entry; an XML list with no child text yields an empty attendee
                    // array.
                    string[] requiredAttendees = ConvertMultiValueAttendeesRecipientsToArray(calendar.RequiredAttendees);
                    calenderItem.RequiredAttendees = new AttendeeType[requiredAttendees.Length];
                    for (int i = 0; i < requiredAttendees.Length; i++)
                    {
                        calenderItem.RequiredAttendees[i] = new AttendeeType();
                        calenderItem.RequiredAttendees[i].Mailbox = new EmailAddressType();
                        calenderItem.RequiredAttendees[i].Mailbox.EmailAddress = requiredAttendees[i];
                    }
                }

                if (!string.IsNullOrEmpty(calendar.OptionalAttendees))
                {
                    string[] optionalAttendees = ConvertMultiValueAttendeesRecipientsToArray(calendar.OptionalAttendees);
                    calenderItem.OptionalAttendees = new AttendeeType[optionalAttendees.Length];
                    for (int i = 0; i < optionalAttendees.Length; i++)
                    {
                        calenderItem.OptionalAttendees[i] = new AttendeeType();
                        calenderItem.OptionalAttendees[i].Mailbox = new EmailAddressType();
                        calenderItem.OptionalAttendees[i].Mailbox.EmailAddress = optionalAttendees[i];
                    }
                }

                if (!string.IsNullOrEmpty(calendar.Resources))
                {
                    string[] resources = ConvertMultiValueAttendeesRecipientsToArray(calendar.Resources);
                    calenderItem.Resources = new AttendeeType[resources.Length];
                    for (int i = 0; i < resources.Length; i++)
                    {
                        calenderItem.Resources[i] = new AttendeeType();
                        calenderItem.Resources[i].Mailbox = new EmailAddressType();
                        calenderItem.Resources[i].Mailbox.EmailAddress = resources[i];
                    }
                }                
            }
            #endregion

            #region Sensitivity and Privacy
            if (calendar.IsPrivate != null)
            {
                // Only true marks the item private; false leaves Sensitivity unspecified, so the
                // server applies its default.
                if ((bool)calendar.IsPrivate)
                {
                    calenderItem.Sensitivity = SensitivityChoicesType.Private;
                    calenderItem.SensitivitySpecified = true;
                }
            }

            #endregion

            createItemCalendar.Items = new NonEmptyArrayOfAllItemsType();
            createItemCalendar.Items.Items = new ItemType[] { calenderItem };


            CreateItemResponseType createItemResponse = null;
            try
            {
                // A WebException, meaning the endpoint could not be reached, skips the response
                // checks and goes straight to the autodiscover retry; SOAP faults are rethrown by
                // CreateItem instead.
                createItemResponse = CreateItem(createItemCalendar);
            }
            catch (WebException)
            {
                _logger.LogErrorMessage("SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWSHelper", Resources.errorExchangeServiceFailure);
                // The retry either completes and fills the id and change key or throws, so this
                // method returns immediately afterwards.
                RetryCreateCalenderItem(createItemCalendar, calendar);
                return;
            }

            // Only the first response message is checked because the request holds one item.
            if (createItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Error)
            {
                SetCalenderIDAndChangeKey(calendar, createItemResponse.ResponseMessages.Items[0] as ItemInfoResponseMessageType);
            }
            else
            {
                // A store-unavailable reply is treated like an unreachable endpoint and retried
                // through autodiscover; any other error code throws with the server's message
                // text.
                if (createItemResponse.ResponseMessages.Items[0].ResponseCode == ResponseCodeType.ErrorMailboxStoreUnavailable)
                {
                    RetryCreateCalenderItem(createItemCalendar, calendar);
                }
                else
                {
                    throw new Exception(createItemResponse.ResponseMessages.Items[0].MessageText);
                }
            }

            return;
        }

        /// <summary>
        /// Resolves the EWS URL through autodiscover and sends the create request again
        /// </summary>
        /// <param name="createItemCalendar"></param>
        /// <param name="calendar"></param>
        private void RetryCreateCalenderItem(CreateItemType createItemCalendar, ICalendar calendar)
        {
            // Autodiscover here resolves the calendar's OnBehalfOf address, so the URL found is
            // the one serving that mailbox.
            CreateItemResponseType createItemResponse = null;

            //Resolve the URL if using Autodiscovery
            if (_autoDiscoverEnabled)
            {
                _logger.LogWarningMessage("SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWSHelper", Resources.warningAutodiscoverUsed);
                try
                {
                    // Redirects are accepted only if RedirectionUrlValidationCallback approves
                    // them; the resulting URL replaces _esb.Url for this and every later call on
                    // this instance.
                    exchangeService.AutodiscoverUrl(calendar.OnBehalfOf, RedirectionUrlValidationCallback);

                    _esb.Url = exchangeService.Url.ToString();                   
                }
                catch (AutodiscoverLocalException )
                {
                    // Only AutodiscoverLocalException is translated into the configured failure
                    // message; other exceptions from AutodiscoverUrl propagate unchanged.
                    throw new Exception(Resources.errorAutodiscoverFailure);
                }

                // The same request object is sent again unchanged, so folder, disposition and
                // invitation settings are kept; a second error of any kind now throws rather than
                // retrying.
                createItemResponse = CreateItem(createItemCalendar);
                if (createItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Error)
                {
                    SetCalenderIDAndChangeKey(calendar, createItemResponse.ResponseMessages.Items[0] as ItemInfoResponseMessageType);
                }
                else
                {
                    throw new Exception(createItemResponse.ResponseMessages.Items[0].MessageText);
                }
            }
            else
            {
                // Without autodiscover, a failed create has no fallback and reports the service as
                // unavailable.
                throw new Exception(Resources.errorAutodiscoverServiceUnavailable); 
            }
            
        }

        private void SetCalenderIDAndChangeKey(ICalendar calendar, ItemInfoResponseMessageType i)
        {
            // The response is cast with "as", so a message of another type arrives as null and
            // nothing is written back.
            if (i != null)
            {
                CalendarItemType createItem = i.Items.Items[0] as CalendarItemType;

                if (createItem != null)
                {
                    // The id and change key are written onto the caller's ICalendar, which is how
                    // the new item's identity reaches the caller.
                    calendar.Id = createItem.ItemId.Id;
                    calendar.ChangeKey = createItem.ItemId.ChangeKey;
                }
            }
        }
        #endregion

        #region Task Item
        public void CreateTask(ITask task)
        {
            // Mirrors CreateCalendarItem's field mapping, but the request sets no target folder,
            // disposition or invitation mode.
            TaskType taskItem = new TaskType();

            //Set Subject
            if (!string.IsNullOrEmpty(task.Subject))
            {
                taskItem.Subject = task.Subject;
            }

            //Set Body
            if (!string.IsNullOrEmpty(task.Body) || task.BodyAsHtml != null)
            {
                taskItem.Body = new BodyType();

                if (!string.IsNullOrEmpty(task.Body))
                {
                    taskItem.Body.Value = task.Body;
                }

                if (task.BodyAsHtml != null)
                {
                    taskItem.Body.BodyType1 = task.BodyAsHtml == true ? BodyTypeType.HTML : BodyTypeType.Text;
                }
            }

            //Start
            if (task.StartDateTime != null)
            {
                // Start and due dates are sent only when provided and are not adjusted to day
                // boundaries.
                taskItem.StartDate = (DateTime)task.StartDateTime;
                taskItem.StartDateSpecified = true;
            }

            //Due
            if (task.DueDateTime != null)
            {
                taskItem.DueDate = (DateTime)task.DueDateTime;
                taskItem.DueDateSpecified = true;
            }

            // Status
            if (!string.IsNullOrEmpty(task.Status))
            {
                try
                {
                    // Spaces are stripped before a case-insensitive parse, so "In Progress"
                    // becomes "InProgress" and "not started" becomes "notstarted", matching
                    // TaskStatusType names.
                    taskItem.Status = (TaskStatusType)Enum.Parse(typeof(TaskStatusType), task.Status.Replace(" ", string.Empty), true);
                }
                catch (Exception ex)
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorInvalidEnum, "Task Status", task.Status), ex);
                }

                taskItem.StatusSpecified = true;
            }

            // Importance
            if (!string.IsNullOrEmpty(task.Importance))
            {
                try
                {
                    taskItem.Importance = (ImportanceChoicesType)Enum.Parse(typeof(ImportanceChoicesType), task.Importance.Replace(" ", string.Empty), true);
                }
                catch (Exception ex)
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorInvalidEnum, "Task Importance", task.Importance), ex);
                }

                taskItem.ImportanceSpecified = true;
            }

            // % Complete
            if (task.PercentComplete != null)
            {
                // The nullable percentage is passed through as a double without range checks; the
                // server decides whether values outside its range are accepted.
                taskItem.PercentComplete = (double)task.PercentComplete;
                taskItem.PercentCompleteSpecified = true;
            }

            //Sensitivity / Private
            if (task.IsPrivate != null)
            {
                if ((bool)task.IsPrivate)
                {
                    taskItem.Sensitivity = SensitivityChoicesType.Private;
                    taskItem.SensitivitySpecified = true;
                }
            }

            //Reminders
            if (task.ShowReminder != null)
            {
                // The reminder is on only when ShowReminder is true and minutes are given; for
                // example, ShowReminder true with no minutes sends ReminderIsSet false.
                taskItem.ReminderIsSet = (bool)task.ShowReminder && task.ReminderMinBeforeStart != null;
                taskItem.ReminderIsSetSpecified = true;
            }

            if (task.ReminderMinBeforeStart != null)
            {
                taskItem.ReminderMinutesBeforeStart = task.ReminderMinBeforeStart.ToString();
            }

            // One task per request, so only the first response message is inspected below.
            CreateItemType createItemTask = new CreateItemType();
            createItemTask.Items = new NonEmptyArrayOfAllItemsType();
            createItemTask.Items.Items = new ItemType[] { taskItem };

            CreateItemResponseType createItemResponse = null;
            try
            {
                // Failure handling matches CreateCalendarItem: an unreachable endpoint or a
                // store-unavailable reply goes to the autodiscover retry, and other errors throw
                // with the server text.
                createItemResponse = CreateItem(createItemTask);
            }
            catch (WebException)
            {
                _logger.LogErrorMessage("SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWSHelper", Resources.errorExchangeServiceFailure);
                RetryCreateTaskItem(createItemTask, task);
                return;
            }
            if (createItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Error)
            {
                SetTaskIDAndChangeKey(task, createItemResponse.ResponseMessages.Items[0] as ItemInfoResponseMessageType);
            }
            else
            {
                if (createItemResponse.ResponseMessages.Items[0].ResponseCode == ResponseCodeType.ErrorMailboxStoreUnavailable)
                {
                    RetryCreateTaskItem(createItemTask, task);
                }
                else
                {
                    throw new Exception(createItemResponse.ResponseMessages.Items[0].MessageText);
                }
            }
        }

        /// <summary>
        /// Resolves the EWS URL through autodiscover and sends the create request again
        /// </summary>
        /// <param name="createItemCalendar"></param>
        /// <param name="task"></param>
        private void RetryCreateTaskItem(CreateItemType createItemCalendar, ITask task)
        {
            CreateItemResponseType createItemResponse = null;
            if (_autoDiscoverEnabled)
            {
                _logger.LogWarningMessage("SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWSHelper", Resources.warningAutodiscoverUsed);

                //resolve the URL
                try
                {
                    // Autodiscover resolves the task's To address; the found URL is written into
                    // _esb.Url and kept for later calls on this instance.
                    exchangeService.AutodiscoverUrl(task.To, RedirectionUrlValidationCallback);

                    _esb.Url = exchangeService.Url.ToString();                   
                }
                catch (AutodiscoverLocalException)
                {
                    throw new Exception(Resources.errorAutodiscoverFailure);
                }

                // The original request is resent once; an error reply now throws instead of
                // retrying again.
                createItemResponse = CreateItem(createItemCalendar);
                if (createItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Error)
                {
                    SetTaskIDAndChangeKey(task, createItemResponse.ResponseMessages.Items[0] as ItemInfoResponseMessageType);
                }
                else
                {
                    throw new Exception(createItemResponse.ResponseMessages.Items[0].MessageText);
                }
            }
            else
            {
                // With autodiscover disabled, the failed create ends here with the
                // service-unavailable message.
                throw new Exception(Resources.errorAutodiscoverServiceUnavailable); 
            }
        }

        private void SetTaskIDAndChangeKey(ITask task, ItemInfoResponseMessageType i)
        {
            if (i != null)
            {
                // The first returned item must be a TaskType; any other type leaves the task's id
                // and change key untouched.
                TaskType createItem = i.Items.Items[0] as TaskType;

                if (createItem != null)
                {
                    task.Id = createItem.ItemId.Id;
                    task.ChangeKey = createItem.ItemId.ChangeKey;
                }
            }
        }
        #endregion

        /// <summary>
        /// The single place where create requests reach the binding, so both create paths share its
        /// fault translation.
        /// </summary>
        internal CreateItemResponseType CreateItem(CreateItemType createItemType)
        {
            CreateItemResponseType createItemResponse = null;
            try
            {
                // Transport failures such as WebException are not caught here and reach the
                // callers, which use them to trigger the autodiscover retry.
                createItemResponse = _esb.CreateItem(createItemType);
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // Every SOAP fault is rethrown with the impersonation-rights message, keeping the
                // fault code as the qualified name and the original fault as the inner exception.
                throw new System.Web.Services.Protocols.SoapException(Resources.errorNoExchangeImpersonationRights, new XmlQualifiedName(Convert.ToString(ex.Code)), ex);
            }
            
            return createItemResponse;
        }

        #region GetUserAvailability
        /// <summary>
        /// Get the availability for a specific time
        /// </summary>
        /// <param name="userAvailability"></param>
        /// <returns>A collection of users that are busy or out of office during this time</returns>
        public List<IUserAvailability> GetSpecificTime(IUserAvailability userAvailability)
        {
            //Prepare Results
            List<IUserAvailability> results = new List<IUserAvailability>();

            #region Prepare Request

            //Getting the freebusy for given interval - parse the result for busy and out of office
            Duration window = new Duration();
            // Holds the window length first and is then reused as the merged free/busy interval,
            // so one interval normally covers the whole requested window.
            TimeSpan format = new TimeSpan();
            // Both nullable values are cast directly, so a missing start or end throws
            // InvalidOperationException before any request is built.
            window.StartTime = (DateTime)userAvailability.StartDateTimeFreeBusy;
            window.EndTime = (DateTime)userAvailability.EndDateTimeFreeBusy;

            //EWS allows no more than 42 days per request
            format = window.EndTime.Subtract(window.StartTime);
            // For example, a 50-day window is cut to start plus 41 days; the interval below is
            // still computed from the original 50-day span.
            if (format.TotalDays > 42)
            {
                window.EndTime = window.StartTime.AddDays(41);
            }

            //EWS allows no more than 1440 intervals (=1 day) per request and no less than 6 (=0.1 day)
            //if this is set too big then the GetSpecificTime function becomes too granular and only shows desired slot is busy. It doesn't show anything about the rest of the day.
            if (format.TotalMinutes < 6)
            {
                // The interval is clamped to between 6 and 1440 minutes; for example, 9:00 to 9:45
                // gives 45, a 3-minute window gives 6 and a 5-day window (7200 minutes) gives
                // 1440.
                format = new TimeSpan(0, 0, 6, 0, 0);
            }
            else if (format.TotalMinutes > 1440)
            {
                format = new TimeSpan(0, 0, 1440, 0, 0);
            }

            FreeBusyViewOptionsType freeBusyViewOptions = new FreeBusyViewOptionsType();
            // Fractional minutes are rounded, so a 90.5-minute window becomes a 90-minute interval
            // (banker's rounding sends exact halves to the even value).
            freeBusyViewOptions.MergedFreeBusyIntervalInMinutes = (int)Math.Round(format.TotalMinutes);
            freeBusyViewOptions.MergedFreeBusyIntervalInMinutesSpecified = true;
            freeBusyViewOptions.RequestedView = FreeBusyViewType.FreeBusyMerged;
            freeBusyViewOptions.RequestedViewSpecified = true;
            freeBusyViewOptions.TimeWindow = window;

            GetUserAvailabilityRequestType request = new GetUserAvailabilityRequestType();
            request.FreeBusyViewOptions = freeBusyViewOptions;
            // An empty id makes GetTimeZone return the server's local zone, so free/busy strings
            // are expressed in server time.
            SetTimeZone(GetTimeZone(string.Empty), request);
            // Mailboxes are added in a fixed order: organizers, then required attendees, then
            // resources; optional attendees are not queried. The conflict loop below depends on
            // this order.
            SetMailboxes(userAvailability, request);

            // Transport errors from this call are not caught, so only error codes inside the
            // response trigger the autodiscover retry.
            GetUserAvailabilityResponseType response = _esb.GetUserAvailability(request);
            #endregion

            bool errorsInResponse = false;
            // An empty response array skips all processing and returns an empty list.
            if (response.FreeBusyResponseArray.Length > 0)
            {
                // Non-retryable error replies throw from inside this call; only logon or
                // store-unavailable failures come back as errorsInResponse = true.
                CheckForErrorsInUserAvailabilityResponse(response.FreeBusyResponseArray, out errorsInResponse);
                #region Retry using Autodiscover
                if (errorsInResponse)
                {
                    //Use Autodiscover and try again
                    if (_autoDiscoverEnabled)
                    {
                        _logger.LogWarningMessage("SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWSHelper", Resources.warningAutodiscoverUsed);
                        try
                        {
                            // Autodiscover uses OnBehalfOf, so this retry needs an organizer
                            // address to resolve against.
                            exchangeService.AutodiscoverUrl(userAvailability.OnBehalfOf, RedirectionUrlValidationCallback);

                            _esb.Url = exchangeService.Url.ToString();                           
                        }
                        catch (AutodiscoverLocalException)
                        {
                            throw new Exception(string.Format(Resources.errorAutodiscoverFailure,userAvailability.OnBehalfOf));
                        }
                        // The same request, including time zone and mailboxes, is sent once more
                        // to the newly discovered URL.
                        response = _esb.GetUserAvailability(request);

                        //throw error if failed again
                        errorsInResponse = false;       
                        // Retryable errors on the second attempt are reported with the first
                        // response entry's message text.
                        CheckForErrorsInUserAvailabilityResponse(response.FreeBusyResponseArray, out errorsInResponse);
                        
                        if (errorsInResponse)
                            throw new Exception(response.FreeBusyResponseArray[0].ResponseMessage.MessageText);

                    }
                    else
                    {
                        throw new Exception(Resources.errorAutodiscoverServiceUnavailable);
                    }
                }
                #endregion

                #region Check if there are conflicts and return them
                // Response entries are matched to request mailboxes by position, so index n of
                // FreeBusyResponseArray is treated as MailboxDataArray[n].
                int attendeeIndex = 0;
                // A copy of the input carries the results, so one entry is returned for the whole
                // window rather than one per slot.
                IUserAvailability newUserAvailability = new SourceCode.SmartObjects.Services.ExchangeManagementService.ServiceObjects.UserAvailability(userAvailability);
                newUserAvailability.ConflictedAttendees = "";

                foreach (FreeBusyResponseType fbr in response.FreeBusyResponseArray)
                {
                    // Any digit 1 to 4 anywhere in the merged string marks the attendee as
                    // conflicted; a string made only of other characters, such as all 0s, leaves
                    // them out.
                    if (fbr.FreeBusyView.MergedFreeBusy.Contains('1') || //20min
                        fbr.FreeBusyView.MergedFreeBusy.Contains('2') || //Tentative
                        fbr.FreeBusyView.MergedFreeBusy.Contains('3') || //OOF
                        fbr.FreeBusyView.MergedFreeBusy.Contains('4'))   //Away from desk
                    {
                        if (string.IsNullOrEmpty(newUserAvailability.ConflictedAttendees))
                        {
                            newUserAvailability.ConflictedAttendees = request.MailboxDataArray[attendeeIndex].Email.Address;
                        }
                        else
                        {
                            newUserAvailability.ConflictedAttendees = (newUserAvailability.ConflictedAttendees + "," + request.MailboxDataArray[attendeeIndex].Email.Address);
                        }
                    }
                    attendeeIndex++;
                }

                //any errors should throu exceptions        
                newUserAvailability.SuggestedTime = window.StartTime;
                // The returned list therefore holds at most one item, whose suggested time is the
                // start of the (possibly shortened) window.
                results.Add(newUserAvailability);
                #endregion
            }

            return results;
        }
        #endregion

        #region GetMeetingSuggestions

        /// <summary>
        /// Asks EWS for meeting suggestions over whole days and returns one UserAvailability per
        /// suggested time, each listing attendees who are not free then.
        /// </summary>
        public List<IUserAvailability> GetMeetingSuggestions(IUserAvailability userAvailability)
        {
            //Prepare Results
            List<IUserAvailability> results = new List<IUserAvailability>();


            #region Prepare Request
            Duration window = new Duration();
            TimeSpan interval = new TimeSpan();
            window.StartTime = (DateTime)userAvailability.StartDateTimeFreeBusy;
            window.EndTime = (DateTime)userAvailability.EndDateTimeFreeBusy;

            // Both ends are cut to midnight before the length is measured, so times of day in the
            // input are ignored.
            window.StartTime = window.StartTime.Date;
            window.EndTime = window.EndTime.Date;

            // Computed after truncation, so 1 March 23:00 to 2 March 01:00 measures as exactly one
            // day.
            interval = window.EndTime.Subtract(window.StartTime);

            // A same-day request becomes a one-day window; for example, 5 March 10:00 to 15:00
            // turns into 5 March to 6 March.
            if (window.StartTime.Date == window.EndTime.Date)
            {
                //EWS has bug and cannot give one day results excluding all other days - needs to be one day at least
                window.EndTime = window.EndTime.AddDays(1);
            }
            else if (interval.TotalDays > 42)
            {
                // Longer spans are cut to 41 days; for example, 1 January to 1 March (59 days)
                // ends on 11 February.
                window.EndTime = window.StartTime.AddDays(41);
            }

            FreeBusyViewOptionsType freeBusyViewOptions = new FreeBusyViewOptionsType();
            // Configuration values are converted with Convert.ToInt32, so a null setting becomes 0
            // and non-numeric text throws FormatException.
            freeBusyViewOptions.MergedFreeBusyIntervalInMinutes = Convert.ToInt32(userAvailability.ServiceConfiguration["Default difference between two successive slots in the free/busy information"]);
            freeBusyViewOptions.MergedFreeBusyIntervalInMinutesSpecified = true;
            freeBusyViewOptions.RequestedView = FreeBusyViewType.FreeBusyMerged;
            freeBusyViewOptions.RequestedViewSpecified = true;
            freeBusyViewOptions.TimeWindow = window;

            SuggestionsViewOptionsType suggestionsViewOptions = new SuggestionsViewOptionsType();
            suggestionsViewOptions.DetailedSuggestionsWindow = new Duration();
            // The detailed suggestion window is the same whole-day range as the free/busy window.
            suggestionsViewOptions.DetailedSuggestionsWindow.StartTime = window.StartTime.Date;
            suggestionsViewOptions.DetailedSuggestionsWindow.EndTime = window.EndTime.Date;
            suggestionsViewOptions.GoodThreshold = 25;
            suggestionsViewOptions.GoodThresholdSpecified = true;
            suggestionsViewOptions.MaximumNonWorkHourResultsByDay = Convert.ToInt32(userAvailability.ServiceConfiguration["Maximum amount of hours after work to Consider"]);
            suggestionsViewOptions.MaximumNonWorkHourResultsByDaySpecified = true;
            suggestionsViewOptions.MaximumResultsByDay = Convert.ToInt32(userAvailability.ServiceConfiguration["Maximum amount of meetings per day"]);
            suggestionsViewOptions.MaximumResultsByDaySpecified = true;
            suggestionsViewOptions.MeetingDurationInMinutes = userAvailability.MeetingDurationMinutes;
            suggestionsViewOptions.MeetingDurationInMinutesSpecified = true;
            // Poor is the lowest quality level, so suggestions of every quality from Poor upward
            // are returned.
            suggestionsViewOptions.MinimumSuggestionQuality = SuggestionQuality.Poor;
            suggestionsViewOptions.MinimumSuggestionQualitySpecified = true;

            GetUserAvailabilityRequestType request = new GetUserAvailabilityRequestType();
            request.FreeBusyViewOptions = freeBusyViewOptions;
            request.SuggestionsViewOptions = suggestionsViewOptions;
            // A client time zone id is looked up among system zones and throws
            // TimeZoneNotFoundException when unknown; an empty id falls back to the server's local
            // zone.
            SetTimeZone(GetTimeZone(userAvailability.ClientTimeZone), request);
            SetMailboxes(userAvailability, request);

            GetUserAvailabilityResponseType response = _esb.GetUserAvailability(request);

            #endregion

            bool errorsInResponse = false;
            if (response.FreeBusyResponseArray.Length > 0)
            {
                // Error handling and the single autodiscover retry follow the same path as
                // GetSpecificTime.
                CheckForErrorsInUserAvailabilityResponse(response.FreeBusyResponseArray, out errorsInResponse);
                #region Retry using Autodiscover
                if (errorsInResponse)
                {
                    //Use Autodiscover and try again
                    if (_autoDiscoverEnabled)
                    {
                        _logger.LogWarningMessage("SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWSHelper", Resources.warningAutodiscoverUsed);
                        try
                        {
                            exchangeService.AutodiscoverUrl(userAvailability.OnBehalfOf, RedirectionUrlValidationCallback);
                            _esb.Url = exchangeService.Url.ToString();
                           
                        }
                        catch (AutodiscoverLocalException)
                        {
                            throw new Exception(string.Format(Resources.errorAutodiscoverFailure, userAvailability.OnBehalfOf));
                        }
                        response = _esb.GetUserAvailability(request);

                        //throw error if failed again
                        errorsInResponse = false;
                        CheckForErrorsInUserAvailabilityResponse(response.FreeBusyResponseArray, out errorsInResponse);

                        if (errorsInResponse)
                            throw new Exception(response.FreeBusyResponseArray[0].ResponseMessage.MessageText);

                    }
                    else
                    {
                        throw new Exception(Resources.errorAutodiscoverServiceUnavailable);
                    }
                }
                #endregion

                #region Check if there are conflicts and return them
                // Results cover every suggestion of every day in order; each gets its own copy of
                // the input with its MeetingTime as the suggested time.
                for (int i = 0; i < response.SuggestionsResponse.SuggestionDayResultArray.Length; i++)
                {
                    for (int j = 0; j < response.SuggestionsResponse.SuggestionDayResultArray[i].SuggestionArray.Length; j++)
                    {
                        IUserAvailability newUserAvailability = new SourceCode.SmartObjects.Services.ExchangeManagementService.ServiceObjects.UserAvailability(userAvailability);
                        newUserAvailability.SuggestedTime = response.SuggestionsResponse.SuggestionDayResultArray[i].SuggestionArray[j].MeetingTime;
                        newUserAvailability.ConflictedAttendees = "";

                        for (int k = 0; k < response.SuggestionsResponse.SuggestionDayResultArray[i].SuggestionArray[j].AttendeeConflictDataArray.Length; k++)
                        {
                            // Only entries whose runtime type name contains
                            // IndividualAttendeeConflictData are examined; other conflict data
                            // types never add attendees.
                            if (response.SuggestionsResponse.SuggestionDayResultArray[i].SuggestionArray[j].AttendeeConflictDataArray[k].GetType().FullName.Contains("IndividualAttendeeConflictData"))
                            {
                                // Every busy type other than Free counts as a conflict, including
                                // tentative and out-of-office.
                                if (!((IndividualAttendeeConflictData)response.SuggestionsResponse.SuggestionDayResultArray[i].SuggestionArray[j].AttendeeConflictDataArray[k]).BusyType.Equals(LegacyFreeBusyType.Free))
                                {
                                    if (string.IsNullOrEmpty(newUserAvailability.ConflictedAttendees))
                                    {
                                        // Conflict entry k is matched to request mailbox k,
                                        // relying on the server returning conflict data in request
                                        // order.
                                        newUserAvailability.ConflictedAttendees = request.MailboxDataArray[k].Email.Address;
                                    }
                                    else if (!newUserAvailability.ConflictedAttendees.Contains(request.MailboxDataArray[k].Email.Address))
                                    {
                                        newUserAvailability.ConflictedAttendees = (newUserAvailability.ConflictedAttendees + "," + request.MailboxDataArray[k].Email.Address);
                                    }
                                }
                            }
                        }
                        results.Add(newUserAvailability);
                    }
                }
                #endregion
            }
            //any errors should throu exceptions  
            return results;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Check for errors in GetUserAvailabilityResponse
        /// Throw exception
        /// </summary>
        /// <param name="freeBusyResponseTypes"></param>
        private void CheckForErrorsInUserAvailabilityResponse(FreeBusyResponseType[] freeBusyResponseTypes, out bool errorsInResponse)
        {
            // Checks entries in order and stops at the first failing one: logon or store failure
            // returns the retry flag, and any other Error class throws its message text.
            foreach (FreeBusyResponseType fbr in freeBusyResponseTypes)
            {
                if (fbr.ResponseMessage.ResponseCode == ResponseCodeType.ErrorMailboxLogonFailed ||
                    fbr.ResponseMessage.ResponseCode == ResponseCodeType.ErrorMailboxStoreUnavailable)
                {
                    errorsInResponse = true;
                    return;
                }
                else if (fbr.ResponseMessage.ResponseClass == ResponseClassType.Error)
                {
                    errorsInResponse = true;
                    throw new Exception(fbr.ResponseMessage.MessageText);
                }

            }
            // Reached only when no entry failed; warning-class entries do not count as errors.
            errorsInResponse = false;
            return;
        }

        /// <summary>
        /// Concatenate the two arrays into a bigger one - not as easy as one would expect since neither MailboxData[] nor MailboxData are flaggable
        /// </summary>
        /// <param name="firstArray"></param>
        /// <param name="secondArray"></param>
        /// <returns></returns>
        private static MailboxData[] ExtendMailboxArray(MailboxData[] firstArray, MailboxData[] secondArray)
        {
            // Returns a new array with the first array's entries followed by the second's; a null
            // first array is treated as empty, so a fresh request with 2 organizers and then 3
            // attendees ends with 5 entries in that order.
            MailboxData[] newArray;
            if (firstArray != null)
            {
                newArray = new MailboxData[firstArray.Length + secondArray.Length];
                firstArray.CopyTo(newArray, 0);
                secondArray.CopyTo(newArray, firstArray.Length);
                return newArray;
            }
            else
            {
                newArray = new MailboxData[secondArray.Length];
                secondArray.CopyTo(newArray, 0);
                return newArray;
            }
        }

        /// <summary>
        /// Get a TimeZone object given a string.
        /// If no string given, the local time zone of the machine is used.
        /// </summary>
        /// <param name="timeZoneID"></param>
        /// <returns></returns>
        private TimeZoneInfo GetTimeZone(string timeZoneID)
        {
            // Null and empty are treated alike and give the machine's local zone.
            if (string.IsNullOrEmpty(timeZoneID))
            {
                //Getting the local timezone on the server
                return TimeZoneInfo.Local;
            }
            else
            {
                // Expects a system zone id; an unknown id throws TimeZoneNotFoundException to the
                // caller.
                return TimeZoneInfo.FindSystemTimeZoneById(timeZoneID);
            }
        }

        /// <summary>
        /// Set the TimeZone 
        /// </summary>  
        /// <param name="request"></param>
        private static void SetTimeZone(TimeZoneInfo clientTimeZone, GetUserAvailabilityRequestType request)
        {
            //Set Client Timezone Response
            request.TimeZone = new SerializableTimeZone();
            // EWS bias is minutes to add to local time to get UTC, which is the negated UTC
            // offset; for example, UTC+02:00 gives -120 and UTC-05:00 gives 300.
            request.TimeZone.Bias = Convert.ToInt32((clientTimeZone.BaseUtcOffset.TotalMinutes) * -1);

            //For Time Zones that support Day Light Saving, we will pick the first
            //  Adjustment Rule from the Adjustment Rules associated with this Time Zone.
            if (clientTimeZone.SupportsDaylightSavingTime)
            {
                // Only the first adjustment rule is used, so zones whose rules change over the
                // years are described by their earliest rule.
                TimeZoneInfo.AdjustmentRule[] tzInfo = clientTimeZone.GetAdjustmentRules();
                if (tzInfo.Length == 0)
                {
                    throw new Exception(Resources.errorNoAdjustmentRule);
                }

                //Standard Time Configuration
                request.TimeZone.StandardTime = new SerializableTimeZoneTime();
                // Standard time keeps the base bias, so its extra bias is 0.
                request.TimeZone.StandardTime.Bias = 0;

                // Standard time starts when daylight time ends; TimeOfDay.TimeOfDay turns the
                // transition's DateTime into a TimeSpan, giving text such as "03:00:00".
                request.TimeZone.StandardTime.Time = tzInfo[0].DaylightTransitionEnd.TimeOfDay.TimeOfDay.ToString();
                request.TimeZone.StandardTime.DayOfWeek = tzInfo[0].DaylightTransitionEnd.DayOfWeek.ToString();

                //Month (an int between 1 and 12)
                request.TimeZone.StandardTime.Month = Convert.ToInt16(tzInfo[0].DaylightTransitionEnd.Month);
                // Week is the occurrence of the weekday in the month, from 1 to 5, where 5 means
                // the last one.
                request.TimeZone.StandardTime.DayOrder = Convert.ToInt16(tzInfo[0].DaylightTransitionEnd.Week);

                //Day Light Time Configuration
                request.TimeZone.DaylightTime = new SerializableTimeZoneTime();
                // The daylight bias is the negated saving; for example, a 60-minute DaylightDelta
                // gives -60, so the total bias in summer for UTC+02:00 is -180.
                request.TimeZone.DaylightTime.Bias = Convert.ToInt32((tzInfo[0].DaylightDelta.TotalMinutes) * -1);

                // Daylight time begins at the rule's start transition, described by time, weekday,
                // month and week in the same way as the standard part.
                request.TimeZone.DaylightTime.Time = tzInfo[0].DaylightTransitionStart.TimeOfDay.TimeOfDay.ToString();
                request.TimeZone.DaylightTime.DayOfWeek = tzInfo[0].DaylightTransitionStart.DayOfWeek.ToString();

                //Month (an int between 1 and 12)
                request.TimeZone.DaylightTime.Month = Convert.ToInt16(tzInfo[0].DaylightTransitionStart.Month);
                request.TimeZone.DaylightTime.DayOrder = Convert.ToInt16(tzInfo[0].DaylightTransitionStart.Week);

            }
            else //NO DayLight Saving Time
            {
                //Standard Time gets a Bias of 0, and no Rule for Day Light
                request.TimeZone.StandardTime = new SerializableTimeZoneTime();
                // Both parts get zero bias, so the two fixed transitions shift nothing and the
                // base bias applies all year.
                request.TimeZone.StandardTime.Bias = 0;

                request.TimeZone.StandardTime.Time = "00:00:00";
                request.TimeZone.StandardTime.DayOfWeek = DayOfWeekType.Sunday.ToString();
                request.TimeZone.StandardTime.DayOrder = 1;
                request.TimeZone.StandardTime.Month = 1;

                //Day Light Time Configuration
                request.TimeZone.DaylightTime = new SerializableTimeZoneTime();
                request.TimeZone.DaylightTime.Bias = 0;

                request.TimeZone.DaylightTime.Time = "00:00:00";
                request.TimeZone.DaylightTime.DayOfWeek = DayOfWeekType.Sunday.ToString();
                request.TimeZone.DaylightTime.DayOrder = 1;
                request.TimeZone.DaylightTime.Month = 2;
            }
        }

        private static void SetMailboxes(IUserAvailability userAvailability, GetUserAvailabilityRequestType request)
        {
            // OnBehalfOf may itself hold several addresses; each becomes an organizer entry, and
            // the entries are added first so they take the lowest response indexes.
            if (!string.IsNullOrEmpty(userAvailability.OnBehalfOf))
            {
                string[] organizers = ConvertMultiValueAttendeesRecipientsToArray(userAvailability.OnBehalfOf);
                MailboxData[] organizerData = new MailboxData[organizers.Length];
                for (int i = 0; i < organizers.Length; i++)
                {
                    organizerData[i] = new MailboxData();
                    EmailAddress emailAddress = new EmailAddress();
                    emailAddress.Address = organizers[i];
                    emailAddress.Name = string.Empty;
                    organizerData[i].Email = emailAddress;
                    organizerData[i].AttendeeType = MeetingAttendeeType.Organizer;
                    // Conflicts are not excluded for any mailbox, so every queried address can
                    // appear in the conflict lists.
                    organizerData[i].ExcludeConflicts = false;
                }
                request.MailboxDataArray = ExtendMailboxArray(request.MailboxDataArray, organizerData);
            }
            if (!string.IsNullOrEmpty(userAvailability.RequiredAttendees))
            {
                string[] requiredAttendees = ConvertMultiValueAttendeesRecipientsToArray(userAvailability.RequiredAttendees);
                MailboxData[] requiredAttendeesData = new MailboxData[requiredAttendees.Length];
                for (int i = 0; i < requiredAttendees.Length; i++)
                {
                    requiredAttendeesData[i] = new MailboxData();
                    EmailAddress emailAddress = new EmailAddress();
                    emailAddress.Address = requiredAttendees[i];
                    emailAddress.Name = string.Empty;
                    requiredAttendeesData[i].Email = emailAddress;
                    requiredAttendeesData[i].AttendeeType = MeetingAttendeeType.Required;
                    requiredAttendeesData[i].ExcludeConflicts = false;
                }
                // Required attendees follow the organizers; optional attendees from the input are
                // never added to availability requests.
                request.MailboxDataArray = ExtendMailboxArray(request.MailboxDataArray, requiredAttendeesData);
            }
            if (!string.IsNullOrEmpty(userAvailability.Resources))
            {
                string[] resources = ConvertMultiValueAttendeesRecipientsToArray(userAvailability.Resources);
                MailboxData[] resourceData = new MailboxData[resources.Length];
                for (int i = 0; i < resources.Length; i++)
                {
                    resourceData[i] = new MailboxData();
                    EmailAddress emailAddress = new EmailAddress();
                    emailAddress.Address = resources[i];
                    emailAddress.Name = string.Empty;
                    resourceData[i].Email = emailAddress;
                    resourceData[i].AttendeeType = MeetingAttendeeType.Resource;
                    resourceData[i].ExcludeConflicts = false;
                }
                // Resources come last; their response entries follow those of organizers and
                // required attendees.
                request.MailboxDataArray = ExtendMailboxArray(request.MailboxDataArray, resourceData);
            }
        }
        #endregion

        /// <summary>
        /// Get the Exchange Web Services URL
        /// </summary>
        /// <param name="serviceConfiguration"></param>
        /// <returns></returns>
        public static string GetEWSURL(ServiceConfiguration serviceConfiguration)
        {
            // A missing or empty setting throws with the setting name formatted into the
            // not-configured message.
            object o = serviceConfiguration["Exchange EWS URL"];
            if (o == null || string.IsNullOrEmpty(o.ToString()))
            {
                throw new Exception(string.Format(Resources.errorNotConfigured, "Exchange EWS URL"));
            }

            return o.ToString();            
        }

        private static string GetExchangeVersion(ServiceConfiguration serviceConfiguration)
        {
            // Checked like the EWS URL, so an empty version stops binding setup with an error
            // instead of defaulting.
            object o = serviceConfiguration["Exchange Version"];
            if (o == null || string.IsNullOrEmpty(o.ToString()))
            {
                throw new Exception(string.Format(Resources.errorNotConfigured, "Exchange Version"));
            }

            return o.ToString();
        }


        /// <summary>
        /// EWS only supports Negotiate, NTLM, Basic or Anonymous
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private static ICredentials GetEWSCredentials(string username, string password)
        {
            //Get EWS Credentials      
            string domain = string.Empty;
            string user = string.Empty;
            SplitDomainUsername(username, out user, out domain);
            return GetEWSCredentials(user, password, domain);
        }

        private static ICredentials GetEWSCredentials(string username, string password, string domain)
        {
            return new NetworkCredential(username, password, domain);
        }

        private static ICredentials GetEWSCredentials(ServiceConfiguration serviceConfiguration)
        {
            // Static and SSO authentication modes are rejected; every other mode uses the
            // process's default credentials.
            if (serviceConfiguration.ServiceAuthentication.AuthenticationMode == ServiceSDK.Types.AuthenticationMode.Static ||
                serviceConfiguration.ServiceAuthentication.AuthenticationMode == ServiceSDK.Types.AuthenticationMode.SSO)
            {
                throw new NotSupportedException(string.Format(Resources.errorAuthenticationMode));
            }
            else
                return CredentialCache.DefaultCredentials;
        }

        internal static void SplitDomainUsername(string possibleDomainUserName, out string username, out string domain)
        {
            username = possibleDomainUserName;
            domain = string.Empty;

            //strip any prefix ahead of the username up to ':'
            if (possibleDomainUserName.Contains(':'))
            {
                username = username.Substring(username.IndexOf(':') + 1);
            }

            if (username.Contains('\\') || username.Contains('/'))
            {
                // Splits on either slash; the first part becomes the domain and the second the
                // user, so "DOMAIN/user" gives domain "DOMAIN", and parts after a second separator
                // are dropped.
                string[] tmp = username.Split(new char[] { '\\', '/' });
                domain = tmp[0];
                username = tmp[1];
            }
        }


        /// <summary>
        /// To support string and xml 
        ///       i.e. 
        ///             support "user1@example.com; user2@example.com"
        ///             or
        ///             &lt;list&gt; &lt;Attendee&gt;user1@example.com&lt;/Attendee&gt; &lt;Attendee&gt;user2@example.com&lt;/Attendee&gt; &lt;/list&gt;
        /// </summary>
        /// <param name="multiValueObject"></param>
        /// <returns></returns>
        public static string[] ConvertMultiValueAttendeesRecipientsToArray(string multiValueObject)
        {
            List<string> emails = new List<string>();
            if (!string.IsNullOrEmpty(multiValueObject))
            {
                bool isXml = false;
                // XML is tried first; any exception while parsing or walking the document falls
                // back to plain-text splitting.
                try
                {
                    XmlDocument xmlDocument = multiValueObject.CreateXmlDocument(false);
                    XmlNode root = xmlDocument.DocumentElement;

                    //<list>...</list>
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        // Each child element's inner text is one address; children with empty text
                        // are skipped, and a root with no children yields no entries.
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            emails.Add(node.InnerText);
                        }
                    }
                    isXml = true;
                }
                catch
                {
                    isXml = false;
                }

                if (!isXml)
                {
                    emails.AddRange(multiValueObject.Split(new char[] { ';', ',' }));
                }
            }
            // Null or empty input returns an empty array rather than null.
            return emails.ToArray();
        }

        public void Dispose()
        {
            // Only the binding is disposed; after this _esb is null, so any further request on
            // this instance fails.
            if (_esb != null) _esb.Dispose();

            _esb = null;
        }
    }

}
