/*
 * Sends message-bus messages as email through Exchange Web Services. ReplyTo quotes the original
 * message, fills the configured reply template and passes the text to Send. Send finds a
 * connection string for the sender and first tries the configured URL. If that fails and
 * autodiscover is enabled, it uses an autodiscovered URL, which is cached for four hours per
 * sender address. SendMessage builds the message with CreateEmail and retries on busy, conflict
 * and other failures before rethrowing to Send. The only state kept across calls is the locked
 * _uriCache; every Send also replaces the static ServicePointManager certificate callback.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Configuration;
using System.ComponentModel.Composition;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using Properties = SourceCode.MessageBus.Ews.Destination.Properties;
using Attachment = System.Net.Mail.Attachment;
using System.Net.Mime;
using SourceCode.MessageBus.Configuration;
using SourceCode.MessageBus.Ews.Destination;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.MessageBus.Ews.Destination
{
    /// <summary>
    /// Exported as a message destination. The three Import fields are filled by composition before
    /// use, and between calls the class keeps nothing but the URI cache.
    /// </summary>
    [MessageDestinationExport]
    public class EwsMessageDestination : IMessageDestination
    {

        /// <summary>
        /// Case-insensitive pattern, compiled once and shared by all instances; ReplyTo uses it so
        /// a subject that already matches is not given a second reply prefix.
        /// </summary>
        private static readonly Regex ReplySubjectMatch = new Regex(Properties.Resources.ReplyNewSubjectMatch, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // This dictionary is to cache uri of distinct from Emailadress 
        private Dictionary<string, Tuple<Uri, DateTime>> _uriCache = new Dictionary<string, Tuple<Uri, DateTime>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Root directory passed to the reply-format lookup in ReplyTo, together with the reply
        /// content type.
        /// </summary>
        [Import("SourceCode.Server.Directory", typeof(string))]
        private string _rootDirectory = null;

        /// <summary>
        /// Every failure path in Send, CanSend and SendMessage logs through this service before
        /// returning false or rethrowing.
        /// </summary>
        [Import(typeof(ILoggingService))]
        private ILoggingService _logger = null;

        /// <summary>
        /// Asked for an ITokenFactory each time an ExchangeService is built, both in Send and when
        /// SendMessage rebuilds the service during conflict recovery.
        /// </summary>
        [Import(typeof(SourceCode.Hosting.Server.Interfaces.IServiceMarshalling))]
        private SourceCode.Hosting.Server.Interfaces.IServiceMarshalling _svcM = null;

        /// <summary>
        /// Maps template placeholder names to the positions of the arguments ReplyTo passes to
        /// FriendlyStringFormat.Format, so the order there must match these numbers; for example
        /// ReplySubject is 7, the eighth argument, which is the new title. Keys ignore case, so
        /// replysubject also matches.
        /// </summary>
        private static readonly Dictionary<string, int> _replyFormatLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "OriginalMessage", 0 },
            { "OriginalFrom",    1 },
            { "OriginalTo",      2 },
            { "OriginalSubject", 3 },
            { "ReplyMessage",    4 },
            { "ReplyFrom",       5 },
            { "ReplyTo",         6 },
            { "ReplySubject",    7 },
            { "Now", 8 }
        };


        /// <summary>
        /// Returns false when CanSend rejects extended or when Send fails; otherwise the formatted
        /// reply is sent with no attachments, in the reply's content type, as a single body.
        /// </summary>
        public bool ReplyTo(IMessage message, MessageBodyReader reply, MessageExtendedInformation extended)
        {
            // Checked here so that neither the original message nor the reply reader is read when
            // the addresses are unusable; Send checks again.
            if (!CanSend(extended))
                return false;

            string format, quote;
            // The original message's addresses fill the OriginalFrom and OriginalTo slots of the
            // template.
            var originalExtended = message.GetExtendedInformation<MessageExtendedInformation>();

            var title = message.Title;
            // A title that already matches is kept as it is, so replying to a reply does not stack
            // prefixes.
            if (!ReplySubjectMatch.IsMatch(title))
                title = string.Format(Properties.Resources.ReplyNewSubject, title);

            using (var quoteWriter = new StringWriter())
            {
                // Write out the previous message's content, quoted.
                var view = message.OpenView(new ContentType(reply.ContentType));
                // A null view leaves the quote empty, and the template is still filled and sent.
                if (view != null)
                {
                    // Rewinds so that quoting always starts from the beginning of the view, even
                    // if it was read before.
                    view.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(view))
                        while ((quote = sr.ReadLine()) != null)
                        {
                            // Only plain text gets quote markers; other types, such as HTML, are
                            // copied line by line unchanged.
                            if (reply.ContentType == "text/plain")
                            {
                                // Already-quoted lines get a bare marker so nesting stays compact:
                                // "> hi" becomes ">> hi", while "hi" becomes "> hi".
                                if (quote.StartsWith(">"))
                                    quoteWriter.Write(">");
                                else
                                    quoteWriter.Write("> ");
                            }
                            // WriteLine ends every copied line with Environment.NewLine, whatever
                            // line endings the view used.
                            quoteWriter.WriteLine(quote);
                        }
                }
                // At this point format holds only the quoted original; further down it is
                // overwritten by the filled template.
                format = quoteWriter.ToString();
            }

            // Grab the reply format.
            var replyFormat = MessageBusConfigurationSectionGroup.Instance.Messages.ReplyFormat.GetText(_rootDirectory, reply.ContentType);

            // Read the reply content next--before the reply's reader is taken over by the message content and rewound at the end of the message processing chain.
            string replyContent;
            // A Peek of -1 means the reader is already at its end, so it is Reset first; otherwise
            // the text is read from the current position without rewinding.
            if (reply.Peek() == -1)
            {
                reply.Reset();
                replyContent = reply.ReadToEnd();
            }
            else
                replyContent = reply.ReadToEnd();

            // And especially since this is just the quoted body, as of right now since the replyFormat isn't there. 
            // fill in the format with any content and then just send it. The sending methods will wrap it with the proper formatting.
            format = SourceCode.FriendlyStringFormat.Format(replyFormat, _replyFormatLookup,
                format,
                GetEmail(originalExtended.FromAddress),
                string.Join("; ", GetEmails(originalExtended.ToAddress).Select(x => x.ToString()).ToArray()),
                message.Title,
                replyContent,
                GetEmail(extended.FromAddress),
                string.Join("; ", GetEmails(extended.ToAddress).Select(x => x.ToString()).ToArray()),
                title,
                DateTime.Now);

            // Use the Send method to take advantage of autodiscovery, if setup.
            return Send(title, extended, null, new MessageBodyReader(reply.ContentType, new StringReader(format)));
        }

        /// <summary>
        /// Returns true only when SendMessage completes against some URL. Failures are logged and
        /// returned as false rather than thrown, and attachments and bodies are reused unchanged on
        /// every attempt.
        /// </summary>
        public bool Send(string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
        {
            // Can we send?
            if (!CanSend(extended))
                return false;

            // Set only when the URL comes from the cache, so that a later send failure evicts that
            // entry and restarts Send.
            bool autodiscoverFailed = false;

            try
            {
                // A null result means no usable connection string for this sender or the default
                // one, and Send stops without logging.
                var ewsConnectionStringBuilder = LocateBuilder(extended.FromAddress);

                if (ewsConnectionStringBuilder == null)
                {
                    return false;
                }

                // ServicePointManager is static, so this callback covers every HTTPS connection in
                // the application domain, not only this send.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallBack);

                // connect to service
                var svcmServiceToken = (ITokenFactory)_svcM.GetHostedService(typeof(ITokenFactory));
                // The builder decides how the service is created and authenticated, using the
                // token factory from the hosting layer.
                var service = ewsConnectionStringBuilder.ExchangeServiceFactory(svcmServiceToken);

                // A configured URL is always tried first. Without one, control goes straight to
                // autodiscover, or to the final return of false when autodiscover is off.
                if (ewsConnectionStringBuilder.Url != null)
                {
                    service.Url = ewsConnectionStringBuilder.Url;

                    try
                    {
                        // SendMessage has already run its own retries, so an exception here means
                        // they were used up.
                        SendMessage(ref service, ewsConnectionStringBuilder, title, extended, attachments, messageBodies);

                        return true;
                    }
                    catch (Exception e)
                    {
                        var exception = e as ServiceResponseException;

                        // A non-existent mailbox ends Send with false and skips autodiscover.
                        if (exception != null && exception.ErrorCode == ServiceError.ErrorNonExistentMailbox)
                        {
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.ErrorExchangeOnlineAccessDenied, extended.FromAddress["Email"]));
                            return false;
                        }
                        else if ((e as ServerBusyException) != null)
                        {
                            // A busy server is only logged here; whether to fall through to
                            // autodiscover is decided by the check below.
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.errorExchangeOnlineServerBusyRetrying));
                        }

                        // Something failed with our original URI. Do a retry if enabled/allowed, and go down the Autodiscover path if it still fails.
                        if (ewsConnectionStringBuilder.Autodiscover)
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.MessageSendFailureRetry, title, e));
                        else
                        {
                            // With autodiscover disabled, a failure on the configured URL is
                            // final.
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.MessageSendFailure, title, e));
                            return false;
                        }
                    }
                }

                // Reached when no URL is configured, or when the configured URL failed and
                // autodiscover is enabled.
                if (ewsConnectionStringBuilder.Autodiscover)
                {
                    try
                    {
                        // check cache for URI first
                        Tuple<Uri, DateTime> tuple;

                        // All reads and writes of _uriCache happen under a lock on the dictionary
                        // itself.
                        lock (_uriCache)
                        {
                            // check if we have alrready run this user before, verify MAX age of cached object
                            if (_uriCache.TryGetValue(extended.FromAddress["Email"], out tuple) && tuple.Item2 <= DateTime.Now)
                            {
                                // dump result, cache is aged out
                                tuple = null;
                                // Item2 holds the expiry time. For example, an entry stored at
                                // 10:00 expires at 14:00, and any send from 14:00 on drops it and
                                // runs autodiscover again.
                                _uriCache.Remove(extended.FromAddress["Email"]);
                            }
                        }

                        // Null means either no entry or an expired one.
                        if (tuple == null)
                        {
                            // Lets autodiscover also use Active Directory service connection point
                            // lookup, not only the default endpoint attempts.
                            service.EnableScpLookup = true;
                            // Redirects are followed only when RedirectionUrlValidationCallback
                            // accepts them. On success service.Url is set; a failure throws into
                            // the catch below.
                            service.AutodiscoverUrl(extended.FromAddress["Email"], RedirectionUrlValidationCallback);

                            // The second lock is taken separately, so another thread may have
                            // stored this address in between; the ContainsKey check keeps the
                            // first stored entry, which expires four hours after discovery.
                            lock (_uriCache)
                            {
                                // set entry expiry to 4 hours
                                if (!_uriCache.ContainsKey(extended.FromAddress["Email"]))
                                    _uriCache.Add(extended.FromAddress["Email"], SourceCode.Tuple.Create(service.Url, DateTime.Now.AddHours(4.0)));
                            }

                            // URL is ready to use
                        }
                        else
                        {
                            // Uses the cached URL and marks it, so a failed send can evict it and
                            // retry.
                            autodiscoverFailed = true;
                            service.Url = tuple.Item1;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed autodiscover ends Send with false, and nothing is cached.
                        _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.AutodiscoverFailure, title, e));
                        return false;
                    }

                    // Retry like above.
                    try
                    {
                        // Second and last direct attempt, against either the discovered URL or the
                        // cached one.
                        SendMessage(ref service, ewsConnectionStringBuilder, title, extended, attachments, messageBodies);

                        return true;
                    }
                    catch (Exception e)
                    {
                        var exception = e as ServiceResponseException;

                        // Same rule as for the configured URL: a missing mailbox is final.
                        if (exception != null && exception.ErrorCode == ServiceError.ErrorNonExistentMailbox)
                        {
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.ErrorExchangeOnlineAccessDenied, extended.FromAddress["Email"]));
                            return false;
                        }

                        // Only a cached URL gets another chance; a failure on a freshly discovered
                        // URL ends in false.
                        if (autodiscoverFailed)
                        {
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.AutodiscoverFailureRetry, title, e));

                            // Evicting the entry first means the repeated Send runs a fresh
                            // autodiscover, unless another thread caches the address in the
                            // meantime.
                            lock (_uriCache)
                                _uriCache.Remove(extended.FromAddress["Email"]);

                            // something is up with the autodiscover, lets try full one more time
                            return Send(title, extended, attachments, messageBodies);
                        }

                        _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.MessageSendFailure, title, e));
                        return false;
                    }
                }

                // Reached only when no URL was configured and autodiscover is off.
                return false;
            }
            catch (Exception e)
            {
                // Catches anything thrown outside the inner handlers, such as errors from the
                // token factory or the service factory, and turns it into a logged false.
                _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.MessageSendFailure, title, e));
                return false;
            }
        }


        private ExchangeWebServicesConnectionStringBuilder LocateBuilder(AlternativeCollection collection)
        {
            string email = collection["Email"];
            ConnectionStringSettings ewsConnectionString = null;
            string ewsConnectionStringName = string.Format("SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION:{0}", email);
            // Walks every configured entry so the name can be compared ignoring case; the first
            // match wins.
            foreach (ConnectionStringSettings connString in ConfigurationManager.ConnectionStrings)
            {
                if ((string.Compare(connString.Name, ewsConnectionStringName, StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    ewsConnectionString = connString;
                    break;
                }
            }
            if (ewsConnectionString == null)
            {
                // Senders without their own entry fall back to the unsuffixed shared name.
                ewsConnectionString = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION"];
            }

            // An entry that exists but is empty counts as not configured.
            if (ewsConnectionString == null || string.IsNullOrEmpty(ewsConnectionString.ConnectionString))
                return null;

            try
            {
                return new ExchangeWebServicesConnectionStringBuilder((ewsConnectionString.ConnectionString));
            }
            catch
            {
                // Any parse failure yields null, which Send treats as "cannot send".
                return null;
            }
        }

        /// <summary>
        /// Logs at most one problem, checking From before To, then works out the result again from
        /// both conditions. To is valid only if at least one entry has a non-empty Email.
        /// </summary>
        private bool CanSend(MessageExtendedInformation info)
        {
            if (!info.FromAddress.ContainsKey("Email") || string.IsNullOrEmpty(info.FromAddress["Email"]))
                _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.ErrorFromAddressIncorrectOrEmpty));
            else if (!GetEmails(info.ToAddress).Any())
                _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.ErrorToAddressIncorrectOrEmpty));

            return info.FromAddress.ContainsKey("Email") && !string.IsNullOrEmpty(info.FromAddress["Email"])
                && GetEmails(info.ToAddress).Any();
        }

        /// <summary>
        /// Skips entries without an Email key, and GetEmail's nulls for empty values. The sequence
        /// is lazy, so each enumeration converts again; CanSend enumerates it up to twice.
        /// </summary>
        private static IEnumerable<MailAddress> GetEmails(IEnumerable<AlternativeCollection> collection)
        {
            return collection
                .Where(x => x.ContainsKey("Email"))
                .Select(GetEmail)
                .Where(x => x != null);
        }

        /// <summary>
        /// Null collection or empty Email gives null. DisplayName is used whenever the key is
        /// present.
        /// </summary>
        private static MailAddress GetEmail(AlternativeCollection alternativeCollection)
        {
            if (alternativeCollection == null)
                return null;

            string email;
            if (!alternativeCollection.TryGetValue("Email", out email) || string.IsNullOrEmpty(email))
                return null;

            string displayName;
            if (alternativeCollection.TryGetValue("DisplayName", out displayName))
                return new MailAddress(email, displayName);

            return new MailAddress(email);
        }

        /// <summary>
        /// Same rules as GetEmail but builds the EWS type, whose constructor takes the name before
        /// the address, the reverse of MailAddress.
        /// </summary>
        private static EmailAddress GetExchangeEmail(AlternativeCollection alternativeCollection)
        {
            if (alternativeCollection == null)
                return null;

            string email;
            if (!alternativeCollection.TryGetValue("Email", out email) || string.IsNullOrEmpty(email))
                return null;

            string displayName;
            if (alternativeCollection.TryGetValue("DisplayName", out displayName))
                return new EmailAddress(displayName, email);

            return new EmailAddress(email);
        }

        /// <summary>
        /// Passed to AutodiscoverUrl; a redirect is followed only if its scheme is https.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Installed globally by Send. Any policy error, such as a name mismatch, a chain error or
        /// a missing certificate, rejects the connection.
        /// </summary>
        private static bool CertificateValidationCallBack(
    object sender,
    X509Certificate certificate,
    X509Chain chain,
    SslPolicyErrors sslPolicyErrors)
        {
            // Only a valid, signed certificate is accepted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Builds an unsent message bound to service. CreateEmail is called again during conflict
        /// recovery, so it must not depend on state from an earlier call.
        /// </summary>
        private EmailMessage CreateEmail(ExchangeService service, string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
        {
            var email = new EmailMessage(service);

            // Add basic information.
            email.From = GetExchangeEmail(extended.FromAddress);
            email.Subject = title;

            // Add any/all recipients.
            foreach (AlternativeCollection item in extended.ToAddress)
            {
                var recipient = GetExchangeEmail(item);
                // Recipients without a usable Email are skipped silently; for the rest, blind copy
                // is checked before copy, so an entry flagged both goes to Bcc.
                if (recipient != null)
                {
                    if (item.IsBlindCarbonCopy)
                        email.BccRecipients.Add(recipient);
                    else if (item.IsCarbonCopy)
                        email.CcRecipients.Add(recipient);
                    else
                        email.ToRecipients.Add(recipient);
                }
            }

            // Add the message content. 
            // Exchange only allows one body.
            bool hasBody = false;
            // Exchange keeps one body, so later bodies replace the current one only while it is
            // plain text. For example, text then HTML gives HTML; HTML then text keeps HTML; text
            // then text keeps the last text.
            foreach (var messageBody in messageBodies)
            {
                // MediaType drops parameters, so "text/html; charset=utf-8" still counts as HTML;
                // every other type is sent as Text.
                var contentType = new ContentType(messageBody.ContentType);
                var body = new MessageBody((contentType.MediaType == "text/html") ? BodyType.HTML : BodyType.Text, messageBody.Content);

                if (!hasBody || email.Body.BodyType == BodyType.Text)
                {
                    // Set the body if it doesn't exist, or we're trying to send an HTML body and the existing body is plain-text.
                    hasBody = true;
                    email.Body = body;
                }
            }

            // Add attachments.
            if (attachments != null)
            {
                foreach (var file in attachments)
                {
                    // The buffer is sized to the whole stream, and the stream is rewound so the
                    // copy starts at the beginning whatever was read from it before.
                    var buffer = new byte[file.ContentStream.Length];

                    file.ContentStream.Seek(0, SeekOrigin.Begin);
                    file.ContentStream.Read(buffer, 0, buffer.Length);

                    // The attachment's Name becomes the file name shown in Exchange.
                    email.Attachments.AddFileAttachment(file.Name, buffer);
                }
            }

            return email;
        }

        /// <summary>
        /// service is passed by ref because conflict recovery may replace it, and the caller then
        /// keeps the new instance. On total failure the original exception is rethrown to Send.
        /// </summary>
        private void SendMessage(ref ExchangeService service, ExchangeWebServicesConnectionStringBuilder ewsConnectionStringBuilder, string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
        {

            // Grab the email we're builidng.
            var email = CreateEmail(service, title, extended, attachments, messageBodies);

            try
            {
                //Save if required
                if (ewsConnectionStringBuilder.SaveEmail)
                {
                    // Saving to Drafts gives the message an Id, which conflict recovery later
                    // binds to instead of rebuilding the message.
                    email.Save(WellKnownFolderName.Drafts);
                }
                // Send.
                email.Send();
            }
            catch (Exception ex)
            {
                // Flag to prevent second failure in failure
                bool isEmailSent = false;

                // Create RetryStrategy instance for handling ServerBusinessException & offline Exchange timeout exception
                var retryStrategy = new SourceCode.Net.TransientFaultRecovery.ExponentialIntervalStrategy();
                // Counts failed retries in the busy and generic branches, capped at three; the
                // conflict branch ignores it.
                int retriedCount = 0;

                // Check if exception is the result of an error response
                var serviceResponseException = ex as ServiceResponseException;
                // One of three recovery paths: server busy, irresolvable conflict, or any other
                // error.
                if (ex as ServerBusyException != null)
                {

                    _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.errorExchangeOnlineServerBusyRetrying));

                    // Repeats while the strategy accepts the original exception and fewer than
                    // three retries have failed; a success breaks out. For example, three failures
                    // in a row bring retriedCount to 3 and the loop ends.
                    while (retryStrategy.GetShouldRetry()(ex) && retriedCount < 3)
                    {
                        try
                        {
                            email.Send(); ;
                            isEmailSent = true;
                            break;
                        }
                        catch (Exception exception)
                        {
                            retriedCount += 1;
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.errorExchangeOnlineServerBusy, exception.Message));
                            
                            isEmailSent = false;
                        }
                    }
                }

                else if (serviceResponseException != null && serviceResponseException.ErrorCode == ServiceError.ErrorIrresolvableConflict)
                {
                    // Create another instance of RetryStrategy for handling Conflict
                    var conflictResolver = new SourceCode.Net.TransientFaultRecovery.ExponentialIntervalStrategy() { RetryCount = 3 };

                    // Get the boolean function to determin whether to retry or not
                    var ensureShouldRetry = conflictResolver.GetShouldRetry();

                    // Binding with only the Id loads the item's identity, which is enough to send
                    // the saved draft.
                    var propertySetIdOnly = new PropertySet(BasePropertySet.IdOnly);

                    // As long as we should retry, retry
                    while (ensureShouldRetry(serviceResponseException) && !isEmailSent)
                    {
                        try
                        {
                            EmailMessage emailToSend;

                            // No Id means the message was never saved, so a fresh service and
                            // message are built, keeping the URL found earlier.
                            if (email.Id == null)
                            {
                                var svcmServiceToken = (ITokenFactory)_svcM.GetHostedService(typeof(ITokenFactory));
                                var serviceUrl = service.Url;
                                // Replaces the caller's service through the ref parameter.
                                service = ewsConnectionStringBuilder.ExchangeServiceFactory(svcmServiceToken);
                                service.Url = serviceUrl;

                                emailToSend = CreateEmail(service, title, extended, attachments, messageBodies);
                            }

                            else
                            {
                                // Get the resolved email object
                                emailToSend = EmailMessage.Bind(service, email.Id, propertySetIdOnly);
                            }

                            emailToSend.Send();
                            isEmailSent = true;

                        }
                        catch (Exception exception)
                        {
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.errorExchangeUnresolvableConflict, exception.Message));

                            isEmailSent = false;
                        }
                    }
                }

                else
                {

                    // Any other error is logged as the server being unavailable, then retried the
                    // same way as the busy case.
                    _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.ErrorExchangeOnlineServerNotAvailable));
                    while (retryStrategy.GetShouldRetry()(ex) && retriedCount < 3)
                    {
                        try
                        {
                            email.Send();
                            isEmailSent = true;
                            break;
                        }
                        catch (Exception exception)
                        {

                            retriedCount += 1;
                            _logger.Log<EwsMessageDestination>(LoggingLevel.Error, string.Format(Properties.Resources.ErrorExchangeOnlineServerNotAvailable, exception.Message));
                            isEmailSent = false;
                        }
                    }
                }

                // log error in file
                if (!isEmailSent)
                {
                    // Reached only when every retry failed; the bare throw rethrows the first
                    // exception with its stack, for Send to handle.
                    _logger.Log<EwsMessageDestination>(LoggingLevel.Error, "SourceCode.MessageBus.EwsDestination: Email Send Falied, Error: " + ex.ToString());
                    throw;
                }
            }
        }
    }
}
