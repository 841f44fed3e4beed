/*
 * Sends a MailMessage through the first transport that works, in a fixed order: SMTP, then
 * Microsoft Graph REST calls with a bearer token, then Exchange Web Services. Each transport is
 * picked from app-config connection strings. A key specific to the sender wins over a generic key,
 * and Graph also checks a host-server setting and a key for the sender's domain. A transport that
 * fails is logged, and control falls through to the next one. The EWS branch always ends the call,
 * by returning or throwing. If no transport is configured, or Graph fails without throwing, Send
 * throws, unless SMTP already reported bad recipients.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO;

using SourceCode.KO;
using SourceCode.Net.Mail;
using SourceCode.MessageBus.Ews;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus;

using EWS = Microsoft.Exchange.WebServices.Data;
using ISecurityManagerContext = SourceCode.Hosting.Server.Interfaces.ISecurityManager;

using System.IO.Compression;

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Mail;

using Microsoft.Exchange.WebServices.Autodiscover;
using SourceCode.Net.TransientFaultRecovery;
using SourceCode.Workflow.Common.Mail;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Text;

using System.Runtime.Serialization.Json;

namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// Static helper with no per-call state; its only field is the host list that IsValidUrl checks
    /// before every Graph request.
    /// </summary>
    public class SmtpMail
    {
        /// <summary>
        /// Hosts that IsValidUrl accepts. Every Graph URI is built from a fixed host and then
        /// checked against this list, so a host that is not listed makes the Graph helpers log
        /// "Invalid URL" and return false or null. List.Contains compares with ordinal,
        /// case-sensitive equality.
        /// </summary>
        private static List<string> allowedDomains = new List<string>
                {
                    "graph.microsoft.com"
                };

        /// <summary>
        /// Passes a null connection string, so the SMTP path never looks up a display name for the
        /// sender.
        /// </summary>
        public static void Send(MailMessage mailMessage, K2LoggerProxy logger)
        {
            Send(mailMessage, logger, null);
        }

        /// <summary>
        /// The sender address picks the SMTP, Graph and EWS configuration, so mailMessage.From must
        /// not be null for any path. SmartObjectServerConnectionString is used only to fill in a
        /// missing From display name before an SMTP send.
        /// </summary>
        public static void Send(MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString)
        {            
            // Impersonate with a zero token reverts to the process identity, so config reads,
            // SMTP, Graph and EWS calls run as the service account; disposing the context restores
            // the caller's identity when Send leaves.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // Set only by the SMTP recipient failures. Graph and EWS are still tried
                // afterwards, but if neither is configured, this flag stops the final "no
                // connection string" exception, so an invalid recipient ends as a logged error
                // rather than a throw.
                bool invalidAddressException = false;
                
                //SMTP
                string smtpDestination = LocateSmtpConnectionString(mailMessage.From.Address);
                // A missing or empty SMTP connection string skips straight to Graph without
                // logging anything.
                if (!string.IsNullOrEmpty(smtpDestination))
                {
                    SmtpConnection smtpConnection = new SmtpConnection(smtpDestination);
                    try
                    {
                        // The lookup runs only when a user-store connection string was passed and
                        // the sender has no display name. ResolveUser returns an empty string when
                        // no user matches, and From is then rebuilt with that empty name.
                        if (!string.IsNullOrEmpty(SmartObjectServerConnectionString) && string.IsNullOrEmpty(mailMessage.From.DisplayName))
                        {
                            string fromAddress = mailMessage.From.Address;
                            string displayName = ResolveUser(SmartObjectServerConnectionString, fromAddress);
                            mailMessage.From = new MailAddress(fromAddress, displayName);
                        }

                        // A successful SMTP send returns at once, so Graph and EWS are never tried
                        // for this message.
                        smtpConnection.Send(mailMessage);
                        smtpConnection = null; // Won't call Dispose on this connection - i.e. it might be re-used.
                        return;
                    }
                    catch (SmtpFailedRecipientException)
                    {
                        invalidAddressException = true; //we know the email address provided is invalid
                        smtpConnection = null; //     Won't call Dispose on this connection - i.e. it might be re-used.
                        logger.LogErrorMessage("SourceCode.Workflow.Common.SmtpMail: ", Resources.ErrorInvalidRecipients);
                    }
                    catch (Exception ex)
                    {
                        // The match uses the type name text and a resource message, not a typed
                        // catch. Only an InvalidOperationException carrying the
                        // recipient-not-specified message counts as an address problem. Any other
                        // failure logs the SMTP error text and falls through to Graph with
                        // invalidAddressException still false.
                        if (ex.GetType().FullName.Contains("System.InvalidOperationException") && ex.Message.Contains(Resources.errorRecipientNotSpecified))
                        {
                            invalidAddressException = true; //we know the email address provided is invalid
                            logger.LogErrorMessage("SourceCode.Workflow.Common.SmtpMail: ", Resources.ErrorInvalidRecipients);
                        }
                        else
                        {
                            logger.LogErrorMessage("SourceCode.Workflow.Common.SmtpMail", String.Format(Resources.errorSmtpMailFail, ex.Message));
                        }

                        smtpConnection = null;
                    }
                }

                // ---------- MS GRAPH ----------
                logger.LogInfoMessage("SourceCode.Workflow.Common.MSGraph: ", "Trying to send email using MSGraph");

                // Both are set only when the Graph send throws. They decide whether the EWS
                // "trying" line is logged and which exception is thrown at the end. If Graph
                // returns false without throwing, neither is set.
                bool fallbackAttempted = false;
                Exception msGraphLastError = null;

                // Use the MSGraph destination helper
                MsGraphConnectionStringBuilderForWFCommon msGraphConnection =
                    LocateMSGraphConnectionStringBuilder(mailMessage.From.Address);

                // Null when no central value and no matching connection string exist; Graph is
                // then skipped silently and EWS is tried next.
                if (msGraphConnection != null)
                {
                    // The token factory comes from the hosting context. Each null-conditional step
                    // yields null when no context or service exists, and that null is handed to
                    // GetMSGraphToken unchanged.
                    IServerContext ctx = HostServerContext.Current;
                    IServiceMarshalling marshalling = ctx?.GetService<IServiceMarshalling>();
                    ITokenFactory tf = marshalling?.GetHostedService(typeof(ITokenFactory)) as ITokenFactory;

                    // The token is fetched outside the try, so an exception while getting it
                    // leaves Send directly, without falling back to EWS.
                    string msGraphAccessToken = msGraphConnection.GetMSGraphToken(tf);
                    try
                    {
                        // Up to three attempts with five seconds between them, but only for
                        // transient network statuses and timeouts. False means retries ran out or
                        // Graph answered with an unexpected success code. Control then falls to
                        // EWS with fallbackAttempted still false.
                        bool graphSuccess = SendMSGraphEmailWithRetry(
                            logger,
                            mailMessage,
                            msGraphAccessToken,
                            msGraphConnection.SaveEmail,
                            maxRetries: 3,
                            delay: TimeSpan.FromSeconds(5)
                        );

                        if (graphSuccess)
                        {
                            return; // Email sent successfully
                        }
                    }
                    catch (WebException webEx)
                    {
                        // Reached for WebException statuses that the retry helper does not filter.
                        // HttpWebRequest.GetResponse throws a ProtocolError WebException for HTTP
                        // error statuses, so a rejected Graph request lands here without a retry.
                        fallbackAttempted = true;
                        msGraphLastError = webEx;
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph: ",
                            string.Format("Send email failed due to: {0}, {1}", webEx.Status, webEx.Message));
                    }
                    catch (Exception ex)
                    {
                        fallbackAttempted = true;
                        msGraphLastError = ex;
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph: ",
                            string.Format("Send email failed due to: {0}", ex.Message));
                    }
                }
                // ---------- EWS ----------
                if (fallbackAttempted)
                {
                    // Logged only when Graph threw. A Graph send that returned false, or a skipped
                    // Graph, goes to EWS without this line.
                    logger.LogInfoMessage("SourceCode.Workflow.Common.EWS: ", "Failed to send via MSGraph. Trying to send email using EWS.");
                }
                // Looked up whatever Graph did. A non-null builder means the EWS block below
                // always returns or throws, so the final fallback exceptions are reached only when
                // EWS is not configured.
                ExchangeWebServicesConnectionStringBuilder exchangeWebServicesConnection = LocateEWSConnectionStringBuilder(mailMessage.From.Address);

                if (exchangeWebServicesConnection != null)
                {
                    string emailAddress = exchangeWebServicesConnection.UserID;
                    string password = exchangeWebServicesConnection.Password;
                    // Each copy wraps the same ContentStream as the original attachment.
                    // ToEmailMessage seeks each stream to the start before reading, so the copies
                    // can be read even after SMTP or Graph consumed them.
                    List<Attachment> lstMessageAttachments = new List<Attachment>();
                    foreach (Attachment att in mailMessage.Attachments)
                    {
                        lstMessageAttachments.Add(new Attachment(att.ContentStream, att.Name, att.ContentType.ToString()));
                    }

                    // ServicePointManager is process-wide, so from here on this callback decides
                    // certificate acceptance for every later HTTPS request in the process, not
                    // only EWS.
                    ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                    // Early check: if resource is set but factory cannot provide tokens, fail fast with a clear message.
                    IServerContext ctx = HostServerContext.Current;
                    IServiceMarshalling marshalling = ctx?.GetService<IServiceMarshalling>();
                    var tf = marshalling?.GetHostedService(typeof(SourceCode.MessageBus.ITokenFactory)) as SourceCode.MessageBus.ITokenFactory;
                    // When Resource is set, the service needs tokens from the factory. Throwing
                    // here ends Send before any EWS request is made.
                    if (!string.IsNullOrEmpty(exchangeWebServicesConnection.Resource) && tf == null)
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", Resources.errorAccessTokenFactory);
                        throw new Exception(string.Format("SourceCode.Workflow.Common.EWS:{0}", Resources.errorAccessTokenFactory));
                    }

                    // tf may be null here when Resource is empty; the factory receives it as is.
                    EWS.ExchangeService ewsSvc = exchangeWebServicesConnection.ExchangeServiceFactory(tf);
                    {
                        // Autodiscover is used only after a request to a configured Url fails; a
                        // missing Url is never discovered and throws errorEWSURLNotFound.
                        if (exchangeWebServicesConnection.Url != null)
                        {
                            ewsSvc.Url = exchangeWebServicesConnection.Url;
                            EWS.EmailMessage email = ToEmailMessage(ewsSvc, mailMessage, lstMessageAttachments);
                            // Used only when the first send fails with ErrorServerBusy.
                            ExponentialIntervalStrategy retryStrategy = new ExponentialIntervalStrategy();
                            bool sent = false;

                            try
                            {
                                // Saving to Drafts first gives the message an Id. The
                                // ErrorItemSave handler uses that Id to bind and resend the saved
                                // item instead of building a new message.
                                if (exchangeWebServicesConnection.SaveEmail)
                                    email.Save(EWS.WellKnownFolderName.Drafts);
                                email.Send();
                                sent = true;
                            }
                            catch (EWS.ServiceResponseException serviceResponseException)
                            {
                                // Access denied cannot be retried; it is logged with the sender
                                // address and thrown.
                                if (serviceResponseException.ErrorCode == EWS.ServiceError.ErrorAccessDenied)
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineAccessDenied, email.From.Address));
                                    throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorExchangeOnlineAccessDenied, email.From.Address));
                                }
                                if (serviceResponseException.ErrorCode == EWS.ServiceError.ErrorServerBusy)
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineServerBusyRetrying));
                                    // The strategy is first asked, with its default settings,
                                    // whether this exception may be retried at all. Only then is
                                    // its RetryCount replaced with the configured Retries, and
                                    // only for values of 0 or more.
                                    if (retryStrategy.GetShouldRetry()(serviceResponseException))
                                    {
                                        if (exchangeWebServicesConnection.Retries >= 0)
                                            retryStrategy.RetryCount = exchangeWebServicesConnection.Retries;

                                        Func<Exception, bool> del = retryStrategy.GetShouldRetry();
                                        // With Retries equal to -1, the loop keeps sending until
                                        // one send succeeds, ignoring the strategy. Otherwise the
                                        // strategy delegate decides each pass, and it is always
                                        // given the first ServerBusy exception, not the latest
                                        // failure.
                                        while ((exchangeWebServicesConnection.Retries == -1 || del(serviceResponseException)) && !sent)
                                        {
                                            try
                                            {
                                                email.Send();
                                                sent = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineServerBusy, ex.Message));
                                                sent = false;
                                            }
                                        }
                                        // Failure after retries throws only when StopWorkfllow is
                                        // set. Otherwise the failure is logged and Send returns,
                                        // so the caller continues without knowing the mail was not
                                        // delivered.
                                        if (!sent && exchangeWebServicesConnection.StopWorkfllow)
                                        {
                                            logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errrorEmailFailedAfterRetry, exchangeWebServicesConnection.Retries));
                                            throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errrorEmailFailedAfterRetry, exchangeWebServicesConnection.Retries));
                                        }
                                        logger.LogInfoMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errrorEmailFailedAfterRetry, exchangeWebServicesConnection.Retries));
                                        return;
                                    }
                                    else
                                    {
                                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeOnlineServerBusyRetryFailed));
                                        throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorExchangeOnlineServerBusyRetryFailed));
                                    }
                                }
                                // Quota exhaustion cannot be retried; it is logged and thrown.
                                if (serviceResponseException.ErrorCode == EWS.ServiceError.ErrorQuotaExceeded)
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.ErrorExchangeOnlineQuotaExceeded));
                                    throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.ErrorExchangeOnlineQuotaExceeded));
                                }
                                // A separate strategy with RetryCount 3 bounds the resend
                                // attempts. If the message was never saved, so it has no Id, each
                                // attempt builds a fresh service from the factory and a new
                                // message. Otherwise it binds to the saved item by Id with only
                                // the Id loaded, and sends that.
                                if (serviceResponseException.ErrorCode == EWS.ServiceError.ErrorItemSave)
                                {
                                    ExponentialIntervalStrategy retryStrategyOnSave = new ExponentialIntervalStrategy();
                                    retryStrategyOnSave.RetryCount = 3;
                                    var del = retryStrategyOnSave.GetShouldRetry();
                                    EWS.PropertySet psSave = new EWS.PropertySet(EWS.BasePropertySet.IdOnly);
                                    while ((!sent) && del(serviceResponseException))
                                    {
                                        try
                                        {
                                            EWS.EmailMessage msg2;
                                            if (email.Id == null)
                                            {
                                                // Recreate message on a new service from the factory
                                                ewsSvc = exchangeWebServicesConnection.ExchangeServiceFactory(tf);
                                                ewsSvc.Url = exchangeWebServicesConnection.Url;
                                                msg2 = ToEmailMessage(ewsSvc, mailMessage, lstMessageAttachments);
                                            }
                                            else
                                            {
                                                // Reuse the same factory service
                                                msg2 = EWS.EmailMessage.Bind(ewsSvc, email.Id, psSave);
                                            }

                                            msg2.Send();
                                            sent = true;
                                        }
                                        catch (Exception exc)
                                        {
                                            logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorExchangeUnresolvableConflict, exc.Message));
                                            sent = false;
                                        }
                                    }
                                }
                                // Bad property values are treated as bad recipients. They are
                                // logged, not thrown, and the catch ends, so Send returns at the
                                // end of the EWS block with nothing delivered.
                                if (serviceResponseException.ErrorCode == EWS.ServiceError.ErrorInvalidPropertyValue)
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.ErrorInvalidRecipients));
                                    sent = false;
                                }
                                else
                                {
                                    // Reached by ErrorItemSave and by every error code not handled
                                    // above. For an unhandled code sent is always false, so it
                                    // throws with the code and full exception text. After an
                                    // ErrorItemSave retry that succeeded, sent is true and Send
                                    // returns normally.
                                    if (!sent)
                                    {
                                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.ErrorExchangeOnlineGeneral, serviceResponseException.ErrorCode, serviceResponseException.ToString()));
                                        throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.ErrorExchangeOnlineGeneral, serviceResponseException.ErrorCode, serviceResponseException.ToString()));
                                    }
                                }
                            }
                            catch (Microsoft.Exchange.WebServices.Data.ServiceRequestException ex)
                            {
                                // Request-level failures, as opposed to error codes returned by
                                // the server, lead to autodiscover only when the connection string
                                // enables it; otherwise they are thrown.
                                logger.LogErrorMessage("SourceCode.Workflow.Common.EWS ServiceRequestError: ", ex.Message);
                                if (exchangeWebServicesConnection.Autodiscover)
                                {
                                    logger.LogWarningMessage("SourceCode.Workflow.Common.EWS: ", Resources.warningAutodiscoverUsed);
                                    string autodiscoverAddress = null;

                                    try
                                    {
                                        if (!String.IsNullOrEmpty(emailAddress))
                                        {
                                            int pos = emailAddress.LastIndexOf('\\');
                                            if (pos > 0)
                                                autodiscoverAddress = mailMessage.From.Address;
                                            else
                                                autodiscoverAddress = emailAddress;
                                        }
                                        else
                                            autodiscoverAddress = mailMessage.From.Address;

                                        // On success AutodiscoverUrl sets ewsSvc.Url. Redirections
                                        // are followed only when RedirectionUrlValidationCallback
                                        // accepts them.
                                        ewsSvc.AutodiscoverUrl(autodiscoverAddress, RedirectionUrlValidationCallback);
                                    }
                                    catch (Microsoft.Exchange.WebServices.Data.AutodiscoverLocalException)
                                    {
                                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorAutodiscoverFailed, autodiscoverAddress));
                                        throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorAutodiscoverFailed, autodiscoverAddress));
                                    }
                                    catch (FormatException)
                                    {
                                        logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", string.Format(Resources.errorAutodiscoverFailed, autodiscoverAddress));
                                        throw new Exception("SourceCode.Workflow.Common.EWS: " + string.Format(Resources.errorAutodiscoverFailed, autodiscoverAddress));
                                    }

                                    if (ewsSvc.Url != null)
                                    {
                                        // The message is rebuilt on the service whose Url was
                                        // discovered and sent directly, without saving to Drafts.
                                        // A failure is rethrown as an Exception carrying only its
                                        // message text.
                                        email = ToEmailMessage(ewsSvc, mailMessage, lstMessageAttachments);
                                        try
                                        {
                                            email.Send();
                                        }
                                        catch (Exception exception)
                                        {
                                            throw new Exception("SourceCode.Workflow.Common.EWS: " + exception.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    // Autodiscover is disabled in the connection string, so the
                                    // request failure is reported as the autodiscover service
                                    // being unavailable.
                                    logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", Resources.errorAutodiscoverServiceUnavailable);
                                    throw new Exception("SourceCode.Workflow.Common.EWS: " + Resources.errorAutodiscoverServiceUnavailable);
                                }
                            }
                        }
                        else
                        {
                            logger.LogErrorMessage("SourceCode.Workflow.Common.EWS: ", Resources.errorEWSURLNotFound);
                            throw new Exception("SourceCode.Workflow.Common.EWS: " + Resources.errorEWSURLNotFound);
                        }
                        // Every completed EWS path ends here, including the invalid-recipient case
                        // that only logs.
                        return;
                    }
                }

                // If we reach here, no valid destination/sender was found for the original mail.
                if (!invalidAddressException)
                {
                    // Only throw if we didn't previously see an address problem via SMTP
                    if (fallbackAttempted && msGraphLastError != null)
                    {
                        // Only the Graph exception's message text is carried over; the new
                        // Exception has no inner exception.
                        throw new Exception("SourceCode.Workflow.Common.MSGraph: " + msGraphLastError.Message);
                    }
                    else
                    {
                        // Reached when no transport is configured for the sender, or when Graph
                        // returned false without throwing and EWS is not configured.
                        throw new KeyNotFoundException(String.Format(Resources.NoConnectionString, mailMessage.From.Address));
                    }
                }
            }
        }

        /// <summary>
        /// Attached to ServicePointManager in the EWS branch of Send, so it applies to all HTTPS
        /// connections opened in the process after that.
        /// </summary>
        private static bool CertificateValidationCallBack(
          object sender,
          X509Certificate certificate,
          X509Chain chain,
          SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when the chain and name checks report no errors at
            // all.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Scans all connection strings for "SOURCECODE.NET.MAIL.SMTPCONNECTION:&lt;sender&gt;",
        /// ignoring case, and takes the first match. Otherwise it takes the entry with the bare
        /// key. For example, a sender with its own entry uses that entry, and every other sender
        /// shares the generic one. An entry with an empty value counts as missing and gives null.
        /// </summary>
        private static string LocateSmtpConnectionString(string fromAddress)
        {
            ConnectionStringSettings connectionStrings = null;

            string defaultDestinationKey = string.Format("SOURCECODE.NET.MAIL.SMTPCONNECTION:{0}", fromAddress);
            foreach (ConnectionStringSettings connectionString in ConfigurationManager.ConnectionStrings)
            {
                if (String.Compare(connectionString.Name, defaultDestinationKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStrings = connectionString;
                    break;
                }
            }

            // Look for the generic setting
            if (connectionStrings == null)
                connectionStrings = ConfigurationManager.ConnectionStrings["SOURCECODE.NET.MAIL.SMTPCONNECTION"];

            if (connectionStrings != null && !string.IsNullOrEmpty(connectionStrings.ConnectionString))
                return connectionStrings.ConnectionString;

            return null;
        }

        /// <summary>
        /// Same lookup order as the SMTP lookup, with the EWS destination key: first the key
        /// specific to the sender, then the generic key. It returns a parsed builder, or null when
        /// nothing non-empty is found.
        /// </summary>
        private static ExchangeWebServicesConnectionStringBuilder LocateEWSConnectionStringBuilder(string fromAddress)
        {
            ConnectionStringSettings connectionStringSettings = null;

            string DefaultDestinationKey = string.Format("SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION:{0}", fromAddress);
            foreach (ConnectionStringSettings connectionString in ConfigurationManager.ConnectionStrings)
            {
                if (String.Compare(connectionString.Name, DefaultDestinationKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSettings = connectionString;
                    break;
                }
            }

            //Look for the generic setting
            if (connectionStringSettings == null)
                connectionStringSettings = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION"];

            if (connectionStringSettings == null || string.IsNullOrEmpty(connectionStringSettings.ConnectionString))
                return null;

            return new ExchangeWebServicesConnectionStringBuilder(connectionStringSettings.ConnectionString);
        }

        /// <summary>
        /// Resolution order: first the host-server value "[ExchangeMSGraphConnectionString]", which
        /// then applies to every sender; then the Graph key plus the full sender address; then the
        /// Graph key plus the sender's domain; then the bare Graph key. For example, a sender at
        /// "&lt;user&gt;@&lt;domain&gt;" with only a "&lt;domain&gt;" entry uses that entry. An
        /// empty final value returns null.
        /// </summary>
        private static MsGraphConnectionStringBuilderForWFCommon LocateMSGraphConnectionStringBuilder(string fromAddress)
        {
            ConnectionStringSettings connectionStringSettings = null;
            IServerContext ctx = HostServerContext.Current;
            IServiceMarshalling marshalling = ctx?.GetService<IServiceMarshalling>();
            // Needs a hosting context: marshalling and the security context are used directly, so
            // this call requires the host server to be running.
            ISecurityManagerContext securityContext = marshalling.GetSecurityManagerContext();
            // Check if the connection string is in the central config
            string centralConfigConnectionString = securityContext.GetHostServerConfigurationValue("[ExchangeMSGraphConnectionString]");
            if (!string.IsNullOrEmpty(centralConfigConnectionString))
            {
                return new MsGraphConnectionStringBuilderForWFCommon(centralConfigConnectionString);
            }
            // Try for provider:address key
            string defaultDestinationKey = string.Format("SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", fromAddress);
            foreach (ConnectionStringSettings connectionString in ConfigurationManager.ConnectionStrings)
            {
                if (string.Compare(connectionString.Name, defaultDestinationKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSettings = connectionString;
                    break;
                }
            }

            // Try for email:<hostname> key
            if (connectionStringSettings == null && fromAddress != null && fromAddress.Contains('@'))
            {
                try
                {
                    // A sender that contains '@' but cannot be parsed throws here; the empty catch
                    // then skips only the domain lookup and continues to the generic key.
                    var mail = new MailAddress(fromAddress);
                    string hostKey = string.Format("SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", mail.Host);
                    foreach (ConnectionStringSettings connectionString in ConfigurationManager.ConnectionStrings)
                    {
                        if (string.Compare(connectionString.Name, hostKey, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            connectionStringSettings = connectionString;
                            break;
                        }
                    }
                }
                catch { }
            }

            // Look for the generic setting
            if (connectionStringSettings == null)
                connectionStringSettings = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION"];

            if (connectionStringSettings == null || string.IsNullOrEmpty(connectionStringSettings.ConnectionString))
                return null;

            return new MsGraphConnectionStringBuilderForWFCommon(connectionStringSettings.ConnectionString);
        }

        /// <summary>
        /// Copies sender, To, CC, Bcc, the single ReplyTo, subject, body and priority into an EWS
        /// message bound to the given service. Attachments come from attList rather than
        /// mailMessage.Attachments, so a null list gives a message without attachments.
        /// </summary>
        public static EWS.EmailMessage ToEmailMessage(EWS.ExchangeService exchangeService, MailMessage mailMessage, List<Attachment> attList)
        {
            EWS.EmailMessage email = new EWS.EmailMessage(exchangeService);

            email.From = new EWS.EmailAddress(mailMessage.From.DisplayName, mailMessage.From.Address);
            foreach (MailAddress address in mailMessage.To)
            {
                email.ToRecipients.Add(new EWS.EmailAddress(address.DisplayName, address.Address));
            }
            foreach (MailAddress address in mailMessage.CC)
            {
                email.CcRecipients.Add(new EWS.EmailAddress(address.DisplayName, address.Address));
            }
            foreach (MailAddress address in mailMessage.Bcc)
            {
                email.BccRecipients.Add(new EWS.EmailAddress(address.DisplayName, address.Address));
            }
            if (mailMessage.ReplyTo != null)
            {
                email.ReplyTo.Add(new EWS.EmailAddress(mailMessage.ReplyTo.DisplayName, mailMessage.ReplyTo.Address));
            }
            email.Subject = mailMessage.Subject;
            EWS.BodyType bodyType = mailMessage.IsBodyHtml ? EWS.BodyType.HTML : EWS.BodyType.Text;
            email.Body = new EWS.MessageBody(bodyType, mailMessage.Body);
            if (attList != null)
            {
                foreach (Attachment attachment in attList)
                {
                    // The buffer is sized from Length, so every attachment stream must be
                    // seekable. Seeking to 0 first lets the same stream be read again when the
                    // message is rebuilt for an autodiscover or save retry.
                    byte[] bytes = new byte[attachment.ContentStream.Length];
                    attachment.ContentStream.Seek(0, SeekOrigin.Begin);
                    attachment.ContentStream.Read(bytes, 0, bytes.Length);
                    email.Attachments.AddFileAttachment(attachment.Name, bytes);
                }
            }

            // Covers the three MailPriority values. Any other value leaves Importance at the EWS
            // default.
            switch (mailMessage.Priority)
            {
                case MailPriority.High:
                    email.Importance = EWS.Importance.High;
                    break;
                case MailPriority.Low:
                    email.Importance = EWS.Importance.Low;
                    break;
                case MailPriority.Normal:
                    email.Importance = EWS.Importance.Normal;
                    break;
            }
            return email;
        }

        /// <summary>
        /// Autodiscover redirections are accepted only when the scheme is "https"; Uri.Scheme is
        /// normalised to lower case, so "HTTPS" in the input also passes.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(String redirectionUrl)
        {
            bool redirectionValid = false;
            Uri redirectUri = new Uri(redirectionUrl);


            if (redirectUri.Scheme == "https")
            {
                redirectionValid = true;
            }


            return redirectionValid;
        }

        /// <summary>
        /// Opens a user-store connection, which the using block closes when done. It searches by
        /// Email under the default label first, then under each other label until a name is found.
        /// Each result's Email is compared again, ignoring case, and the first exact match supplies
        /// DisplayName. It returns an empty string when no label yields a match.
        /// </summary>
        private static string ResolveUser(string connectionString, string email)
        {
            string displayName = string.Empty;
            UserRoleManagerServer userRoleClient = new UserRoleManagerServer();
            userRoleClient.CreateConnection();
            userRoleClient.Connection.Open(connectionString);

            using (userRoleClient.Connection)
            {
                IUserCollection resolvedUsers = null;

                string defaultLabelName = userRoleClient.GetDefaultLabelName();
                string[] labelNames = userRoleClient.GetLabels();
                IDictionary<string, object> propertySearch = new Dictionary<string, object>();
                propertySearch.Add("Email", email);
                resolvedUsers = userRoleClient.FindUsers(null, propertySearch, defaultLabelName);
                if (resolvedUsers != null)
                {
                    foreach (IUser user in resolvedUsers)
                    {
                        if (user.Properties["Email"].ToString().Equals(email, StringComparison.OrdinalIgnoreCase))
                        {
                            displayName = user.Properties["DisplayName"].ToString();
                            break;
                        }
                    }
                }
                // The check at the top of the loop stops once a name is found, so after a
                // default-label hit no other label is searched. The default label is skipped
                // because it was already searched.
                foreach (string labelName in labelNames)
                {
                    if (!string.IsNullOrEmpty(displayName))
                        break;
                    if (!labelName.Equals(defaultLabelName, StringComparison.OrdinalIgnoreCase))
                    {
                        resolvedUsers = userRoleClient.FindUsers(null, propertySearch, labelName);
                        if (resolvedUsers != null)
                        {
                            foreach (IUser user in resolvedUsers)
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

        // Microsoft Graph

        private static bool HasUserContext(string accessToken)
        {
            // Reads the claims from the middle dot-separated segment of a JWT. It returns false
            // only for an app-only token, whose idtyp claim is "app", or for a token that is
            // empty, has no middle segment or cannot be decoded. Any other payload, including one
            // without idtyp, counts as a user token and makes the Graph calls use /me paths.
            try
            {
                if (string.IsNullOrEmpty(accessToken)) return false;
                var parts = accessToken.Split('.');
                if (parts.Length < 2) return false;

                // Converts base64url to standard base64 and pads the length to a multiple of 4.
                // For example, a 10-character segment has remainder 2 and gets "==", making 12.
                // Remainder 1 is left unpadded, FromBase64String throws, and the catch returns
                // false.
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                switch (payload.Length % 4)
                {
                    case 2: payload += "=="; break;
                    case 3: payload += "="; break;
                }

                var jsonBytes = System.Convert.FromBase64String(payload);
                var json = System.Text.Encoding.UTF8.GetString(jsonBytes);
                var ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                var d = ser.Deserialize<System.Collections.Generic.Dictionary<string, object>>(json);
                // App-only tokens have no signed-in user, so the Graph helpers must address the
                // mailbox through the /users/<sender> path, which needs a valid sender address.
                if (d != null && d.TryGetValue("idtyp", out var idtyp) && idtyp != null &&
                    string.Equals(idtyp.ToString(), "app", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Builds the JSON once and reuses it on every attempt. draftMessageID survives retries, so
        /// a failure after the draft was created resends the same draft rather than creating a
        /// second one. Only the listed WebException statuses and TimeoutException are retried; any
        /// other exception propagates to Send.
        /// </summary>
        private static bool SendMSGraphEmailWithRetry(
            K2LoggerProxy logger,
            MailMessage mailMessage,
            string token,
            bool saveEmail,
            int maxRetries,
            TimeSpan delay)
        {
            string JSONEmailString = GetEmailMessage(mailMessage, saveEmail);
            string emailAddress = mailMessage.From.Address;
            bool hasUserContext = HasUserContext(token);
            int attempt = 0;
            string draftMessageID = null;

            // With maxRetries 3, a transient failure raises attempt to 1 and sleeps, a second
            // raises it to 2 and sleeps, and a third raises it to 3 and returns false. That is at
            // most three requests and two delays.
            while (attempt < maxRetries)
            {
                try
                {
                    if (saveEmail)
                    {
                        if (string.IsNullOrEmpty(draftMessageID))
                        {
                            // A null draft Id, from a failed validation or a non-201 reply,
                            // reaches SendDraftMSGraphEmail, fails IsValidMessageID and returns
                            // false without a retry.
                            draftMessageID = CreateDraftMSGraphEmail(logger, emailAddress, JSONEmailString, token, hasUserContext);
                        }
                        return SendDraftMSGraphEmail(logger, emailAddress, draftMessageID, token, hasUserContext);
                    }
                    else
                    {
                        return SendMSGraphEmail(logger, emailAddress, JSONEmailString, token, hasUserContext);
                    }
                }
                catch (WebException webEx) when (webEx.Status == WebExceptionStatus.Timeout ||
                                 webEx.Status == WebExceptionStatus.ConnectFailure ||
                                 webEx.Status == WebExceptionStatus.NameResolutionFailure ||
                                 webEx.Status == WebExceptionStatus.ReceiveFailure)
                {
                    attempt++;
                    if (attempt >= maxRetries)
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Max retries reached. Email not sent.");
                        return false;
                    }

                    logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph",
                        $"Attempt {attempt} failed due to {webEx.Status}, {webEx.Message}. Retrying in {delay.TotalSeconds} seconds...");
                    Thread.Sleep(delay);
                }
                catch (TimeoutException)
                {
                    attempt++;
                    if (attempt >= maxRetries)
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph",
                            "Max retries reached. Email not sent.");
                        return false;
                    }

                    logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph",
                        $"Attempt {attempt} failed due to timeout. Retrying in {delay.TotalSeconds} seconds...");
                    Thread.Sleep(delay);
                }
            }

            // Reached only when maxRetries is zero or negative, so the loop body never runs.
            return false; // Default return if retries are exhausted
        }

        private static bool SendMSGraphEmail(K2LoggerProxy logger, string emailAddress, string jsonEmailString, string token, bool hasUserContext)
        {
            // App-only tokens put the sender in the URL path, so the sender must parse as a bare
            // address. User tokens send as the signed-in user and skip the check.
            if (!hasUserContext && !IsValidEmailAddress(emailAddress))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", $"Invalid email address {emailAddress}");
                return false;
            }
            // EscapeDataString encodes characters such as '@' so the address forms a single path
            // segment.
            Uri uri = hasUserContext ? new Uri("https://graph.microsoft.com/v1.0/me/sendMail") : new Uri($"https://graph.microsoft.com/v1.0/users/{Uri.EscapeDataString(emailAddress)}/sendMail");
            if (!IsValidUrl(uri.AbsoluteUri))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Invalid URL");
                return false;
            }
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(jsonEmailString);

            // Create the HTTP request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + token);
            // Read configurable timeout from app settings
            string timeoutString = ConfigurationManager.AppSettings["SourceCode.Workflow.Common.MSGraph.RequestTimeout"];
            int timeoutSetting;
            // The setting is in seconds. A missing or non-integer value falls back to 300 seconds,
            // which the next step turns into 300000 ms for both the connect and the read/write
            // timeouts.
            if (!int.TryParse(timeoutString, out timeoutSetting))
            {
                timeoutSetting = 5 * 60; // Default to 5 minutes if parsing fails
            }
            int timeoutInMilliseconds = timeoutSetting * 1000; // Convert to milliseconds

            request.Timeout = timeoutInMilliseconds;
            request.ReadWriteTimeout = timeoutInMilliseconds;
            // ContentLength must be set before GetRequestStream opens the body stream.
            request.ContentLength = requestBytes.Length;

            // Send the JSON payload
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(requestBytes, 0, requestBytes.Length);
            }

            // Check the response
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // Only 202 Accepted counts as sent. Another success code is logged with its body
                // and gives false. Error codes make GetResponse throw a WebException, which the
                // retry helper retries only for the listed network statuses.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", $"StatusCode: {response.StatusCode}, Body: {reader.ReadToEnd()}");
                    }
                }
            }

            // Default return if response is not suitable
            return false;
        }

        private static string CreateDraftMSGraphEmail(K2LoggerProxy logger, string emailAddress, string jsonEmailString, string token, bool hasUserContext)
        {
            // Same sender check and path choice as a direct send, but it posts to the messages
            // collection to create a draft and returns its Id, or null on any failure.
            if (!hasUserContext && !IsValidEmailAddress(emailAddress))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", $"Invalid email address {emailAddress}");
                return null;
            }
            Uri uri = hasUserContext ? new Uri("https://graph.microsoft.com/v1.0/me/messages") : new Uri($"https://graph.microsoft.com/v1.0/users/{Uri.EscapeDataString(emailAddress)}/messages");
            if (!IsValidUrl(uri.AbsoluteUri))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Invalid URL");
                return null;
            }
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(jsonEmailString);


            // Create the HTTP request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + token);

            // Read configurable timeout from app settings
            string timeoutString = ConfigurationManager.AppSettings["SourceCode.Workflow.Common.MSGraph.RequestTimeout"];
            int timeoutSetting;
            if (!int.TryParse(timeoutString, out timeoutSetting))
            {
                timeoutSetting = 5 * 60; // Default to 5 minutes if parsing fails
            }
            int timeoutInMilliseconds = timeoutSetting * 1000; // Convert to milliseconds

            request.Timeout = timeoutInMilliseconds;
            request.ReadWriteTimeout = timeoutInMilliseconds;
            request.ContentLength = requestBytes.Length;

            // Send the JSON payload
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(requestBytes, 0, requestBytes.Length);
            }

            // Check the response
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // 201 Created is the only accepted reply; its JSON body is scanned for the new
                    // message's Id.
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        string responseContent = reader.ReadToEnd();
                        string id = ExtractIdFromJson(responseContent);
                        return id;
                    }
                    else
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", $"StatusCode: {response.StatusCode}, Body: {reader.ReadToEnd()}");
                    }
                }
            }

            // Default return if response is not suitable
            return null;
        }

        /// <summary>
        /// Takes the text between the first "id":"" and the next quote, which assumes compact JSON
        /// with no space after the colon. For example, in {"id":"abc"} the key starts at index 1,
        /// so the Id starts at index 7. The next quote is at index 10, which gives "abc".
        /// </summary>
        private static string ExtractIdFromJson(string json)
        {
            string key = "\"id\":\"";
            int startIndex = json.IndexOf(key) + key.Length;
            int endIndex = json.IndexOf("\"", startIndex);
            return json.Substring(startIndex, endIndex - startIndex);
        }

        private static bool SendDraftMSGraphEmail(K2LoggerProxy logger, string emailAddress, string messageID, string token, bool hasUserContext)
        {
            // Sends an existing draft by Id with an empty POST body; the Id is checked against the
            // allowed format before it goes into the URL.
            if (!hasUserContext && !IsValidEmailAddress(emailAddress))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", $"Invalid email address {emailAddress}");
                return false;
            }
            if (!IsValidMessageID(messageID))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", $"Invalid email draft message ID {messageID}");
                return false;
            }

            Uri uri = hasUserContext ? new Uri($"https://graph.microsoft.com/v1.0/me/messages/{Uri.EscapeDataString(messageID)}/send") : new Uri($"https://graph.microsoft.com/v1.0/users/{Uri.EscapeDataString(emailAddress)}/messages/{Uri.EscapeDataString(messageID)}/send");
            if (!IsValidUrl(uri.AbsoluteUri))
            {
                logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", "Invalid URL");
                return false;
            }
            // Create the HTTP request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + token);
            // No timeout setting is read here, so the HttpWebRequest default timeout applies to
            // this request.
            request.ContentLength = 0; // Ensure no content length

            // Check the response
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // Success means 202 Accepted; any other success code is logged and returns false.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Common.MSGraph", $"StatusCode: {response.StatusCode}, Body: {reader.ReadToEnd()}");
                    }
                }
            }

            // Default return if response is not suitable
            return false;
        }

        /// <summary>
        /// Accepts a string only if it parses as a MailAddress and the parsed Address equals the
        /// input exactly. A value with a display name, angle brackets or surrounding spaces parses,
        /// but its Address differs, so it is rejected. Null or unparsable input throws inside the
        /// try and gives false.
        /// </summary>
        private static bool IsValidEmailAddress(string emailAddress)
        {
            try
            {
                var mailAddress = new MailAddress(emailAddress);
                return mailAddress.Address == emailAddress;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unparsable URLs give false instead of throwing; otherwise the result depends only on
        /// whether the host is in allowedDomains.
        /// </summary>
        private static bool IsValidUrl(string url)
        {
            try
            {
                var uri = new Uri(url);
                return allowedDomains.Contains(uri.Host);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts only non-empty Ids made of letters, digits, '-', '_' and '=', with length
        /// between 50 and 200 inclusive. For example, a 49-character Id is rejected even if every
        /// character is allowed.
        /// </summary>
        private static bool IsValidMessageID(string messageID)
        {
            if (string.IsNullOrEmpty(messageID))
            {
                return false;
            }

            // Validate message ID format length
            string pattern = @"^[A-Za-z0-9\-_=]+$";
            if (!Regex.IsMatch(messageID, pattern)) return false;
            return (messageID.Length >= 50 && messageID.Length <= 200);
        }

        /// <summary>
        /// Maps the MailMessage to the Graph message DTOs. The Attachments list is set only when at
        /// least one attachment exists. ReplyTo is added only when the single ReplyTo address is
        /// set. saveEmail chooses both the SaveToSentItems flag and whether the wrapper or the bare
        /// message is serialized.
        /// </summary>
        private static string GetEmailMessage(MailMessage mailMessage, bool saveEmail)
        {
            var emailMessage = new MessageDto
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
                Importance = MapPriority(mailMessage.Priority),
            };

            if (mailMessage.ReplyTo != null)
            {
                emailMessage.ReplyTo.Add(BuildRecipient(mailMessage.ReplyTo));
            }

            if (mailMessage.Attachments != null && mailMessage.Attachments.Count > 0)
            {
                emailMessage.Attachments = BuildAttachments(mailMessage.Attachments);
            }

            var request = new EmailMessageDto
            {
                Message = emailMessage,
                SaveToSentItems = saveEmail
            };

            // Serialize using System.Web.Script.Serialization.JavaScriptSerializer
            var serializer = new JavaScriptSerializer();
            // Read configurable MaxJsonLength from app settings
            string maxJsonLengthString = ConfigurationManager.AppSettings["SourceCode.Workflow.Common.MSGraph.MaxJsonLength"];
            int maxJsonLengthSetting;
            // A valid integer setting replaces the serializer's MaxJsonLength. If the JSON grows
            // past the limit, JavaScriptSerializer throws InvalidOperationException, which reaches
            // Send's general catch, so the send moves on to EWS.
            if (int.TryParse(maxJsonLengthString, out maxJsonLengthSetting))
            {
                serializer.MaxJsonLength = maxJsonLengthSetting;
            }
            else
            {
                serializer.MaxJsonLength = 73400320; // Some safe value to avoid exceptions
            }
            // A draft is created from the message alone; sendMail takes the wrapper.
            return saveEmail ? serializer.Serialize(emailMessage) : serializer.Serialize(request);
        }

        /// <summary>
        /// Returns an empty list, never null, for an empty address collection, so every recipient
        /// array is always serialized.
        /// </summary>
        private static List<RecipientDto> BuildRecipients(MailAddressCollection addresses)
        {
            return addresses.Select(address => BuildRecipient(address)).ToList();
        }

        /// <summary>
        /// A MailAddress without a display name gives an empty Name rather than null.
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
            var wrappedAttachments = new List<Dictionary<string, object>>();

            foreach (var attachment in attachments)
            {
                using (var memoryStream = new MemoryStream())
                {
                    attachment.ContentStream.CopyTo(memoryStream);
                    var attachmentDict = new Dictionary<string, object>
                    {
                        { "@odata.type", "#microsoft.graph.fileAttachment" },
                        { "name", attachment.Name },
                        { "contentBytes", Convert.ToBase64String(memoryStream.ToArray()) }
                    };

                    wrappedAttachments.Add(attachmentDict);
                }
            }

            return wrappedAttachments;
        }

        /// <summary>
        /// High and Low map to their lower-case Graph names; Normal and any other value map to
        /// "normal".
        /// </summary>
        private static string MapPriority(MailPriority priority)
        {
            return priority == MailPriority.High ? "high" :
                   priority == MailPriority.Low ? "low" :
                   "normal";
        }

    }
}
