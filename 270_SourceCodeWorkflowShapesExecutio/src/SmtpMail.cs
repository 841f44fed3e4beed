/*
 * Sends a System.Net.Mail message through up to three transports in turn: SMTP, then Microsoft
 * Graph, then Exchange Web Services. Each is used only when a connection setting for the sender is
 * found and the earlier ones did not report success. Send is the entry point. The Locate helpers
 * pick per-sender, per-domain or generic settings from configuration, and the SendWith methods
 * convert and deliver the message, reporting back through the ExecutionResult struct or by
 * throwing. ToEmailMessage and ToMSGraphEmailMessage translate recipients, body, attachments and
 * priority into each API's message type, and both the Graph and EWS paths replace the process-wide
 * ServicePointManager certificate callback before sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Tokens;
using System.Security.Principal;
using System.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using SourceCode.Async;
using SourceCode.DebugLog;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.KO;
using SourceCode.Net.Mail;
using SourceCode.Net.TransientFaultRecovery;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Workflow.Shapes.Execution.Mail.Properties;
using SourceCode.MessageBus;
using SourceCode.MessageBus.Ews;
using SourceCode.MessageBus.MsGraph.Connection;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    /// <summary>
    /// Every method is static and no field is kept besides the constant below, so the state shared
    /// between calls lives outside the class: configuration, the host server context, the debug log
    /// and the ServicePointManager callback. The message passed in is shared too, since
    /// SendWithSMTP may replace its From address before the later transports read it.
    /// </summary>
    class SmtpMail
    {
        /// <summary>
        /// Category passed as the first argument of each DebugLogger write in this class, so the
        /// log entries of these mail paths can be filtered together.
        /// </summary>
        private const string FILTER_NAME = "Shapes.Execution.Mail";


        /// <summary>
        /// Outcome of one transport attempt. Being a struct, it is copied on assignment, so callers
        /// must keep the value a SendWith method returns rather than expect their own instance to
        /// change. The helpers set the two flags to fixed pairs: Success gives (true, false),
        /// ExceptionOccured gives (false, true), and Init and Fail both give (false, false), the
        /// same state as default construction.
        /// </summary>
        internal struct ExecutionResult
        {
            /// <summary>
            /// Only Success sets this to true; Send moves on to the next transport whenever it is
            /// false.
            /// </summary>
            internal bool Result { get; private set; }
            /// <summary>
            /// Set only by ExceptionOccured. Send reads it on the SMTP result to decide whether to
            /// throw its own error when no later transport delivered the message.
            /// </summary>
            internal bool InternalExceptionOccured { get; private set; }
            /// <summary>
            /// Unlike the two flags this one has a public setter, and none of the helper methods
            /// clear it. In this class it is assigned only by SendWithMSGraph, and Send uses it to
            /// turn a Graph failure into an HttpRequestException.
            /// </summary>
            internal Exception ExceptionThrown { get; set; }

            /// <summary>
            /// Resets both flags; the callers here run it right after construction, where both
            /// flags are already false.
            /// </summary>
            internal void Init()
            {
                Result = false;
                InternalExceptionOccured = false;
            }

            internal void Success()
            {
                Result = true;
                InternalExceptionOccured = false;
            }

            /// <summary>
            /// Same effect as Init. SendWithSMTP uses it for an empty connection string or a
            /// general send error, and SendWithMSGraph for a null builder; Send treats both as a
            /// plain miss rather than an internal exception.
            /// </summary>
            internal void Fail()
            {
                Result = false;
                InternalExceptionOccured = false;
            }

            /// <summary>
            /// Marks a failure that was caught and handled inside the transport. SendWithSMTP uses
            /// it for rejected or missing recipients, and SendWithMSGraph for any exception left
            /// over after its retries.
            /// </summary>
            internal void ExceptionOccured()
            {
                Result = false;
                InternalExceptionOccured = true;
            }

        }

        #region Main logic

        /// <summary>
        /// Main part of the send email logic that consists of the SMTP, MSGraph and EWS transports.
        /// For every transports there are internal methods that can be used independently.
        /// </summary>
        public static void Send(System.Net.Mail.MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, string processInstanceIdentifier = "")
        {
            // We are running the SmartObjectService in the server under a system account, we need to impersonate the caller
            // to allow the GetCallerUserInfo() to work.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // The connection string and the message header fields are logged before any
                // transport is picked, so these entries exist even when every transport later
                // fails or throws.
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SmtpMail.Send", $"SmartObjectServerConnectionString: {SmartObjectServerConnectionString}.", LogTypeEnum.Debug, true);
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SmtpMail.Send", $"Email To (recipients): {mailMessage.To}.\r\n" + $"Email From: {mailMessage.From}.\r\n" + $"Email Subject: {mailMessage.Subject}.\r\n" + $"Email CC: {mailMessage.CC}.\r\n" + $"Email BCC: {mailMessage.Bcc}.\r\n" + $"Email ReplyToList: {mailMessage.ReplyToList}.", LogTypeEnum.Information, true);
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SmtpMail.Send", $"Email Priority: {mailMessage.Priority}.", LogTypeEnum.Information, false);
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SmtpMail.Send", $"Email Body: {mailMessage.Body}.", LogTypeEnum.Debug, true);

                // The sender address keys all three configuration lookups, so mailMessage.From
                // must be set; a null From throws a NullReferenceException here before anything is
                // sent. An empty result means no SMTP setting exists for this sender, either per
                // sender or as a generic fallback.
                string smtpConnectionString = LocateSmtpConnectionString(mailMessage.From.Address);
                SmtpMail.ExecutionResult executionResult = new SmtpMail.ExecutionResult();
                // The SMTP result starts as a plain miss. When no SMTP string is found it stays
                // that way, so the Graph step below always runs and the final error check sees
                // InternalExceptionOccured as false.
                executionResult.Init();

                if (!string.IsNullOrEmpty(smtpConnectionString))
                {
                    // SendWithSMTP turns send failures into a result instead of throwing.
                    // Recipient errors come back with InternalExceptionOccured set, and other send
                    // errors come back as a plain miss.
                    executionResult = SendWithSMTP(mailMessage, logger, SmartObjectServerConnectionString, smtpConnectionString, processInstanceIdentifier);
                }

                // Graph is tried after any SMTP outcome other than success, including a recipient
                // error. Example: the SMTP server rejects a recipient, the result is (false,
                // true), and Graph still gets a turn if it is configured.
                if (!executionResult.Result)
                {
                    // Left at its default when no Graph setting exists, so its Result is false and
                    // the EWS step runs next.
                    SmtpMail.ExecutionResult graphResult = new SmtpMail.ExecutionResult();

                    // If we are using Exchange Online, we need to do some checking to determine if we are using the Modern Auth feature or not
                    MsGraphConnectionStringBuilder msGraphConnectionStringBuilder = LocateMSGraphConnectionStringBuilder(mailMessage.From.Address);

                    if (msGraphConnectionStringBuilder != null)
                    {
                        // Exceptions during the Graph send are caught inside and returned with
                        // ExceptionThrown set. A missing token factory, however, is thrown
                        // directly and leaves Send without trying EWS.
                        graphResult = SendWithMSGraph(mailMessage, logger, SmartObjectServerConnectionString, msGraphConnectionStringBuilder, processInstanceIdentifier);
                    }

                    if (!graphResult.Result)
                    {
                        // Becomes true only if SendWithEWS returns normally. Since that method
                        // reports failure by throwing, a thrown exception leaves Send before this
                        // flag is read.
                        bool ewsInvoked = false;

                        // If we are using Exchange Online, we need to do some checking to determine if we are using the Modern Auth feature or not
                        SourceCode.MessageBus.Ews.ExchangeWebServicesConnectionStringBuilder ewsConnectionStringBuilder = LocateEWSConnectionStringBuilder(mailMessage.From.Address);
                        
                        if (ewsConnectionStringBuilder != null)
                        {
                            // SendWithEWS returns nothing, so a normal return is taken as a
                            // completed attempt and no further checks or errors follow.
                            SendWithEWS(mailMessage, logger, SmartObjectServerConnectionString, ewsConnectionStringBuilder, processInstanceIdentifier);
                            ewsInvoked = true;
                        }
                        // Reached when neither SMTP nor Graph succeeded and EWS was not
                        // configured. If the SMTP attempt ended in a handled recipient error, Send
                        // returns without throwing. Otherwise the error depends on Graph: a caught
                        // Graph exception reaches the caller as an HttpRequestException carrying
                        // its message, and with no Graph setting the caller gets a
                        // KeyNotFoundException formatted with the sender address.
                        if (!executionResult.InternalExceptionOccured && !ewsInvoked)
                        {
                            if (graphResult.ExceptionThrown != null)
                            {
                                // Throw an HttpRequestException so that the SmartObject can return proper response codes when using the Rest SmartObject wizard
                                throw new HttpRequestException(graphResult.ExceptionThrown.Message);
                            }
                            else
                            {
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SmtpMail.Send", "No connection string.", LogTypeEnum.Error, false);
                                throw new KeyNotFoundException(string.Format(Resources.NoConnectionString, mailMessage.From.Address));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends through an SmtpConnection built from the given connection string, reporting send
        /// errors as a result instead of throwing. An empty connection string skips everything and
        /// returns a plain miss. When a SmartObject server connection string is given and the
        /// sender has no display name, the name is looked up by email address first and written
        /// back into the caller's message.
        /// </summary>
        internal static ExecutionResult SendWithSMTP(System.Net.Mail.MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, string smtpConnectionString, string processInstanceIdentifier = "")
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"SendWithSMTP method started (processInstanceIdentifier: {processInstanceIdentifier}).", LogTypeEnum.Information, false);

            ExecutionResult executionResult = new ExecutionResult();
            executionResult.Init();

            if (!string.IsNullOrEmpty(smtpConnectionString))
            {
                // Built outside the try block, so an exception from the constructor is not caught
                // here and propagates to the caller.
                SmtpConnection connection = new SmtpConnection(smtpConnectionString);

                try
                {
                    //Resolve the FromAddress for SmartObject Server sent email.
                    if (!string.IsNullOrEmpty(SmartObjectServerConnectionString))
                    {
                        if (string.IsNullOrEmpty(mailMessage.From.DisplayName))
                        {
                            int index = 1;
                            foreach (System.Net.Mail.Attachment attachment in mailMessage.Attachments)
                            {
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"{index}. Attachment Name: {attachment.Name}.", LogTypeEnum.Debug, true);
                                index++;
                            }
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"Number of Attachments: {mailMessage.Attachments.Count}.", LogTypeEnum.Debug, false);

                            String fromAddress = mailMessage.From.Address;
                            // ResolveUser opens its own connection to the user role manager and
                            // returns an empty string when no user with this email is found; From
                            // is then rebuilt with an empty display name.
                            string fromDisplayName = ResolveUser(SmartObjectServerConnectionString, fromAddress);
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"FromAddress: {fromAddress}.", LogTypeEnum.Information, false);
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"FromDisplayName: {fromDisplayName}.", LogTypeEnum.Information, false);

                            // MailAddress exposes no setter for its display name, so a new
                            // instance replaces From. This changes the caller's message object, so
                            // a later Graph or EWS attempt in Send uses the resolved display name
                            // too.
                            mailMessage.From = new System.Net.Mail.MailAddress(fromAddress, fromDisplayName);
                        }
                    }

                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", "Sending email.", LogTypeEnum.Information, false);

                    // Any exception here is handled by the catch blocks below; only a normal
                    // return counts as success.
                    connection.Send(mailMessage);

                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", "Email sent.", LogTypeEnum.Information, false);

                    connection = null;

                    executionResult.Success();
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", "SendWithSMTP method finished.", LogTypeEnum.Information, false);
                    return executionResult;
                }
                catch (SmtpFailedRecipientException e)
                {
                    connection = null;

                    logger.LogErrorMessage("SourceCode.Workflow.Shapes.SmtpMail: ", Resources.ErrorInvalidRecipients);
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"SmtpFailedRecipientException: {e.ToString()}.", LogTypeEnum.Error, false);

                    executionResult.ExceptionOccured();
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", "SendWithSMTP method finished.", LogTypeEnum.Debug, false);
                    return executionResult;
                }
                catch (Exception e)
                {
                    // An InvalidOperationException whose message contains the resource text for a
                    // missing recipient is treated like a rejected recipient. The match is by type
                    // name and message substring, so it holds only when the thrown message
                    // contains that exact resource text.
                    if (e.GetType().FullName.Contains("System.InvalidOperationException") && e.Message.Contains(Resources.ErrorRecipientNotSpecified))
                    {
                        connection = null;

                        logger.LogErrorMessage("SourceCode.Workflow.Shapes.SmtpMail: ", Resources.ErrorInvalidRecipients);
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"ErrorInvalidRecipients: {e.ToString()}.", LogTypeEnum.Error, false);

                        executionResult.ExceptionOccured();
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", "SendWithSMTP method finished.", LogTypeEnum.Debug, false);
                        return executionResult;
                    }

                    // Any other failure is logged and falls out of the catch to the plain-miss
                    // return below. Send then moves on to Graph without counting the SMTP attempt
                    // as an internal exception.
                    logger.LogErrorMessage("SourceCode.Workflow.Shapes.SmtpMail", string.Format(Resources.ErrorSmtpMailFail, e.Message));
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"Exception: {e.ToString()}.", LogTypeEnum.Error, false);

                    connection = null;
                }
            }

            // Reached for an empty connection string or a general send error; both return (false,
            // false).
            executionResult.Fail();
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithSMTP", $"SendWithSMTP method finished (processInstanceIdentifier: {processInstanceIdentifier}).", LogTypeEnum.Debug, false);
            return executionResult;
        }

        /// <summary>
        /// Sends through Microsoft Graph using a client and a token obtained from the host's token
        /// factory. Send errors are caught and retried up to three more times depending on the
        /// error, and whatever still fails is returned as ExceptionOccured with the first exception
        /// attached. A null builder returns a plain miss, while a missing token factory with a
        /// configured resource is thrown to the caller.
        /// </summary>
        internal static ExecutionResult SendWithMSGraph(System.Net.Mail.MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, MsGraphConnectionStringBuilder msGraphConnectionStringBuilder, string processInstanceIdentifier = "")
        {
            ExecutionResult executionResult = new ExecutionResult();
            executionResult.Init();

            if (msGraphConnectionStringBuilder != null)
            {
                // Each new Attachment is given the same content stream object, name and content
                // type as the original. ToMSGraphEmailMessage rewinds seekable streams before
                // reading them.
                List<System.Net.Mail.Attachment> attList = new List<System.Net.Mail.Attachment>();
                foreach (System.Net.Mail.Attachment attachment in mailMessage.Attachments)
                {
                    attList.Add(new System.Net.Mail.Attachment(attachment.ContentStream, attachment.Name, attachment.ContentType.ToString()));
                }

                // This assignment is process-wide: it replaces the ServicePointManager callback
                // for every later connection that consults it, not just the Graph call.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                //Use Azure AD Oauth 2.0 for authentication
                var tokenFactory = HostServerContext.Current?.GetService<IServiceMarshalling>()?.GetHostedService(typeof(ITokenFactory)) as ITokenFactory;

                // With a resource configured, the token factory is required, so its absence is
                // thrown. This throw sits outside the try block and reaches Send's caller
                // directly.
                if (!string.IsNullOrEmpty(msGraphConnectionStringBuilder.Resource) && tokenFactory == null)
                {
                    logger.LogErrorMessage("SourceCode.Workflow.Shapes.MSGraph: ", Resources.errorAccessTokenFactory);
                    throw new Exception($"SourceCode.Workflow.Shapes.MSGraph:{Resources.errorAccessTokenFactory}");
                }
                // The builder creates the Graph client around the token factory; the same client
                // serves the first attempt and every retry below.
                var msGraphService = msGraphConnectionStringBuilder.GraphServiceClientFactory(tokenFactory);

                // Within this method the token is used only by HasUserContext to read its claims.
                // It is fetched outside the try block, so a failure to get it propagates.
                string accessToken = tokenFactory.GetAccessToken(msGraphConnectionStringBuilder.Resource, msGraphConnectionStringBuilder.Audience);

                // Converted once and reused by every attempt, so retries send the same recipients,
                // body and attachments.
                Microsoft.Graph.Message message = ToMSGraphEmailMessage(mailMessage, attList);
                // Declared outside the try so the catch block can see whether the first attempt
                // already saved a draft, and send that draft by id instead of saving a second
                // copy.
                var messageDraft = default(Microsoft.Graph.Message);
                try
                {
                    // A token acting for a user addresses the signed-in mailbox through Me, while
                    // an app-only token addresses the sender's mailbox through Users keyed by the
                    // From address. A token that is not a readable JWT throws here and is handled
                    // by the catch below.
                    bool hasUserContext = HasUserContext(accessToken);

                    // With SaveEmail, the message is first created in the mailbox and then sent by
                    // its id. Without it, a single sendMail call is made, whose false argument is
                    // the saveToSentItems flag.
                    if (msGraphConnectionStringBuilder.SaveEmail)
                    {
                        // Save the message first, but don't send
                        messageDraft = hasUserContext
                            ? AsyncHelper.RunSync(() => msGraphService.Me.Messages.Request().AddAsync(message))
                            : AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].Messages.Request().AddAsync(message));

                        // Send the draft message if saved
                        if (messageDraft != null && !string.IsNullOrEmpty(messageDraft.Id))
                        {
                            if (hasUserContext)
                            {
                                AsyncHelper.RunSync(() => msGraphService.Me.Messages[messageDraft.Id].Send().Request().PostAsync());
                            }
                            else
                            {
                                AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].Messages[messageDraft.Id].Send().Request().PostAsync());
                            }
                        }
                    }
                    else
                    {
                        if (hasUserContext)
                        {
                            AsyncHelper.RunSync(() => msGraphService.Me.SendMail(message, false).Request().PostAsync());
                        }
                        else
                        {
                            AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].SendMail(message, false).Request().PostAsync());
                        }
                    }

                    executionResult.Success();
                    return executionResult;
                }
                catch (Exception ex)
                {
                    // Graph SDK errors arrive as ServiceException with an HTTP status. Everything
                    // else, including token parsing errors from HasUserContext, takes the else
                    // branch.
                    var serviceException = ex as ServiceException;
                    if (serviceException != null)
                    {
                        logger.LogErrorMessage("SourceCode.Workflow.Shapes.MSGraph", serviceException.Message);

                        // Only transient statuses are retried: 503, 500, 502, 504 and 429 (too
                        // many requests), plus the ErrorIrresolvableConflict error code. Other
                        // ServiceException statuses, such as 400 or 403, skip the loop and are
                        // returned as ExceptionOccured right away.
                        if (serviceException.StatusCode == HttpStatusCode.ServiceUnavailable || serviceException.StatusCode == HttpStatusCode.InternalServerError || serviceException.StatusCode == HttpStatusCode.BadGateway || serviceException.StatusCode == HttpStatusCode.GatewayTimeout || serviceException.StatusCode == (HttpStatusCode)429 || serviceException.Error.Code == "ErrorIrresolvableConflict")
                        {
                            // Counts failed retries. Attempts run with retryCount 0, 1 and 2, so
                            // at most three more sends follow the first, with no wait between
                            // them. Each retry goes through Users keyed by the From address,
                            // whatever the token type.
                            int retryCount = 0;
                            while (retryCount < 3)
                            {
                                //Try 3 times to resend
                                try
                                {
                                    if (msGraphConnectionStringBuilder.SaveEmail)
                                    {
                                        // A draft saved by the first attempt is reused; a new one
                                        // is created only when that save did not return an id.
                                        if (messageDraft == null || string.IsNullOrEmpty(messageDraft.Id))
                                        {
                                            messageDraft = AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].Messages.Request().AddAsync(message));
                                        }
                                        AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].Messages[messageDraft.Id].Send().Request().PostAsync());
                                    }
                                    else
                                    {
                                        AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].SendMail(message, false).Request().PostAsync());
                                    }

                                    executionResult.Success();
                                    return executionResult;
                                }
                                catch (Exception RetryEx)
                                {
                                    retryCount++;
                                    logger.LogErrorMessage("SourceCode.Workflow.Shapes.MSGraph", RetryEx.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A non-Graph exception gets exactly one more attempt, again through Users
                        // keyed by the From address, with the same draft-reuse rule as the loop
                        // above.
                        logger.LogErrorMessage("SourceCode.Workflow.Shapes.MSGraph", ex.Message);

                        try
                        {
                            if (msGraphConnectionStringBuilder.SaveEmail)
                            {
                                if (messageDraft == null || string.IsNullOrEmpty(messageDraft.Id))
                                {
                                    messageDraft = AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].Messages.Request().AddAsync(message));
                                }
                                AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].Messages[messageDraft.Id].Send().Request().PostAsync());
                            }
                            else
                            {
                                AsyncHelper.RunSync(() => msGraphService.Users[mailMessage.From.Address].SendMail(message, false).Request().PostAsync());
                            }

                            executionResult.Success();
                            return executionResult;
                        }
                        catch (Exception RetryEx)
                        {
                            logger.LogErrorMessage("SourceCode.Workflow.Shapes.MSGraph", RetryEx.Message);
                        }
                    }

                    // The first exception is stored, not a retry exception. Send turns its message
                    // into an HttpRequestException when EWS is not configured.
                    executionResult.ExceptionOccured();
                    executionResult.ExceptionThrown = ex;

                    return executionResult;
                }
            }
            else
            {
                executionResult.Fail();
                return executionResult;
            }
        }

        /// <summary>
        /// Decides whether the access token acts for a user or for the application by reading its
        /// claims; the token's signature is not checked here. An idtyp claim of app returns false
        /// before anything else is checked; otherwise any one of the user-style claims tested below
        /// returns true. Example: a token with scp and upn returns true at the scp check, and a
        /// token carrying only roles and no idtyp returns false at the end.
        /// </summary>
        private static bool HasUserContext(string accessToken)
        {
            // The constructor throws if the string is not a well-formed JWT, and the caller's
            // catch then handles that as a non-Graph error.
            JwtSecurityToken accessTokenContent = new JwtSecurityToken(accessToken);

            // The idtyp check comes first, so an app-only token that also carries any of the later
            // claims is still treated as app-only.
            if (accessTokenContent.Claims.Any(c => c.Type.Equals("idtyp") && c.Value.Equals("app")))
            {
                return false;
            }
            else if (accessTokenContent.Claims.Any(c => c.Type.Equals("scp")))
            {
                return true;
            }
            else if (accessTokenContent.Claims.Any(c => c.Type.Equals("upn")))
            {
                return true;
            }
            else if (accessTokenContent.Claims.Any(c => c.Type.Equals("preferred_username")))
            {
                return true;
            }
            else if (accessTokenContent.Claims.Any(c => c.Type.Equals("given_name")))
            {
                return true;
            }
            else if (accessTokenContent.Claims.Any(c => c.Type.Equals("family_name")))
            {
                return true;
            }
            else if (accessTokenContent.Claims.Any(c => c.Type.Equals("ipaddr")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends through Exchange Web Services and reports failure only by throwing; a normal
        /// return means the message was sent or a handled error was only logged. Exchange response
        /// errors are handled by error code, with retries for a busy server and for conflicts. A
        /// request-level failure can fall back to autodiscovering the service URL when the builder
        /// allows it.
        /// </summary>
        internal static void SendWithEWS(System.Net.Mail.MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, SourceCode.MessageBus.Ews.ExchangeWebServicesConnectionStringBuilder ewsConnectionStringBuilder, string processInstanceIdentifier = "")
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"SendWithEWS method started (processInstanceIdentifier: {processInstanceIdentifier}).", LogTypeEnum.Information, false);

            if (ewsConnectionStringBuilder != null)
            {
                // Within this method the password is used only to log whether it is set, never its
                // value.
                string ewsUserID = ewsConnectionStringBuilder.UserID;
                string ewsPassword = ewsConnectionStringBuilder.Password;
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"UserID: {ewsUserID}.", LogTypeEnum.Information, true);
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Password: {(string.IsNullOrEmpty(ewsPassword) ? "not set" : "set")}.", LogTypeEnum.Debug, true);


                // The attachments are rewrapped as in the Graph path. ToEmailMessage rewinds each
                // stream before copying its bytes, so a stream already read by an earlier
                // transport is read again from the start.
                List<System.Net.Mail.Attachment> attList = new List<System.Net.Mail.Attachment>();
                int index = 1;

                foreach (System.Net.Mail.Attachment attachment in mailMessage.Attachments)
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"{index}. Attachment Name: {attachment.Name}.", LogTypeEnum.Debug, true);
                    attList.Add(new System.Net.Mail.Attachment(attachment.ContentStream, attachment.Name, attachment.ContentType.ToString()));
                    index++;
                }

                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Number of Attachments: {attList.Count()}.", LogTypeEnum.Debug, false);

                // Like the Graph path, this replaces the process-wide ServicePointManager
                // callback, not only the one for this service.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                //Use Azure AD Oauth 2.0 for authentication
                var tokenFactory = HostServerContext.Current?.GetService<IServiceMarshalling>()?.GetHostedService(typeof(ITokenFactory)) as ITokenFactory;

                // Same rule as the Graph path: a configured resource needs a token factory, and
                // the error is thrown to the caller.
                if (!string.IsNullOrEmpty(ewsConnectionStringBuilder.Resource) && tokenFactory == null)
                {
                    logger.LogErrorMessage("SourceCode.Workflow.Shapes.EwsMail: ", Resources.errorAccessTokenFactory);
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"ErrorAccessTokenFactory: Resource Name = {ewsConnectionStringBuilder.Resource}, tokenFactory = null.", LogTypeEnum.Error, false);
                    throw new Exception($"SourceCode.Workflow.Shapes.EwsMail:{Resources.errorAccessTokenFactory}");
                }
                // The builder creates the ExchangeService around the token factory; the conflict
                // retry below calls it again to get a fresh service.
                var exchangeService = ewsConnectionStringBuilder.ExchangeServiceFactory(tokenFactory);

                // A configured URL is required up front. Autodiscovery is only tried later, after
                // a request with this URL fails.
                if (ewsConnectionStringBuilder.Url != null)
                {
                    exchangeService.Url = ewsConnectionStringBuilder.Url as Uri;
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"exchangeService.Url = {exchangeService.Url.ToString()}.", LogTypeEnum.Information, false);
                    EmailMessage email = ToEmailMessage(exchangeService, mailMessage, attList);
                    // Strategy used by the server-busy path; its RetryCount may be overwritten
                    // from the builder.
                    ExponentialIntervalStrategy retryStrategy = new ExponentialIntervalStrategy();
                    // Shared by every retry path and by the final check after the response-error
                    // handlers, which throws only while it is still false.
                    bool success = false;

                    try
                    {
                        //Make email accessible via API if email is to be saved
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"ewsConnectionStringBuilder.Url = {ewsConnectionStringBuilder.Url.ToString()}.", LogTypeEnum.Information, false);

                        // Saving to Drafts gives the item an Id on the server, and the conflict
                        // retry below binds to that Id instead of rebuilding the message. Without
                        // a save, the item keeps a null Id.
                        if (ewsConnectionStringBuilder.SaveEmail)
                        {
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ewsConnectionStringBuilder.SaveEmail == true.", LogTypeEnum.Information, false);
                            email.Save(WellKnownFolderName.Drafts);
                        }
                        else
                        {
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ewsConnectionStringBuilder.SaveEmail == false.", LogTypeEnum.Information, false);
                        }

                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Sending email.", LogTypeEnum.Information, false);

                        email.Send();

                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Email sent.", LogTypeEnum.Information, false);

                        success = true;
                    }
                    catch (ServiceResponseException exRespException)
                    {
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"ServiceResponseException: {exRespException.ToString()}.", LogTypeEnum.Error, false);

                        if (exRespException.ErrorCode == ServiceError.ErrorSendAsDenied)
                        {
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorSendAsDenied.", LogTypeEnum.Warning, false);
                            logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorExchangeOnlineAccessDenied, email.From.Address));
                            throw new Exception($"SourceCode.Workflow.Shapes.EwsMail: {string.Format(Resources.ErrorExchangeOnlineAccessDenied, email.From.Address)}");

                        }

                        if (exRespException.ErrorCode == ServiceError.ErrorServerBusy)
                        {
                            logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorExchangeOnlineServerBusyRetrying));
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorServerBusy.", LogTypeEnum.Warning, false);

                            // The strategy's predicate is asked once whether this exception is
                            // worth retrying at all; if not, the method throws the retry-failed
                            // error without another send.
                            if (retryStrategy.GetShouldRetry().Invoke(exRespException))
                            {
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Total available retries: {ewsConnectionStringBuilder.Retries}.", LogTypeEnum.Debug, false);

                                // A non-negative Retries value from the builder replaces the
                                // strategy's count. A value of -1 keeps the strategy's count and,
                                // in the loop condition below, keeps the loop going until a send
                                // succeeds.
                                if (ewsConnectionStringBuilder.Retries >= 0)
                                {
                                    retryStrategy.RetryCount = ewsConnectionStringBuilder.Retries;
                                }

                                var shouldRetry = retryStrategy.GetShouldRetry();
                                // Local copy used only for the log message, decremented before
                                // each attempt. Example: with RetryCount 3, the first three
                                // attempts log 2, 1 and 0 retries left.
                                int retryCount = retryStrategy.RetryCount;

                                // Each pass asks the strategy again unless Retries is -1; the loop
                                // ends on the first successful send.
                                while ((ewsConnectionStringBuilder.Retries == -1 || shouldRetry(exRespException)) && (success != true))
                                {
                                    try
                                    {
                                        retryCount--;
                                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Retry Sending ({retryCount} retries left).", LogTypeEnum.Debug, false);
                                        // The same EmailMessage object is sent again on each pass.
                                        email.Send();
                                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Sent", LogTypeEnum.Debug, false);
                                        success = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorExchangeOnlineServerBusy, ex.Message));
                                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"ServerBusyException: {exRespException.ToString()}.", LogTypeEnum.Warning, false);
                                        success = false;
                                    }
                                }

                                // If the resends never succeeded and the builder's StopWorkfllow
                                // flag is set, the failure is thrown. Otherwise the method returns
                                // here, skipping the checks after this branch and the closing log
                                // entry.
                                if (!success && ewsConnectionStringBuilder.StopWorkfllow)
                                {
                                    logger.LogErrorMessage("SourceCode.Workflow.Shapes.EwsMail: ", string.Format(Resources.ErrorEmailFailedAfterRetry, ewsConnectionStringBuilder.Retries));
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"ServiceResponseException: ErrorEmailFailedAfterRetry (Workflow stopped, ewsConnectionStringBuilder.StopWorkfllow = {ewsConnectionStringBuilder.StopWorkfllow}, ewsConnectionStringBuilder.Retries = {ewsConnectionStringBuilder.Retries}).", LogTypeEnum.Error, false);
                                    throw new Exception($"SourceCode.Workflow.Shapes.EwsMail: {string.Format(Resources.ErrorEmailFailedAfterRetry, ewsConnectionStringBuilder.Retries)}");
                                }
                                else
                                {
                                    logger.LogInfoMessage("SourceCode.Workflow.Shapes.EwsMail: ", string.Format(Resources.ErrorEmailFailedAfterRetry, ewsConnectionStringBuilder.Retries));
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorEmailFailedAfterRetry.", LogTypeEnum.Error, false);
                                    return;
                                }
                            }
                            else
                            {
                                logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorExchangeOnlineServerBusyRetryFailed));
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorExchangeOnlineServerBusyRetryFailed.", LogTypeEnum.Error, false);
                                throw new Exception($"SourceCode.Workflow.Shapes.EwsMail: {string.Format(Resources.ErrorExchangeOnlineServerBusyRetryFailed)}");
                            }
                        }

                        // Quota errors are not retried; they are thrown straight away.
                        if (exRespException.ErrorCode == ServiceError.ErrorSubmissionQuotaExceeded)
                        {
                            logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorExchangeOnlineQuotaExceeded));
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorExchangeOnlineServerBusyRetryFailed.", LogTypeEnum.Error, false);
                            throw new Exception($"SourceCode.Workflow.Shapes.EwsMail: {string.Format(Resources.ErrorExchangeOnlineQuotaExceeded)}");                 
                        }

                        // A conflict gets its own strategy, fixed at three retries and independent
                        // of the builder's Retries value; resendRetryCount only feeds the log
                        // message.
                        if (exRespException.ErrorCode == ServiceError.ErrorIrresolvableConflict)
                        {
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorIrresolvableConflict.", LogTypeEnum.Warning, false);

                            ExponentialIntervalStrategy resendRetryStrategy = new ExponentialIntervalStrategy();
                            resendRetryStrategy.RetryCount = 3;
                            var shouldRetry = resendRetryStrategy.GetShouldRetry();
                            // Binding with IdOnly loads only the item's id.
                            PropertySet propertySet = new PropertySet(BasePropertySet.IdOnly);
                            int resendRetryCount = 3;

                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Attempting retry (total retries = {resendRetryStrategy.RetryCount}).", LogTypeEnum.Debug, false);

                            while (!success && shouldRetry(exRespException))
                            {
                                try
                                {
                                    resendRetryCount--;
                                    EmailMessage emailForResend;

                                    // With no Id the message was never saved, so a fresh service
                                    // and a fresh message are built from the original mail
                                    // message. A saved message is bound again by its Id and sent
                                    // from the server copy.
                                    if (email.Id == null)
                                    {
                                        exchangeService = ewsConnectionStringBuilder.ExchangeServiceFactory(tokenFactory);
                                        exchangeService.Url = ewsConnectionStringBuilder.Url as Uri;
                                        emailForResend = ToEmailMessage(exchangeService, mailMessage, attList);
                                    }
                                    else
                                    {
                                        emailForResend = EmailMessage.Bind(exchangeService, email.Id, propertySet);
                                    }

                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Retry sending email ({resendRetryCount} retries left).", LogTypeEnum.Debug, false);
                                    emailForResend.Send();
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Email sent", LogTypeEnum.Debug, false);
                                    success = true;
                                }
                                catch (Exception irresolvableConflictEx)
                                {
                                    logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.errorExchangeUnresolvableConflict, irresolvableConflictEx.Message));
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"IrresolvableConflictException: {irresolvableConflictEx.ToString()}.", LogTypeEnum.Warning, false);
                                    success = false;
                                }
                            }
                        }

                        // Invalid recipients are only logged. Any other response error still
                        // unsent at this point is rethrown as a general error.
                        if (exRespException.ErrorCode == ServiceError.ErrorInvalidRecipients)
                        {
                            // Logging only: the method then returns normally, so Send treats the
                            // EWS attempt as done and throws nothing.
                            logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorInvalidRecipients));
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorInvalidRecipients.", LogTypeEnum.Error, false);
                            success = false;
                        }
                        else if (!success)
                        {
                            // Reached only for a conflict whose resends all failed or for a code
                            // not handled above; the server-busy branch has already returned or
                            // thrown before this point.
                            logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorExchangeOnlineGeneral, exRespException.ErrorCode, exRespException.ToString()));
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ServiceResponseException: ErrorExchangeOnlineGeneral.", LogTypeEnum.Error, false);
                            throw new Exception($"SourceCode.Workflow.Shapes.EwsMail: {string.Format(Resources.ErrorExchangeOnlineGeneral, exRespException.ErrorCode, exRespException.ToString())}");
                        }
                    }
                    catch (ServiceRequestException exServReqException)
                    {
                        // A request-level failure, as opposed to an error response from Exchange,
                        // is logged first. What follows depends on the builder's Autodiscover
                        // flag.
                        logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail ServiceRequestError: {processInstanceIdentifier}", exServReqException.Message);
                        DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"ServiceRequestException: {exServReqException.ToString()}.", LogTypeEnum.Warning, false);

                        if (ewsConnectionStringBuilder.Autodiscover)
                        {
                            logger.LogWarningMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", Resources.WarningAutodiscoverUsed);
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Autodiscover used.", LogTypeEnum.Warning, false);

                            //Try autodiscover
                            string emailAddress = null;

                            try
                            {
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Attempting to autodiscover the EWS URL.", LogTypeEnum.Debug, false);

                                //Autodiscover if domain credentials were provided
                                if (!string.IsNullOrEmpty(ewsUserID))
                                {
                                    //Remove domain name, if included
                                    if (ewsUserID.LastIndexOf('\\') > 0)
                                    {
                                        emailAddress = mailMessage.From.Address;
                                    }
                                    else
                                    {
                                        emailAddress = ewsUserID;
                                    }
                                }
                                else
                                {
                                    //The from address is more likely to be the correct address..
                                    emailAddress = mailMessage.From.Address;
                                }

                                // Autodiscovery runs on the existing service object, so a
                                // discovered URL replaces its Url.
                                // RedirectionUrlValidationCallback accepts only redirections to
                                // https URLs.
                                exchangeService.AutodiscoverUrl(emailAddress, RedirectionUrlValidationCallback);
                            }
                            catch (AutodiscoverLocalException exAutoLoc)
                            {
                                // Only this exception type and FormatException below are converted
                                // into the autodiscover-failed error; any other autodiscovery
                                // exception propagates unchanged.
                                logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorAutodiscoverFailed, emailAddress));
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"AutodiscoverLocalException (emailAddress = {emailAddress}): {exAutoLoc.ToString()}.", LogTypeEnum.Error, false);
                                throw new Exception($"SourceCode.Workflow.Shapes.EwsMail: {string.Format(Resources.ErrorAutodiscoverFailed, emailAddress)}");
                            }
                            catch (FormatException exFormat)
                            {
                                logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", string.Format(Resources.ErrorAutodiscoverFailed, emailAddress));
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"FormatException (emailAddress = {emailAddress}): {exFormat.ToString()}", LogTypeEnum.Error, false);
                                throw new Exception($"SourceCode.Workflow.Shapes.EwsMail: {string.Format(Resources.ErrorAutodiscoverFailed, emailAddress)}");
                            }

                            // If autodiscovery returned without setting a URL, no resend is
                            // attempted and the method returns normally.
                            if (exchangeService.Url != null)
                            {
                                DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Autodiscovery of EWS URL worked.", LogTypeEnum.Debug, false);
                                // The message is rebuilt against the service with the discovered
                                // URL and sent once. SaveEmail is not consulted on this path, and
                                // any failure is thrown.
                                email = ToEmailMessage(exchangeService, mailMessage, attList);
                                try
                                {
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Sending email.", LogTypeEnum.Debug, false);
                                    email.Send();
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "Email sent.", LogTypeEnum.Debug, false);
                                }
                                catch (Exception ex2)
                                {
                                    //We're pretty much out of luck at this point..
                                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"Something went wrong and wasn't handled by this method: {ex2.ToString()}.", LogTypeEnum.Error, false);
                                    throw new System.Exception($"SourceCode.Workflow.Shapes.EwsMail: {ex2.Message}");
                                }
                            }
                        }
                        else
                        {
                            // With autodiscovery disabled, a request failure is not retried and is
                            // thrown.
                            logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", Resources.ErrorAutodiscoverServiceUnavailable);
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"ErrorAutodiscoverServiceUnavailable: {exServReqException.ToString()}.", LogTypeEnum.Error, false);
                            throw new System.Exception($"SourceCode.Workflow.Shapes.EwsMail: {Resources.ErrorAutodiscoverServiceUnavailable}");
                        }
                    }
                }
                else
                {
                    // No URL is configured, so nothing is attempted and the error is thrown to the
                    // caller.
                    logger.LogErrorMessage($"SourceCode.Workflow.Shapes.EwsMail: {processInstanceIdentifier}", Resources.ErrorEWSURLNotFound);
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", "ErrorEWSURLNotFound: ewsConnectionStringBuilder.Url is null.", LogTypeEnum.Error, false);
                    throw new System.Exception($"SourceCode.Workflow.Shapes.EwsMail: {Resources.ErrorEWSURLNotFound}");
                }
            }

            // Written when the send, or a handled error, completes without throwing; the
            // server-busy branch returns earlier and skips it.
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendWithEWS", $"SendWithEWS method finished (processInstanceIdentifier: {processInstanceIdentifier}).", LogTypeEnum.Information, false);
        }

        /// <summary>
        /// Assigned to ServicePointManager by both the Graph and EWS paths, so it applies to every
        /// later connection in the process that goes through that callback.
        /// </summary>
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The certificate is valid only if the platform reports no policy errors:
            // the chain must build to a trusted root and the name must match.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #endregion

        #region Helper methods

        private static string LocateSmtpConnectionString(string fromAddress)
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateSmtpConnectionString", $"FromAddress: {fromAddress}.", LogTypeEnum.Information, false);
            System.Configuration.ConnectionStringSettings connectionStringSetting = null;

            string userConnectionStringName = $"SOURCECODE.NET.MAIL.SMTPCONNECTION:{fromAddress}";

            // Get email specific connection string
            foreach (System.Configuration.ConnectionStringSettings currentConnectionStringSetting in System.Configuration.ConfigurationManager.ConnectionStrings)
            {
                // Names are compared with OrdinalIgnoreCase, so the sender address matches
                // regardless of its case in configuration.
                if (string.Compare(currentConnectionStringSetting.Name, userConnectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSetting = currentConnectionStringSetting;
                    break;
                }
            }

            // Get the generic connection string
            bool isFallbackSet = false;
            if (connectionStringSetting == null)
            {
                // The ConnectionStrings indexer returns null when no entry has this name, which
                // the check below handles.
                connectionStringSetting = System.Configuration.ConfigurationManager.ConnectionStrings["SOURCECODE.NET.MAIL.SMTPCONNECTION"];
                isFallbackSet = true;
            }

            //If the connection string value is not empty, use it.
            if (connectionStringSetting != null && !string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
            {
                // Both branches return the same value; the flag only changes the log text.
                if (isFallbackSet)
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateSmtpConnectionString", $"Fallback ConnectionString: {connectionStringSetting.ConnectionString}.", LogTypeEnum.Information, true);
                    return connectionStringSetting.ConnectionString;
                }
                else
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateSmtpConnectionString", $"ConnectionString: {connectionStringSetting.ConnectionString}.", LogTypeEnum.Information, true);
                    return connectionStringSetting.ConnectionString;
                }
            }
            else
            {
                // A null return tells Send to skip SMTP and go to Graph.
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateSmtpConnectionString", "ConnectionString: null, Fallback ConnectionString: null.", LogTypeEnum.Warning, false);
            }

            return null;
        }

        /// <summary>
        /// Finds the Graph settings in this order: the host server configuration value, an entry
        /// named for the full sender address, an entry named for the sender's domain, then the
        /// generic entry. The first entry found is used; an empty one yields null, and null means
        /// Graph is not configured.
        /// </summary>
        private static MsGraphConnectionStringBuilder LocateMSGraphConnectionStringBuilder(string fromAddress)
        {
            System.Configuration.ConnectionStringSettings connectionStringSetting = null;

            // The host server value is read first and, when it is not empty, takes precedence over
            // every entry in the application configuration.
            IServiceMarshalling serviceMarshalling = HostServerContext.Current?.GetService<IServiceMarshalling>();
            string configConnectionString = serviceMarshalling.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphConnectionString]");

            if (!string.IsNullOrEmpty(configConnectionString))
            {
                return new MsGraphConnectionStringBuilder(configConnectionString);
            }

            string userConnectionStringName = string.Format("SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", fromAddress);

            // Get email specific connection string
            foreach (System.Configuration.ConnectionStringSettings currentConnectionStringSetting in System.Configuration.ConfigurationManager.ConnectionStrings)
            {
                if (string.Compare(currentConnectionStringSetting.Name, userConnectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSetting = currentConnectionStringSetting;
                    break;
                }
            }

            // Get User Domain specific connection string
            if (connectionStringSetting == null && fromAddress != null && fromAddress.Contains("@"))
            {
                try
                {
                    System.Net.Mail.MailAddress fromMailAddress = new System.Net.Mail.MailAddress(fromAddress);

                    string userDomainConnectionStringName = string.Format("SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{0}", fromMailAddress.Host);

                    foreach (System.Configuration.ConnectionStringSettings currentConnectionStringSetting in System.Configuration.ConfigurationManager.ConnectionStrings)
                    {
                        if (string.Compare(currentConnectionStringSetting.Name, userDomainConnectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            connectionStringSetting = currentConnectionStringSetting;
                            break;
                        }
                    }
                }
                catch
                {
                }
            }

            // Get the generic connection string
            if (connectionStringSetting == null)
            {
                connectionStringSetting = System.Configuration.ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION"];
            }

            //If the connection string value is not empty, use it.
            if (connectionStringSetting != null && !string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
            {
                return new MsGraphConnectionStringBuilder(connectionStringSetting.ConnectionString);
            }

            return null;
        }

        /// <summary>
        /// Finds the EWS settings: an entry named for the sender address, compared ignoring case,
        /// then the generic entry. Unlike Graph, there is no domain level. As with SMTP, a
        /// per-sender entry that exists but is empty yields null.
        /// </summary>
        private static SourceCode.MessageBus.Ews.ExchangeWebServicesConnectionStringBuilder LocateEWSConnectionStringBuilder(string fromAddress)
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateEWSConnectionStringBuilder", $"FromAddress: {fromAddress}.", LogTypeEnum.Information, false);
            System.Configuration.ConnectionStringSettings connectionStringSetting = null;

            string userConnectionStringName = $"SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION:{fromAddress}";
            // Get email specific connection string
            foreach (System.Configuration.ConnectionStringSettings currentConnectionStringSetting in System.Configuration.ConfigurationManager.ConnectionStrings)
            {
                if (string.Compare(currentConnectionStringSetting.Name, userConnectionStringName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    connectionStringSetting = currentConnectionStringSetting;
                    break;
                }
            }

            // Get the generic connection string
            if (connectionStringSetting == null)
            {
                connectionStringSetting = System.Configuration.ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION"];

                if (connectionStringSetting != null)
                {
                    // Logged as a warning because the generic entry is used only when the sender
                    // has no entry of its own.
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateEWSConnectionStringBuilder", $"connectionStringSetting == null, using fallback connectionString = {connectionStringSetting.ConnectionString}.", LogTypeEnum.Warning, true);
                }
            }

            //If the connection string value is not empty, use it.
            if (connectionStringSetting == null || string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
            {
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateEWSConnectionStringBuilder", "ConnectionString = null, Fallback connectionString = null.", LogTypeEnum.Warning, false);
                return null;
            }
            else
            {
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateEWSConnectionStringBuilder", $"ConnectionString: {connectionStringSetting.ConnectionString}.", LogTypeEnum.Information, true);
                return new ExchangeWebServicesConnectionStringBuilder(connectionStringSetting.ConnectionString);
            }
        }

        /// <summary>
        /// Builds an EWS EmailMessage bound to the given service from a System.Net.Mail message. It
        /// copies the sender, To, CC, Bcc and Reply-To addresses with their display names, the
        /// subject, an HTML or text body, file attachments and importance. The message is only
        /// built here; saving or sending is left to the caller.
        /// </summary>
        public static EmailMessage ToEmailMessage(ExchangeService exchangeService, System.Net.Mail.MailMessage mailMessage, List<System.Net.Mail.Attachment> attList)
        {
            EmailMessage email = new EmailMessage(exchangeService);
            email.From = new Microsoft.Exchange.WebServices.Data.EmailAddress(mailMessage.From.DisplayName, mailMessage.From.Address);

            foreach (System.Net.Mail.MailAddress t in mailMessage.To)
            {
                email.ToRecipients.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(t.DisplayName, t.Address));
            }

            foreach (System.Net.Mail.MailAddress cc in mailMessage.CC)
            {
                email.CcRecipients.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(cc.DisplayName, cc.Address));
            }

            foreach (System.Net.Mail.MailAddress bcc in mailMessage.Bcc)
            {
                email.BccRecipients.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(bcc.DisplayName, bcc.Address));
            }

            // ReplyToList is checked for null and for a count above zero before copying.
            if (mailMessage.ReplyToList != null)
            {
                if (mailMessage.ReplyToList.Count > 0)
                {
                    for (int index = 0; index < mailMessage.ReplyToList.Count; index++)
                    {
                        email.ReplyTo.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(mailMessage.ReplyToList[index].DisplayName, mailMessage.ReplyToList[index].Address));
                    }
                }
            }

            email.Subject = mailMessage.Subject;
            Microsoft.Exchange.WebServices.Data.BodyType bodyType = mailMessage.IsBodyHtml ? Microsoft.Exchange.WebServices.Data.BodyType.HTML : Microsoft.Exchange.WebServices.Data.BodyType.Text;

            email.Body = new MessageBody(bodyType, mailMessage.Body);

            if (attList != null)
            {
                foreach (System.Net.Mail.Attachment att in attList)
                {
                    // The whole stream is read into one array sized by its Length, so the stream
                    // must support Length and Seek. Rewinding first lets a stream that an earlier
                    // transport already read be copied from its start.
                    byte[] rawBytes = new byte[att.ContentStream.Length];

                    att.ContentStream.Seek(0, System.IO.SeekOrigin.Begin);
                    att.ContentStream.Read(rawBytes, 0, rawBytes.Length);
                    email.Attachments.AddFileAttachment(att.Name, rawBytes);
                }
            }

            // MailPriority has three values, and each maps to the EWS importance of the same name.
            switch (mailMessage.Priority)
            {
                case System.Net.Mail.MailPriority.High:
                    email.Importance = Microsoft.Exchange.WebServices.Data.Importance.High;
                    break;
                case System.Net.Mail.MailPriority.Low:
                    email.Importance = Microsoft.Exchange.WebServices.Data.Importance.Low;
                    break;
                case System.Net.Mail.MailPriority.Normal:
                    email.Importance = Microsoft.Exchange.WebServices.Data.Importance.Normal;
                    break;
            }

            return email;
        }

        /// <summary>
        /// Builds a Graph Message from a System.Net.Mail message with the sender, To, CC and Bcc
        /// recipients, subject, body, file attachments and importance. Recipient lists are created
        /// on first use, so a recipient kind with no addresses stays null in the result.
        /// </summary>
        private static Microsoft.Graph.Message ToMSGraphEmailMessage(System.Net.Mail.MailMessage mailMessage, List<System.Net.Mail.Attachment> attList)
        {
            Microsoft.Graph.Message email = new Microsoft.Graph.Message();
            email.Subject = mailMessage.Subject;
            email.From = new Recipient
            {
                EmailAddress = new Microsoft.Graph.EmailAddress { Address = mailMessage.From.Address, Name = mailMessage.From.DisplayName }
            };
            foreach (System.Net.Mail.MailAddress t in mailMessage.To)
            {
                // Created lazily, so the property stays null when the mail has no To addresses.
                if (email.ToRecipients == null)
                {
                    email.ToRecipients = new List<Recipient>();
                }
                (email.ToRecipients as List<Recipient>).Add(new Recipient
                {
                    EmailAddress = new Microsoft.Graph.EmailAddress { Address = t.Address, Name = t.DisplayName }
                });
            }

            foreach (System.Net.Mail.MailAddress cc in mailMessage.CC)
            {
                if (email.CcRecipients == null)
                {
                    email.CcRecipients = new List<Recipient>();
                }
                (email.CcRecipients as List<Recipient>).Add(new Recipient
                {
                    EmailAddress = new Microsoft.Graph.EmailAddress { Address = cc.Address, Name = cc.DisplayName }
                });
            }

            foreach (System.Net.Mail.MailAddress bcc in mailMessage.Bcc)
            {
                if (email.BccRecipients == null)
                {
                    email.BccRecipients = new List<Recipient>();
                }
                (email.BccRecipients as List<Recipient>).Add(new Recipient
                {
                    EmailAddress = new Microsoft.Graph.EmailAddress { Address = bcc.Address, Name = bcc.DisplayName }
                });
            }

            email.Body = new Microsoft.Graph.ItemBody
            {
                ContentType = mailMessage.IsBodyHtml ? Microsoft.Graph.BodyType.Html : Microsoft.Graph.BodyType.Text,
                Content = mailMessage.Body
            };

            if (attList != null)
            {
                // A non-null attList always yields an attachments page, even when it holds no
                // items.
                email.Attachments = new MessageAttachmentsCollectionPage();
                foreach (System.Net.Mail.Attachment att in attList)
                {
                    // Each stream is copied through a MemoryStream into a byte array. Rewinding
                    // happens only for seekable streams, so a forward-only stream is read from its
                    // current position.
                    MemoryStream memStream = new MemoryStream();
                    if (att.ContentStream.CanSeek)
                    {
                        att.ContentStream.Seek(0, System.IO.SeekOrigin.Begin);
                    }
                    att.ContentStream.CopyTo(memStream);

                    var fileAttachment = new Microsoft.Graph.FileAttachment
                    {
                        Name = att.Name,
                        ContentBytes = memStream.ToArray()
                    };
                    email.Attachments.Add(fileAttachment);
                }
            }

            switch (mailMessage.Priority)
            {
                case System.Net.Mail.MailPriority.High:
                    email.Importance = Microsoft.Graph.Importance.High;
                    break;
                case System.Net.Mail.MailPriority.Low:
                    email.Importance = Microsoft.Graph.Importance.Low;
                    break;
                case System.Net.Mail.MailPriority.Normal:
                    email.Importance = Microsoft.Graph.Importance.Normal;
                    break;
            }

            return email;
        }

        /// <summary>
        /// Builds a Graph Recipient from an AlternativeCollection holding an Email value and an
        /// optional DisplayName. Returns null when the collection is null or Email is missing or
        /// empty; a missing DisplayName gives an address without a name.
        /// </summary>
        private static Microsoft.Graph.Recipient GetExchangeEmail(AlternativeCollection alternativeCollection)
        {
            if (alternativeCollection == null)
            {
                return null;
            }

            if (!alternativeCollection.TryGetValue("Email", out string exchangeEmail) || string.IsNullOrEmpty(exchangeEmail))
            {
                return null;
            }

            var recipient = new Microsoft.Graph.Recipient();

            if (alternativeCollection.TryGetValue("DisplayName", out string exchangeDisplayName))
            {
                recipient.EmailAddress = new Microsoft.Graph.EmailAddress
                {
                    Address = exchangeEmail,
                    Name = exchangeDisplayName
                };
            }
            else
            {
                recipient.EmailAddress = new Microsoft.Graph.EmailAddress
                {
                    Address = exchangeEmail
                };
            }

            return recipient;
        }

        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            // new Uri throws UriFormatException for a malformed redirect. Uri.Scheme is always
            // lower-case, so the exact comparison with https below accepts any casing of the
            // scheme in the URL.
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

        #endregion

        #region Resolve User by Email Address

        /// <summary>
        /// Looks up a display name for an email address through the user role manager. The default
        /// label is searched first, then each other label until a name is found. The first user
        /// whose Email property matches, ignoring case, supplies DisplayName, and an empty string
        /// means no match.
        /// </summary>
        private static string ResolveUser(string connectionString, string email)
        {
            string fromDisplayName = string.Empty;
            UserRoleManagerServer urm = new UserRoleManagerServer();
            urm.CreateConnection();
            urm.Connection.Open(connectionString);

            // The using block disposes the connection opened above once the lookup ends.
            using (urm.Connection)
            {
                IUserCollection users = null;
                string label = urm.GetDefaultLabelName();
                string[] labels = urm.GetLabels();

                IDictionary<string, object> propertiesCollection = new Dictionary<string, object>();
                // The search filters on the Email property with the address as given, and the
                // results are still compared again below, ignoring case.
                propertiesCollection.Add("Email", email);

                users = urm.FindUsers(null, propertiesCollection, label);


                if (users != null)
                {
                    foreach (IUser user in users)
                    {
                        if (user.Properties["Email"].ToString().Equals(email, StringComparison.OrdinalIgnoreCase))
                        {
                            fromDisplayName = user.Properties["DisplayName"].ToString();
                            break;
                        }
                    }
                }

                // The break at the top of each pass stops the search once a name is found, and the
                // default label is skipped because it was searched first. Example: with labels X,
                // A and B and X as the default, A is searched next, and B is searched only if A
                // gave no match.
                foreach (string tmpLabel in labels)
                {
                    if (!string.IsNullOrEmpty(fromDisplayName)) break;
                    if (!tmpLabel.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        users = urm.FindUsers(null, propertiesCollection, tmpLabel);

                        if (users != null)
                        {
                            foreach (IUser user in users)
                            {
                                if (user.Properties["Email"].ToString().Equals(email, StringComparison.OrdinalIgnoreCase))
                                {
                                    fromDisplayName = user.Properties["DisplayName"].ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return fromDisplayName;
        }

        #endregion
    }
}
