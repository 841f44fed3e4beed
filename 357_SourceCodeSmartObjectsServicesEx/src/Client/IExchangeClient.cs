using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.Exchange.Client;
using Microsoft.Exchange.WebServices.Data;
using SearchFilter = Microsoft.Exchange.WebServices.Data.SearchFilter;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    /// <summary>
    /// Interface for the EWSClient.
    /// </summary>
    public interface IExchangeClient
    {
        #region Exchange Foldering

        /// <summary>
        /// Renames an Exchange folder.
        /// </summary>
        /// <param name="folderId">Id of the folder.</param>
        /// <param name="folderName">Name to change of the folder.</param>
        void RenameFolder(string folderId, string folderName);

        /// <summary>
        /// Deletes an Exchange folder.
        /// </summary>
        /// <param name="folderId">The Id of the folder to delete.</param>
        void DeleteFolder(string folderId);


        /// <summary>
        /// Create an ubfolder into an existing folder
        /// </summary>
        /// <param name="displayName">Name of the new folder to be created</param>
        /// <param name="parentFolderId">Parent folder (where this folder will be created)</param>
        /// <returns>Created folder ID</returns>
        string CreateFolder(string displayName, string parentFolderId);

        /// <summary>
        /// Ges a folder by ID.
        /// </summary>
        /// <param name="folderId">The ID of the folder.</param>
        /// <param name="propertySet">Property set to load</param>
        /// <returns>Folder object of Exchange Web Services</returns>
        Microsoft.Exchange.WebServices.Data.Folder GetFolder(string folderId, PropertySet propertySet);

        /// <summary>
        /// Gets a list of folders, given a filter.
        /// </summary>
        /// <param name="filter">Search criteria to find folders.</param>
        /// <param name="view">The data about the folders</param>
        /// <returns>List of folders from Exchange server corresponding to criteria.</returns>
        IEnumerable<Microsoft.Exchange.WebServices.Data.Folder> GetFolders(SearchFilter filter, FolderView view);

        /// <summary>
        /// Moves an Email item to a given folder.
        /// </summary>
        /// <param name="id">The ID of the email.</param>
        /// <param name="folderId">The ID of the folder.</param>
        /// <returns>Id of the new email (after exchange change it)</returns>
        string MoveEmail(string id, string folderId);

        /// <summary>
        /// Gets a list of Email Items, given a search criteria, in a given folder.
        /// </summary>
        /// <param name="folderId">Identifier of the folder to check.</param>
        /// <param name="filterCollection">Search criteria collection.</param>
        /// <param name="view">Email data to be loaded from exchange</param>
        /// <returns>List of meeting items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Item> GetEmailItems(string folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view);

        /// <summary>
        /// Gets a list of Email Items, given a search criteria.
        /// </summary>
        /// <param name="filterCollection">Search criteria collection.</param>
        /// <param name="view">Email data to be loaded from exchange</param>
        /// <returns>List of meeting items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Item> GetEmailItems(SearchFilter.SearchFilterCollection filterCollection, ItemView view);

        /// <summary>
        /// Gets a list of Email Items, given a search criteria, in a given folder.
        /// </summary>
        /// <param name="folderId">Kind of folder to query</param>
        /// <param name="filterCollection">Search criteria collection.</param>
        /// <param name="view">Email data to be loaded from exchange</param>
        /// <returns>List of meeting items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Item> GetEmailItems(FolderId folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view);

        #endregion

        #region Exchange Rooms

        /// <summary>
        /// Gets the list of rooms that can be reserved.
        /// </summary>
        /// <returns>A list of email addresses representing the rooms list. </returns>
        EmailAddressCollection GetRoomsList();

        /// <summary>
        /// Get Rooms from an Exchange DL.
        /// </summary>
        /// <param name="roomListAddress">The DL address</param>
        /// <returns></returns>
        System.Collections.ObjectModel.Collection<EmailAddress> GetRooms(string roomListAddress);

        #endregion

        #region Exchange Meeting

        /// <summary>
        /// Gets the attendees of a meeting given.
        /// </summary>
        /// <param name="meetingid">Identifier of the meeting.</param>
        /// <returns>List of Attendee (Participants) of the meeting.</returns>
        List<AttendeeData> GetAttendees(string meetingid);

        /// <summary>
        /// Creates a meeting.
        /// </summary>
        /// <param name="data">Meeting data to create.</param>
        /// <returns>The ID of the created meeting.</returns>
        string CreateAppointment(AppointmentData data);

        /// <summary>
        /// Updates a given meeting.
        /// </summary>
        /// <param name="id">Identifier of the meeting.</param>
        /// <param name="data">Meeting data to update.</param>
        void UpdateAppointment(string id, AppointmentData data);

        /// <summary>
        /// Remove a given meeting.
        /// </summary>
        /// <param name="appointmentId">The ID of the meeting to remove.</param>
        void DeleteAppointment(string appointmentId);

        /// <summary>
        /// Adds an attendee into a new meeting.
        /// </summary>
        /// <param name="meetingId">The ID of the meeting.</param>
        /// <param name="attendeeData">Attendee to add.</param>
        void AddAttendee(string meetingId, AttendeeData attendeeData);

        /// <summary>
        /// Removes an attendee from a meeting.
        /// </summary>
        /// <param name="appointmentId">The ID of the meeting.</param>
        /// <param name="email">The email address of the attendee to remove.</param>
        void RemoveAttendee(string appointmentId, string email);

        /// <summary>
        /// Accepts an appointment.
        /// </summary>
        /// <param name="id">The id of the appointment to accept.</param>
        /// <param name="sendResponse">Notifies the sender that the appointment has been accepted if true.</param>
        void AcceptAppointment(string id, bool sendResponse);

        /// <summary>
        /// Tentatively accepts an appointment.
        /// </summary>
        /// <param name="id">The id of the appointment to tentatively accept.</param>
        /// <param name="sendResponse">Notifies the sender that the appointment has been tentatively accepted if true.</param>
        void AcceptTentatively(string id, bool sendResponse);

        /// <summary>
        /// Declines an appointment.
        /// </summary>
        /// <param name="id">The id of the appointment to decline.</param>
        /// <param name="sendResponse">Notifies the sender that the appointment has been declined if true.</param>
        void DeclineAppointment(string id, bool sendResponse);

        /// <summary>
        /// Cancels an appointment that the user is organizing.
        /// </summary>
        /// <param name="id">The id of the appointment to cancel.</param>
        /// <param name="reason">Body of the meeting response.</param>
        void CancelAppointment(string id, string reason);

        /// <summary>
        /// Gets a given meeting.
        /// </summary>
        /// <param name="id">Identifier of the meeting to get</param>
        /// <param name="propertySet">Property Set of the data to load.</param>
        /// <returns>The meeting object.</returns>
        Microsoft.Exchange.WebServices.Data.Appointment GetAppointment(string id, PropertySet propertySet);

        /// <summary>
        /// Gets a list of Suggested meeting times.
        /// </summary>
        /// <param name="criteria">Meeting search criteria.</param>
        /// <returns>List of Meeting time suggestions.</returns>
        List<AppointmentData> GetSuggestedAppointments(MeetingSearchCriteria criteria);

        /// <summary>
        /// Retrieves a collection of appointments representing calendar appointments
        /// to which the user client is invited, within the specified date range.
        /// </summary>
        /// <param name="fromDate">Start date of the search.</param>
        /// <param name="toDate">End date of the search.</param>
        /// <param name="itemView">View settings to be return by the query.</param>
        /// <returns>A list of Appointments.</returns>
        List<Microsoft.Exchange.WebServices.Data.Appointment> GetAppointments(DateTime fromDate, DateTime toDate, CalendarView itemView);

        #endregion

        #region Exchance Emailing

        /// <summary>
        /// Add a new recipient into a email (To, CC or BCC depends on the recipient's type)
        /// </summary>
        /// <param name="emailId">Email Id of the new receiver</param>
        /// <param name="recipients">Require recipient collecion details</param>
        void AddRecipients(string emailId, Recipient[] recipients);

        /// <summary>
        /// Removes a recipient from an Email using the recipient's email address
        /// </summary>
        /// <param name="emailId">Email Id where is getting deleted the recipient from</param>
        /// <param name="address">Recipient (email address) to delete</param>
        /// <param name="type">Recipient Type</param>
        void RemoveRecipient(string emailId, string address, RecipientType type);

        /// <summary>
        /// Get the recipient(s) from an Email
        /// </summary>
        /// <param name="emailId">Email Id to get the receiver from</param>
        /// <returns>List of Recipient from an email</returns>
        List<Recipient> GetRecipient(string emailId);

        /// <summary>
        /// Removes a recipient from an Email using the recipient's email address
        /// </summary>
        /// <param name="emailId">Email Id where is getting deleted the recipient from</param>
        /// <param name="address">Recipient (email address) to delete</param>
        void RemoveRecipient(string emailId, string address);


        /// <summary>
        /// Replies an email, deletes the original mail and sends the new into original mail's sender.
        /// </summary>
        /// <param name="id">The id of the email to reply.</param>
        /// <param name="body">The body of the reply email.</param>
        /// <param name="replyAll">Identifier that indicates if the response will be sent to all receivers (Reply All) or not (just sender).</param>
        string CreateReplyEmail(string id, string body, bool replyAll);

        /// <summary>
        /// Creates a new email message
        /// </summary>
        /// <param name="toAddresses">Recipient addresses</param>
        /// <param name="subject">Subject of the email</param>
        /// <param name="body">Text into the Email</param>
        /// <param name="ccAddresses">Carbon copy addresses</param>
        /// <param name="bccAddresses">Blind carbon copy addresses</param>
        /// <param name="fromAddress">Sender address</param>
        /// <returns>The new email ID</returns>
        string CreateEmail(string toAddresses = null, string subject = null, string body = null, string ccAddresses = null, string bccAddresses = null, string fromAddress = null);

        /// <summary>
        /// Forwards an email, sending it to a given address.
        /// </summary>
        /// <param name="id">The id of the email to forward.</param>
        /// <param name="toAddress">The user who will receive the forwarded email.</param>
        /// <param name="body">The email body (the email itself will be appended to it).</param>
        /// <returns>The new email ID</returns>
        string CreateForwardEmail(string id, string toAddress, string body);

        /// <summary>
        /// Gets an email item.
        /// </summary>
        /// <param name="id">The identifier of the email.</param>
        /// <returns>A specific email.</returns>
        EmailMessage GetEmail(string id);

        /// <summary>
        /// Removes an email item.
        /// </summary>
        /// <param name="id">The identifier of the email.</param>
        void DeleteEmail(string id);

        /// <summary>
        /// Adds an attachment to a given item.
        /// </summary>
        /// <param name="itemId">The id of the item.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileContent">File's content, Must be sent as Base64 encoded.</param>
        /// <param name="contentId">The content ID of the attachment.</param>
        void AddAttachment(string itemId, string fileName, string fileContent, string contentId);

        /// <summary>
        /// Gets the attachments of a specific Item
        /// </summary>
        /// <param name="itemId">Item Id where the attachment live</param>
        /// <returns>Attachment collection</returns>
        AttachmentCollection GettAttachments(string itemId);

        /// <summary>
        /// Removes an attachment from an item.
        /// </summary>
        /// <param name="itemId">The id of the item.</param>
        /// <param name="attachmentId">attachment's id to remove</param>
        void DeleteAttachment(string itemId, string attachmentId);

        /// <summary>
        ///  Gets Attachment by attachmentId
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Attachment GetAttachment(string itemId, string attachmentId);


        /// <summary>
        /// Sends an unsent email.
        /// </summary>
        /// <param name="id">The ID of the email.</param>
        void SendEmail(string id);

        #endregion

        #region Exchange Tasks
        /// <summary>
        /// Lists all Tasks from a determined Folder
        /// </summary>
        /// <param name="folderId">Folder Id (if null, the default Task folder was used)</param>
        /// <param name="filterCollection">Search criteria collection.</param>
        /// <param name="view">Task data to be loaded from exchange</param>
        /// <returns>List of Task items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Item> GetTasks(string folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view);

        /// <summary>
        /// Lists all Tasks from Default folder
        /// </summary>
        /// <param name="filterCollection">Search criteria collection.</param>
        /// <param name="view">Task data to be loaded from exchange</param>
        /// <returns>List of Task items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Item> GetTasks(SearchFilter.SearchFilterCollection filterCollection, ItemView view);

        /// <summary>
        /// Lists all Tasks from a determined Folder
        /// </summary>
        /// <param name="folderId">Task Folder Id (if null, the default Task folder will be used)</param>
        /// <param name="filterCollection">Search criteria collection.</param>
        /// <param name="view">Task data to be loaded from exchange</param>
        /// <returns>List of Task items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Item> GetTasks(FolderId folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view);

        /// <summary>
        /// Creates a task into Exchange
        /// </summary>
        /// <param name="subject">Task subject</param>
        /// <param name="isHtmlBody">isHtmlBody</param>
        /// <param name="body">Body of the task</param>
        /// <param name="reminderDate">When to Remind</param>
        /// <param name="startDate">Start date</param>
        /// <param name="dueDate">Due date for this task</param>
        /// <param name="timeZone">Time zone</param>
        /// <param name="sensitivity">Sensitivity</param>
        /// <param name="status">Status</param>
        /// <param name="percentComplete">Precent complete</param>
        /// <param name="contacts">To which contact it belongs</param>
        /// <param name="companies">To which company it belongs</param>
        /// <param name="totalWork">How much work needs to be done</param>
        /// <param name="actualWork">How much work was done</param>
        /// <param name="mileage">Mileage used</param>
        /// <param name="billing">Billing ID</param>
        /// <param name="parentFolderId">Parent folder ID</param>
        /// <param name="onBehalfOf">On behalf of</param>
        /// <returns>Task ID</returns>
        string CreateTask(string subject, bool? isHtmlBody, string body, DateTime? reminderDate, DateTime? startDate, DateTime? dueDate, string timeZone, string sensitivity, string status, double? percentComplete, string contacts, string companies, int? totalWork, int? actualWork, string mileage, string billing, string parentFolderId, string onBehalfOf);
        /// <summary>
        /// Updates an existing task. Takes the same fields as CreateTask plus a completion date,
        /// but no parent folder or on-behalf-of user; nullable values may be left empty. Use
        /// MoveTask to change the folder.
        /// </summary>
        void UpdateTask(string taskId, string subject, bool? isBodyHtml, string body, DateTime? reminderDate, DateTime? startDate, DateTime? dueDate, string timeZone, string sensitivity, string status, double? percentComplete, DateTime? completedDate, string contacts, string companies, int? totalWork, int? actualWork, string mileage, string billing);

        /// <summary>
        /// Delete a Task
        /// </summary>
        /// <param name="id">Id of the task to delete</param>
        void DeleteTask(string id);

        /// <summary>
        /// Gets data from a given task
        /// </summary>
        /// <param name="taskId">Task ID</param>
        /// <returns>A single task</returns>
        Task GetTask(string taskId);

        /// <summary>
        /// Mark a Task as complete
        /// </summary>
        /// <param name="taskId">Task to complete</param>
        void CompleteTask(string taskId);

        /// <summary>
        /// Moves a tasks to a different folder
        /// </summary>
        /// <param name="taskId">Task ID</param>
        /// <param name="folderId">Gets data from a given task</param>
        void MoveTask(string taskId, string folderId);
        #endregion

        #region Time Zone
        /// <summary>
        /// Retrieves a collection containing all the time zones.
        /// </summary>
        /// <returns>Time Zones</returns>
        System.Collections.ObjectModel.ReadOnlyCollection<System.TimeZoneInfo> GetTimeZones();

        /// <summary>
        /// Retrieves a TimeZone by its Id.
        /// </summary>
        /// <param name="id">TimeZone Id.</param>
        /// <returns>TimeZone object</returns>
        System.TimeZoneInfo GetTimeZone(string id);

        #endregion

        #region AutomaticReply

        /// <summary>
        /// Method that returns the Automatic reply settings.
        /// </summary>
        /// <returns>OofSettings object. Oof = Out Of Officce</returns>
        OofSettings GetAutomaticReply();

        /// <summary>
        /// Method that updates the Automatic reply settings.
        /// </summary>
        /// <param name="automaticReplySettings">OofSettings object. Oof = Out Of Officce</param>
        void UpdateAutomaticReply(OofSettings automaticReplySettings);
        #endregion

        #region Impersonation

        /// <summary>
        /// Method that allows us to make an impersonation.
        /// </summary>
        /// <param name="user">User email address to do this impersonation</param>
        void Impersonate(string user);

        /// <summary>
        /// Methos that allows us to go back from an impersonation
        /// </summary>
        void ImpersonateRevert();

        #endregion

        #region Category
        /// <summary>
        /// Returns the mailbox's master category list as CategoryItem entries, the same type the
        /// Graph client returns.
        /// </summary>
        List<CategoryItem> GetMasterCategoryList();
        #endregion
    }
}
