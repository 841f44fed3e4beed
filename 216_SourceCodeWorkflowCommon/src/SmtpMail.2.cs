/*
 * Sends a System.Net.Mail MailMessage by trying, in order, SMTP, Microsoft Graph over REST, and
 * Exchange Web Services (EWS). Each route is chosen by a connection string looked up from the
 * sender address, with a generic fallback. A failed or unconfigured route falls through to the
 * next. The Graph route turns the message into JSON through DTOs and either posts it to sendMail
 * or creates a draft and then sends it, retrying transient network failures. The EWS route
 * converts the message with ToEmailMessage and reacts to specific EWS error codes with retries,
 * autodiscover or exceptions. A KeyNotFoundException ends the chain when no route returned and no
 * recipient error was logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Principal;
using System.Text;
using SourceCode.Net.Mail;
using SourceCode.Workflow.Client;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.MessageBus.Ews;
using SourceCode.Net.TransientFaultRecovery;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.KO;
using SourceCode.Workflow.Common.Mail;
using CmnResources = SourceCode.Workflow.Common.Resources;
using SourceCode.Security.UserRoleManager.Client;
using System.Web.Script.Serialization;
using Attachment = System.Net.Mail.Attachment;
using AttachmentCollection = System.Net.Mail.AttachmentCollection;

namespace SourceCode.Workflow.Common
{
    public class SmtpMail
    {
        /// <summary>
        /// The only hosts IsValidUrl accepts. Every Graph URI built below must resolve to one of
        /// them before a request is sent. The list is static and shared by all calls.
        /// </summary>
        private static List<string> allowedDomains = new List<string>
{
    "graph.microsoft.com"
    // Add other trusted domains as necessary
};
        /// <summary>
        /// Same as the three-argument overload with no SmartObject connection string, so the
        /// sender's display name is never looked up.
        /// </summary>
        public static void Send(MailMessage mailMessage, K2LoggerProxy logger)
        {
            Send(mailMessage, logger, null);
        }

        /// <summary>
        /// Runs SMTP, then Graph, then EWS, and returns at the first successful send.
        /// handleException records that SMTP hit a recipient error; it only decides whether the
        /// final KeyNotFoundException is thrown. An SMTP failure of any kind still moves on to
        /// Graph and EWS.
        /// </summary>
        public static void Send(MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString)
        {
            // Impersonate(IntPtr.Zero) switches the thread to the process identity for the whole
            // send. Disposing the context at the end of the using block restores the caller's
            // identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                bool handleException = false;
                // A null result means no SMTP connection string exists for this sender or
                // generically, and the SMTP step is skipped entirely.
                string smtpConnectionString = LocateSmtpConnectionString(mailMessage.From.Address);
                if (!string.IsNullOrEmpty(smtpConnectionString))
                {
                    SmtpConnection smtpConnection = new SmtpConnection(smtpConnectionString);
                    try
                    {
                        // The display name is resolved only when a SmartObject connection string
                        // was supplied and the From address has none. If ResolveUser finds no
                        // match it returns an empty string and the address is rebuilt without a
                        // name.
                        if (!string.IsNullOrEmpty(SmartObjectServerConnectionString) && string.IsNullOrEmpty(mailMessage.From.DisplayName))
                        {
                            string address = mailMessage.From.Address;
                            string displayNane = ResolveUser(SmartObjectServerConnectionString, address);
                            mailMessage.From = new MailAddress(address, displayNane);
                        }
                        smtpConnection.Send(mailMessage);
                        smtpConnection = null;
                        return;
                    }
                    catch (SmtpFailedRecipientException)
                    {
                        // Rejected recipients are logged and flagged, and the code then falls
                        // through to try Graph and EWS with the same message.
                        handleException = true;
                        smtpConnection = null;
                        logger.LogErrorMessage("SourceCode.Workflow.Common.SmtpMail: ", Resources.ErrorInvalidRecipients);
                    }
                    catch (Exception ex)
                    {
                        // An InvalidOperationException whose message contains the resource text
                        // for a missing recipient is treated the same way as
                        // SmtpFailedRecipientException. Any other exception is logged as a general
                        // SMTP failure.
                        if (ex.GetType().FullName.Contains("System.InvalidOperationException") && ex.Message.Contains(Resources.errorRecipientNotSpecified))
                        {
                            handleException = true;
                            logger.LogErrorMessage("SourceCode.Workflow.Common.SmtpMail: ", Resources.ErrorInvalidRecipients);
                        }
                        else
                        {
                            logger.LogErrorMessage("SourceCode.Workflow.Common.SmtpMail", string.Format(Resources.errorSmtpMailFail, ex.Message));
                        }
                        smtpConnection = null;
                    }
                }
                logger.LogInfoMessage("SourceCode.Workflow.Common.MSGraph: ", "Trying to send email using MSGraph");
                var msGraphError = false;
                // Returns null when neither the security manager nor the config file holds a Graph
                // connection string, and Graph is then skipped.
                MsGraphConnectionStringBuilderForWFCommon msGraphConnectionStringBuilder = LocateMSGraphConnectionStringBuilder(mailMessage.From.Address);
                if (msGraphConnectionStringBuilder != null)
                {
                    // The token factory comes from the hosting server's service marshalling. It is
                    // null when no host context exists. Token acquisition sits outside the try
                    // below, so its exceptions leave Send directly.
                    var serviceMarshaling = HostServerContext.Current?.GetService<IServiceMarshalling>();
                    var tokenFactory = serviceMarshaling?.GetHostedService(typeof(ITokenFactory)) as ITokenFactory;
                    var authenticationToken = msGraphConnectionStringBuilder.GetMSGraphToken(tokenFactory);
                    try
                    {
                        // Allows 3 attempts with a 5-second pause between them, so at most about
                        // 10 seconds of waiting. A false result is not an exception: msGraphError
                        // stays false and control falls through to EWS without the "trying EWS"
                        // log line.
                        bool isSent = SendMSGraphEmailWithRetry(logger, mailMessage, authenticationToken, msGraphConnectionStringBuilder.SaveEmail, 3, TimeSpan.FromSeconds(5));
                        if (isSent)
                        {
                            return;
                        }
                    }
                    catch (WebException webEx)
                    {
                        msGraphError = true;
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph: ", string.Format("Send email failed due to: {0}, {1}", webEx.Status, webEx.Message));
                    }
                    catch (Exception e)
                    {
                        msGraphError = true;
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph: ", string.Format("Send email failed due to: {0}", e.Message));
                    }
                }

                if (msGraphError)
                {
                    logger.LogInfoMessage("SourceCode.Workflow.Common.EWS: ", "Failed to send via MSGraph. Trying to send email using EWS.");
                }

                // Reached when SMTP and Graph are unconfigured or did not send. A null builder
                // skips EWS and leads to the final KeyNotFoundException check.
                ExchangeWebServicesConnectionStringBuilder connectionStringBuilder = LocateEWSConnectionStringBuilder(mailMessage.From.Address);
                if (connectionStringBuilder != null)
                {
                    string fromAccountName = connectionStringBuilder.UserID;
                    string fromAccountPassword = connectionStringBuilder.Password;

                    // Each attachment is rewrapped around the original ContentStream.
                    // ToEmailMessage later rewinds and reads these streams into byte arrays.
                    List<Attachment> attList = new List<Attachment>();
                    foreach (Attachment att in mailMessage.Attachments)
                    {
                        attList.Add(new Attachment(att.ContentStream, att.Name, att.ContentType.ToString()));
                    }

                    // ServicePointManager is process-wide, so from here on this callback decides
                    // certificate acceptance for every later HTTPS request in the process, not
                    // just EWS.
                    ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
                    var serviceMarshaling = HostServerContext.Current?.GetService<IServiceMarshalling>();
                    var tokenFactory = serviceMarshaling?.GetHostedService(typeof(ITokenFactory)) as ITokenFactory;
                    // A non-empty Resource in the EWS connection string requires a token factory.
                    // Without one, the send is aborted with an exception instead of falling
                    // through.
                    if (!string.IsNullOrEmpty(connectionStringBuilder.Resource) && tokenFactory == null)
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", Resources.errorAccessTokenFactory);
                        throw new Exception(string.Format("SourceCode.Workflow.Common.EWS:{0}", Resources.errorAccessTokenFactory));
                    }

                    // The service is built from the connection string and the token factory. The
                    // same factory call is repeated later when a submission-quota retry needs a
                    // fresh service.
                    var service = connectionStringBuilder.ExchangeServiceFactory(tokenFactory);

                    EmailMessage emailMessage;

                    // A configured Url is required for the direct send. Autodiscover is only
                    // attempted after a ServiceRequestException, and a missing Url is an error.
                    if (connectionStringBuilder.Url != null)
                    {
                        service.Url = connectionStringBuilder.Url;
                        emailMessage = ToEmailMessage(service, mailMessage, attList);
                        ExponentialIntervalStrategy retryStrategy = new ExponentialIntervalStrategy();

                        bool isSent = false;

                        try
                        {
                            // Saving to Drafts first gives emailMessage a server Id. The
                            // submission-quota retry uses that Id to rebind the stored item
                            // instead of rebuilding the message.
                            if (connectionStringBuilder.SaveEmail)
                            {
                                emailMessage.Save(WellKnownFolderName.Drafts);
                            }
                            emailMessage.Send();
                            isSent = true;
                            return;
                        }
                        catch (ServiceResponseException ex)
                        {
                            // Access denied is not retried. It is logged with the sender address
                            // and rethrown.
                            if (ex.ErrorCode == ServiceError.ErrorAccessDenied)
                            {
                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineAccessDenied, emailMessage.From.Address));
                                throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorExchangeOnlineAccessDenied, emailMessage.From.Address));
                            }

                            // Server-busy is the only code retried with a configurable count. A
                            // first ShouldRetry check decides whether retrying is allowed at all.
                            // If it is not, the send fails with an exception.
                            if (ex.ErrorCode == ServiceError.ErrorServerBusy)
                            {
                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineServerBusyRetrying));

                                if (retryStrategy.ShouldRetry(ex))
                                {
                                    // Retries of 0 or more overrides the strategy's RetryCount. -1
                                    // leaves the strategy unchanged, because the loop below
                                    // ignores the strategy for that value.
                                    if (connectionStringBuilder.Retries >= 0)
                                    {
                                        retryStrategy.RetryCount = connectionStringBuilder.Retries;
                                    }

                                    Func<Exception, bool> shouldRetry = retryStrategy.ShouldRetry;

                                    // With Retries == -1 the loop resends until a Send succeeds.
                                    // Otherwise it continues while the strategy's ShouldRetry
                                    // keeps returning true. Each failed resend is logged and
                                    // isSent reset to false.
                                    while ((connectionStringBuilder.Retries == -1 || shouldRetry(ex)) && !isSent)
                                    {
                                        try
                                        {
                                            emailMessage.Send();
                                            isSent = true;
                                        }
                                        catch (Exception ex2)
                                        {
                                            logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineServerBusy, ex2.Message));
                                            isSent = false;
                                        }
                                    }

                                    // When the retries are exhausted and StopWorkfllow is set, the
                                    // failure becomes an exception. In every other case, including
                                    // after a successful resend, the retry message is logged at
                                    // info level and the method returns normally.
                                    if (!isSent && connectionStringBuilder.StopWorkfllow)
                                    {
                                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errrorEmailFailedAfterRetry, connectionStringBuilder.Retries));
                                        throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errrorEmailFailedAfterRetry, connectionStringBuilder.Retries));
                                    }
                                    else
                                    {
                                        logger.LogInfoMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errrorEmailFailedAfterRetry, connectionStringBuilder.Retries));
                                        return;
                                    }
                                }
                                else
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineServerBusyRetryFailed));
                                    throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorExchangeOnlineServerBusyRetryFailed));
                                }
                            }

                            // A mailbox quota error is not retried and is rethrown.
                            if (ex.ErrorCode == ServiceError.ErrorQuotaExceeded)
                            {
                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.ErrorExchangeOnlineQuotaExceeded));
                                throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.ErrorExchangeOnlineQuotaExceeded));
                            }

                            // Submission-quota errors get their own strategy with RetryCount fixed
                            // at 3, independent of the connection string's Retries.
                            if (ex.ErrorCode == ServiceError.ErrorSubmissionQuotaExceeded)
                            {
                                ExponentialIntervalStrategy retrySubmissionQuoteStrategy = new ExponentialIntervalStrategy();
                                retrySubmissionQuoteStrategy.RetryCount = 3;

                                Func<Exception, bool> shouldRetry = retrySubmissionQuoteStrategy.ShouldRetry;
                                PropertySet bindPropsSet = new PropertySet(BasePropertySet.IdOnly);

                                // Each pass sends a new EmailMessage object. If the message was
                                // never saved (Id null), a new service and message are built from
                                // scratch. If it was saved to Drafts, the stored item is rebound
                                // by Id, loading only the Id property. Failures are logged and the
                                // loop continues while the strategy allows.
                                while (!isSent && shouldRetry(ex))
                                {
                                    try
                                    {
                                        EmailMessage msg;
                                        if (emailMessage.Id == null)
                                        {
                                            service = connectionStringBuilder.ExchangeServiceFactory(tokenFactory);
                                            service.Url = connectionStringBuilder.Url;
                                            msg = ToEmailMessage(service, mailMessage, attList);
                                        }
                                        else
                                        {
                                            msg = EmailMessage.Bind(service, emailMessage.Id, bindPropsSet);
                                        }
                                        msg.Send();
                                        isSent = true;
                                    }
                                    catch (Exception ex2)
                                    {
                                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeUnresolvableConflict, ex2.Message));
                                        isSent = false;
                                    }
                                }
                            }

                            // This code is treated as a missing recipient. It is logged, and the
                            // method returns without throwing.
                            if (ex.ErrorCode == ServiceError.ErrorInvalidPropertySet)
                            {
                                // Recipient is not specified.
                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(CmnResources.ErrorInvalidRecipients));
                                isSent = false;
                            }
                            else if (!isSent)
                            {
                                // Any error code not handled above leaves isSent false, so it ends
                                // up here and is rethrown with the code and full exception text. A
                                // successful submission-quota retry skips this and returns.
                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(CmnResources.ErrorExchangeOnlineGeneral, ex.ErrorCode, ex.ToString()));
                                throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(CmnResources.ErrorExchangeOnlineGeneral, ex.ErrorCode, ex.ToString()));
                            }
                            return;
                        }
                        catch (ServiceRequestException ex)
                        {
                            // A request-level failure, such as an unreachable Url, is retried
                            // through autodiscover only when the connection string enables it.
                            // Otherwise it is rethrown.
                            logger.LogErrorMessage("SourceCode.Workflow.Common.EWS ServiceRequestError: ", ex.Message);
                            if (connectionStringBuilder.Autodiscover)
                            {
                                logger.LogWarningMessage("SourceCode.Workflow.Common.EWS: ", Resources.warningAutodiscoverUsed);
                                string autoDiscoErrAddr = null;
                                try
                                {
                                    if (!string.IsNullOrEmpty(fromAccountName))
                                    {
                                        int loginIndex = fromAccountName.LastIndexOf('\\');
                                        if (loginIndex > 0)
                                        {
                                            autoDiscoErrAddr = mailMessage.From.Address;
                                        }
                                        else
                                        {
                                            autoDiscoErrAddr = fromAccountName;
                                        }
                                    }
                                    else
                                    {
                                        autoDiscoErrAddr = mailMessage.From.Address;
                                    }

                                    // Only https redirections are accepted, through
                                    // RedirectionUrlValidationCallback. Autodiscover and format
                                    // failures are logged with the address tried and rethrown.
                                    service.AutodiscoverUrl(autoDiscoErrAddr, RedirectionUrlValidationCallback);
                                }
                                catch (AutodiscoverLocalException)
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorAutodiscoverFailed, autoDiscoErrAddr));
                                    throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorAutodiscoverFailed, autoDiscoErrAddr));
                                }
                                catch (FormatException)
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorAutodiscoverFailed, autoDiscoErrAddr));
                                    throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorAutodiscoverFailed, autoDiscoErrAddr));
                                }
                                // When autodiscover set a Url, the message is rebuilt against the
                                // updated service and sent once, and any failure is wrapped in an
                                // exception. When no Url was set, the method returns without
                                // sending.
                                if (service.Url != null)
                                {
                                    emailMessage = ToEmailMessage(service, mailMessage, attList);
                                    try
                                    {
                                        emailMessage.Send();
                                    }
                                    catch (Exception exchangeEx)
                                    {
                                        throw new Exception("SourceCode.Workflow.Common.EWS: " + exchangeEx.Message);
                                    }
                                }
                            }
                            else
                            {
                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", Resources.errorAutodiscoverServiceUnavailable);
                                throw new Exception("SourceCode.Workflow.Common.EWS: " + Resources.errorAutodiscoverServiceUnavailable);
                            }
                            return;
                        }
                    }
                    else
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", Resources.errorEWSURLNotFound);
                        throw new Exception("SourceCode.Workflow.Common.EWS: " + Resources.errorEWSURLNotFound);
                    }
                }

                // Reached only when no route returned or threw. If SMTP already logged a recipient
                // error, nothing is thrown. Otherwise the missing configuration for the sender is
                // reported as KeyNotFoundException.
                if (!handleException)
                {
                    throw new KeyNotFoundException(string.Format(Resources.NoConnectionString, mailMessage.From.Address));
                }
            }
        }

        /// <summary>
        /// Accepts a server certificate only when validation reported no SSL policy errors at all.
        /// </summary>
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// First looks for an entry named "SOURCECODE.NET.MAIL.SMTPCONNECTION:" plus the sender
        /// address, compared case-insensitively, then for the generic name. An entry with an empty
        /// connection string counts as missing and returns null.
        /// </summary>
        private static string LocateSmtpConnectionString(string fromAddress)
        {
            ConnectionStringSettings connectionStringSettings = null;

            string connectionStringName = string.Format("SOURCECODE.NET.MAIL.SMTPCONNECTION:{0}", fromAddress);
            foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
            {
                if (String.Compare(cs.Name, connectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSettings = cs;
                    break;
                }
            }

            if (connectionStringSettings == null)
            {
                connectionStringSettings = ConfigurationManager.ConnectionStrings["SOURCECODE.NET.MAIL.SMTPCONNECTION"];
            }

            if (connectionStringSettings != null && !String.IsNullOrEmpty(connectionStringSettings.ConnectionString))
            {
                return connectionStringSettings.ConnectionString;
            }
            return null;
        }

        /// <summary>
        /// Same two-step lookup as the SMTP one, using the EWS destination name. The first match is
        /// parsed into an ExchangeWebServicesConnectionStringBuilder.
        /// </summary>
        private static ExchangeWebServicesConnectionStringBuilder LocateEWSConnectionStringBuilder(string fromAddress)
        {
            ConnectionStringSettings connectionStringSettings = null;

            string connectionStringName = string.Format("SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION:{0}", fromAddress);
            foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
            {
                if (String.Compare(cs.Name, connectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSettings = cs;
                    break;
                }
            }

            if (connectionStringSettings == null)
            {
                connectionStringSettings = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION"];
            }

            if (connectionStringSettings != null && !String.IsNullOrEmpty(connectionStringSettings.ConnectionString))
            {
                return new ExchangeWebServicesConnectionStringBuilder(connectionStringSettings.ConnectionString);
            }
            return null;
        }

        /// <summary>
        /// Resolves the Graph connection string in four steps, most specific first. A host server
        /// configuration value from the security manager overrides everything else. After that come
        /// the config entry for the exact sender address, then the entry for its domain, then the
        /// generic entry.
        /// </summary>
        private static MsGraphConnectionStringBuilderForWFCommon LocateMSGraphConnectionStringBuilder(string fromAddress)
        {
            ConnectionStringSettings connectionStringSettings = null;

            // Check if the connection string is configured in the security manager
            var serviceMarshaling = HostServerContext.Current?.GetService<IServiceMarshalling>();
            // Null-conditional calls make this null outside a hosted context, so the lookup then
            // relies on the config file only.
            string secMgrMSGraphConnStr = serviceMarshaling?.GetSecurityManagerContext()?.GetHostServerConfigurationValue("[ExchangeMSGraphConnectionString]");

            if (!string.IsNullOrEmpty(secMgrMSGraphConnStr))
            {
                return new MsGraphConnectionStringBuilderForWFCommon(secMgrMSGraphConnStr);
            }

            // Try getting the appsettings.connectionStrings - full email address, domain, generic
            string connectionStringName = string.Format("SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", fromAddress);

            foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
            {
                if (String.Compare(cs.Name, connectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSettings = cs;
                    break;
                }
            }

            if (connectionStringSettings == null && fromAddress != null && fromAddress.Contains('@'))
            {
                try
                {
                    MailAddress addr = new MailAddress(fromAddress);
                    connectionStringName = string.Format("SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", addr.Host);
                    foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
                    {
                        if (String.Compare(cs.Name, connectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            connectionStringSettings = cs;
                            break;
                        }
                    }
                }
                catch
                {
                    // Invalid From address
                }
            }

            if (connectionStringSettings == null)
            {
                connectionStringSettings = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION"];
            }

            // An entry that exists but is empty is treated as not configured, so the caller skips
            // Graph.
            if (connectionStringSettings == null || String.IsNullOrEmpty(connectionStringSettings.ConnectionString))
            {
                return null;
            }
            return new MsGraphConnectionStringBuilderForWFCommon(connectionStringSettings.ConnectionString);
        }

        /// <summary>
        /// Converts a MailMessage into an unsent EWS EmailMessage bound to the given service. The
        /// service's Url must already be set by the caller before Send or Save works.
        /// </summary>
        public static EmailMessage ToEmailMessage(ExchangeService exchangeService, MailMessage mailMessage, List<Attachment> attList)
        {
            EmailMessage message = new EmailMessage(exchangeService);

            // Every address keeps its display name. ReplyTo holds a single address here, so at
            // most one ReplyTo recipient is added.
            message.From = new EmailAddress(mailMessage.From.DisplayName, mailMessage.From.Address);
            foreach (MailAddress toItem in mailMessage.To)
            {
                message.ToRecipients.Add(new EmailAddress(toItem.DisplayName, toItem.Address));
            }
            foreach (MailAddress ccItem in mailMessage.CC)
            {
                message.CcRecipients.Add(new EmailAddress(ccItem.DisplayName, ccItem.Address));
            }
            foreach (MailAddress bccItem in mailMessage.Bcc)
            {
                message.BccRecipients.Add(new EmailAddress(bccItem.DisplayName, bccItem.Address));
            }

            if (mailMessage.ReplyTo != null)
            {
                message.ReplyTo.Add(new EmailAddress(mailMessage.ReplyTo.DisplayName, mailMessage.ReplyTo.Address));
            }

            message.Subject = mailMessage.Subject;

            // The MailMessage body is passed through unchanged. Only the HTML or Text flag picks
            // the EWS body type.
            BodyType bodyType = mailMessage.IsBodyHtml ? BodyType.HTML : BodyType.Text;
            message.Body = new MessageBody(bodyType, mailMessage.Body);

            if (attList != null)
            {
                foreach (Attachment att in attList)
                {
                    // Each stream is rewound before reading, because earlier SMTP or Graph
                    // attempts may have consumed it. The whole stream is copied into a byte array
                    // sized by its Length and added as a file attachment.
                    byte[] bytes = new byte[att.ContentStream.Length];
                    att.ContentStream.Seek(0, SeekOrigin.Begin);
                    att.ContentStream.Read(bytes, 0, bytes.Length);

                    message.Attachments.AddFileAttachment(att.Name, bytes);
                }
            }
            // The three MailPriority values map one-to-one onto EWS Importance.
            switch (mailMessage.Priority)
            {
                case MailPriority.High:
                    message.Importance = Importance.High;
                    break;
                case MailPriority.Low:
                    message.Importance = Importance.Low;
                    break;
                case MailPriority.Normal:
                    message.Importance = Importance.Normal;
                    break;
            }

            return message;
        }

        /// <summary>
        /// Autodiscover redirections are followed only when the target URL uses the https scheme.
        /// Any other scheme returns false.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            Uri httpsRedirectionUri = new Uri(redirectionUrl);
            if (httpsRedirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Looks up a display name by e-mail through the user role manager. The default label is
        /// searched first, then every other label in turn until a name is found. The result is an
        /// empty string when no user's Email matches case-insensitively.
        /// </summary>
        private static string ResolveUser(string connectionString, string email)
        {
            string displayName = String.Empty;

            // The connection is opened here and disposed by the using block below. All FindUsers
            // calls share it.
            var userManager = new UserRoleManagerServer();

            userManager.CreateConnection();
            userManager.Connection.Open(connectionString);

            using (userManager.Connection)
            {

                IUserCollection users = null;
                var defaultLabel = userManager.GetDefaultLabelName();
                var labels = userManager.GetLabels();

                IDictionary<string, object> filter = new Dictionary<string, object>();
                filter.Add("Email", email);
                // The filter asks for the given Email. The exact, case-insensitive comparison
                // below still checks each returned user before using its DisplayName.
                users = userManager.FindUsers(null, filter, defaultLabel);
                if (users != null)
                {
                    foreach (IUser user in users)
                    {
                        if (user.Properties["Email"].ToString().Equals(email, StringComparison.OrdinalIgnoreCase))
                        {
                            displayName = user.Properties["DisplayName"].ToString();
                            break;
                        }
                    }
                }

                // The search stops as soon as a name is known. The default label is skipped
                // because it was already searched above.
                foreach (string label in labels)
                {
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        break;
                    }
                    if (!label.Equals(defaultLabel, StringComparison.OrdinalIgnoreCase))
                    {
                        users = userManager.FindUsers(null, filter, label);
                        if (users != null)
                        {
                            foreach (IUser user in users)
                            {
                                if (user.Properties["Email"].ToString().Equals(email, StringComparison.OrdinalIgnoreCase))
                                {
                                    displayName = user.Properties["DisplayName"].ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return displayName;
        }

        /// <summary>
        /// Sends through Graph and retries only transient failures: the four listed WebException
        /// statuses and TimeoutException. Other exceptions, including HTTP error responses raised
        /// by GetResponse, propagate to Send.
        /// </summary>
        private static bool SendMSGraphEmailWithRetry(K2LoggerProxy logger, MailMessage mailMessage, string token, bool saveEmail, int maxRetries, TimeSpan delay)
        {
            // The JSON is built once and reused by every attempt.
            string jsonString = GetEmailMessage(mailMessage, saveEmail);
            string emailAddress = mailMessage.From.Address;
            int attempts = 0;
            // The draft Id is kept across attempts. Once a draft exists, a retry repeats only the
            // send step and does not create a second draft. A null Id from a failed create makes
            // SendDraftMSGraphEmail reject it and return false.
            string msgID = null;

            // With maxRetries 3: the first failure sets attempts to 1 and sleeps, the second sets
            // it to 2 and sleeps, and the third sets it to 3 and returns false. That makes 3 tries
            // and 2 pauses. A maxRetries of 0 or less skips the loop and returns false.
            while (attempts < maxRetries)
            {
                try
                {
                    if (saveEmail)
                    {
                        // With saveEmail the message is first stored as a draft, then sent by Id.
                        // Without it, a single sendMail post is made.
                        if (string.IsNullOrEmpty(msgID))
                        {
                            msgID = CreateDraftMSGraphEmail(logger, emailAddress, jsonString, token);
                        }
                        return SendDraftMSGraphEmail(logger, emailAddress, msgID, token);
                    }
                    else
                    {
                        return SendMSGraphEmail(logger, emailAddress, jsonString, token);
                    }
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout ||
                                              ex.Status == WebExceptionStatus.ConnectFailure ||
                                              ex.Status == WebExceptionStatus.NameResolutionFailure ||
                                              ex.Status == WebExceptionStatus.ReceiveFailure)
                {
                    // The counter rises only on a caught transient failure. A false return from a
                    // send helper ends the loop at once with no retry.
                    attempts++;
                    if (attempts >= maxRetries)
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Max retries reached. Email not sent.");
                        return false;
                    }
                    logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", String.Format("Attempt {0} failed due to {1}, {2}. Retrying in {3} seconds...", attempts, ex.Status, ex.Message, delay.TotalSeconds));
                    System.Threading.Thread.Sleep(delay);
                }
                catch (TimeoutException)
                {
                    attempts++;
                    if (attempts >= maxRetries)
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Max retries reached. Email not sent.");
                        return false;
                    }
                    logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", String.Format("Attempt {0} failed due to timeout. Retrying in {1} seconds...", attempts, delay.TotalSeconds));
                    System.Threading.Thread.Sleep(delay);
                }
            }

            // Reached only when maxRetries is 0 or less, because every path inside the loop either
            // returns or keeps retrying.
            return false;
        }

        /// <summary>
        /// Posts the JSON to the sendMail endpoint for the sender's mailbox.
        /// </summary>
        private static bool SendMSGraphEmail(K2LoggerProxy logger, String emailAddress, String jsonEmailString, String token)
        {

            // The sender is checked with IsValidEmailAddress before it is placed in the URL path.
            // An invalid address is logged and returns false without a request.
            if (!IsValidEmailAddress(emailAddress))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", String.Format("Invalid email address {0}", emailAddress));
                return false;
            }

            // The address is escaped as a single path segment, and the result must still pass the
            // host allow-list check.
            Uri graphUri = new Uri(string.Format("https://graph.microsoft.com/v1.0/users/{0}/sendMail", Uri.EscapeDataString(emailAddress)));

            if (!IsValidUrl(graphUri.AbsoluteUri))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Invalid URL");
                return false;
            }

            byte[] byteArray = Encoding.UTF8.GetBytes(jsonEmailString);

            var req = (HttpWebRequest)WebRequest.Create(graphUri);
            req.Method = "POST";
            req.ContentType = "application/json";
            // The caller-supplied token is sent as a bearer token. ContentLength is set from the
            // UTF-8 byte count, not the string length, so non-ASCII text is measured correctly.
            req.Headers.Add("Authorization", "Bearer " + token);
            req.ContentLength = byteArray.Length;

            using (Stream requestStream = req.GetRequestStream())
            {
                requestStream.Write(byteArray, 0, byteArray.Length);
            }

            // GetResponse throws WebException for 4xx and 5xx responses. This block therefore only
            // sees other non-error status codes.
            using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
            {
                // The sendMail endpoint signals success with 202 Accepted. Any other status is
                // logged with its body and returns false.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", string.Format("StatusCode: {0}, Body: {1}", response.StatusCode, reader.ReadToEnd()));
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a draft in the sender's mailbox by posting the message JSON to its messages
        /// collection. Returns the new message Id, or null on validation failure or an unexpected
        /// status.
        /// </summary>
        private static string CreateDraftMSGraphEmail(K2LoggerProxy logger, String emailAddress, String jsonEmailString, String token)
        {

            if (!IsValidEmailAddress(emailAddress))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", String.Format("Invalid email address {0}", emailAddress));
                return null;
            }

            Uri graphUri = new Uri(string.Format("https://graph.microsoft.com/v1.0/users/{0}/messages", Uri.EscapeDataString(emailAddress)));

            if (!IsValidUrl(graphUri.AbsoluteUri))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Invalid URL");
                return null;
            }

            byte[] byteArray = Encoding.UTF8.GetBytes(jsonEmailString);

            var req = (HttpWebRequest)WebRequest.Create(graphUri);
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Headers.Add("Authorization", "Bearer " + token);
            req.ContentLength = byteArray.Length;

            using (Stream requestStream = req.GetRequestStream())
            {
                requestStream.Write(byteArray, 0, byteArray.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // A created draft comes back with 201 Created. Its Id is taken from the response
                // body, which is read only once.
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    string savedEmail = reader.ReadToEnd();
                    string message = ExtractIdFromJson(savedEmail);
                    return message;
                }
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", string.Format("StatusCode: {0}, Body: {1}", response.StatusCode, reader.ReadToEnd()));
            }

            return null;
        }

        private static string ExtractIdFromJson(string json)
        {
            string id = "\"id\":\"";
            int startIndex = json.IndexOf(id) + id.Length;
            int endIndex = json.IndexOf("\"", startIndex);
            return json.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// Sends an existing draft by posting to its send action. Like sendMail, success is 202
        /// Accepted.
        /// </summary>
        private static bool SendDraftMSGraphEmail(K2LoggerProxy logger, String emailAddress, String messageID, String token)
        {
            if (!IsValidEmailAddress(emailAddress))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", String.Format("Invalid email address {0}", emailAddress));
                return false;
            }

            // The Id goes into the URL path, so it must pass the character and length rules of
            // IsValidMessageID first.
            if (!IsValidMessageID(messageID))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", String.Format("Invalid email draft message ID {0}", messageID));
                return false;
            }

            Uri graphUri = new Uri(string.Format("https://graph.microsoft.com/v1.0/users/{0}/messages/{1}/send", Uri.EscapeDataString(emailAddress), Uri.EscapeDataString(messageID)));

            if (!IsValidUrl(graphUri.AbsoluteUri))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Invalid URL");
                return false;
            }

            var req = (HttpWebRequest)WebRequest.Create(graphUri);
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Headers.Add("Authorization", "Bearer " + token);
            req.ContentLength = 0; // no request content other than headers

            using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
            {
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", string.Format("StatusCode: {0}, Body: {1}", response.StatusCode, reader.ReadToEnd()));
                }
            }

            return false;
        }

        private static bool IsValidEmailAddress(string emailAddress)
        {
            try
            {
                MailAddress email = new MailAddress(emailAddress);
                return email.Address == emailAddress;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the URL and checks its host against allowedDomains with an exact list match. Any
        /// parse failure returns false.
        /// </summary>
        private static bool IsValidUrl(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                return allowedDomains.Contains(uri.Host);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only for a non-empty Id made of letters, digits, '-', '_' or '=', with 50
        /// to 200 characters. For example, a 49-character Id fails the length check even if its
        /// characters are valid.
        /// </summary>
        private static bool IsValidMessageID(string messageID)
        {
            /* https://learn.microsoft.com/en-gb/graph/api/resources/itemreference?view=graph-rest-1.0

            It is recommended that id properties have a length of 50 <= size <= 200 characters. 
            When implementing patterns to protect against path manipulation, 
            your app should check that the length of the variable is within 
            the specified range - between 50 and 200 characters.

             */

            // Check for empty or null ID
            if (String.IsNullOrEmpty(messageID))
            {
                return false;
            }

            // Check for valid characters
            // Assuming that the ID must be alphanumeric and can include '-', '_' and '=' 
            string pattern = @"^[A-Za-z0-9\-_=]+$";
            if (!System.Text.RegularExpressions.Regex.IsMatch(messageID, pattern))
            {
                return false;
            }

            // Check length of the ID
            if (messageID.Length < 50 || messageID.Length > 200)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the Graph JSON request. sendMail gets the wrapper with SaveToSentItems false; a
        /// draft gets the message alone.
        /// </summary>
        private static string GetEmailMessage(MailMessage mailMessage, bool saveEmail)
        {
            // The DTO mirrors the Graph message resource: subject, body with its content type,
            // sender, recipient lists and importance. Each address collection becomes a list,
            // which is empty when the collection has no entries.
            var message = new MessageDto
            {
                Subject = mailMessage.Subject,
                Body = new BodyDto
                {
                    ContentType = mailMessage.IsBodyHtml ? "Html" : "Text",
                    Content = mailMessage.Body
                },
                From = BuildRecipient(mailMessage.From),
                ToRecipients = BuildRecipients(mailMessage.To),
                CcRecipients = BuildRecipients(mailMessage.CC),
                BccRecipients = BuildRecipients(mailMessage.Bcc),
                Importance = MapPriority(mailMessage.Priority)
            };

            // Only a single ReplyTo address is supported, matching the EWS mapping.
            if (mailMessage.ReplyTo != null)
            {
                message.ReplyTo.Add(BuildRecipient(mailMessage.ReplyTo));
            }

            // Attachments are set only when present. With none, the Attachments property keeps
            // whatever the DTO initialises it to.
            if (mailMessage.Attachments != null && mailMessage.Attachments.Count > 0)
            {
                message.Attachments = BuildAttachments(mailMessage.Attachments);
            }

            var emailMessage = new EmailMessageDto
            {
                Message = message,
                SaveToSentItems = saveEmail
            };

            var serializer = new JavaScriptSerializer();
            // For a draft, the bare message object is the body of the messages post. For sendMail,
            // the wrapper carrying Message and SaveToSentItems is used.
            return saveEmail ? serializer.Serialize(message) : serializer.Serialize(emailMessage);
        }

        /// <summary>
        /// Maps each address in order. An empty collection yields an empty list.
        /// </summary>
        private static List<RecipientDto> BuildRecipients(MailAddressCollection addresses)
        {
            return addresses.Select(address => BuildRecipient(address)).ToList();
        }

        /// <summary>
        /// Keeps both the address and the display name. An address with no display name passes its
        /// empty name through.
        /// </summary>
        private static RecipientDto BuildRecipient(MailAddress address)
        {
            return new RecipientDto
            {
                EmailAddress = new EmailAddressDto
                {
                    Address = address.Address,
                    Name = address.DisplayName
                }
            };
        }

        private static List<Dictionary<string, object>> BuildAttachments(AttachmentCollection attachments)
        {
            var result = new List<Dictionary<string, object>>();

            foreach (var attachment in attachments)
            {
                using (var ms = new MemoryStream())
                {
                    // Copies each stream from its current position into memory and base64-encodes
                    // the bytes as contentBytes. The stream is not rewound first.
                    attachment.ContentStream.CopyTo(ms);
                    result.Add(new Dictionary<string, object>()
            {
                { "@odata.type", "#microsoft.graph.fileAttachment" },
                { "name", attachment.Name },
                { "contentBytes", Convert.ToBase64String(ms.ToArray()) }
            });
                }
            }

            return result;
        }

        /// <summary>
        /// Maps Low and High to Graph's "low" and "high". Normal, and any other value, becomes
        /// "normal".
        /// </summary>
        static string MapPriority(MailPriority priority)
        {
            switch (priority)
            {
                case MailPriority.Low:
                    return "low";
                case MailPriority.High:
                    return "high";
                default:
                    return "normal";
            }
        }
    }
}
