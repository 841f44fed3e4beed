/*
 * Exports a message destination that sends mail through Microsoft Graph. Send first checks for a
 * sender email and at least one recipient. It then finds connection settings, either from a host
 * configuration value or from application connection strings, builds a GraphServiceClient using a
 * token factory hosted behind _svcM, and passes the work to SendMessage. SendMessage turns the bus
 * message into a Graph Message. It reads the access token's claims to choose between the signed-in
 * user's mailbox and the sender's mailbox, sends either directly or as a saved draft, and retries
 * by exception kind. ReplyTo quotes the original body into a configured reply template and routes
 * the result through Send. The imported fields are filled by MEF composition and must be set
 * before any method runs.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus.Configuration;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Claims;
using SourceCode.MessageBus.MsGraph.Connection;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Net.Security;
using SourceCode.Net.TransientFaultRecovery;
using SourceCode.MessageBus.MsGraph.Destination.Properties;
using System.Configuration;
using SourceCode.Async;
using Attachment = System.Net.Mail.Attachment;
using ContentType = System.Net.Mime.ContentType;

namespace SourceCode.MessageBus.MsGraph.Destination
{
    /// <summary>
    /// Sends messages to the Exchange Online server via the Graph API
    /// </summary>
    [MessageDestinationExport]
    public class MsGraphMessageDestination : IMessageDestination
    {
        // Logging Services
        [Import(typeof(ILoggingService))]
        private ILoggingService _logger;

        // Root directory
        [Import ("SourceCode.Server.Directory", typeof (string))]
        private string _rootDirectory;

        /// <summary>
        /// The service marshalling reference for power-tools.
        /// </summary>
        [Import (typeof (IServiceMarshalling))]
        private IServiceMarshalling _svcM;

        /// <summary>
        /// Replies to an existing message.
        /// </summary>
        /// <param name="message">The message being replied to.</param>
        /// <param name="reply">The message body being sent as the reply.</param>
        /// <param name="extended">The extended information for the messages.</param>
        public bool ReplyTo (IMessage message, MessageBodyReader reply, MessageExtendedInformation extended)
        {
            // CanSend logs which part is missing; the reply is abandoned before the original
            // message is read.
            if (!CanSend (extended))
                return false;

            string reverted;
            // Reused below as the loop variable while reading the original body.
            string line;

            // The original message's own extended information supplies the quoted From and To
            // values, while the reply's sender and recipients come from the extended parameter.
            MessageExtendedInformation messageExtended = message.GetExtendedInformation<MessageExtendedInformation> ();

            var newSubject = message.Title;
            // The prefix format is applied only when the title does not already match
            // ReplySubjectMatch, so replying to a reply does not stack prefixes.
            if (!ReplySubjectMatch.IsMatch (newSubject))
                newSubject = String.Format (Resources.ReplyNewSubject, newSubject);

            string replyMessage;


            using (var revertedWriter = new StringWriter ())
            {
                // The original message is asked for a view in the reply's content type; a null
                // view leaves the quoted text empty.
                var content = message.OpenView (new ContentType (reply.ContentType));
                if (content != null)
                {
                    // Rewinds the view so the whole original body is read even if the stream was
                    // consumed earlier.
                    content.Seek (0, SeekOrigin.Begin);

                    using (var contentReader = new StreamReader (content))
                    {
                        while ((line = contentReader.ReadLine ()) != null)
                        {
                            // Only plain text gets quote markers, and the test is an exact string
                            // comparison, so a content type carrying parameters such as a charset
                            // gets no markers; HTML lines are copied unchanged.
                            if (reply.ContentType == "text/plain")
                            {
                                // A line already starting with ">" gets only ">" so nested quotes
                                // collapse: "> hi" becomes ">> hi", while "hello" becomes ">
                                // hello".
                                if (line.StartsWith (">"))
                                    revertedWriter.Write (">");
                                else
                                    revertedWriter.Write ("> ");
                            }

                            revertedWriter.WriteLine (line);
                        }
                    }
                }

                reverted = revertedWriter.ToString ();
            }

            // The reply template comes from the message bus configuration, chosen by the server
            // root directory and the reply's content type.
            var fermat = MessageBusConfigurationSectionGroup.Instance.Messages.ReplyFormat.GetText (_rootDirectory, reply.ContentType);
            // Peek returning -1 means the reader is already at its end, so it is reset before
            // ReadToEnd to recover the full reply text; a truly empty body still yields an empty
            // string.
            if (reply.Peek () == -1)
            {
                reply.Reset ();

                replyMessage = reply.ReadToEnd ();
            }
            else
            {
                replyMessage = reply.ReadToEnd ();
            }

            // The arguments follow _replyFormatLookup positions: the name OriginalMessage maps to
            // 0 (the quoted text), OriginalSubject to 3 (message.Title), ReplySubject to 7
            // (newSubject) and Now to 8 (local time). Address lists are joined with "; ".
            reverted = FriendlyStringFormat.Format (
                    fermat,
                    _replyFormatLookup,
                    reverted,
                    GetEmail (messageExtended.FromAddress),
                    String.Join ("; ", GetEmails (messageExtended.ToAddress).Select (x => x.ToString ()).ToArray ()),
                    message.Title,
                    replyMessage,
                    GetEmail (extended.FromAddress),
                    String.Join ("; ", GetEmails (extended.ToAddress).Select (x => x.ToString ()).ToArray ()),
                    newSubject,
                    DateTime.Now
            );

            // The formatted template becomes the whole outgoing body, sent with no attachments;
            // Send repeats the CanSend check and its result is returned.
            return Send (newSubject, extended, null, new MessageBodyReader (reply.ContentType, new StringReader (reverted)));

        }

        /// <summary>
        /// Sends a new message.
        /// </summary>
        /// <param name="title">The message title.</param>
        /// <param name="extended">The extended information for the messages.</param>
        /// <param name="attachments">A collection of attachments for the message.</param>
        /// <param name="messageBodies">The message bodies to be sent.</param>
        public bool Send (string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
        {
            // The same check as in ReplyTo, so a direct Send also logs a missing sender or
            // recipient list.
            if (!CanSend (extended))
                return false;

            // The outer try covers connection lookup, callback setup, token factory resolution and
            // client creation; any failure there is logged as a send failure and reported as false
            // instead of being thrown.
            try
            {
                // The lookup is keyed by the sender entry; null means no usable configuration, and
                // false is returned without a log entry.
                MsGraphConnectionStringBuilder connectionBuilder = LocateBuilder(extended.FromAddress);

                if (connectionBuilder == null)
                    return false;

                // ServicePointManager.ServerCertificateValidationCallback is static, so this
                // callback applies to connections made through ServicePointManager across the
                // process, not only this send.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback (CertificateValidationCallBack);

                // The token factory is a hosted service reached through _svcM; SendMessage
                // resolves it again to fetch the access token.
                ITokenFactory tokenFactory = (ITokenFactory) _svcM.GetHostedService(typeof(ITokenFactory));

                GraphServiceClient service = connectionBuilder.GraphServiceClientFactory(tokenFactory);

                try
                {
                    // SendMessage rethrows the original exception when its retries fail, so the
                    // catch below also sees exhausted retries.
                    SendMessage (ref service, connectionBuilder, title, extended, attachments, messageBodies);
                    return true;
                }
                catch (Exception ex)
                {
                    // ErrorSendAsDenied is reported with the sender address so the log shows which
                    // mailbox refused the send-as.
                    if (ex is ServiceException se && se.Error.Code == "ErrorSendAsDenied")
                    {
                        _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format (Resources.ErrorExchangeOnlineAccessDenied, extended.FromAddress ["Email"]));

                        return false;
                    }

                    // Every other failure, including one rethrown after retries, is logged with
                    // the title and the full exception text.
                    _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format (Resources.MessageSendFailure, title, ex));
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format (Resources.MessageSendFailure, title, ex));
                return false;
            }
        }

        /// <summary>
        /// Locates the Exchange Online Connection string builder.
        /// </summary>
        /// <param name="collection">The alternative collection containing there to and from addresses.</param>
        /// <returns>The builder from the connection factory.</returns>
        private MsGraphConnectionStringBuilder LocateBuilder (AlternativeCollection collection)
        {
            // A non-empty host server value wins over every config-file entry and is used for
            // every sender, whatever the email; a parse exception here is caught by Send's outer
            // catch.
            var Sending = _svcM.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphConnectionString]");
            if (!string.IsNullOrEmpty(Sending))
            {
                return new MsGraphConnectionStringBuilder(Sending);
            }

            // May be null; the domain fallback below checks for that.
            var email = collection["Email"];

            ConnectionStringSettings setting = null;

            string name = String.Format (@"SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", email);

            // Names are compared ordinal and case-insensitive, and the first match wins.
            foreach (ConnectionStringSettings entry in ConfigurationManager.ConnectionStrings)
            {
                if (String.Equals (entry.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    setting = entry;
                    break;
                }
            }

            // The domain fallback runs only when the exact lookup failed and the email contains
            // '@'.
            if (setting == null && email != null && email.Contains ('@'))
            {
                try
                {
                    // MailAddress throws on a malformed address; the empty catch then skips the
                    // domain fallback and leaves the default lookup.
                    var address = new MailAddress (email);

                    // Host is the part after '@', so every sender in one domain shares an entry.
                    name = String.Format (@"SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", address.Host);

                    foreach (ConnectionStringSettings entry in ConfigurationManager.ConnectionStrings)
                    {
                        if (String.Equals (entry.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            setting = entry;
                            break;
                        }
                    }
                }
                catch { /* IGNORE */ }
            }

            // The indexer returns null when the default entry is absent.
            if (setting == null)
                setting = ConfigurationManager.ConnectionStrings ["SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION"];

            // An entry with an empty connection string is treated as missing.
            if (setting == null || String.IsNullOrEmpty (setting.ConnectionString))
                return null;

            // A connection string that fails to parse is swallowed and yields null, which Send
            // treats as "cannot send".
            try
            {
                return new MsGraphConnectionStringBuilder (setting.ConnectionString);
            }
            catch { /* IGNORE */ }

            return null;
        }

        /// <summary>
        /// Determines whether this instance can send the specified message.
        /// </summary>
        /// <param name="info">The message extended header information.</param>
        /// <returns>
        ///   <c>true</c> if this instance can send the specified message; otherwise, <c>false</c>.
        /// </returns>
        private bool CanSend (MessageExtendedInformation info)
        {
            // The sender is checked first, so only one error is logged per call even when both
            // sender and recipients are missing.
            if (!info.FromAddress.ContainsKey ("Email") || String.IsNullOrEmpty (info.FromAddress ["Email"]))
            {
                _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, string.Format(Resources.ErrorFromAddressIncorrectOrEmpty));
            }
            else if (!GetEmails(info.ToAddress).Any())
            {
                _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, string.Format(Resources.ErrorToAddressIncorrectOrEmpty));
            }

            // The result repeats the tests rather than reusing the branches above. It is true only
            // with a non-empty sender email and at least one ToAddress entry that yields a
            // MailAddress; that collection also holds Cc and Bcc entries, which CreateEmail
            // separates.
            return info.FromAddress.ContainsKey ("Email") && !String.IsNullOrEmpty (info.FromAddress ["Email"]) && GetEmails (info.ToAddress).Any ();
        }

        /// <summary>
        /// Gets the emails from the collections containing and display names.
        /// </summary>
        /// <param name="collection">The collection containing the emails.</param>
        /// <returns>A collection of emails, or an empty collection if none exist.</returns>
        private static IEnumerable<MailAddress> GetEmails (IEnumerable<AlternativeCollection> collection)
        {
            // Deferred LINQ: the query is rebuilt on each enumeration, so CanSend evaluates it
            // twice. Entries without an Email key are dropped before GetEmail, and entries with an
            // empty value become null and are filtered after.
            return collection.Where (x => x.ContainsKey ("Email")).Select (GetEmail).Where (x => x != null);
        }

        /// <summary>
        /// Gets the email from the alternative collection.
        /// </summary>
        /// <param name="alternativeCollection">The alternative collection.</param>
        /// <returns>The mail, or null if doesn't exist.</returns>
        private static MailAddress GetEmail (AlternativeCollection alternativeCollection)
        {
            // Null collections and missing or empty Email values give null; a malformed non-empty
            // address makes the MailAddress constructor throw FormatException rather than return
            // null.
            if (alternativeCollection == null)
                return null;

            string email;
            if (!alternativeCollection.TryGetValue ("Email", out email) || String.IsNullOrEmpty (email))
                return null;


            string displayName;
            // Without a DisplayName key only the address is used; a present display name is passed
            // through even if empty.
            if (!alternativeCollection.TryGetValue ("DisplayName", out displayName))
                return new MailAddress (email);

            return new MailAddress (email, displayName);
        }

        /// <summary>
        /// Gets the email from the alternative collection.
        /// </summary>
        /// <param name="alternativeCollection">The alternative collection.</param>
        /// <returns>The message EMail, or null if doesn't exist.</returns>
        private static Recipient GetExchangeEmail (AlternativeCollection alternativeCollection)
        {
            // Mirrors GetEmail but builds a Graph Recipient, so the address text is not parsed or
            // checked here.
            if (alternativeCollection == null)
                return null;

            string email;
            if (!alternativeCollection.TryGetValue ("Email", out email) || String.IsNullOrEmpty (email))
                return null;


            string displayName;
            // A missing DisplayName leaves Name unset on the Graph address.
            if (!alternativeCollection.TryGetValue ("DisplayName", out displayName))
                return new Recipient () { EmailAddress = new EmailAddress () { Address = email } };

            return new Recipient () { EmailAddress = new EmailAddress () { Address = email, Name = displayName } };
        }

        /// <summary>
        /// Certificate validation data.
        /// </summary>
        /// <param name="sender">An object that contains state information for this validation.</param>
        /// <param name="certificate">The certificate used to authenticate the remote party.</param>
        /// <param name="chain">The chain of certificate authorities associated with the remote certificate.</param>
        /// <param name="sslPolicyErrors">One or more errors associated with the remote certificate.</param>
        /// <returns>Whether the certificate is successfully validated or not.</returns>
        private static bool CertificateValidationCallBack (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only a valid, signed certificate is accepted.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Creates the email message.
        /// </summary>
        /// <param name="title">The title of the message.</param>
        /// <param name="extended">The extended message information.</param>
        /// <param name="attachments">The message attachments.</param>
        /// <param name="messageBodies">The message bodies.</param>
        /// <returns>An exchange message.</returns>
        private Message CreateEmail (string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
        {
            // Create the message and assign title.
            var message = new Message ();

            // Cc and Bcc flags are tested in order Bcc, then Cc, so an entry flagged as both goes
            // only to Bcc.
            message.Subject = title;

            // Set the from email address.
            message.From = GetExchangeEmail (extended.FromAddress);


            // Load all the recipients from the To collection.
            foreach (var to in extended.ToAddress)
            {
                // Entries with no usable Email are skipped without logging.
                var recipient = GetExchangeEmail (to);

                // Skipping here keeps null entries out of the recipient lists.
                if (recipient == null)
                    continue;

                // BC addresses
                if (to.IsBlindCarbonCopy)
                {
                    // Each list is created only when its first recipient arrives and is otherwise
                    // left null; the cast on the next line works because the list was created here
                    // as a List.
                    if (message.BccRecipients == null)
                        message.BccRecipients = new List<Recipient> ();

                    (message.BccRecipients as List<Recipient>).Add (recipient);
                }

                // CarbonCopy addresses
                else if (to.IsCarbonCopy)
                {
                    // Same lazy creation as for Bcc.
                    if (message.CcRecipients == null)
                        message.CcRecipients = new List<Recipient> ();

                    (message.CcRecipients as List<Recipient>).Add (recipient);
                }

                // To addresses
                else
                {
                    // Entries with neither flag are treated as primary recipients.
                    if (message.ToRecipients == null)
                        message.ToRecipients = new List<Recipient> ();

                    (message.ToRecipients as List<Recipient>).Add (recipient);
                }
            }

            // The first body is always taken. A later body replaces it only while the current body
            // is Text, so HTML sticks once set: [text, html] gives html, [html, text] gives html,
            // and [text, text] gives the second text.
            Boolean contentSet = false;

            // Set the message bodies.
            foreach (var body in messageBodies)
            {
                // MediaType drops parameters, so "text/html; charset=utf-8" counts as HTML and
                // every other type is sent as Text; the ContentType constructor throws on a
                // malformed string.
                ContentType contentType = new ContentType (body.ContentType);

                var content = new ItemBody ()
                {
                    ContentType = (contentType.MediaType == "text/html") ? BodyType.Html : BodyType.Text,
                    Content = body.Content
                };

                if (contentSet)
                {
                    // An HTML body already chosen is kept, and the remaining bodies are skipped.
                    if (message.Body.ContentType != BodyType.Text)
                        continue;
                }

                contentSet = true;

                message.Body = content;
            }

            // A null collection leaves Attachments unset; ReplyTo always passes null.
            if (attachments != null)
            {
                message.Attachments = new MessageAttachmentsCollectionPage ();

                foreach (var attach in attachments)
                {
                    // Each attachment is buffered fully in memory because Graph file attachments
                    // carry their content as a byte array.
                    var ms = new MemoryStream ();

                    // CopyTo reads from the stream's current position to its end, so a stream
                    // already read elsewhere contributes only its remaining bytes.
                    attach.ContentStream.CopyTo (ms);

                    // Only the name and bytes are carried over to the Graph attachment.
                    var fileAttachment = new FileAttachment
                    {
                        Name = attach.Name,
                        ContentBytes = ms.ToArray ()
                    };

                    message.Attachments.Add (fileAttachment);
                }
            }

            return message;
        }

        /// <summary>
        /// Sends the email via the Exchange service.
        /// </summary>
        /// <param name="title">The message title.</param>
        /// <param name="extended">The extended information for the messages.</param>
        /// <param name="attachments">A collection of attachments for the message.</param>
        /// <param name="messageBodies">The message bodies to be sent.</param>
        private void SendMessage (ref GraphServiceClient serviceRef, MsGraphConnectionStringBuilder msGraphConnectionStringBuilder, string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
        {
            // The Message is built once and the same object is reused by every retry below.
            Message email = CreateEmail (title, extended, attachments, messageBodies);

            // CanSend has already ensured a non-empty sender email on the Send path, so this
            // Recipient addresses the Users[...] mailbox when the token is app-only.
            Recipient fromEmail = GetExchangeEmail (extended.FromAddress);

            // A local copy of the ref parameter is taken for the lambdas below, which cannot
            // capture a ref parameter.
            GraphServiceClient service = serviceRef;

            // Declared outside the try so a retry can reuse a draft already created and only
            // repeat the send step.
            Message messageDraft = null;

            // The token is fetched with the builder's Resource and Audience and is used here only
            // to pick the mailbox route.
            var accessToken = ((ITokenFactory) _svcM.GetHostedService(typeof(ITokenFactory))).GetAccessToken(msGraphConnectionStringBuilder.Resource, msGraphConnectionStringBuilder.Audience);

            // True routes every call through Me, and false through the sender's mailbox.
            var isUser = HasUserContext(accessToken);

            try
            {
                // With SaveEmail the message is first created in the mailbox, then sent by id;
                // otherwise sendMail is used with saveToSentItems set to false.
                if (msGraphConnectionStringBuilder.SaveEmail)
                {
                    if (isUser)
                    {
                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Me.Messages.Request().AddAsync(email));
                    }
                    else
                    {
                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Users [fromEmail.EmailAddress.Address].Messages.Request().AddAsync(email));
                    }

                    // If Graph returns no draft or an empty id, nothing is sent and no exception
                    // is raised, so Send still reports success.
                    if (messageDraft != null && !string.IsNullOrEmpty (messageDraft.Id))
                    {
                        if (isUser)
                        {
                            AsyncHelper.RunSync(() => service.Me.Messages[messageDraft.Id].Send().Request().PostAsync());
                        }
                        else
                        {
                            AsyncHelper.RunSync(() => service.Users[fromEmail.EmailAddress.Address].Messages[messageDraft.Id].Send().Request().PostAsync());
                        }
                    }
                }
                else if (isUser)
                {
                    AsyncHelper.RunSync (() => service.Me.SendMail (email, false).Request().PostAsync());
                }
                else
                {
                    AsyncHelper.RunSync(() => service.Users[fromEmail.EmailAddress.Address].SendMail(email, false).Request().PostAsync());
                }

            }
            catch (Exception ex)
            {
                // Create a transient fault recovery policy.
                bool isSent = false;
                RetryStrategy serverBusyStrategy = new ExponentialIntervalStrategy ();

                int retry = 0;

                // A 503 Service Unavailable from Graph is treated as a busy server.
                if (ex is ServiceException unavailableException && unavailableException.StatusCode == HttpStatusCode.ServiceUnavailable)              // Exchange Online is busy.
                {
                    _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format (Resources.errorExchangeOnlineServerBusyRetrying));

                    // The predicate is evaluated against the first exception, not the latest one,
                    // and at most three failed attempts are allowed before the loop ends.
                    while (serverBusyStrategy.GetShouldRetry ().Invoke (ex) && retry < 3)
                    {
                        try
                        {
                            // Resend the message.
                            if (msGraphConnectionStringBuilder.SaveEmail)
                            {
                                // If the first attempt created the draft but failed on send, only
                                // the send is repeated, which avoids a second copy in the mailbox.
                                if (messageDraft == null || string.IsNullOrEmpty (messageDraft.Id))
                                {
                                    if (isUser)
                                    {
                                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Me.Messages.Request().AddAsync(email));
                                    }
                                    else
                                    {
                                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Users [fromEmail.EmailAddress.Address].Messages.Request().AddAsync(email));
                                    }
                                }

                                if (isUser)
                                {
                                        AsyncHelper.RunSync(() => service.Me.Messages[messageDraft.Id].Send().Request().PostAsync());
                                }
                                else
                                {
                                    AsyncHelper.RunSync(() => service.Users [fromEmail.EmailAddress.Address].Messages [messageDraft.Id].Send ().Request().PostAsync());
                                }
                            }
                            else if (isUser)
                            {
                                AsyncHelper.RunSync(() => service.Me.SendMail (email, false).Request().PostAsync());
                            }
                            else
                            {
                                AsyncHelper.RunSync(() => service.Users[fromEmail.EmailAddress.Address].SendMail (email, false).Request().PostAsync());
                            }

                            // Success ends the loop; isSent then skips the final log and rethrow.
                            isSent = true;

                            break;
                        }
                        catch (Exception exSendMessage)	// Retryable exception.
                        {
                            // Any exception type counts as one failed attempt toward the limit of
                            // three.
                            retry++;
                            _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format (Resources.errorExchangeOnlineServerBusy, exSendMessage.Message));

                            isSent = false;

                        }
                    }
                }
                else if (ex is ServiceException se && se.Error.Code == "ErrorIrresolvableConflict")
                {
                    // Handles the Graph ErrorIrresolvableConflict code with its own strategy;
                    // RetryCount is set to 3 on that strategy.
                    var conflictStrategy = new ExponentialIntervalStrategy () {
                        RetryCount = 3
                    };

                    // GetShouldRetry is called once here, whereas the other branches call it on
                    // each iteration.
                    Func<Exception, bool> retryStrategy = conflictStrategy.GetShouldRetry ();

                    // No counter of its own is kept; the loop ends when the send succeeds or the
                    // predicate, given the original exception, returns false.
                    while (retryStrategy (se) && !isSent)
                    {
                        try
                        {
                            // Resend the message.
                            if (msGraphConnectionStringBuilder.SaveEmail)
                            {
                                // Same draft reuse as in the busy branch.
                                if (messageDraft == null || string.IsNullOrEmpty (messageDraft.Id))
                                {
                                    if (isUser)
                                    {
                                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Me.Messages.Request().AddAsync(email));
                                    }
                                    else
                                    {
                                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Users [fromEmail.EmailAddress.Address].Messages.Request().AddAsync(email));
                                    }
                                }

                                if (isUser)
                                {
                                    AsyncHelper.RunSync(() => service.Me.Messages[messageDraft.Id].Send().Request().PostAsync());
                                }
                                else
                                {
                                    AsyncHelper.RunSync(() => service.Users [fromEmail.EmailAddress.Address].Messages [messageDraft.Id].Send ().Request().PostAsync());
                                }
                            }
                            else if (isUser)
                            {
                                AsyncHelper.RunSync(() => service.Me.SendMail (email, false).Request().PostAsync());
                            }
                            else
                            {
                                AsyncHelper.RunSync(() => service.Users[fromEmail.EmailAddress.Address].SendMail (email, false).Request().PostAsync());
                            }

                            isSent = true;
                        }
                        catch (ServiceException exSendException)     // Retyable exception.
                        {
                            // Only ServiceException is caught here; any other exception type
                            // leaves the loop and propagates out of SendMessage at once, skipping
                            // the final log below.
                            _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format ("Error: {0}", exSendException.Message));

                            isSent = false;
                        }
                    }
                }
                else
                {
                    // Any other first failure is logged as an unavailable server and retried under
                    // the same three-attempt limit as the busy case.
                    _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format (Resources.ErrorExchangeOnlineServerNotAvailable));

                    while (serverBusyStrategy.GetShouldRetry ().Invoke (ex) && retry < 3)
                    {
                        try
                        {
                            // Resend the message.
                            if (msGraphConnectionStringBuilder.SaveEmail)
                            {
                                // Same draft reuse as in the busy branch.
                                if (messageDraft == null || string.IsNullOrEmpty (messageDraft.Id))
                                {
                                    if (isUser)
                                    {
                                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Me.Messages.Request().AddAsync(email));
                                    }
                                    else
                                    {
                                        messageDraft = AsyncHelper.RunSync<Message>(() => service.Users [fromEmail.EmailAddress.Address].Messages.Request().AddAsync(email));
                                    }
                                }

                                if (isUser)
                                {
                                    AsyncHelper.RunSync(() => service.Me.Messages[messageDraft.Id].Send().Request().PostAsync());
                                }
                                else
                                {
                                    AsyncHelper.RunSync(() => service.Users [fromEmail.EmailAddress.Address].Messages [messageDraft.Id].Send ().Request().PostAsync());
                                }
                            }
                            else if (isUser)
                            {
                                AsyncHelper.RunSync(() => service.Me.SendMail (email, false).Request().PostAsync());
                            }
                            else
                            {
                                AsyncHelper.RunSync(() => service.Users[fromEmail.EmailAddress.Address].SendMail (email, false).Request().PostAsync());
                            }

                            isSent = true;

                            break;
                        }
                        catch (Exception exceptionConnection)    // Retry exception.
                        {
                            retry++;
                            // Each failed attempt is logged with its own message and counted
                            // toward the limit.
                            _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, string.Format (Resources.ErrorExchangeOnlineServerNotAvailable, exceptionConnection.Message));

                            isSent = false;
                        }
                    }
                }

                // If message sending is not successful after retrying, log the error message.
                if (!isSent)
                {
                    // Reached only when every retry has failed; the first exception is logged in
                    // full.
                    _logger.Log<MsGraphMessageDestination> (LoggingLevel.Error, String.Format ("SourceCode.MessageBus.MsGraphDestination: Email Send Falied, Error: {0}", ex.ToString ()));
                    // The rethrow keeps the original exception and stack, and Send's inner catch
                    // then logs it again and returns false.
                    throw;
                }
            }
        }

        /// <summary>
        /// Determines whether the access token has user context as opposed to app context.
        /// </summary>
        /// <param name="accessToken">The access token used to authenticate the graph connection.</param>
        /// <returns>True if it has user context.</returns>
        private bool HasUserContext(String accessToken)
        {
            // Decodes the compact JWT only to read its claims; a malformed string makes this
            // constructor throw, and SendMessage does not catch that.
            var token = new JwtSecurityToken(accessToken);

            // An idtyp claim of "app" decides app-only context at once, whatever other claims are
            // present.
            if (token.Claims.Any(c => c.Type == "idtyp" && c.Value == "app"))
            {
                return false;
            }

            // Otherwise the token counts as user context if it has any one of scp, upn,
            // preferred_username, given_name, family_name or ipaddr; a token carrying only roles
            // returns false and goes through Users[sender].
            if (!token.Claims.Any(c => c.Type == "scp"))
            {
                if (!token.Claims.Any(c => c.Type == "upn"))
                {
                    if (!token.Claims.Any(c => c.Type == "preferred_username"))
                    {
                        if (!token.Claims.Any(c => c.Type == "given_name"))
                        {
                            if (!token.Claims.Any(c => c.Type == "family_name"))
                            {
                                if (!token.Claims.Any(c => c.Type == "ipaddr"))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when at least one of those user claims is present, so calls go through Me.
            return true;
        }

        /// <summary>
        /// The cache of uri/date keys.
        /// </summary>
        private readonly Dictionary<String, Tuple<Uri, DateTime>> _uriCache = new Dictionary<String, Tuple<Uri, DateTime>> (StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reply subject match
        /// </summary>
        private static readonly Regex ReplySubjectMatch = new Regex (Resources.ReplyNewSubjectMatch, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The reply format lookup
        /// </summary>
        private static readonly Dictionary<string, int> _replyFormatLookup = new Dictionary<string, int> (StringComparer.OrdinalIgnoreCase)
        {
            {"OriginalMessage", 0},
            {"OriginalFrom", 1},
            {"OriginalTo", 2},
            {"OriginalSubject", 3},
            {"ReplyMessage", 4},
            {"ReplyFrom", 5},
            {"ReplyTo", 6},
            {"ReplySubject", 7},
            {"Now", 8},
        };
    }
}
