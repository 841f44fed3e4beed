/*
 * Sends message-bus emails through Microsoft Graph, and builds reply emails that quote an earlier
 * message. Send checks the sender and recipients with CanSend and picks a connection string with
 * LocateBuilder. It then gets a Graph client from that builder and the host's token factory, and
 * hands everything to SendMessage. SendMessage builds a Graph Message with CreateEmail, posts it
 * from the sender's mailbox, and retries by error type before logging and rethrowing. ReplyTo
 * quotes the original body, fills the configured reply format with both messages' addresses and
 * subjects, and passes the result to Send as a single body.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Graph;
using SourceCode.Async;
using SourceCode.ComponentModel.Composition;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging.Extensions;
using SourceCode.MessageBus.Configuration;
using SourceCode.MessageBus.MsGraph.Destination.Properties;
using SourceCode.MessageBus.MsGraph.Connection;
using SourceCode.Net.TransientFaultRecovery;
using MessageBodyType = Microsoft.Graph.BodyType;
using Attachment = System.Net.Mail.Attachment;
using ContentType = System.Net.Mime.ContentType;

namespace SourceCode.MessageBus.MsGraph.Destination
{
    /// <summary>
    /// The Import fields below are filled in by MEF composition and are used without null checks,
    /// so methods assume composition has run before any call.
    /// </summary>
    [MessageDestinationExport]
    public class MsGraphMessageDestination : IMessageDestination
    {
        /// <summary>
        /// Root directory used only by ReplyTo, so that the configured reply format text can be
        /// resolved for a content type.
        /// </summary>
        [Import("SourceCode.Server.Directory", typeof(string))]
        string _rootDirectory;

        [Import]
        ILoggingService _logger;

        /// <summary>
        /// Host service access: Send uses it to fetch the ITokenFactory, and LocateBuilder uses it
        /// to read the host server configuration value.
        /// </summary>
        [Import]
        IServiceMarshalling _svcM;

        /// <summary>
        /// Pattern comes from resources and matching ignores case; a title that already matches is
        /// kept as the reply subject, and any other title is wrapped with the ReplyNewSubject
        /// format.
        /// </summary>
        private static readonly Regex ReplySubjectMatch = new Regex(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.ReplyNewSubjectMatch, RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Maps placeholder names to argument positions for FriendlyStringFormat.Format in ReplyTo,
        /// so index 0 must stay the quoted original and index 8 DateTime.Now; a new placeholder
        /// needs an argument at its index there. Name lookup ignores case.
        /// </summary>
        static readonly Dictionary<string, int> _replyFormatLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) {
            { "OriginalMessage", 0 },
            { "OriginalFrom", 1 },
            { "OriginalTo", 2 },
            { "OriginalSubject", 3 },
            { "ReplyMessage", 4 },
            { "ReplyFrom", 5 },
            { "ReplyTo", 6 },
            { "ReplySubject", 7 },
            { "Now", 8 }
        };

        /// <summary>
        /// Checks the reply's own addresses (extended), not the original message's; when CanSend
        /// fails, nothing is built and false is returned.
        /// </summary>
        public bool ReplyTo(IMessage message, MessageBodyReader reply, MessageExtendedInformation extended)
        {
            if (!CanSend(extended))
            {
                return false;
            }

            string originalMessage, originalLine;

            // The original message's extended information supplies the OriginalFrom and OriginalTo
            // values for the format.
            MessageExtendedInformation extendedMessage = message.GetExtendedInformation<MessageExtendedInformation>();

            string newSubject = message.Title;
            if (!ReplySubjectMatch.IsMatch(newSubject))
            {
                newSubject = String.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.ReplyNewSubject, newSubject);
            }

            using (StringWriter writer = new StringWriter())
            {
                // The original is opened in the reply's content type; if no view exists, the
                // quoted original is an empty string. Seeking to 0 makes the whole view get read
                // whatever the stream's current position is.
                System.IO.Stream stream = message.OpenView(new ContentType(reply.ContentType));
                if (stream != null)
                {
                    stream.Seek(0, SeekOrigin.Begin);

                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        while ((originalLine = streamReader.ReadLine()) != null)
                        {
                            // Only plain text is quoted: "hi" becomes "> hi", while "> hi" becomes
                            // ">> hi" (no extra space), so nested quotes stay compact. Lines of
                            // other content types are copied unchanged.
                            if (reply.ContentType == "text/plain")
                            {
                                if (originalLine.StartsWith(">"))
                                {
                                    writer.Write(">");
                                }
                                else
                                {
                                    writer.Write("> ");
                                }
                            }
                            writer.WriteLine(originalLine);
                        }
                    }
                }
                originalMessage = writer.ToString();
            }

            // Reply format text is chosen per reply content type, so plain and HTML replies can
            // use different templates.
            string replyFormat = MessageBusConfigurationSectionGroup.Instance.Messages.ReplyFormat.GetText(_rootDirectory, reply.ContentType);

            string replyMessage;
            // Peek returning -1 means the reader is at its end, for instance if it was read
            // before; Reset rewinds it so the full reply text is still included. Otherwise the
            // remaining text is read from the current position.
            if (((TextReader)reply).Peek() == -1)
            {
                reply.Reset();
                replyMessage = reply.ReadToEnd();
            }
            else
            {
                replyMessage = ((TextReader)reply).ReadToEnd();
            }

            // originalMessage is reused to hold the finished body. Recipient lists are joined with
            // "; ", and GetEmails drops entries without an email, so an empty To list gives an
            // empty string.
            originalMessage = SourceCode.FriendlyStringFormat
                .Format(replyFormat, _replyFormatLookup,
                    originalMessage,
                    GetEmail(extendedMessage.FromAddress),
                    String.Join("; ", GetEmails(extendedMessage.ToAddress).Select(x => x.ToString()).ToArray()),
                    message.Title,
                    replyMessage,
                    GetEmail(extended.FromAddress),
                    String.Join("; ", GetEmails(extended.ToAddress).Select(x => x.ToString()).ToArray()),
                    newSubject,
                    DateTime.Now);

            // The composed text becomes the only body, in the reply's content type and with no
            // attachments; sender and recipients come from the reply's extended information.
            return Send(newSubject, extended, null, new MessageBodyReader(reply.ContentType, new StringReader(originalMessage)));
        }

        /// <summary>
        /// Returns true once SendMessage returns. SendMessage logs and rethrows failures that remain
        /// after its retries, so true means no error was reported for the send.
        /// </summary>
        public bool Send(string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
        {
            // Stops before any connection lookup or Graph call; CanSend has already logged the
            // reason.
            if (!CanSend(extended))
            {
                return false;
            }

            //we are sending alert using the email address in the fromaddress
            try
            {
                //retrieve the connection string for the email address
                MsGraphConnectionStringBuilder runingServerConnectionStringBuilder = LocateBuilder(extended.FromAddress);
                // No usable connection string means false is returned with nothing logged here.
                if (runingServerConnectionStringBuilder == null)
                {
                    return false;
                }
                
                // ServicePointManager is static, so this assignment replaces the certificate check
                // for every HTTPS call made through it in the process, not just Graph calls, and
                // it is repeated on each Send.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                // The token factory comes from the hosting server and is handed to the builder's
                // client factory to authorise Graph requests.
                ITokenFactory tokenFactory = (ITokenFactory)_svcM.GetHostedService(typeof(ITokenFactory));

                Microsoft.Graph.GraphServiceClient service = runingServerConnectionStringBuilder.GraphServiceClientFactory(tokenFactory);
                try
                {
                    // SendMessage throws only after its retries are used up, so reaching the next
                    // line means the send went through.
                    SendMessage(ref service, runingServerConnectionStringBuilder, title, extended, attachments,
                        messageBodies);
                    return true;
                }
                catch (Exception e)
                {
                    Microsoft.Graph.ServiceException ex = e as Microsoft.Graph.ServiceException;

                    // A send-as refusal gets its own message naming the sender address, which
                    // points at mailbox permissions instead of a transport failure.
                    if(ex != null && ex.Error.Code == "ErrorSendAsDenied")
                    {
                        _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                            string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.ErrorExchangeOnlineAccessDenied, extended.FromAddress["Email"]));
                        return false;
                    }
                    else
                    {
                        _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                            string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.MessageSendFailure, title, e));
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches failures before the send itself, such as in LocateBuilder, the token
                // factory lookup or client creation.
                _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                    string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.MessageSendFailure, title, ex));
            }

            return false;
        }

        /// <summary>
        /// Lookup order: host server setting, then a per-address connection string, then one per
        /// mail domain, then a general key. The first one found is used, and null means no usable
        /// configuration.
        /// </summary>
        MsGraphConnectionStringBuilder LocateBuilder(AlternativeCollection collection)
        {
            // look for a connection string with a format
            //    SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:<email-address>
            const string keyTemplate = "SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}";

            // When the host server value is set, it applies to every sender and no per-address
            // lookup is done.
            string ServicePointConnectionString = _svcM.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphConnectionString]");

           if(!String.IsNullOrEmpty(ServicePointConnectionString))
            {
                return new MsGraphConnectionStringBuilder(ServicePointConnectionString);
            }

            // CanSend has already ensured this key holds a non-empty value when called from Send.
            string email = collection["Email"];

            ConnectionStringSettings settings = null;
            
            string key = string.Format(keyTemplate, email);

            foreach (ConnectionStringSettings css in ConfigurationManager.ConnectionStrings)
            {
                if (String.Compare(css.Name, key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    settings = css;
                    break;
                }
            }

            // If we do not have the email address at all, check to see if the host portion is available.
            //    SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:<email-host>
            if (settings == null && email != null && email.Contains('@'))
            {
                try
                {
                    MailAddress e = new MailAddress(email);
                    string host = string.Format(keyTemplate, e.Host);

                    foreach (ConnectionStringSettings css in ConfigurationManager.ConnectionStrings)
                    {
                        if (String.Compare(css.Name, host, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            settings = css;
                            break;
                        }
                    }
                }
                catch
                {
                    // not exactly an exchange format ... at least not one we handle correctly.
                    // move along
                }
            }

            // If we still do not have a valie connection string, use a general key.
            //    SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION
            if (settings == null)
            {
                // Last resort with no address suffix, shared by all senders that have no specific
                // entry.
                settings = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION"];
            }

            // if there is no setting.
            if (settings == null || String.IsNullOrEmpty(settings.ConnectionString))
            {
                // A missing entry or an empty connection string makes Send return false.
                return null;
            }

            // A connection string the builder cannot parse is treated like a missing one and gives
            // null.
            try
            {
                return new MsGraphConnectionStringBuilder(settings.ConnectionString);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Logs at most one error, sender first: with no sender email the recipient check is not
        /// logged even if it would also fail. The return value re-evaluates both conditions
        /// independently of the logging branch.
        /// </summary>
        bool CanSend(MessageExtendedInformation info)
        {
            if (!info.FromAddress.ContainsKey("Email") || String.IsNullOrEmpty(info.FromAddress["Email"]))
            {
                _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                    string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.ErrorFromAddressIncorrectOrEmpty));
            }
            else if (!GetEmails(info.ToAddress).Any())
            {
                _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                    string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.ErrorToAddressIncorrectOrEmpty));
            }

            return info.FromAddress.ContainsKey("Email") && !String.IsNullOrEmpty(info.FromAddress["Email"]) && GetEmails(info.ToAddress).Any();
        }

        /// <summary>
        /// Keeps entries that have an Email key, then drops those whose value is empty (GetEmail
        /// returns null). The result is lazy, so each enumeration parses again.
        /// </summary>
        static IEnumerable<MailAddress> GetEmails(IEnumerable<AlternativeCollection> collection)
        {
            return collection.Where(x => x.ContainsKey("Email")).Select(GetEmail).Where(x => x != null);
        }

        /// <summary>
        /// MailAddress parses the text, so a malformed address throws a FormatException here and
        /// does not return null; the display name is used only when its key exists.
        /// </summary>
        static MailAddress GetEmail(AlternativeCollection alternativeCollection)
        {
            if (alternativeCollection == null)
            {
                return null;
            }

            string email;
            if (!alternativeCollection.TryGetValue("Email", out email) || String.IsNullOrEmpty(email))
            {
                return null;
            }

            string displayName;
            if (alternativeCollection.TryGetValue("DisplayName", out displayName))
            {
                return new MailAddress(email, displayName);
            }

            return new MailAddress(email);
        }
        /// <summary>
        /// Same selection rules as GetEmail but builds a Graph recipient without parsing the
        /// address, so the text is passed to Graph as given.
        /// </summary>
        static Microsoft.Graph.Recipient GetExchangeEmail(AlternativeCollection alternativeCollection)
        {
            if (alternativeCollection == null)
            {
                return null;
            }

            string email;
            if (!alternativeCollection.TryGetValue("Email", out email) || String.IsNullOrEmpty(email))
            {
                return null;
            }

            string displayName;
            if (alternativeCollection.TryGetValue("DisplayName", out displayName))
            {
                return new Microsoft.Graph.Recipient()
                {
                    EmailAddress = new EmailAddress()
                    {
                        Address = email,
                        Name = displayName
                    }
                };
            }

            return new Microsoft.Graph.Recipient()
            {
                EmailAddress = new EmailAddress()
                {
                    Address = email
                }
            };
        }
        
        /// <summary>
        /// Send installs this through ServicePointManager, so any certificate with a name mismatch,
        /// chain error or missing certificate fails the connection.
        /// </summary>
        static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only a valid, signed certificate is accepted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }


        /// <summary>
        /// Builds the Graph message in memory only; nothing is sent here. Recipient lists stay null
        /// when no recipient of that kind exists.
        /// </summary>
        Message CreateEmail(string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments,
            params MessageBodyReader[] messageBodies)
        {
            // Create the email message.
            Message emailMessage = new Message();

            // Add properties such as the email body, subject and recipients.
            emailMessage.Subject = title;
            // The same sender address later selects the mailbox in SendMessage via Users[address].
            emailMessage.From = GetExchangeEmail(extended.FromAddress);

            // Entries without an email are skipped. BCC is checked before CC, so an entry flagged
            // as both goes to BCC only.
            foreach (AlternativeCollection alternativeCollection in extended.ToAddress)
            {
                Recipient to = GetExchangeEmail(alternativeCollection);
                if (to != null)
                {
                    if (alternativeCollection.IsBlindCarbonCopy)
                    {
                        if(emailMessage.BccRecipients == null)
                        {
                            emailMessage.BccRecipients = new List<Recipient>();
                        }
                        (emailMessage.BccRecipients as List<Recipient>).Add( to );
                    }
                    else if (alternativeCollection.IsCarbonCopy)
                    {
                        if (emailMessage.CcRecipients == null)
                        {
                            emailMessage.CcRecipients = new List<Recipient>();
                        }
                        (emailMessage.CcRecipients as List<Recipient>).Add(to);
                    }
                    else
                    {
                        if (emailMessage.ToRecipients == null)
                        {
                            emailMessage.ToRecipients = new List<Recipient>();
                        }
                        (emailMessage.ToRecipients as List<Recipient>).Add(to);
                    }
                }
            }

            bool hasBody = false;

            // Each body replaces the chosen one while that one is plain text; once HTML is chosen,
            // later bodies are ignored. For example, [plain, html] gives html, [html, plain] keeps
            // html, and [plain, plain] keeps the last plain body.
            foreach (MessageBodyReader messageBody in messageBodies)
            {
                // Comparing MediaType means a value such as "text/html; charset=utf-8" still
                // counts as HTML; any other media type is sent as Text.
                ContentType messageBodyContentType = new ContentType(messageBody.ContentType);

                ItemBody body = new ItemBody
                {
                    ContentType = messageBodyContentType.MediaType == "text/html" ? MessageBodyType.Html : MessageBodyType.Text,
                    Content = messageBody.Content
                };

                // The first body always gets past this check, because hasBody is still false on
                // the first pass.
                if (hasBody && emailMessage.Body.ContentType != MessageBodyType.Text)
                {
                    continue;
                }

                hasBody = true;
                emailMessage.Body = body;
            }

            if (attachments != null)
            {
                // An empty attachment sequence still creates an empty collection; null leaves
                // Attachments unset.
                emailMessage.Attachments = new MessageAttachmentsCollectionPage();
                
                foreach (Attachment attachment in attachments)
                {
                    // Each attachment stream is copied into memory because Graph file attachments
                    // carry raw bytes, so the whole attachment is held in memory while the message
                    // is built.
                    Stream s = new MemoryStream(); 
                    attachment.ContentStream.CopyTo(s);

                    FileAttachment fa = new FileAttachment
                    {
                        Name = attachment.Name,
                        ContentBytes = ((MemoryStream)s).ToArray()
                    };
                    emailMessage.Attachments.Add(fa);
                }
            }
            return emailMessage;
        }
        
        /// <summary>
        /// Sends one message and retries on failure. Errors left after the retries are logged and rethrown. With
        /// SaveEmail set, a draft is created in the sender's mailbox and then sent, which keeps a
        /// saved copy. Otherwise SendMail is called with saving turned off.
        /// </summary>
        void SendMessage(ref Microsoft.Graph.GraphServiceClient serviceRef, MsGraphConnectionStringBuilder msGraphConnectionStringBuilder, string title,
            MessageExtendedInformation extended, IEnumerable<Attachment> attachments,
            params MessageBodyReader[] messageBodies)
        {
            // Tracks whether a retry went through; it decides at the end whether the first
            // exception is rethrown.
            bool Successfull = false;

            Message emailMessage = CreateEmail(title, extended, attachments, messageBodies);

            Recipient fromEmail = GetExchangeEmail(extended.FromAddress);

            // A ref parameter cannot be captured in the lambdas below, so the client is copied
            // into a local first.
            Microsoft.Graph.GraphServiceClient service = serviceRef;

            Message messageDraft = null;

            try
            {
                if (msGraphConnectionStringBuilder.SaveEmail)
                {
                    // With SaveEmail, a draft is created in the sender's mailbox and then sent by
                    // its Id. The send is posted only when the draft came back with an Id.
                    messageDraft = AsyncHelper.RunSync(() =>
                        service.Users[fromEmail.EmailAddress.Address].Messages
                        .Request()
                        .AddAsync(emailMessage)
                    );

                    if(messageDraft != null && !String.IsNullOrEmpty(messageDraft.Id))
                    {
                        AsyncHelper.RunSync(() =>
                            service.Users[fromEmail.EmailAddress.Address].Messages[messageDraft.Id]
                            .Send()
                            .Request()
                            .PostAsync()
                        );
                    }
                }
                else
                {
                    // The false argument is saveToSentItems, so Graph keeps no Sent Items copy on
                    // this path.
                    AsyncHelper.RunSync(() =>
                            service.Users[fromEmail.EmailAddress.Address]
                            .SendMail(emailMessage, false)
                            .Request()
                            .PostAsync()
                        );
                }
            }
            catch (Exception ex)
            {
                // Any failure of the first attempt lands here. Service-unavailable errors and
                // irresolvable-conflict errors each get their own branch, and all other errors
                // share the last branch.
                bool retry = false;

                // retryCount is shared by the first and last branches. They stop once the
                // strategy's predicate rejects the first exception or after three failed retries.
                SourceCode.Net.TransientFaultRecovery.RetryStrategy retryStrategyAlways = new ExponentialIntervalStrategy();
                int retryCount = 0;


                Microsoft.Graph.ServiceException serviceEx = ex as Microsoft.Graph.ServiceException;

                if (serviceEx != null && serviceEx.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                            string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.errorExchangeOnlineServerBusyRetrying));

                    // retry sending
                    while ((retryStrategyAlways.GetShouldRetry())(ex) && retryCount < 3)
                    {
                        try
                        {
                            if (msGraphConnectionStringBuilder.SaveEmail)
                            {

                                // A draft created before the failure is reused when it has an Id,
                                // so a retry does not leave another draft; only a missing draft is
                                // created again.
                                if (messageDraft == null || String.IsNullOrEmpty(messageDraft.Id))
                                {
                                    messageDraft = AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address].Messages
                                        .Request()
                                        .AddAsync(emailMessage)
                                    );
                                }

                                AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address].Messages[messageDraft.Id]
                                        .Send()
                                        .Request()
                                        .PostAsync()
                                    );
                            }
                            else
                            {
                                AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address]
                                        .SendMail(emailMessage, false)
                                        .Request()
                                        .PostAsync()
                                    );
                            }
                            // Leaving at once on success stops any further attempts and avoids a
                            // duplicate send.
                            Successfull = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            retryCount = retryCount + 1;

                            _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                                string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.errorExchangeOnlineServerBusy, e.Message));

                            Successfull = false;
                        }
                    }
                }
                else if (serviceEx != null && serviceEx.Error.Code== "ErrorIrresolvableConflict")
                {
                    // This branch relies on the strategy's RetryCount of 3 instead of a local
                    // counter, and the loop ends only on success or when the predicate refuses.
                    Func<Exception, bool> shouldRetryFunc = new ExponentialIntervalStrategy
                    {
                        RetryCount = 3
                    }.GetShouldRetry();

                    // retry sending
                    while (shouldRetryFunc(serviceEx) && !Successfull)
                    {
                        try
                        {
                            if (msGraphConnectionStringBuilder.SaveEmail)
                            {

                                if (messageDraft == null || String.IsNullOrEmpty(messageDraft.Id))
                                {
                                    messageDraft = AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address].Messages
                                        .Request()
                                        .AddAsync(emailMessage)
                                    );
                                }

                                AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address].Messages[messageDraft.Id]
                                        .Send()
                                        .Request()
                                        .PostAsync()
                                    );
                            }
                            else
                            {
                                AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address]
                                        .SendMail(emailMessage, false)
                                        .Request()
                                        .PostAsync()
                                    );
                            }
                            Successfull = true;
                        }
                        catch (Microsoft.Graph.ServiceException exService)
                        {
                            _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                                string.Format("Error: {0}", exService.Message));

                            Successfull = false;

                        }
                    }

                }
                else
                {
                    RetryStrategy retryStrategy =  new FixedIntervalStrategy();

                    // Every error that is neither service-unavailable nor an irresolvable
                    // conflict, including non-Graph exceptions, is retried here.
                    _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                        string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.ErrorExchangeOnlineServerNotAvailable));

                    // retry sending
                    while ((retryStrategyAlways.GetShouldRetry())(ex) && retryCount < 3)
                    {
                        try
                        {
                            if (msGraphConnectionStringBuilder.SaveEmail)
                            {

                                if (messageDraft == null || String.IsNullOrEmpty(messageDraft.Id))
                                {
                                    messageDraft = AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address].Messages
                                        .Request()
                                        .AddAsync(emailMessage)
                                    );
                                }

                                AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address].Messages[messageDraft.Id]
                                        .Send()
                                        .Request()
                                        .PostAsync()
                                    );
                            }
                            else
                            {
                                AsyncHelper.RunSync(() =>
                                        service.Users[fromEmail.EmailAddress.Address]
                                        .SendMail(emailMessage, false)
                                        .Request()
                                        .PostAsync()
                                    );
                            }
                            Successfull = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            retryCount = retryCount + 1;

                            // The format receives the latest retry's message, while the first
                            // error is kept in ex for the final report.
                            _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                                string.Format(SourceCode.MessageBus.MsGraph.Destination.Properties.Resources.ErrorExchangeOnlineServerNotAvailable, e.Message));

                            Successfull = false;
                        }
                    }
                }

                // If a retry succeeded, the first exception is dropped and the method returns
                // normally, so Send reports success.
                if(!Successfull)
                {
                    _logger.Log<MsGraphMessageDestination>(LogSeverity.Error,
                        string.Format("SourceCode.MessageBus.MsGraphDestination: Email Send Falied, Error: {0}", ex.ToString()));
                    // A bare throw rethrows the first exception with its stack trace; Send then
                    // logs it again and returns false.
                    throw;
                }
            }
        }

        Dictionary<string, Tuple<Uri, DateTime>> _uriCache = new Dictionary<string, Tuple<Uri, DateTime>>(StringComparer.OrdinalIgnoreCase);
    }
    }
