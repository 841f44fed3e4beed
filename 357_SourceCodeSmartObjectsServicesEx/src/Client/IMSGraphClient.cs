using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Exchange.Client;
using Microsoft.Graph;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    /// <summary>
    /// MS Graph Email Client
    /// </summary>
    public interface IMSGraphClient
    {
        #region Email Operations

        /// <summary>
        /// Method to obtain a specific Message by having the Message Id.
        /// </summary>
        /// <param name="id">The Message Id.</param>
        /// <returns>Returns the Message if != null.</returns>
        Microsoft.Graph.Message GetEmail(string id);

        /// <summary>
        /// Method to create an email message to send or reply.
        /// </summary>
        /// <param name="toAddresses">The email recipient in comma (,) delimited format.</param>
        /// <param name="subject">The subject of the email.</param>
        /// <param name="body">The content of the email. Can be plain text or HTML.</param>
        /// <param name="ccAddresses">The carbon copy (Cc) recipient addresses in a comma (,) delimited format.</param>
        /// <param name="bccAddresses">The blind carbon copy (Bcc) recipient addresses in a comma (,) delimited format.</param>
        /// <param name="fromAddress">The email address of the sender. Used only when the sender of the message is trying to send the message on behalf of another user/mailbox.</param>
        /// <returns>The id of the message based on the preparation.</returns>
        string CreateEmail(string toAddresses = null,
            string subject = null,
            string body = null,
            string ccAddresses = null,
            string bccAddresses = null,
            string fromAddress = null);

        /// <summary>
        /// Method to create an email message as a reply to the original message and sends the 
        /// response as an email message to every recipient of the original message except the sender.
        /// </summary>
        /// <param name="id">The Id of the message to reply to.</param>
        /// <param name="body">The content of the email.</param>
        /// <param name="replyAll">Send to all participants or the sender only.</param>
        /// <returns>The Id of the newly craeted message.</returns>
        string CreateReplyEmail(string id, string body, bool replyAll);

        /// <summary>
        /// Method to create an email message as forward to the original message and sends 
        /// the response as an email message to every recipient of the original message except the sender.
        /// </summary>
        /// <param name="id">The Id of the message to forward.</param>
        /// <param name="toAddress">The email recipient in comma (,) delimited format.</param>
        /// <param name="body">The content of the email.</param>
        /// <returns>The Id of the newly craeted message as forward.</returns>
        string CreateForwardEmail(string id, string toAddress, string body);

        /// <summary>
        /// Method to delete and email.
        /// </summary>
        /// <param name="id">The Message Id.</param>
        void DeleteEmail(string id);

        /// <summary>
        /// Method to send a message in the Outbox folder.
        /// </summary>
        /// <param name="id">The Message Id.</param>
        void SendEmail(string id);

        /// <summary>
        /// Method to move a email to another mail folder.
        /// </summary>
        /// <param name="id">The Message Id.</param>
        /// <param name="folderId">The Mail Folder Id.</param>
        /// <returns>Returns the moved item.</returns>
        string MoveEmail(string id, string folderId);
        #endregion

        #region Mail Folders Operations

        /// <summary>
        /// Call this method to get a list of mail folders.
        /// </summary>
        /// <param name="displayName">Filter by the display name of the Mail Folder, if any.</param>
        /// <param name="pageSize">Page size to set the Top OData query.</param>
        /// <param name="subIncl">Indicates if we should include sub-folders in the results.</param>
        /// <returns>A list of Mail Folders (Collection)</returns>
        List<Microsoft.Graph.Entity> GetFolders(string displayName, int pageSize, bool subIncl);

        /// <summary>
        /// Gets a given mail folder
        /// </summary>
        /// <param name="folderId">Identifier of the mailfolder</param>
        /// <returns>Folder object of the mail folder.</returns>
        Microsoft.Graph.MailFolder GetFolder(string folderId);

        /// <summary>
        /// Creates a new Mail Folder
        /// </summary>
        /// <param name="displayName">The display name of the Mail Folder</param>
        /// <param name="parentFolderId">The parent Mail Folder Id to create the new child folder</param>
        /// <returns>The Id of the newly created Mail Folder</returns>
        string CreateFolder(string displayName, string parentFolderId);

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
        /// Gets a list of Email Items, given a search criteria, in a given folder.
        /// </summary>
        /// <param name="folderId">Identifier of the folder to check. If null, the method will try to get mail from inbox.</param>
        /// <param name="body">Body filter.</param>
        /// <param name="subject">Subject filter.</param>
        /// <param name="pageSize">Page size to be read</param>
        /// <returns>List of meeting items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Graph.OutlookItem> GetEmailItems(string folderId, string body, string subject, int pageSize);

        /// <summary>
        /// Gets a list of Email Items from InboxFolder, given body and subject filters.
        /// </summary>
        /// <param name="body">Body filter.</param>
        /// <param name="subject">Subject filter.</param>
        /// <param name="pageSize">Page size to be read.</param>
        /// <returns>List of meeting items that corresponds to criteria.</returns>
        System.Collections.ObjectModel.Collection<Microsoft.Graph.OutlookItem> GetEmailItems(string body, string subject, int pageSize);

        #endregion

        #region Rooms
        /// <summary>
        /// Gets the list of rooms that can be reserved.
        /// </summary>
        /// <returns>A list rooms that can be reserved.</returns>
        List<Microsoft.Graph.Room> GetRoomsList();

        /// <summary>
        /// Get Rooms from an Room list address.
        /// </summary>
        /// <param name="roomListAddress">The DL address</param>
        /// <returns></returns>
        List<Microsoft.Graph.Room> GetRooms(string roomListAddress);

        #endregion

        #region Attachments

        /// <summary>
        /// Gets a specific attachment from an Email, providing the Email Id and the Attachment Id.
        /// </summary>
        /// <param name="itemId">The Mail Id.</param>
        /// <param name="attachmentId">The Attachment Id.</param>
        /// <returns>The attachment object.</returns>
        Microsoft.Graph.Attachment GetAttachment(string itemId, string attachmentId);

        /// <summary>
        /// Gets the attachments of a specific Item
        /// </summary>
        /// <param name="itemId">Item Id where the attachment live</param>
        /// <returns>Attachment collection</returns>
        Microsoft.Graph.IMessageAttachmentsCollectionPage GettAttachments(string itemId);

        /// <summary>
        /// Removes an attachment from an item.
        /// </summary>
        /// <param name="itemId">The id of the item.</param>
        /// <param name="attachmentId">attachment's id to remove</param>
        void DeleteAttachment(string itemId, string attachmentId);

        /// <summary>
        /// Method to get the attachment MIME provided an email ID and an attachment ID.
        /// </summary>
        /// <param name="itemId">The Mail Id.</param>
        /// <param name="attachmentId">The Attachment Id.</param>
        /// <returns>The attachment MIME.</returns>
        byte[] GetAttachmentMIME(string itemId, string attachmentId);

        /// <summary>
        /// Adds an attachment to a given item.
        /// </summary>
        /// <param name="itemId">The id of the item.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileContent">File's content, Must be sent as Base64 encoded.</param>
        /// <param name="contentId">The content ID of the attachment. Set it only if the isInline flag is set to true.</param>
        void AddAttachment(string itemId, string fileName, string fileContent, string contentId);

        #endregion

        #region Recipients
        /// <summary>
        /// Get the recipient(s) from an Email
        /// </summary>
        /// <param name="emailId">Email Id to get the receiver from</param>
        /// <returns>List of Recipient from an email</returns>
        List<Recipient> GetRecipient(string emailId);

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
        /// Removes a recipient from an Email using the recipient's email address
        /// </summary>
        /// <param name="emailId">Email Id where is getting deleted the recipient from</param>
        /// <param name="address">Recipient (email address) to delete</param>
        void RemoveRecipient(string emailId, string address);

        #endregion

        #region Calendar Operations
        /// <summary>
        /// Method to get Appointments for a time frame.
        /// </summary>
        /// <param name="fromDate">The start of the time frame.</param>
        /// <param name="toDate">The end of the time frame.</param>
        /// <param name="pageSize">The page size to set the Top OData query.</param>
        /// <returns>List of events depending on the time frame.</returns>
        List<Microsoft.Graph.Event> GetAppointments(DateTime fromDate, DateTime toDate, int pageSize);

        /// <summary>
        /// Method to get the appointment
        /// </summary>
        /// <param name="id">Appointment Id</param>
        /// <returns>A new Event object</returns>
        Microsoft.Graph.Event GetAppointment(string id);

        /// <summary>
        /// Updates a given meeting.
        /// </summary>
        /// <param name="id">Identifier of the meeting.</param>
        /// <param name="data">Meeting data to update.</param>
        void UpdateAppointment(string id, AppointmentData data);

        /// <summary>
        /// Creates a meeting.
        /// </summary>
        /// <param name="data">Meeting data to create.</param>
        /// <returns>Returns the ID of the created meeting.</returns>
        string CreateAppointment(AppointmentData data);

        /// <summary>
        /// Remove a given meeting.
        /// </summary>
        /// <param name="appointmentId">The ID of the meeting to remove.</param>
        void DeleteAppointment(string appointmentId);

        /// <summary>
        /// Gets the list of attendees to an appointment.
        /// </summary>
        /// <param name="appointmentId">The appointment id.</param>
        /// <returns>A list of Attendees (Attendee class from the same framework).</returns>
        List<Microsoft.Graph.Attendee> GetAttendees(string appointmentId);

        /// <summary>
        /// Adds a new meeting attendee.
        /// </summary>
        /// <param name="appointmentId">The appointment id.</param>
        /// <param name="emailAddress">The email address of the attendee.</param>
        /// <param name="required">Sets if the attendee is required or optional.</param>
        void AddAttendee(string appointmentId, string emailAddress, bool required);

        /// <summary>
        /// Removes an attendee from an appointment.
        /// </summary>
        /// <param name="appointmentId">The appointment id.</param>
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
        /// Gets a list of Suggested meeting times.
        /// </summary>
        /// <param name="criteria">Meeting search criteria.</param>
        /// <returns>List of Meeting time suggestions.</returns>
        List<AppointmentData> GetSuggestedAppointments(MeetingSearchCriteria criteria);
        #endregion

        #region Task Operations

        /// <summary>
        /// Lists all Tasks from a determined Folder.
        /// </summary>
        /// <param name="folderId">Folder Id (if null, the default Task folder was used)</param>
        /// <param name="filterCollection">Search criteria collection.</param>
        /// <returns>List of Task items that corresponds to criteria.</returns>
        List<Microsoft.Graph.TodoTask> GetTasks(string folderId, Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection filterCollection);

        /// <summary>
        /// Gets data from a given task
        /// </summary>
        /// <param name="taskId">Task ID</param>
        /// <returns>A single task</returns>
        Microsoft.Graph.TodoTask GetTask(string taskId);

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
        string CreateTask(
            string subject,
            bool? isHtmlBody,
            string body,
            DateTime? reminderDate,
            DateTime? startDate,
            DateTime? dueDate,
            string timeZone,
            string sensitivity,
            string status,
            double? percentComplete,
            string contacts,
            string companies,
            int? totalWork,
            int? actualWork,
            string mileage,
            string billing,
            string parentFolderId,
            string onBehalfOf);

        /// <summary>
        /// Marks a task as completed.
        /// </summary>
        /// <param name="taskId">Task to complete</param>
        void CompleteTask(string taskId);

        /// <summary>
        /// Updates a task
        /// </summary>
        /// <param name="taskId">Id of the task to modify.</param>
        /// <param name="subject">Task subject / title</param>
        /// <param name="isBodyHtml">Indicates if the body is HTML.</param>
        /// <param name="body">Task content body.</param>
        /// <param name="reminderDate">Reminder date of the task.</param>
        /// <param name="startDate">Start date of the task.</param>
        /// <param name="dueDate">Due date of the task.</param>
        /// <param name="timeZone">Time zone of the dates.</param>
        /// <param name="sensitivity">Sensitivity of the task.</param>
        /// <param name="status">Status of the task.</param>
        /// <param name="percentComplete">Percentage completed of the task.</param>
        /// <param name="completedDate">Date of completion.</param>
        /// <param name="contacts">Contacts related to the task.</param>
        /// <param name="companies">Companies related to the task.</param>
        /// <param name="totalWork">Estimation of total work.</param>
        /// <param name="actualWork">Actual accumulated work.</param>
        /// <param name="mileage">Mileage.</param>
        /// <param name="billing">Billing.</param>
        void UpdateTask(
            string taskId,
            string subject,
            bool? isBodyHtml,
            string body,
            DateTime? reminderDate,
            DateTime? startDate,
            DateTime? dueDate,
            string timeZone,
            string sensitivity,
            string status,
            double? percentComplete,
            DateTime? completedDate,
            string contacts,
            string companies,
            int? totalWork,
            int? actualWork,
            string mileage,
            string billing);

        /// <summary>
        /// Deletes a task.
        /// </summary>
        /// <param name="id">The id of the task to remove.</param>
        void DeleteTask(string id);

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
        /// <returns>Time Zones.</returns>
        System.Collections.ObjectModel.ReadOnlyCollection<System.TimeZoneInfo> GetTimeZones();

        /// <summary>
        /// Retrieves a TimeZone by its Id.
        /// </summary>
        /// <param name="id">TimeZone Id.</param>
        /// <returns>TimeZone object.</returns>
        System.TimeZoneInfo GetTimeZone(string id);

        #endregion

        #region AutomaticReply

        /// <summary>
        /// Method that returns the Automatic reply settings.
        /// </summary>
        /// <returns>AutomaticRepliesSetting object.</returns>
        AutomaticRepliesSetting GetAutomaticReply();

        /// <summary>
        /// Method that updates the Automatic reply settings.
        /// </summary>
        /// <param name="ars">AutomaticRepliesSetting object.</param>
        void UpdateAutomaticReply(AutomaticRepliesSetting ars);

        #endregion

        #region Category
        /// <summary>
        /// Returns the same CategoryItem type as IExchangeClient, so callers can read categories
        /// the same way from either client.
        /// </summary>
        List<CategoryItem> GetMasterCategoryList();
        #endregion
    }
}
