#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Exchange.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Resources;

#endregion

namespace SourceCode.SmartObjects.Services.Exchange.Client {
    /// <summary>
    ///     Client class to perform all the work on Exchange Web Service
    /// </summary>
    public class ExchangeClient : IExchangeClient {
        private const string UniqueId = "mailbox@domain.com";

        /// <summary>
        ///     On Behalf Mail Header
        /// </summary>
        private const string HeaderAnchorMail = "X-AnchorMailbox";

        private readonly string _originalUser;
        private readonly ExchangeServiceSettings _serviceSettings;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExchangeClient" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public ExchangeClient(ExchangeServiceSettings settings) {
            Requires.NotNull(settings, nameof(settings));

            _serviceSettings = settings;
            // _originalUser is resolved once here and is what ImpersonateRevert restores User to.
            _originalUser = GetUserEmailAddress();

            User = _originalUser;
        }

        #region IExchangeClient Members

        /// <summary>
        ///     Gets or sets the current user for folders and items
        /// </summary>
        /// <value>The user.</value>
        public string User { get; set; }

        #endregion

        /// <summary>
        ///     Gets the exchange service.
        /// </summary>
        /// <returns>An auto discovery Exchange Service</returns>
        private ExchangeService GetExchangeService() {
            return GetExchangeService(null, null);
        }

        /// <summary>
        ///     Gets the exchange service.
        /// </summary>
        /// <param name="version">Exchange version.</param>
        /// <param name="timeZoneInfo">Exchange TimeZone</param>
        /// <param name="onBehalfOfEmail">On behalf of email</param>
        /// <returns>An auto discovery Exchange Service</returns>
        private ExchangeService GetExchangeService(ExchangeVersion? version, TimeZoneInfo timeZoneInfo, string onBehalfOfEmail = null) {
            // Exchange2013 is the default whenever no version is given. A time zone is passed only
            // when supplied, so dates are otherwise read in the service's default zone.
            var exchangeService = timeZoneInfo == null
                ? new ExchangeService(version ?? ExchangeVersion.Exchange2013)
                : new ExchangeService(version ?? ExchangeVersion.Exchange2013, timeZoneInfo);
            exchangeService.Url = _serviceSettings.EwsUri;

            // Explicit credentials may impersonate another mailbox. Without them the process
            // identity is used and no impersonation is applied.
            if (_serviceSettings.ExchangeCredentials != null) {
                exchangeService.Credentials = _serviceSettings.ExchangeCredentials;
                // The per-call onBehalfOfEmail wins over the configured one. Both may be empty, in
                // which case no impersonation happens.
                ImpersonateServiceAccountIfOAuth(exchangeService, _serviceSettings, onBehalfOfEmail ?? _serviceSettings.OnBehalfOfEmail);
            }
            else {
                exchangeService.UseDefaultCredentials = true;
            }
            return exchangeService;
        }

        /// <summary>
        ///     Impersonates the specified user account as a user
        /// </summary>
        /// <param name="user">The user email address</param>
        public void Impersonate(string user) {
            Requires.NotNullOrWhiteSpace(user, nameof(user));
            // A fresh service is built on each call, so the impersonated id set here does not
            // carry over to later calls. Only User changes for later operations.
            var service = GetExchangeService();
            service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, user);
            User = user;
        }

        /// <summary>
        ///     Impersonates the user if it's a Service Account
        /// </summary>
        /// <param name="exchangeService">Exchange Service.</param>
        /// <param name="settings">The Exchange Settings.</param>
        /// <param name="onBehalfOf">On behalf of email</param>
        private void ImpersonateServiceAccountIfOAuth(ExchangeService exchangeService, ExchangeServiceSettings settings, string onBehalfOf) {
            if (exchangeService == null) {
                throw new ArgumentNullException(nameof(exchangeService));
            }

            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }

            if (string.IsNullOrWhiteSpace(onBehalfOf)) {
                onBehalfOf = _serviceSettings.OnBehalfOfEmail;
            }

            // Impersonation only applies with OAuth credentials on a service account and a
            // non-blank target mailbox. Any other mix leaves the service acting as the credential
            // owner.
            if (exchangeService.Credentials is OAuthCredentials && settings.IsServiceAccount &&
                !string.IsNullOrWhiteSpace(onBehalfOf)) {
                Impersonate(exchangeService, onBehalfOf);
                return;
            }
        }

        /// <summary>
        ///     Impersonates the specified user.
        /// </summary>
        /// <param name="exchangeService">The exchange service.</param>
        /// <param name="user">The user.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     exchangeService
        ///     - exchangeService
        /// </exception>
        private void Impersonate(ExchangeService exchangeService, string user) {
            if (exchangeService == null) {
                throw new ArgumentNullException(nameof(exchangeService));
            }

            if (user == null) {
                throw new ArgumentNullException(nameof(user));
            }

            // The anchor header is overwritten rather than added twice, because Add throws on a
            // key that already exists.
            if (exchangeService.HttpHeaders.ContainsKey(HeaderAnchorMail)) {
                exchangeService.HttpHeaders[HeaderAnchorMail] = user;
            }
            else {
                exchangeService.HttpHeaders.Add(HeaderAnchorMail, user);
            }

            exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, user);
        }

        /// <summary>
        ///     Revert to the original Exchange identity.
        /// </summary>
        public void ImpersonateRevert() {
            // As in Impersonate, this service is discarded, so only User is actually restored.
            var service = GetExchangeService();
            service.ImpersonatedUserId = null;
            User = _originalUser;
        }

        /// <summary>
        ///     Gets the folders.
        /// </summary>
        /// <param name="filter">
        ///     The filter.
        /// </param>
        /// <param name="view">
        ///     The view.
        /// </param>
        /// <returns>A list of folders</returns>
        public IEnumerable<Folder> GetFolders(SearchFilter filter, FolderView view) {
            var service = GetExchangeService();
            return service.FindFolders(WellKnownFolderName.MsgFolderRoot, filter, view).Folders;
        }

        /// <summary>
        ///     Gets the folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="propertySet">The property set.</param>
        /// <returns>A folder</returns>
        public Folder GetFolder(string folderId, PropertySet propertySet) {
            return Folder.Bind(GetExchangeService(), folderId, propertySet);
        }

        /// <summary>
        ///     Creates the folder.
        /// </summary>
        /// <param name="displayName">Display name of the folder.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <returns>The Unique ID of the created folder</returns>
        public string CreateFolder(string displayName, string parentFolderId) {
            // New folders default to the mail class. Under a parent, they take the parent's class
            // so that, for example, a subfolder of a tasks folder stays a tasks folder.
            var folderClass = "IPF.Note";

            if (!string.IsNullOrEmpty(parentFolderId)) {
                var properties = new PropertySet(BasePropertySet.IdOnly) {FolderSchema.FolderClass};
                var folderItem = GetFolder(parentFolderId, properties);
                // If the parent has no folder class, TryGetProperty leaves folderClass at its
                // default rather than the mail value.
                folderItem?.TryGetProperty(FolderSchema.FolderClass, out folderClass);
            }

            var folder = new Folder(GetExchangeService()) {
                FolderClass = folderClass, DisplayName = displayName
            };
            if (string.IsNullOrWhiteSpace(parentFolderId)) {
                folder.Save(WellKnownFolderName.MsgFolderRoot);
            }
            else {
                folder.Save(parentFolderId);
            }

            return folder.Id.UniqueId;
        }

        /// <summary>
        ///     Deletes the folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        public void DeleteFolder(string folderId) {
            var folder = Folder.Bind(GetExchangeService(), folderId);
            folder.Delete(DeleteMode.MoveToDeletedItems);
        }

        /// <summary>
        ///     Renames a folder.
        /// </summary>
        /// <param name="folderId">The id of the folder to rename.</param>
        /// <param name="folderName">The new name of the folder.</param>
        public void RenameFolder(string folderId, string folderName) {
            Requires.NotNullOrWhiteSpace(folderId, nameof(folderId));
            Requires.NotNullOrWhiteSpace(folderName, nameof(folderName));

            var folder = Folder.Bind(GetExchangeService(), folderId);
            folder.DisplayName = folderName;
            folder.Update();
        }

        /// <summary>
        ///     Gets the email items from the InBox folder.
        /// </summary>
        /// <param name="filterCollection">The filter used in the query.</param>
        /// <param name="view">Limits the data returned per page.</param>
        /// <returns>A list of items</returns>
        public Collection<Item> GetEmailItems(SearchFilter.SearchFilterCollection filterCollection, ItemView view) {
            return GetEmailItems(new FolderId(WellKnownFolderName.Inbox), filterCollection, view);
        }

        /// <summary>
        ///     Gets the email items.
        /// </summary>
        /// <param name="folderId">The ID of the folder where to look.</param>
        /// <param name="filterCollection">The filter used in the query.</param>
        /// <param name="view">Limits the data returned per page.</param>
        /// <returns>A list of items</returns>
        public Collection<Item> GetEmailItems(string folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view) {
            return GetEmailItems(new FolderId(folderId), filterCollection, view);
        }

        /// <summary>
        ///     Gets the email items.
        /// </summary>
        /// <param name="folderId">The unique identifier of the folder where the items are.</param>
        /// <param name="filterCollection">The filter collection.</param>
        /// <param name="view">The view.</param>
        /// <returns>A list of items</returns>
        public Collection<Item> GetEmailItems(FolderId folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view) {
            var service = GetExchangeService();
            // A null or empty filter falls back to the unfiltered FindItems, since the filtered
            // overload is only used when the collection has at least one filter.
            return filterCollection?.Count > 0
                ? service.FindItems(folderId, filterCollection, view).Items
                : service.FindItems(folderId, view).Items;
        }


        /// <summary>
        ///     Gets the email.
        /// </summary>
        /// <param name="id">The email id to get.</param>
        /// <returns>
        ///     <see cref="EmailMessage" />
        /// </returns>
        public EmailMessage GetEmail(string id) {
            return EmailMessage.Bind(GetExchangeService(), new ItemId(id));
        }

        /// <summary>
        ///     Creates an empty Email
        /// </summary>
        /// <param name="toAddresses">The intended recipient where the email will be sent.</param>
        /// <param name="subject">The email subject.</param>
        /// <param name="body">The content of the email.</param>
        /// <param name="ccAddresses">All the addresses to CC.</param>
        /// <param name="bccAddresses">All the addresses to BCC.</param>
        /// <param name="fromAddress">The from address.</param>
        /// <returns>The email's UniqueId that was created</returns>
        public string CreateEmail(string toAddresses = null, string subject = null, string body = null, string ccAddresses = null, string bccAddresses = null, string fromAddress = null) {
            var message = new EmailMessage(GetExchangeService()) {Subject = subject, Body = body};
            if (!string.IsNullOrWhiteSpace(toAddresses)) {
                message.ToRecipients.AddRange(ToAddressList(toAddresses));
            }

            if (!string.IsNullOrWhiteSpace(ccAddresses)) {
                message.CcRecipients.AddRange(ToAddressList(ccAddresses));
            }

            if (!string.IsNullOrWhiteSpace(bccAddresses)) {
                message.BccRecipients.AddRange(ToAddressList(bccAddresses));
            }

            if (!string.IsNullOrWhiteSpace(fromAddress)) {
                message.From = new EmailAddress(fromAddress);
            }

            message.Save();
            return message.Id.UniqueId;
        }

        /// <summary>
        ///     Replies to an Email.
        /// </summary>
        /// <param name="id">The email id.</param>
        /// <param name="body">The body to be added to the email.</param>
        /// <param name="replyAll">if set to <c>true</c> [reply all].</param>
        /// <returns>The email's UniqueId that was created</returns>
        /// <exception cref="BrokerException">Returned if the email is in an unsupported state</exception>
        public string CreateReplyEmail(string id, string body, bool replyAll) {
            Requires.NotNullOrWhiteSpace(id, nameof(id));

            var email = Item.Bind(GetExchangeService(), new ItemId(id));
            // The allowed response action is checked before replying, so items that cannot be
            // replied to fail with a broker error instead of a server fault.
            if (!replyAll && !email.AllowedResponseActions.HasFlag(ResponseActions.Reply)) {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.UnsupportedEntityStateForActionException, email.GetType().Name, CommonNameOf.MethodReply));
            }

            if (replyAll && !email.AllowedResponseActions.HasFlag(ResponseActions.ReplyAll)) {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.UnsupportedEntityStateForActionException, email.GetType().Name, CommonNameOf.PropReplyAll));
            }

            ResponseMessage responseMessage = null;
            // Only email messages and appointments can be replied to. Any other item type still
            // bound here ends in the not-found error below.
            if (email is EmailMessage emailMessage) {
                responseMessage = emailMessage.CreateReply(replyAll);
            }

            if (email is Appointment appointment) {
                responseMessage = appointment.CreateReply(replyAll);
            }

            if (responseMessage == null) {
                throw new BrokerException(ExceptionMessage.ExchangeItemNotFoundException);
            }

            if (!string.IsNullOrWhiteSpace(body)) {
                // The body goes in as a prefix above the quoted original. A blank body leaves the
                // reply with only the quoted text.
                responseMessage.BodyPrefix = body;
            }

            // The reply is saved as a draft, not sent, and the returned id is the draft's id.
            var msg = responseMessage.Save();
            return msg.Id.UniqueId;
        }

        /// <summary>
        ///     Send an Email
        /// </summary>
        /// <param name="id">The email id that will be sent.</param>
        public void SendEmail(string id) {
            var emailMessage = EmailMessage.Bind(GetExchangeService(), new ItemId(id));
            emailMessage.SendAndSaveCopy(WellKnownFolderName.SentItems);
        }

        /// <summary>
        ///     Creates a Forward Email
        /// </summary>
        /// <param name="id">The email id to forward.</param>
        /// <param name="toAddress">The target recipients of the email.</param>
        /// <param name="body">The body of the forwarded mail</param>
        /// <returns> The Unique Id of the created email</returns>
        /// <exception cref="BrokerException">Returned if the email is in an unsupported state</exception>
        public string CreateForwardEmail(string id, string toAddress, string body) {
            Requires.NotNullOrWhiteSpace(id, nameof(id));
            Requires.NotNullOrWhiteSpace(toAddress, nameof(toAddress));

            var email = EmailMessage.Bind(GetExchangeService(), new ItemId(id));
            if (!email.AllowedResponseActions.HasFlag(ResponseActions.Forward)) {
                throw new BrokerException(string.Format(CultureInfo.CurrentCulture, ExceptionMessage.UnsupportedEmailActionException, CommonNameOf.ActionForwarding));
            }

            var msg = email.CreateForward();
            if (!string.IsNullOrWhiteSpace(body)) {
                msg.BodyPrefix = body;
            }

            msg.ToRecipients.AddRange(ToAddressList(toAddress));
            var item = msg.Save();
            return item.Id.UniqueId;
        }

        /// <summary>
        ///     Converts a string with email addresses in a list of email addresses , the string list is semicolon filtered.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <returns>A list of email addresses</returns>
        private static IEnumerable<EmailAddress> ToAddressList(string addresses) {
            if (string.IsNullOrWhiteSpace(addresses)) {
                return Enumerable.Empty<EmailAddress>();
            }

            var list = new List<EmailAddress>();
            if (addresses.Contains(";")) {
                var splits = addresses.Split(';');
                foreach (var split in splits) {
                    // This relies on an implicit conversion from string to EmailAddress.
                    list.Add(split.Trim());
                }
            }
            else {
                list.Add(addresses);
            }

            return list;
        }

        /// <summary>
        ///     Deletes an Email
        /// </summary>
        /// <param name="id">The email to delete.</param>
        public void DeleteEmail(string id) {
            var message = EmailMessage.Bind(GetExchangeService(), new ItemId(id));
            message.Delete(DeleteMode.MoveToDeletedItems);
        }

        /// <summary>
        ///     Moves the email.
        /// </summary>
        /// <param name="id">Email Id.</param>
        /// <param name="folderId">Folder Id.</param>
        /// <returns>The Email's UniqueId</returns>
        public string MoveEmail(string id, string folderId) {
            var msg = EmailMessage.Bind(GetExchangeService(), new ItemId(id));
            var moved = msg.Move(new FolderId(folderId));
            // Move can return null, in which case this returns null instead of throwing.
            return moved?.Id?.UniqueId;
        }

        /// <summary>
        ///     Service : Get auto reply settings
        /// </summary>
        /// <returns>The automatic reply settings for the service account </returns>
        public OofSettings GetAutomaticReply() {
            // Automatic replies are read for the current User, which follows Impersonate and
            // ImpersonateRevert.
            return GetExchangeService().GetUserOofSettings(User);
        }


        /// <summary>
        ///     Service : Update auto reply settings
        /// </summary>
        /// <param name="automaticReplySettings">The automatic reply settings.</param>
        public void UpdateAutomaticReply(OofSettings automaticReplySettings) {
            try {
                GetExchangeService().SetUserOofSettings(User, automaticReplySettings);
            }
            catch (ArgumentException e) {
                // Invalid OOF settings surface as ArgumentException and are rethrown as a broker
                // error carrying the same message.
                throw new BrokerException(e.Message);
            }
        }

        /// <summary>
        ///     Gets the user email address.
        /// </summary>
        /// <returns>The email address of the user</returns>
        private string GetUserEmailAddress() {
            var service = GetExchangeService();
            var folderInbox = Folder.Bind(service, WellKnownFolderName.Inbox);
            // The inbox id is converted with an arbitrary mailbox string only so the service
            // returns the real mailbox owning that folder. The constructor uses this as the
            // original user, so each construction costs two server round trips.
            var alternateId = new AlternateId(IdFormat.EwsId, folderInbox.Id.UniqueId, UniqueId);
            var convertedId = (AlternateId) service.ConvertId(alternateId, IdFormat.EwsId);
            return convertedId.Mailbox;
        }

        /// <summary>
        ///     Returns a Categories list that the Outlook Client supports for Appointments,Emails and Tasks
        /// </summary>
        /// <returns>A CategoryItem list</returns>
        public List<CategoryItem> GetMasterCategoryList() {
            var categories = new List<CategoryItem>();
            // The category list is read from the "CategoryList" user configuration stored on the
            // Calendar folder as XML. Only elements named "category" (in any case) that have
            // attributes are used.
            var config = UserConfiguration.Bind(GetExchangeService(), "CategoryList", WellKnownFolderName.Calendar, UserConfigurationProperties.All);
            using (var stream = new MemoryStream(config.XmlData)) {
                using (var reader = new XmlTextReader(stream)) {
                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("category", StringComparison.InvariantCultureIgnoreCase) && reader.HasAttributes) {
                            var colorInd = 0;
                            // A missing, unparsable or out of range colour falls back to index 0.
                            // A valid colour is shifted up by one, so CategoryColors[0] is kept
                            // for "no colour", e.g. color="3" maps to CategoryColors[4].
                            if (!int.TryParse(reader.GetAttribute("color"), out colorInd) || colorInd < 0 || colorInd >= CategoryItem.CategoryColors.Length) {
                                colorInd = 0;
                            }
                            else {
                                colorInd++;
                            }

                            var guid = reader.GetAttribute("guid");
                            var name = reader.GetAttribute("name");
                            // new Guid throws if a category element has no guid attribute or a
                            // malformed one, which stops the whole list.
                            categories.Add(new CategoryItem(new Guid(guid), name, CategoryItem.CategoryColors[colorInd]));
                        }
                    }
                }
            }

            return categories;
        }

        #region Attachments

        /// <summary>
        ///     Add an attachment
        /// </summary>
        /// <param name="itemId">The Exchange Item Id</param>
        /// <param name="fileName">The file name</param>
        /// <param name="fileContent">The file content in base64</param>
        /// <param name="contentId">The content Id</param>
        public void AddAttachment(string itemId, string fileName, string fileContent, string contentId) {
            var item = Item.Bind(GetExchangeService(), new ItemId(itemId), BasePropertySet.IdOnly);
            // fileContent must be valid base64, otherwise FormatException is thrown before the
            // item is changed.
            var binary = Convert.FromBase64String(fileContent);
            var attch = item.Attachments.AddFileAttachment(fileName, binary);
            // A content id marks the attachment as inline so the body can reference it. Without
            // one it is a regular attachment.
            if (!string.IsNullOrWhiteSpace(contentId)) {
                attch.IsInline = true;
                attch.ContentId = contentId;
            }

            item.Update(ConflictResolutionMode.AutoResolve);
        }


        /// <summary>
        ///     Remove an attachment
        /// </summary>
        /// <param name="itemId">
        ///     The Exchange Item Id
        /// </param>
        /// <param name="attachmentId">
        ///     The attachment Id
        /// </param>
        public void DeleteAttachment(string itemId, string attachmentId) {
            var item = Item.Bind(GetExchangeService(), new ItemId(itemId), new PropertySet(ItemSchema.Attachments));
            // Attachment ids are compared case-sensitively. An unknown id returns without error or
            // server call.
            var attachment = item.Attachments.FirstOrDefault(i => i.Id.Equals(attachmentId, StringComparison.InvariantCulture));
            if (attachment == null) {
                return;
            }

            if (item.Attachments.Remove(attachment)) {
                item.Update(ConflictResolutionMode.AutoResolve);
            }
            else {
                throw new BrokerException(ExceptionMessage.CouldNotRemoveAttachment);
            }
        }


        /// <summary>
        ///     Get an attachment from an existing item
        /// </summary>
        /// <param name="itemId">The Exchange Item Id</param>
        /// <param name="attachmentId">The attachment Id</param>
        /// <returns>A new attachment</returns>
        public Attachment GetAttachment(string itemId, string attachmentId) {
            // Returns null when no attachment has the given id.
            return GettAttachments(itemId).FirstOrDefault(x => x.Id == attachmentId);
        }


        /// <summary>
        ///     Gets all attachment from an item.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns>A list of attachments</returns>
        public AttachmentCollection GettAttachments(string itemId) {
            var item = Item.Bind(GetExchangeService(), new ItemId(itemId), BasePropertySet.IdOnly);
            // Binding with IdOnly does not bring back attachments, so Load fetches the first-class
            // properties including them.
            item.Load();
            return item.Attachments;
        }

        #endregion Attachments

        #region Task

        #region Update

        /// <summary>
        ///     Service : Complete a Task
        /// </summary>
        /// <param name="taskId">The task ID.</param>
        public void CompleteTask(string taskId) {
            var task = Task.Bind(GetExchangeService(), taskId, new PropertySet(ItemSchema.Subject, TaskSchema.IsComplete, TaskSchema.PercentComplete, TaskSchema.Status));
            task.Status = TaskStatus.Completed;
            task.PercentComplete = 100;
            task.Update(ConflictResolutionMode.AutoResolve);
        }


        /// <summary>
        ///     Service : Create Task
        /// </summary>
        /// <param name="subject">
        ///     The subject of the task
        /// </param>
        /// <param name="isHtmlBody">
        ///     if true body is html , false otherwise
        /// </param>
        /// <param name="body">
        ///     Body of the task
        /// </param>
        /// <param name="reminderDate">
        ///     The reminder date of the task
        /// </param>
        /// <param name="startDate">
        ///     The start date of the task
        /// </param>
        /// <param name="dueDate">
        ///     The due date of the task
        /// </param>
        /// <param name="timeZone">
        ///     The time zone of the dates
        /// </param>
        /// <param name="sensitivity">
        ///     The task sensitivity level
        /// </param>
        /// <param name="status">
        ///     The task status , the CompletedDate must be updated manually
        /// </param>
        /// <param name="percentComplete">
        ///     The task completetion percentage
        /// </param>
        /// <param name="contacts">
        ///     Semicolon seperated list of contacts
        /// </param>
        /// <param name="companies">
        ///     Semicolon seperated list of companies
        /// </param>
        /// <param name="totalWork">
        ///     Total amount of work , in minutes
        /// </param>
        /// <param name="actualWork">
        ///     Actual amout of work consumed , in minutes
        /// </param>
        /// <param name="mileage">
        ///     Mileage
        /// </param>
        /// <param name="billing">
        ///     Any billing information
        /// </param>
        /// <param name="parentFolderId">
        ///     Unique id to the parent folder where the Task should be created.
        /// </param>
        /// <returns>
        ///     S String which corresponds to The unique ExchangeService Id of the created Task
        /// </returns>
        public string CreateTask(string subject, bool? isHtmlBody, string body, DateTime? reminderDate, DateTime? startDate, DateTime? dueDate, string timeZone, string sensitivity, string status, double? percentComplete,
            string contacts, string companies, int? totalWork, int? actualWork, string mileage, string billing, string parentFolderId, string onBehalfOf) {
            var bodyType = BodyType.HTML;
            // The body type defaults to HTML. Only an explicit false switches it to plain text.
            if (isHtmlBody.HasValue && !isHtmlBody.Value) {
                bodyType = BodyType.Text;
            }

            TimeZoneInfo tz = null;
            if (!string.IsNullOrWhiteSpace(timeZone)) {
                tz = GetTimeZone(timeZone);
            }

            var task = new Task(GetExchangeService(null, tz, onBehalfOf)) {
                Subject = subject,
                Body = new MessageBody(bodyType, body),
                StartDate = startDate,
                DueDate = dueDate ?? startDate,
                TotalWork = totalWork,
                ActualWork = actualWork,
                Mileage = mileage,
                BillingInformation = billing
            };

            if (reminderDate.HasValue) {
                task.IsReminderSet = true;
                task.ReminderDueBy = reminderDate.Value;
            }

            // Unrecognised sensitivity or status values fall back to Normal and NotStarted rather
            // than failing.
            task.Sensitivity = EnumHelper<Sensitivity>.TryParse(sensitivity, true, out var sensitivityParsed) ? sensitivityParsed : Sensitivity.Normal;
            task.Status = EnumHelper<TaskStatus>.TryParse(status, true, out var statusParsed) ? statusParsed : TaskStatus.NotStarted;
            if (percentComplete.HasValue) {
                task.PercentComplete = percentComplete.Value;
                // Percent and status are kept consistent: 0 or less forces NotStarted at 0, a
                // value above 0 and below 1 moves NotStarted or Completed to InProgress, and 100
                // or more forces Completed at 100. Values from 1 to just under 100 keep the given
                // status.
                if (task.PercentComplete <= 0) {
                    if (task.Status == TaskStatus.InProgress || task.Status == TaskStatus.Completed) {
                        task.Status = TaskStatus.NotStarted;
                        task.PercentComplete = 0;
                    }
                }

                if (task.PercentComplete > 0 && task.PercentComplete < 1) {
                    if (task.Status == TaskStatus.NotStarted || task.Status == TaskStatus.Completed) {
                        task.Status = TaskStatus.InProgress;
                    }
                }

                if (task.PercentComplete >= 100) {
                    task.Status = TaskStatus.Completed;
                    task.PercentComplete = 100;
                }
            }

            var seps = new[] {";"};
            if (!string.IsNullOrWhiteSpace(contacts)) {
                // Empty entries between semicolons are dropped, but the names are not trimmed
                // here, unlike UpdateTask.
                task.Contacts.AddRange(contacts.Split(seps, StringSplitOptions.RemoveEmptyEntries));
            }

            if (!string.IsNullOrWhiteSpace(companies)) {
                task.Companies.AddRange(companies.Split(seps, StringSplitOptions.RemoveEmptyEntries));
            }

            if (string.IsNullOrWhiteSpace(parentFolderId)) {
                task.Save();
            }
            else {
                task.Save(new FolderId(parentFolderId));
            }

            return task.Id.UniqueId;
        }


        /// <summary>
        ///     Deletes the task.
        /// </summary>
        /// <param name="id">The task ID.</param>
        public void DeleteTask(string id) {
            var task = Task.Bind(GetExchangeService(), new ItemId(id));
            task.Delete(DeleteMode.MoveToDeletedItems);
        }


        /// <summary>
        ///     Gets the tasks.
        /// </summary>
        /// <param name="filterCollection">The filter collection.</param>
        /// <param name="view">The view.</param>
        /// <returns>A list of items</returns>
        public Collection<Item> GetTasks(SearchFilter.SearchFilterCollection filterCollection, ItemView view) {
            return GetTasks(new FolderId(WellKnownFolderName.Tasks), filterCollection, view);
        }

        /// <summary>
        ///     Gets the tasks.
        /// </summary>
        /// <param name="folderId">The ID of the folder where to look.</param>
        /// <param name="filterCollection">The filter used in the query.</param>
        /// <param name="view">Limits the data returned per page.</param>
        /// <returns>A list of items</returns>
        public Collection<Item> GetTasks(string folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view) {
            return GetTasks(new FolderId(folderId), filterCollection, view);
        }

        /// <summary>
        ///     Gets the tasks.
        /// </summary>
        /// <param name="folderId">The folder Id.</param>
        /// <param name="filterCollection">The filter collection.</param>
        /// <param name="view">The view.</param>
        /// <returns>A list of tasks</returns>
        public Collection<Item> GetTasks(FolderId folderId, SearchFilter.SearchFilterCollection filterCollection, ItemView view) {
            var service = GetExchangeService();
            // Deep traversal returns every nested subfolder, at any depth, of the given task
            // folder.
            var folderViewStub = new FolderView(int.MaxValue) {Traversal = FolderTraversal.Deep};

            //search for the folders in the Task folder
            var taskFolders = service.FindFolders(folderId, folderViewStub);

            //Function for checking against if the Task Folder has Filters
            //if so execute the findItems(FolderId, SearchFilter, View) otherwise FindItems(FolderId,View)
            var getItems = new Func<FolderId, FindItemsResults<Item>>(id => filterCollection?.Count > 0
                    ? service.FindItems(id, filterCollection, view)
                    : service.FindItems(id, view)
            );

            //Get items from the root Task folder
            var findItems = new List<Item>(getItems(folderId)?.Items);

            //iterate in all sub folders and  find items
            foreach (var subFolder in taskFolders) {
                // A subfolder can push the total past PageSize, so the list is cut back to
                // PageSize below, e.g. 40 + 30 with PageSize 50 returns 50.
                if (findItems.Count < _serviceSettings.PageSize) {
                    // Each query reuses the same view, so its offset and page size apply to each
                    // folder separately.
                    findItems.AddRange(getItems(subFolder.Id));
                }
            }

            if (findItems.Count > _serviceSettings.PageSize) {
                return new Collection<Item>(findItems.Take(_serviceSettings.PageSize).ToList());
            }

            return new Collection<Item>(findItems);
        }

        /// <summary>
        ///     Gets the task.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <returns>A Task</returns>
        public Task GetTask(string taskId) {
            return Task.Bind(GetExchangeService(), new ItemId(taskId));
        }

        /// <summary>
        ///     Moves the task.
        /// </summary>
        /// <param name="taskId">
        ///     The id of the task to move.
        /// </param>
        /// <param name="folderId">
        ///     The destination folder.
        /// </param>
        public void MoveTask(string taskId, string folderId) {
            var task = Task.Bind(GetExchangeService(), new ItemId(taskId), BasePropertySet.IdOnly);
            task?.Move(new FolderId(folderId));
        }

        /// <summary>
        ///     Service : Updates The Task
        ///     Only the changed fields are to be provided.
        /// </summary>
        /// <param name="taskId">
        ///     The unique id of the task
        /// </param>
        /// <param name="subject">
        ///     The subject of the task
        /// </param>
        /// <param name="isBodyHtml">
        ///     if true body is html , false otherwise
        /// </param>
        /// <param name="body">
        ///     Body of the task
        /// </param>
        /// <param name="reminderDate">
        ///     The reminder date of the task
        /// </param>
        /// <param name="startDate">
        ///     The start date of the task
        /// </param>
        /// <param name="dueDate">
        ///     The due date of the task
        /// </param>
        /// <param name="timeZone">
        ///     The time zone of the dates
        /// </param>
        /// <param name="sensitivity">
        ///     The task sensitivity level
        /// </param>
        /// <param name="status">
        ///     The task status , the CompletedDate must be updated manually
        /// </param>
        /// <param name="percentComplete">
        ///     The task completetion percentage
        /// </param>
        /// <param name="completedDate">
        ///     The task completion date
        /// </param>
        /// <param name="contacts">
        ///     Semicolon separated list of contacts
        /// </param>
        /// <param name="companies">
        ///     Semicolon separated list of companies
        /// </param>
        /// <param name="totalWork">
        ///     Total amount of work , in minutes
        /// </param>
        /// <param name="actualWork">
        ///     Actual amout of work consumed , in minutes
        /// </param>
        /// <param name="mileage">
        ///     Mileage
        /// </param>
        /// <param name="billing">
        ///     Any billing information
        /// </param>
        public void UpdateTask(string taskId, string subject, bool? isBodyHtml, string body, DateTime? reminderDate, DateTime? startDate, DateTime? dueDate, string timeZone, string sensitivity, string status, double? percentComplete,
            DateTime? completedDate, string contacts, string companies, int? totalWork, int? actualWork, string mileage, string billing) {
            TimeZoneInfo tz = null;
            if (!string.IsNullOrWhiteSpace(timeZone)) {
                tz = GetTimeZone(timeZone);
            }

            var task = Task.Bind(GetExchangeService(null, tz), taskId,
                new PropertySet(ItemSchema.Subject, ItemSchema.Body, ItemSchema.Preview, TaskSchema.StartDate, TaskSchema.DueDate, ItemSchema.ReminderDueBy, TaskSchema.CompleteDate, TaskSchema.Contacts, ItemSchema.ConversationId,
                    ItemSchema.DateTimeCreated, ItemSchema.DateTimeReceived, ItemSchema.DateTimeSent, ItemSchema.DisplayTo, ItemSchema.DisplayCc, ItemSchema.HasAttachments, ItemSchema.IsFromMe, TaskSchema.IsComplete,
                    TaskSchema.IsRecurring, TaskSchema.IsTeamTask, TaskSchema.Status, TaskSchema.Companies)
            );

            if (!string.IsNullOrEmpty(subject)) {
                task.Subject = subject;
            }

            // With isBodyHtml unset, the existing body type is kept. A new body is written in that
            // type, and with no new body only the type is switched.
            var bodyType = task.Body.BodyType;
            if (isBodyHtml.HasValue) {
                bodyType = isBodyHtml.Value ? BodyType.HTML : BodyType.Text;
            }

            if (body != null) {
                task.Body = new MessageBody(bodyType, body);
            }
            else if (task.Body.BodyType != bodyType) {
                task.Body.BodyType = bodyType;
            }

            if (reminderDate.HasValue) {
                task.IsReminderSet = true;
                task.ReminderDueBy = reminderDate.Value;
            }

            if (startDate.HasValue) {
                task.StartDate = startDate.Value;
            }

            if (dueDate.HasValue) {
                task.DueDate = dueDate.Value;
            }

            // A new start date without a due date also moves the due date to the start date,
            // overwriting any due date already stored.
            if (startDate.HasValue && !dueDate.HasValue) {
                task.DueDate = startDate.Value;
            }

            // Blank or unrecognised sensitivity and status are ignored, keeping the stored values,
            // unlike CreateTask's defaults.
            if (!string.IsNullOrWhiteSpace(sensitivity) && EnumHelper<Sensitivity>.TryParse(sensitivity, true, out var sensitivityParsed)) {
                task.Sensitivity = sensitivityParsed;
            }

            if (!string.IsNullOrWhiteSpace(status) && EnumHelper<TaskStatus>.TryParse(status, true, out var statusParsed)) {
                task.Status = statusParsed;
            }

            if (percentComplete.HasValue) {
                task.PercentComplete = percentComplete.Value;
                // The same percent and status rules as CreateTask apply. Reaching 100 also stamps
                // the local current time as completion date, if none is set.
                if (percentComplete.Value <= 0) {
                    if (task.Status == TaskStatus.InProgress || task.Status == TaskStatus.Completed) {
                        task.Status = TaskStatus.NotStarted;
                        task.PercentComplete = 0;
                    }
                }

                if (percentComplete.Value > 0 && percentComplete.Value < 1) {
                    if (task.Status == TaskStatus.NotStarted || task.Status == TaskStatus.Completed) {
                        task.Status = TaskStatus.InProgress;
                    }
                }

                if (percentComplete.Value >= 100) {
                    task.Status = TaskStatus.Completed;
                    task.PercentComplete = 100;
                    if (!task.CompleteDate.HasValue) {
                        task.CompleteDate = DateTime.Now;
                    }
                }
            }

            // An explicit completedDate is applied last, so it overrides the date stamped above.
            if (completedDate.HasValue) {
                task.CompleteDate = completedDate;
            }

            var seps = new[] {";"};
            // A non-null string replaces the whole list, so an empty string clears all contacts or
            // companies, while null leaves them as they are.
            if (contacts != null) {
                task.Contacts.Clear();
                foreach (var contact in contacts.Split(seps, StringSplitOptions.RemoveEmptyEntries)) {
                    task.Contacts.Add(contact.Trim());
                }
            }

            if (companies != null) {
                task.Companies.Clear();
                foreach (var company in companies.Split(seps, StringSplitOptions.RemoveEmptyEntries)) {
                    task.Companies.Add(company.Trim());
                }
            }

            if (totalWork.HasValue) {
                // Zero or negative work values clear the field. Null leaves it unchanged.
                task.TotalWork = totalWork.Value > 0 ? totalWork.Value : (int?) null;
            }

            if (actualWork.HasValue) {
                task.ActualWork = actualWork.Value > 0 ? actualWork.Value : (int?) null;
            }

            if (mileage != null) {
                task.Mileage = mileage;
            }

            if (billing != null) {
                task.BillingInformation = billing;
            }

            task.Update(ConflictResolutionMode.AutoResolve);
        }

        #endregion Update

        #endregion Task

        #region Calendar

        #region Get

        /// <summary>
        ///     Get all the Appointments
        /// </summary>
        /// <param name="fromDate">
        ///     The start date.
        /// </param>
        /// <param name="toDate">
        ///     The end date.
        /// </param>
        /// <param name="itemView">
        ///     The data view of the app.
        /// </param>
        /// <returns>
        ///     List of the  <see cref="Appointment" />
        /// </returns>
        public List<Appointment> GetAppointments(DateTime fromDate, DateTime toDate, CalendarView itemView) {
            // The date arguments are unused. The range comes only from itemView.
            return CalendarFolder.Bind(GetExchangeService(), WellKnownFolderName.Calendar, PropertySet.FirstClassProperties)
                .FindAppointments(itemView).Items.ToList();
        }

        /// <summary>
        ///     Gets an Appointment
        /// </summary>
        /// <param name="id">
        ///     The Appointment Id.
        /// </param>
        /// <param name="propertySet">
        ///     The properties to load.
        /// </param>
        /// <returns>
        ///     The <see cref="Appointment" />
        /// </returns>
        public Appointment GetAppointment(string id, PropertySet propertySet) {
            return Appointment.Bind(GetExchangeService(), new ItemId(id), propertySet);
        }

        #endregion Get

        #region Delete

        /// <summary>
        ///     Delete Appointment
        /// </summary>
        /// <param name="appointmentId">
        ///     The Appointment Id.
        /// </param>
        public void DeleteAppointment(string appointmentId) {
            Requires.NotNullOrWhiteSpace(appointmentId, nameof(appointmentId));
            var item = Appointment.Bind(GetExchangeService(), (ItemId) appointmentId);
            item.Delete(DeleteMode.MoveToDeletedItems);
        }

        #endregion Delete

        #region Create

        /// <summary>
        ///     Gets or creates a free busy status.
        /// </summary>
        /// <param name="statusName">Name of the status.</param>
        /// <returns>The LegacyFreeBusyStatus according to the passed status name</returns>
        private static LegacyFreeBusyStatus ParseOrDefaultBusyStatus(string statusName) {
            // A blank or unknown status falls back to Busy.
            if (string.IsNullOrWhiteSpace(statusName)) {
                return LegacyFreeBusyStatus.Busy;
            }

            return !EnumHelper<LegacyFreeBusyStatus>.TryParse(statusName, true, out var freeBusyStatus) ? LegacyFreeBusyStatus.Busy : freeBusyStatus;
        }

        /// <summary>
        ///     Adds every semicolon separated attendee to the collection.
        /// </summary>
        /// <param name="attendeeCollection">The attendee collection.</param>
        /// <param name="attendeeSource">The semicolon separated attendees.</param>
        private static void PopulateAttendeeCollection(AttendeeCollection attendeeCollection, string attendeeSource) {
            if (string.IsNullOrWhiteSpace(attendeeSource)) {
                return;
            }

            foreach (var attendee in attendeeSource.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries)) {
                attendeeCollection.Add(attendee);
            }
        }

        /// <summary>
        ///     Service: Creates an HTTP Appointment
        ///     Exchange Service: Creates an ExchangeService Appointment
        /// </summary>
        /// <param name="data">
        ///     An AppointmentData Reference
        /// </param>
        /// <returns>Id from the created Appointment</returns>
        public string CreateAppointment(AppointmentData data) {
            Requires.NotNull(data, nameof(data));

            // Both dates are required here, unlike UpdateAppointment, which falls back to the
            // stored ones.
            if (data.StartDate == null || data.EndDate == null) {
                throw new BrokerException("Meeting requires that a Start and End date be supplied.");
            }

            // Missing reminders and those under one minute default to 15 minutes before the start.
            if (data.ReminderMinutesBeforeStart == null || data.ReminderMinutesBeforeStart < 1) {
                data.ReminderMinutesBeforeStart = 15;
            }

            var meeting = new Appointment(GetExchangeService(null, null, data.OnBehalfOf)) {
                Subject = data.Subject,
                Body = data.Body,
                Location = data.Location,
                ReminderMinutesBeforeStart = data.ReminderMinutesBeforeStart ?? 15,
                Sensitivity = Sensitivity.Normal
            };
            // All-day events run from midnight of the start date to midnight after the end date,
            // e.g. 3 May 14:00 to 4 May 09:00 becomes 3 May 00:00 to 5 May 00:00. Their busy
            // status defaults to OOF rather than Busy.
            if (data.IsAllDayEvent == true) {
                meeting.IsAllDayEvent = true;
                meeting.Start = data.StartDate.Value.Date;
                meeting.End = data.EndDate.Value.Date.AddHours(24);
                meeting.LegacyFreeBusyStatus = !string.IsNullOrWhiteSpace(data.BusyStatus) ? ParseOrDefaultBusyStatus(data.BusyStatus) : LegacyFreeBusyStatus.OOF;
            }
            else {
                meeting.IsAllDayEvent = false;
                meeting.Start = data.StartDate.Value;
                meeting.End = data.EndDate.Value;
                meeting.LegacyFreeBusyStatus = ParseOrDefaultBusyStatus(data.BusyStatus);
            }

            // GetTimeZone rejects a blank id, so it is only called when data.TimeZone is supplied.
            var timeZone = string.IsNullOrWhiteSpace(data.TimeZone) ? null : GetTimeZone(data.TimeZone);
            if (timeZone != null) {
                meeting.StartTimeZone = timeZone;
                meeting.EndTimeZone = timeZone;
            }

            meeting.RequiredAttendees.PopulateFromCombinedString(data.RequiredAttendees);
            meeting.OptionalAttendees.PopulateFromCombinedString(data.OptionalAttendees);

            if (!string.IsNullOrWhiteSpace(data.Category)) {
                foreach (var category in data.Category.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries)) {
                    meeting.Categories.Add(category);
                }
            }

            // The same link is written to the legacy online-meeting property, NetShowUrl and the
            // public-strings external link, so clients reading any one of them find it.
            if (!string.IsNullOrWhiteSpace(data.OnlineMeetingUrl)) {
                //OC
                var ocProperty = new ExtendedPropertyDefinition(new Guid("{00020329-0000-0000-C000-000000000046}"), "UCMeetingSetting", MapiPropertyType.String);
                meeting.SetExtendedProperty(ocProperty, data.OnlineMeetingUrl);

                meeting.NetShowUrl = data.OnlineMeetingUrl;

                //365 E5
                var exProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "OnlineMeetingExternalLink", MapiPropertyType.String);
                meeting.SetExtendedProperty(exProperty, data.OnlineMeetingUrl);
            }

            //Avoiding this cast to HttpWebRequest cast by only setting this if it's not null
            if (data.AllowNewTimeProposal.HasValue) {
                meeting.AllowNewTimeProposal = data.AllowNewTimeProposal.Value;
            }

            //Avoiding this cast to HttpWebRequest cast by only setting this if it's not null
            if (data.IsResponseRequested.HasValue) {
                meeting.IsResponseRequested = data.IsResponseRequested.Value;
            }

            //if the attendees lists are not empty all of them will receive an invitation
            if (string.IsNullOrWhiteSpace(data.RequiredAttendees) && string.IsNullOrWhiteSpace(data.OptionalAttendees)) {
                meeting.Save(SendInvitationsMode.SendToNone);
            }
            else {
                meeting.Save(SendInvitationsMode.SendToAllAndSaveCopy);
            }

            return meeting.Id.UniqueId;
        }

        #endregion Create

        #region Update

        /// <summary>
        ///     Service : Update Appointment
        /// </summary>
        /// <param name="id">
        ///     The Appointment Id.
        /// </param>
        /// <param name="data">
        ///     The <see cref="AppointmentData" />
        /// </param>
        public void UpdateAppointment(string id, AppointmentData data) {
            var meeting = GetAppointment(id, PropertySet.FirstClassProperties);

            if (!string.IsNullOrWhiteSpace(data.Subject)) {
                meeting.Subject = data.Subject;
            }

            if (!string.IsNullOrWhiteSpace(data.Body)) {
                meeting.Body = data.Body;
            }

            // A missing start or end keeps the stored value, and the resulting range must not be
            // reversed. Equal start and end are allowed.
            var start = data.StartDate ?? meeting.Start;
            var end = data.EndDate ?? meeting.End;
            if (end < start) {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.InvalidDateRangeException, CommonNameOf.PropEndDate, CommonNameOf.PropStartDate));
            }

            if (data.IsAllDayEvent == true) {
                meeting.IsAllDayEvent = true;
                meeting.Start = start.Date;
                meeting.End = end.Date.AddHours(24);
                meeting.LegacyFreeBusyStatus = !string.IsNullOrWhiteSpace(data.BusyStatus) ? ParseOrDefaultBusyStatus(data.BusyStatus) : LegacyFreeBusyStatus.OOF;
            }
            else {
                meeting.IsAllDayEvent = false;
                meeting.Start = start;
                meeting.End = end;
                meeting.LegacyFreeBusyStatus = ParseOrDefaultBusyStatus(data.BusyStatus);
            }

            // Attendees are added through the extension with whatever it parses from the strings.
            // Existing attendees are not cleared here.
            meeting.RequiredAttendees.PopulateFromCombinedString(data.RequiredAttendees);
            meeting.OptionalAttendees.PopulateFromCombinedString(data.OptionalAttendees);

            if (!string.IsNullOrWhiteSpace(data.Location)) {
                meeting.Location = data.Location;
            }

            // A reminder of 0 is accepted on update, unlike on create.
            if (data.ReminderMinutesBeforeStart.HasValue && data.ReminderMinutesBeforeStart.Value >= 0) {
                meeting.ReminderMinutesBeforeStart = data.ReminderMinutesBeforeStart.Value;
            }

            if (!string.IsNullOrWhiteSpace(data.Category)) {
                meeting.Categories.Clear(); // else .Add only adds the categories that don't already exist
                var categories = data.Category.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var category in categories) {
                    meeting.Categories.Add(category);
                }
            }

            if (!string.IsNullOrWhiteSpace(data.OnlineMeetingUrl)) {
                //365 E5
                var exProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "OnlineMeetingExternalLink", MapiPropertyType.String);
                meeting.NetShowUrl = data.OnlineMeetingUrl;
                meeting.SetExtendedProperty(exProperty, data.OnlineMeetingUrl);

                //OC
                var ocProperty = new ExtendedPropertyDefinition(new Guid("{00020329-0000-0000-C000-000000000046}"), "UCMeetingSetting", MapiPropertyType.String);
                meeting.SetExtendedProperty(ocProperty, data.OnlineMeetingUrl);
            }

            //Avoiding this cast to HttpWebRequest cast by only setting this if it's not null
            if (data.AllowNewTimeProposal.HasValue) {
                meeting.AllowNewTimeProposal = data.AllowNewTimeProposal.Value;
            }

            //Avoiding this cast to HttpWebRequest cast by only setting this if it's not null
            if (data.IsResponseRequested.HasValue) {
                meeting.IsResponseRequested = data.IsResponseRequested.Value;
            }

            // The update overwrites server-side changes and always notifies every attendee.
            meeting.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
        }

        #endregion Update

        #region Accept/Decline

        /// <summary>
        ///     Service : Cancel Appointment
        /// </summary>
        /// <param name="id">
        ///     The unique id of the task
        /// </param>
        /// <param name="reason">
        ///     reason for cancelation
        /// </param>
        public void CancelAppointment(string id, string reason) {
            var meeting = Appointment.Bind(GetExchangeService(), id, PropertySet.FirstClassProperties);
            // Only meetings with attendees can be cancelled. A plain appointment is rejected.
            if (!meeting.IsMeeting) {
                throw new BrokerException(ExceptionMessage.CancelAppointmentException);
            }

            if (!string.IsNullOrWhiteSpace(reason)) {
                meeting.CancelMeeting(reason);
            }
            else {
                meeting.CancelMeeting();
            }
        }


        /// <summary>
        ///     Service : Accepts The appointment
        /// </summary>
        /// <param name="id">
        ///     The id of the appointment
        /// </param>
        /// <param name="sendResponse">
        ///     if true sends a confirmation email
        /// </param>
        public void AcceptAppointment(string id, bool sendResponse) {
            var appointment = Appointment.Bind(GetExchangeService(), id, PropertySet.IdOnly);
            appointment.Accept(sendResponse);
        }

        /// <summary>
        ///     Service : Decline The appointment
        /// </summary>
        /// <param name="id">
        ///     The id of the appointment
        /// </param>
        /// <param name="sendResponse">
        ///     if true sends a decline email
        /// </param>
        public void DeclineAppointment(string id, bool sendResponse) {
            var appointment = Appointment.Bind(GetExchangeService(), id, PropertySet.IdOnly);
            appointment.Decline(sendResponse);
        }


        /// <summary>
        ///     Service : Accepts The appointment but its kind of ...probably not.
        /// </summary>
        /// <param name="id">
        ///     The id of the appointment
        /// </param>
        /// <param name="sendResponse">
        ///     if true sends a tentative confirmation email
        /// </param>
        public void AcceptTentatively(string id, bool sendResponse) {
            var appointment = Appointment.Bind(GetExchangeService(), id, PropertySet.IdOnly);
            appointment.AcceptTentatively(sendResponse);
        }

        #endregion Accept/Decline

        #region TimeZone

        /// <summary>
        ///     Service : Get TimeZones
        /// </summary>
        /// <returns>A collection of time zones</returns>
        public ReadOnlyCollection<TimeZoneInfo> GetTimeZones() {
            return TimeZoneInfo.GetSystemTimeZones();
        }

        /// <summary>
        ///     Service : Get TimeZone
        /// </summary>
        /// <param name="id">
        ///     The time zone id
        /// </param>
        /// <returns>
        ///     <see cref="TimeZoneInfo" />
        /// </returns>
        public TimeZoneInfo GetTimeZone(string id) {
            Requires.NotNullOrWhiteSpace(id, nameof(id));

            try {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (TimeZoneNotFoundException) {
                // The system zone cache can be stale, so it is cleared and the lookup retried
                // once. A second miss throws TimeZoneNotFoundException to the caller.
                TimeZoneInfo.ClearCachedData();
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
        }

        #endregion TimeZone

        #region Attendees

        /// <summary>
        ///     Get the attendees for a given appointment
        /// </summary>
        /// <param name="meetingid">The appointment unique Id</param>
        /// <returns>A list of attendees information</returns>
        public List<AttendeeData> GetAttendees(string meetingid) {
            Requires.NotNullOrWhiteSpace(meetingid, nameof(meetingid));

            var attendees = new List<AttendeeData>();
            var appointment = Appointment.Bind(GetExchangeService(), new ItemId(meetingid));
            if (appointment.RequiredAttendees != null) {
                foreach (var attendee in appointment.RequiredAttendees) {
                    attendees.Add(new AttendeeData {
                        Name = attendee.Name,
                        EmailAddress = attendee.Address,
                        Required = true,
                        MeetingResponseType = attendee.ResponseType
                    });
                }
            }

            if (appointment.OptionalAttendees != null) {
                foreach (var attendee in appointment.OptionalAttendees) {
                    attendees.Add(new AttendeeData {
                        Name = attendee.Name,
                        EmailAddress = attendee.Address,
                        Required = false,
                        MeetingResponseType = attendee.ResponseType
                    });
                }
            }

            return attendees;
        }

        /// <summary>
        ///     Add a new attendee to an appointment
        /// </summary>
        /// <param name="meetingId">The appointment Id</param>
        /// <param name="attendeeData">The attendee</param>
        public void AddAttendee(string meetingId, AttendeeData attendeeData) {
            Requires.NotNullOrWhiteSpace(meetingId, nameof(meetingId));
            Requires.NotNull(attendeeData, nameof(attendeeData));
            Requires.NotNull(attendeeData.EmailAddress, nameof(attendeeData.EmailAddress));

            var appointment = Appointment.Bind(GetExchangeService(), new ItemId(meetingId));
            if (attendeeData.Required) {
                // EmailAddress may hold several addresses combined in one string, all added with
                // the same required or optional role.
                appointment.RequiredAttendees.PopulateFromCombinedString(attendeeData.EmailAddress);
            }
            else {
                appointment.OptionalAttendees.PopulateFromCombinedString(attendeeData.EmailAddress);
            }

            appointment.Update(ConflictResolutionMode.AutoResolve);
        }

        /// <summary>
        ///     Remove an attendee from an appointment
        /// </summary>
        /// <param name="appointmentId">The appointment unique Id</param>
        /// <param name="email">The attendee email</param>
        public void RemoveAttendee(string appointmentId, string email) {
            Requires.NotNullOrWhiteSpace(appointmentId, nameof(appointmentId));
            Requires.NotNullOrWhiteSpace(email, nameof(email));
            var appointment = Appointment.Bind(GetExchangeService(), new ItemId(appointmentId));
            var requiredAttendee = appointment.RequiredAttendees.GetAttendeeByAddress(email);
            if (requiredAttendee != null) {
                appointment.RequiredAttendees.Remove(requiredAttendee);
            }

            var optionalAttendee = appointment.OptionalAttendees.GetAttendeeByAddress(email);
            if (optionalAttendee != null) {
                appointment.OptionalAttendees.Remove(optionalAttendee);
            }

            // The address is removed from every attendee list it appears in, including resources.
            // The update is sent only if something was actually removed.
            var resAttendee = appointment.Resources.GetAttendeeByAddress(email);
            if (resAttendee != null) {
                appointment.Resources.Remove(resAttendee);
            }

            if (appointment.IsDirty) {
                appointment.Update(ConflictResolutionMode.AutoResolve);
            }
        }

        #endregion Attendees

        #region FreeBusy

        public List<AppointmentData> GetSuggestedAppointments(MeetingSearchCriteria criteria) {
            // The organizer and at least one required attendee must give valid addresses,
            // otherwise no availability request is made.
            var organizerMails = criteria.Organizer.SplitToValidEmails();
            if (organizerMails == null || organizerMails.Length == 0) {
                throw new BrokerException(string.Format(ExceptionMessage.RequiredEmailFormat, CommonNameOf.PhraseOrganizer));
            }

            var requiredAttendeeMails = criteria.RequiredAttendees.SplitToValidEmails();
            if (requiredAttendeeMails == null || requiredAttendeeMails.Length == 0) {
                throw new BrokerException(string.Format(ExceptionMessage.RequiredEmailFormat, CommonNameOf.PhraseRequiredAttendee));
            }

            // The suggestion window must start and end exactly at midnight and span at least one
            // full day in UTC, e.g. 2024-05-01 00:00 to 2024-05-02 00:00 passes, while 09:00 to
            // 17:00 on one day fails. Null dates are rejected here so the later .Value reads
            // cannot throw.
            if (criteria.StartDate == null || criteria.EndDate == null || criteria.StartDate.Value.TimeOfDay != TimeSpan.Zero || criteria.EndDate.Value.TimeOfDay != TimeSpan.Zero
                || criteria.EndDate.Value.ToUniversalTime() - criteria.StartDate.Value.ToUniversalTime() < TimeSpan.FromDays(1)) {
                throw new BrokerException(string.Format(ExceptionMessage.StartAndEndDatesBothOnMidnight, CommonNameOf.PropStartDate, CommonNameOf.PropEndDate));
            }

            //optional
            var requiredAttendees = criteria.OptionalAttendees.SplitToValidEmails();
            var resources = criteria.Resources.SplitToValidEmails();
            var room = criteria.Room.SplitToValidEmails();
            var peopleList = new List<AttendeeInfo>(organizerMails.Select(e => new AttendeeInfo(e, MeetingAttendeeType.Organizer, false)));
            peopleList.AddRange(requiredAttendeeMails.Select(e => new AttendeeInfo(e, MeetingAttendeeType.Required, false)));
            peopleList.AddRange(requiredAttendees.Select(e => new AttendeeInfo(e, MeetingAttendeeType.Optional, false)));
            peopleList.AddRange(resources.Select(e => new AttendeeInfo(e, MeetingAttendeeType.Resource, false)));
            peopleList.AddRange(room.Select(e => new AttendeeInfo(e, MeetingAttendeeType.Room, false)));
            // Suggestions are limited to 20 per day, none outside working hours, with free/busy
            // merged in 15 minute steps.
            var options = new AvailabilityOptions {
                GoodSuggestionThreshold = 49,
                MaximumNonWorkHoursSuggestionsPerDay = 0,
                MaximumSuggestionsPerDay = 20,
                MergedFreeBusyInterval = 15
            };

            if (criteria.MeetingDuration > 0) {
                options.MeetingDuration = criteria.MeetingDuration;
            }

            options.DetailedSuggestionsWindow = new TimeWindow(criteria.StartDate.Value, criteria.EndDate.Value);
            options.CurrentMeetingTime = criteria.CurrentMeetingDate;

            TimeZoneInfo tz = null;
            if (!string.IsNullOrWhiteSpace(criteria.TimeZone)) {
                tz = GetTimeZone(criteria.TimeZone);
            }

            // Availability is always requested with this fixed version, whatever version the other
            // calls use.
            const ExchangeVersion version = ExchangeVersion.Exchange2007_SP1;
            var results = GetExchangeService(version, tz).GetUserAvailability(peopleList, options.DetailedSuggestionsWindow, AvailabilityData.FreeBusyAndSuggestions, options);

            var suggestions = new List<AppointmentData>();
            foreach (var suggestion in results.Suggestions) {
                foreach (var timeSuggestion in suggestion.TimeSuggestions) {
                    // EndDate is MeetingTime plus MeetingDuration minutes, e.g. 10:00 with 30
                    // gives 10:30. If MeetingDuration is 0 or less, the range is empty or
                    // reversed, because the option above is then left at the library default.
                    var appt = new AppointmentData {
                        StartDate = timeSuggestion.MeetingTime, EndDate = timeSuggestion.MeetingTime.AddMinutes(criteria.MeetingDuration), IsWorkTime = timeSuggestion.IsWorkTime, Quality = timeSuggestion.Quality.ToString()
                    };
                    var dateRange = new DateRange(appt.StartDate.Value, appt.EndDate.Value);
                    var availableAttendees = new List<AttendeeInfo>();
                    var unavailableAttendees = new List<AttendeeInfo>();
                    // AttendeesAvailability is read by index and paired with peopleList[i], so
                    // peopleList must keep the same order it was sent in: organizer, required,
                    // optional, resources, rooms. Reordering either list would attach availability
                    // to the wrong person.
                    for (var i = 0; i < results.AttendeesAvailability.Count; i++) {
                        var avl = results.AttendeesAvailability[i];
                        var attendee = peopleList[i];
                        var anyConflict = false;
                        // An attendee counts as unavailable when any of their calendar events
                        // intersects the suggested slot, whatever the event's free/busy type.
                        foreach (var evt in avl.CalendarEvents) {
                            var calEvtRange = new DateRange(evt.StartTime, evt.EndTime);
                            if (dateRange.Intersects(calEvtRange)) {
                                anyConflict = true;
                                break;
                            }
                        }

                        if (anyConflict) {
                            unavailableAttendees.Add(attendee);
                        }
                        else {
                            availableAttendees.Add(attendee);
                        }
                    }

                    appt.AvailableAttendees = string.Join(",", availableAttendees.Select(a => a.SmtpAddress).ToArray());
                    appt.UnavailableAttendees = string.Join(",", unavailableAttendees.Select(a => a.SmtpAddress).ToArray());
                    // TotalConflicts is the number of attendees who clash with the slot, not the
                    // number of clashing events.
                    appt.TotalConflicts = unavailableAttendees.Count;
                    suggestions.Add(appt);
                }
            }

            return suggestions;
        }

        #endregion FreeBusy

        #region RoomList

        /// <summary>
        ///     Service : Gets the available rooms list.
        /// </summary>
        /// <returns>A list of rooms</returns>
        public EmailAddressCollection GetRoomsList() {
            return GetExchangeService().GetRoomLists();
        }

        /// <summary>
        ///     Service : Gets the rooms for a given room list.
        /// </summary>
        /// <param name="roomListAddress">
        ///     The room list Address.
        /// </param>
        /// <returns>
        ///     Collection from the Exchange Service
        /// </returns>
        public Collection<EmailAddress> GetRooms(string roomListAddress) {
            Requires.NotNullOrWhiteSpace(roomListAddress, nameof(roomListAddress));
            var service = GetExchangeService();
            return service.GetRooms(new EmailAddress(roomListAddress));
        }

        #endregion RoomList

        #endregion Calendar

        #region Recipients

        /// <summary>
        ///     Get the recipients of an Email
        /// </summary>
        /// <param name="emailId">
        ///     The Email Id
        /// </param>
        /// <returns>
        ///     The list of recipients
        /// </returns>
        public List<Recipient> GetRecipient(string emailId) {
            Requires.NotNullOrWhiteSpace(emailId, nameof(emailId));

            var item = new List<Recipient>();
            var email = EmailMessage.Bind(GetExchangeService(), new ItemId(emailId));
            item.AddRange(email.ToRecipients.Select(e => new Recipient(e.Address, RecipientType.To) {Name = e.Name}));
            item.AddRange(email.CcRecipients.Select(e => new Recipient(e.Address, RecipientType.Cc) {Name = e.Name}));
            item.AddRange(email.BccRecipients.Select(e => new Recipient(e.Address, RecipientType.Bcc) {Name = e.Name}));
            return item;
        }

        /// <summary>
        ///     Add a list of recipients to an Email
        /// </summary>
        /// <param name="emailId">
        ///     The Email Id
        /// </param>
        /// <param name="recipients">
        ///     The list of recipients
        /// </param>
        public void AddRecipients(string emailId, Recipient[] recipients) {
            Requires.NotNullOrWhiteSpace(emailId, nameof(emailId));
            Requires.NotNull(recipients, nameof(recipients));
            // An empty array is a no-op that makes no server call.
            if (recipients.Length == 0) {
                return;
            }

            var email = EmailMessage.Bind(GetExchangeService(), new ItemId(emailId));
            // Recipients can only be changed on drafts, because sent messages cannot be edited.
            if (!email.IsDraft) {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.UnsupportedEmailActionException, CommonNameOf.ActionAddingRecipient));
            }

            EmailAddressCollection recipientsList = null;
            foreach (var recipient in recipients) {
                // A recipient type outside To, Cc and Bcc keeps the previous recipient's list, or
                // is skipped if it is the first.
                switch (recipient.Type) {
                    case RecipientType.To:
                        recipientsList = email.ToRecipients;
                        break;
                    case RecipientType.Cc:
                        recipientsList = email.CcRecipients;
                        break;
                    case RecipientType.Bcc:
                        recipientsList = email.BccRecipients;
                        break;
                }

                if (!string.IsNullOrWhiteSpace(recipient.Name)) {
                    recipientsList?.Add(recipient.Name, recipient.Address);
                }
                else {
                    recipientsList?.Add(recipient.Address);
                }
            }

            email.Update(ConflictResolutionMode.AutoResolve);
        }

        /// <summary>
        ///     Removes an Email recipient base on its email Address
        /// </summary>
        /// <param name="emailId">
        ///     The Email Id
        /// </param>
        /// <param name="addresses">
        ///     The list of email addresses seperated by semicolon
        /// </param>
        public void RemoveRecipient(string emailId, string addresses) {
            Requires.NotNullOrWhiteSpace(emailId, nameof(emailId));
            Requires.NotNullOrWhiteSpace(addresses, nameof(addresses));

            var email = EmailMessage.Bind(GetExchangeService(), new ItemId(emailId));
            if (!email.IsDraft) {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.UnsupportedEmailActionException, CommonNameOf.ActionAddingRecipient));
            }

            // Only valid addresses from the semicolon list are used. Each is removed from To, Cc
            // and Bcc alike.
            var addressesToRemove = addresses.SplitToValidEmails();
            email.ToRecipients.RemoveByAddress(addressesToRemove);
            email.CcRecipients.RemoveByAddress(addressesToRemove);
            email.BccRecipients.RemoveByAddress(addressesToRemove);
            email.Update(ConflictResolutionMode.AlwaysOverwrite);
        }

        /// <summary>
        ///     Removes an Email recipient base on its email Address
        /// </summary>
        /// <param name="emailId">
        ///     The Email Id
        /// </param>
        /// <param name="addresses">
        ///     The list of email addresses seperated by semicolon
        /// </param>
        /// <param name="type">
        ///     The type of the recipients to count to remove
        /// </param>
        public void RemoveRecipient(string emailId, string addresses, RecipientType type) {
            Requires.NotNullOrWhiteSpace(emailId, nameof(emailId));
            Requires.NotNullOrWhiteSpace(addresses, nameof(addresses));

            var email = EmailMessage.Bind(GetExchangeService(), new ItemId(emailId));
            if (!email.IsDraft) {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, ExceptionMessage.UnsupportedEmailActionException, CommonNameOf.ActionAddingRecipient));
            }

            var addressesToRemove = addresses.SplitToValidEmails();
            // Only the list for the given type is changed. Another type leaves the email as it is,
            // but it is still updated.
            switch (type) {
                case RecipientType.To:
                    email.ToRecipients.RemoveByAddress(addressesToRemove);
                    break;
                case RecipientType.Cc:
                    email.CcRecipients.RemoveByAddress(addressesToRemove);
                    break;
                case RecipientType.Bcc:
                    email.BccRecipients.RemoveByAddress(addressesToRemove);
                    break;
            }

            email.Update(ConflictResolutionMode.AutoResolve);
        }

        #endregion Recipients
    }
}
