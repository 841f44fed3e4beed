/*
 * Sends a workflow's System.Net.Mail message through the first delivery route that has
 * configuration for the sender: SMTP, then Microsoft Graph, then Exchange Web Services. Send looks
 * up a connection string for each route, by sender address first and then by domain or default
 * names. Each SendWith method reports back through an ExecutionResult value, whose Result and
 * InternalExceptionOccured flags decide whether the next route is tried and whether a missing
 * route becomes an exception. The Graph and EWS paths first convert the message into that
 * service's own message type, then choose how to address the mailbox, and retry on busy or
 * conflict responses. All routes run under the process identity rather than any impersonated
 * caller.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.IdentityModel.Tokens;
using SourceCode.KO;
using SourceCode.Net.Mail;
using SourceCode.MessageBus;
using SourceCode.MessageBus.Ews;
using SourceCode.MessageBus.MsGraph;
using SourceCode.MessageBus.MsGraph.Connection;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Async;


#endregion

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
	using Microsoft.Exchange.WebServices.Autodiscover;
	using Microsoft.Exchange.WebServices.Data;
	using Microsoft.Graph;

	using SourceCode.Net.Mail;
	using SourceCode.Net.TransientFaultRecovery;

	using Resources = SourceCode.Workflow.Shapes.Execution.Mail.Properties.Resources;

	class SmtpMail
	{
		#region Methods

		/// <summary>
		/// Entry point; mailMessage.From must be set because every connection lookup is keyed on
		/// the sender address. Graph is tried only if SMTP did not succeed, and EWS only if Graph
		/// did not succeed. When every route is missing or fails, it throws. The exception to this
		/// is an SMTP attempt that ended with InternalExceptionOccured (rejected recipients), in
		/// which case it returns without error. processInstanceIdentifier is only passed through
		/// into log prefixes.
		/// </summary>
		public static void Send(MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, string processInstanceIdentifier = "")
		{
			// Reverts to the process's own Windows identity for the whole send, so lookups and
			// outbound calls do not run as an impersonated caller; disposing the context restores
			// the previous identity.
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
			{
				var SMTPConnectionString = LocateSmtpConnectionString(mailMessage.From.Address);
				ExecutionResult executionResult = new ExecutionResult();
				// Starts as not sent with no internal exception; when no SMTP connection string is
				// found this value is kept, so the Graph route is tried next.
				executionResult.Init();

				if (!String.IsNullOrEmpty(SMTPConnectionString))
				{
					// SendWithSMTP may replace mailMessage.From with a version carrying a display
					// name, and the later routes then see that altered sender.
					executionResult = SendWithSMTP(mailMessage, logger, SmartObjectServerConnectionString, SMTPConnectionString);
				}
				// Unable to find a matching SMTP connection, try the Graph API
				if (!executionResult.Result)
				{
					ExecutionResult msGraphExecutionResult = new ExecutionResult();
					var mSGraphConnectionString = LocateMSGraphConnectionStringBuilder(mailMessage.From.Address);
					// A null builder means no Graph configuration was found;
					// msGraphExecutionResult then keeps its default (Result false, ExceptionThrown
					// null), so control moves on to EWS.
					if (mSGraphConnectionString != null)
					{
						msGraphExecutionResult = SendWithMSGraph(mailMessage, logger, SmartObjectServerConnectionString, mSGraphConnectionString, processInstanceIdentifier);
					}
					// Unable to find a matching Graph API connection, try the EWS connection
					if (!msGraphExecutionResult.Result)
					{
						bool ewssuccess = false;
						var eWSConnectionString = LocateEWSConnectionStringBuilder(mailMessage.From.Address);
						if (eWSConnectionString != null)
						{
							// SendWithEWS signals failure only by throwing, so returning normally
							// counts as success, including cases where it logged a problem and
							// carried on.
							SendWithEWS(mailMessage, logger, SmartObjectServerConnectionString, eWSConnectionString, processInstanceIdentifier);
							ewssuccess = true;
						}
						// Only reached when neither Graph nor EWS delivered. If the SMTP attempt
						// recorded an internal exception, nothing is thrown. Otherwise a Graph
						// error is surfaced as HttpRequestException carrying its message, and the
						// absence of any configuration is surfaced as KeyNotFoundException naming
						// the sender.
						if (!executionResult.InternalExceptionOccured && !ewssuccess)
						{
							if (msGraphExecutionResult.ExceptionThrown != null)
							{
								throw new HttpRequestException(msGraphExecutionResult.ExceptionThrown.Message);
							}
							else
							{
								throw new KeyNotFoundException(String.Format(Resources.NoConnectionString, mailMessage.From.Address));
							}
						}
					}
					else
					{
						// Graph delivered the message, so EWS is never consulted.
						return;
					}
				}
			}
		}

		/// <summary>
		/// Returns Success when the message is sent and ExceptionOccured when recipients are
		/// rejected. An empty connection string or any other error returns Fail; such errors are
		/// logged rather than thrown, so Send can fall back to Graph.
		/// </summary>
		internal static ExecutionResult SendWithSMTP(MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, string smtpConnectionString)
		{
			ExecutionResult executionResult = new ExecutionResult();
			executionResult.Init();

			if (!String.IsNullOrEmpty(smtpConnectionString))
			{
				SmtpConnection smtpConnection = new SmtpConnection(smtpConnectionString);
				try
				{
					if (!String.IsNullOrEmpty(SmartObjectServerConnectionString))
					{
						// The display name is looked up by email only when a user-role connection
						// string is given and the sender has no name. A lookup that finds nothing
						// yields an empty name. The new From replaces the caller's value on the
						// shared message object.
						if (String.IsNullOrEmpty(mailMessage.From.DisplayName))
						{
							var emailAddress = mailMessage.From.Address;
							var userName = ResolveUser(SmartObjectServerConnectionString, emailAddress);
							mailMessage.From = new MailAddress(emailAddress, userName);
						}
					}
					smtpConnection.Send(mailMessage);
					executionResult.Success();
					return executionResult;
				}
				catch (SmtpFailedRecipientException)
				{
					logger.LogErrorMessage(@"SourceCode.Workflow.Common.SmtpMail: ", Resources.ErrorInvalidRecipients);
					// Marking the failure as internal stops Send from throwing a
					// missing-connection error if the later routes also fail.
					executionResult.ExceptionOccured();
					return executionResult;
				}
				catch (Exception e)
				{
					// Workaround for none explicit types in DIMs
					if (e.GetType().FullName.Contains("System.InvalidOperationException") && e.Message.Contains(Resources.ErrorRecipientNotSpecified))
					{
						logger.LogErrorMessage(@"SourceCode.Workflow.Common.SmtpMail: ", Resources.ErrorInvalidRecipients);
						executionResult.ExceptionOccured();
						return executionResult;
					}
					logger.LogErrorMessage(@"SourceCode.Workflow.Common.SmtpMail", String.Format(Resources.ErrorSmtpMailFail, e.Message));
				}
			}

			executionResult.Fail();
			return executionResult;
		}

		/// <summary>
		/// Sends through Microsoft Graph, using a token factory obtained from the hosting server's
		/// service marshalling. The first attempt addresses the mailbox as Me for a user token, or
		/// as Users[from] for an app-only token. With SaveEmail the message is created as a draft
		/// and then sent by id. Otherwise sendMail is posted directly. Failures are logged and
		/// retried, and if every attempt fails the first exception is stored in ExceptionThrown for
		/// Send to rethrow.
		/// </summary>
		internal static ExecutionResult SendWithMSGraph(MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, MsGraphConnectionStringBuilder msGraphConnectionStringBuilder, string processInstanceIdentifier = "")
		{
			ExecutionResult executionResult = new ExecutionResult();
			executionResult.Init();
			if (msGraphConnectionStringBuilder != null)
			{
				// Attachments are re-wrapped into new Attachment objects that share the caller's
				// original content streams.
				var attList = new List<System.Net.Mail.Attachment>();
				foreach (var item in mailMessage.Attachments)
				{
					attList.Add(new System.Net.Mail.Attachment(item.ContentStream, item.Name, item.ContentType.ToString()));
				}

				// ServicePointManager's callback is process-wide, so this assignment also governs
				// later HTTPS connections in the process, not only this send.
				ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
				ITokenFactory graphAccessTokenFactory = (SourceCode.MessageBus.ITokenFactory)SourceCode.Hosting.Server.Interfaces.HostServerContext.Current?.GetService<SourceCode.Hosting.Server.Interfaces.IServiceMarshalling>()?.GetHostedService(typeof(SourceCode.MessageBus.ITokenFactory));
				// A configured Resource requires a hosted token factory; without one the send is
				// aborted with an exception rather than a failure result.
				if (!String.IsNullOrEmpty(msGraphConnectionStringBuilder.Resource) && graphAccessTokenFactory == null)
				{
					logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.MSGraph: ", Resources.errorAccessTokenFactory);
					throw new Exception(String.Format("SourceCode.Workflow.Shapes.MSGraph:{0}", Resources.errorAccessTokenFactory));
				}
				var msGraphService = msGraphConnectionStringBuilder.GraphServiceClientFactory(graphAccessTokenFactory);

				// The token is fetched here so HasUserContext can inspect its claims and pick
				// between the Me and Users[from] addressing.
				var accessToken = graphAccessTokenFactory.GetAccessToken(msGraphConnectionStringBuilder.Resource, msGraphConnectionStringBuilder.Audience);
				var message = ToMSGraphEmailMessage(mailMessage, attList);
				Message messageDraft = null;
				try
				{

					if (msGraphConnectionStringBuilder.SaveEmail)
					{
						if (HasUserContext(accessToken))
						{
							// Creating a draft stores the message in the mailbox first; sending it
							// by id then delivers that stored item.
							messageDraft = AsyncHelper.RunSync<Message>(() => msGraphService.Me.Messages.Request().AddAsync(message));
						}
						else
						{
							// An app-only token has no signed-in user, so the sender's address
							// selects the mailbox.
							messageDraft = AsyncHelper.RunSync<Message>(() => msGraphService.Users[mailMessage.From.Address].Messages.Request().AddAsync(message));
						}

						if (messageDraft != null && !string.IsNullOrEmpty(messageDraft.Id))
						{
							if (HasUserContext(accessToken))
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
						if (HasUserContext(accessToken))
						{
							// The false argument is saveToSentItems, so this direct send keeps no
							// copy in Sent Items.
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
				catch (Exception exception)
				{

					if (exception is ServiceException serviceException)
					{
						logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.MSGraph", serviceException.Message);
						// Status codes 503, 500, 502, 504 and 429, and the irresolvable-conflict
						// error code, are treated as transient and get up to three more attempts.
						// Any other ServiceException falls straight to the failure result without
						// a retry.
						if (serviceException.StatusCode == HttpStatusCode.ServiceUnavailable ||
								serviceException.StatusCode == HttpStatusCode.InternalServerError ||
								serviceException.StatusCode == HttpStatusCode.BadGateway ||
								serviceException.StatusCode == HttpStatusCode.GatewayTimeout ||
								serviceException.StatusCode == (HttpStatusCode)429 ||
								serviceException.Error.Code == "ErrorIrresolvableConflict")
						{ //Exchange server is Busy, retry 3 times. If still failed, throw.
							// Each failed retry increments retryCount, so at most three retries
							// run, at counts 0, 1 and 2. Every retry addresses Users[from]
							// whatever the token type. With SaveEmail, a draft created by an
							// earlier attempt is reused instead of being created again.
							int retryCount = 0;

							while (retryCount < 3)
							{
								try
								{
									if (msGraphConnectionStringBuilder.SaveEmail)
									{
										if (messageDraft == null || string.IsNullOrEmpty(messageDraft.Id))
										{
											messageDraft = AsyncHelper.RunSync<Message>(() => msGraphService.Users[mailMessage.From.Address].Messages.Request().AddAsync(message));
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
								catch (Exception ex)
								{
									retryCount++;
									logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.MSGraph", ex.Message);
								}
							}
						}
					}
					else
					{
						// Exceptions that are not a ServiceException get a single further attempt
						// through the same Users[from] route.
						logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.MSGraph", exception.Message);
						try
						{
							if (msGraphConnectionStringBuilder.SaveEmail)
							{
								if (messageDraft == null || string.IsNullOrEmpty(messageDraft.Id))
								{
									messageDraft = AsyncHelper.RunSync<Message>(() => msGraphService.Users[mailMessage.From.Address].Messages.Request().AddAsync(message));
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
						catch (Exception ex)
						{
							logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.MSGraph", ex.Message);
						}
					}
					// All attempts failed, so the original exception is kept, not the last
					// retry's, for Send to report.
					executionResult.ExceptionOccured();
					executionResult.ExceptionThrown = exception;
					return executionResult;
				}
			}

			// Only reached when no builder was supplied.
			executionResult.Fail();
			return executionResult;
		}

		/// <summary>
		/// Classifies the access token by its claims. A token carrying idtyp = app returns false.
		/// One without that claim but with, say, an scp or upn claim returns true. A token with
		/// none of the listed claims also returns false, so it is handled as app-only.
		/// </summary>
		private static bool HasUserContext(string accessToken)
		{
			var jwt = new JwtSecurityToken(accessToken);
			// If the token is issued for application the idtyp claim is present with the value app otherwise the claim isn't present at all
			// https://docs.microsoft.com/en-us/azure/active-directory/develop/access-tokens#payload-claims
			if (jwt.Claims.Any(c => c.Type == ("idtyp") && c.Value == ("app")))
			{ //app only
				return false;
			}
			else if (jwt.Claims.Any(c => c.Type == "scp") || jwt.Claims.Any(c => c.Type == "upn") || jwt.Claims.Any(c => c.Type == "preferred_username") || jwt.Claims.Any(c => c.Type == "given_name") || jwt.Claims.Any(c => c.Type == "family_name") || jwt.Claims.Any(c => c.Type == "ipaddr"))
			{ //user context
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sends through Exchange Web Services and returns nothing: returning normally means
		/// success, and failure is signalled by throwing. Three outcomes return normally without
		/// delivering the message. The first is rejected recipients. The second is busy retries
		/// exhausted without StopWorkfllow. The third is an autodiscover that yields no URL.
		/// </summary>
		internal static void SendWithEWS(MailMessage mailMessage, K2LoggerProxy logger, string SmartObjectServerConnectionString, ExchangeWebServicesConnectionStringBuilder ewsConnectionStringBuilder, string processInstanceIdentifier = "")
		{
			if (ewsConnectionStringBuilder != null)
			{
				// UserID is read here only to choose the autodiscover address further down.
				var domainName = ewsConnectionStringBuilder.UserID;
				var password = ewsConnectionStringBuilder.Password;

				var attList = new List<System.Net.Mail.Attachment>();
				foreach (var item in mailMessage.Attachments)
				{
					attList.Add(new System.Net.Mail.Attachment(item.ContentStream, item.Name, item.ContentType.ToString()));
				}

				ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
				ITokenFactory ewsAccessTokenFactory = (SourceCode.MessageBus.ITokenFactory)SourceCode.Hosting.Server.Interfaces.HostServerContext.Current?.GetService<SourceCode.Hosting.Server.Interfaces.IServiceMarshalling>()?.GetHostedService(typeof(SourceCode.MessageBus.ITokenFactory));
				if (!String.IsNullOrEmpty(ewsConnectionStringBuilder.Resource) && ewsAccessTokenFactory == null)
				{
					logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: ", Resources.errorAccessTokenFactory);
					throw new Exception(String.Format("SourceCode.Workflow.Shapes.EWS:{0}", Resources.errorAccessTokenFactory));
				}
				var exchangeService = ewsConnectionStringBuilder.ExchangeServiceFactory(ewsAccessTokenFactory);
				// A URL must be configured up front; autodiscover is attempted only after a send
				// fails with a request error.
				if (ewsConnectionStringBuilder.Url != null)
				{
					exchangeService.Url = ewsConnectionStringBuilder.Url;
					EmailMessage emailMessage = ToEmailMessage(exchangeService, mailMessage, attList);
					// This single strategy object drives the busy-server retries below.
					ExponentialIntervalStrategy ews_smtp_retryStrategy = new ExponentialIntervalStrategy();
					bool ewsHasSent = false;

					try
					{
						if (ewsConnectionStringBuilder.SaveEmail)
						{
							// Saving to Drafts gives the message an Id, and the conflict retry
							// below relies on that Id to rebind instead of rebuilding.
							emailMessage.Save(WellKnownFolderName.Drafts);
						}
						emailMessage.Send();
						ewsHasSent = true;
					}
					catch (ServiceResponseException serviceEx)
					{
						if (serviceEx.ErrorCode == ServiceError.ErrorSendAsDenied)
						{
							logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorExchangeOnlineAccessDenied, emailMessage.From.Address));
							throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + String.Format(Resources.ErrorExchangeOnlineAccessDenied, emailMessage.From.Address));
						}
						if (serviceEx.ErrorCode == ServiceError.ErrorServerBusy)
						{ //Exchange server is Busy, retry. If still failed, throw.
							logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorExchangeOnlineServerBusyRetrying));
							// A fresh strategy is asked once, before the configured count is
							// applied. If it refuses, the busy error is thrown without any retry.
							if (ews_smtp_retryStrategy.GetShouldRetry().Invoke(serviceEx))
							{ //Continue the retry, based on the retry count in the connection string. If retry count is set to -1, retry forever, until sent successfully
								// Retries of 0 or more replaces the strategy's count, so for
								// example Retries = 2 sets RetryCount to 2. A value of -1 keeps
								// the default count, but the loop condition below then ignores the
								// predicate and sends until one attempt succeeds.
								if (ewsConnectionStringBuilder.Retries >= 0)
								{ //If retry count is 0 or above, retry the amount, else do the default retry count
									ews_smtp_retryStrategy.RetryCount = ewsConnectionStringBuilder.Retries;
								}

								var shouldRetry = ews_smtp_retryStrategy.GetShouldRetry();
								// The predicate is always passed the original busy exception, so
								// its own bookkeeping, not the later exceptions, ends the loop.
								while ((ewsConnectionStringBuilder.Retries == -1 || shouldRetry(serviceEx)) && ewsHasSent == false)
								{ //Send until sent successfully or if retry count are hit
									try
									{
										emailMessage.Send();
										ewsHasSent = true;
									}
									catch (Exception e)
									{
										logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorExchangeOnlineServerBusy, e.Message));
										ewsHasSent = false;
										//Do nothing, since the retry is still to be performed within the retrydelay
									}
								}

								// Exhausted retries throw only when StopWorkfllow is set;
								// otherwise the workflow continues after an info log.
								if (!ewsHasSent && ewsConnectionStringBuilder.StopWorkfllow)
								{  //If to be sent is still false, then retry count has been hit and stoptheworkflow are set to true
									logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: ", String.Format(Resources.ErrorEmailFailedAfterRetry, ewsConnectionStringBuilder.Retries));
									throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + String.Format(Resources.ErrorEmailFailedAfterRetry, ewsConnectionStringBuilder.Retries));
								}
								else
								{//Continue the workflow without throwing
									logger.LogInfoMessage(@"SourceCode.Workflow.Shapes.EWS: ", String.Format(Resources.ErrorEmailFailedAfterRetry, ewsConnectionStringBuilder.Retries));
								}
							}
							else
							{//RetryStrategy are false => retry Count are 0.
								logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorExchangeOnlineServerBusyRetryFailed));
								throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + String.Format(Resources.ErrorExchangeOnlineServerBusyRetryFailed));
							}
						}
						// Quota errors are never retried.
						if (serviceEx.ErrorCode == ServiceError.ErrorSubmissionQuotaExceeded)
						{
							logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.Execution.Mail.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorExchangeOnlineQuotaExceeded));
							throw new Exception(@"SourceCode.Workflow.Shapes.Execution.Mail.EWS: " + String.Format(Resources.ErrorExchangeOnlineQuotaExceeded));
						}
						// Conflict errors get at most three attempts through a separate strategy.
						// Each attempt either rebinds the saved draft by Id, fetching only the Id
						// property, or rebuilds the message on a new service when nothing was
						// saved.
						if (serviceEx.ErrorCode == ServiceError.ErrorIrresolvableConflict)
						{
							var exponentialIntervalStrategy = new ExponentialIntervalStrategy();
							exponentialIntervalStrategy.RetryCount = 3; //specified retryStrategy
							var shouldRetry = exponentialIntervalStrategy.GetShouldRetry();

							var propertySet = new PropertySet(BasePropertySet.IdOnly);

							while (!ewsHasSent && shouldRetry(serviceEx))
							{
								try
								{
									EmailMessage emailMessageUpdated;

									// A null Id means the message was never saved (SaveEmail off),
									// so there is no server item to rebind.
									if (emailMessage.Id == null)
									{
										exchangeService = ewsConnectionStringBuilder.ExchangeServiceFactory(ewsAccessTokenFactory);
										exchangeService.Url = ewsConnectionStringBuilder.Url;
										emailMessageUpdated = ToEmailMessage(exchangeService, mailMessage, attList);
									}
									else
									{
										emailMessageUpdated = EmailMessage.Bind(exchangeService, emailMessage.Id, propertySet);
									}

									emailMessageUpdated.Send();
									ewsHasSent = true;
								}
								catch (Exception e)
								{
									logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.Execution.Mail.EWS: " + processInstanceIdentifier, String.Format(Resources.errorExchangeUnresolvableConflict, e.Message));
									ewsHasSent = false;
								}
							}
						}
						// Rejected recipients are logged but not thrown, so Send treats EWS as
						// having delivered.
						if (serviceEx.ErrorCode == ServiceError.ErrorInvalidRecipients)
						{
							logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.Execution.Mail.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorInvalidRecipients));
							ewsHasSent = false;
						}
						else if (!ewsHasSent && serviceEx.ErrorCode != ServiceError.ErrorServerBusy)
						{
							logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.Execution.Mail.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorExchangeOnlineGeneral, serviceEx.ErrorCode, serviceEx.ToString()));
							throw new Exception(@"SourceCode.Workflow.Shapes.Execution.Mail.EWS: " + String.Format(Resources.ErrorExchangeOnlineGeneral, serviceEx.ErrorCode, serviceEx.ToString()));
						}
					}
					catch (ServiceRequestException requestEx)
					{
						// A request-level failure triggers autodiscover only when the connection
						// string enables it; otherwise it throws.
						logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS ServiceRequestError: " + processInstanceIdentifier, requestEx.Message);
						if (ewsConnectionStringBuilder.Autodiscover)
						{
							logger.LogWarningMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, Resources.WarningAutodiscoverUsed);
							string incomingDomain = null;
							try
							{
								// Picks the autodiscover address. A UserID with a backslash after
								// its first character, as in DOM\svc, makes it use the sender
								// address instead. A UserID without a backslash is used as it is.
								// An empty UserID also falls back to the sender address.
								if (!string.IsNullOrEmpty(domainName))
								{
									if (domainName.LastIndexOf('\\') > 0)
									{
										incomingDomain = mailMessage.From.Address;
									}
									else
									{
										incomingDomain = domainName;
									}
								}
								else
								{
									incomingDomain = mailMessage.From.Address;
								}
								exchangeService.AutodiscoverUrl(incomingDomain, RedirectionUrlValidationCallback);
							}
							catch (AutodiscoverLocalException)
							{
								logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorAutodiscoverFailed, incomingDomain));
								throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + String.Format(Resources.ErrorAutodiscoverFailed, incomingDomain));
							}
							catch (FormatException)
							{
								logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, String.Format(Resources.ErrorAutodiscoverFailed, incomingDomain));
								throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + String.Format(Resources.ErrorAutodiscoverFailed, incomingDomain));
							}
							//If we got an Exchange Url, retry to send. If not throw error
							if (exchangeService.Url != null)
							{ //We received the URL, now try to send it again before giving up
								// The message is rebuilt on the service that now holds the
								// discovered URL and sent once. SaveEmail is not applied to this
								// attempt, and any failure is rethrown with the EWS prefix.
								emailMessage = ToEmailMessage(exchangeService, mailMessage, attList);
								try
								{
									emailMessage.Send();
								}
								catch (Exception e)
								{
									throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + e.Message);
								}
							}
						}
						else
						{
							logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, Resources.ErrorAutodiscoverServiceUnavailable);
							throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + Resources.ErrorAutodiscoverServiceUnavailable);
						}
					}
				}
				else
				{
					logger.LogErrorMessage(@"SourceCode.Workflow.Shapes.EWS: " + processInstanceIdentifier, Resources.ErrorEWSURLNotFound);
					throw new Exception(@"SourceCode.Workflow.Shapes.EWS: " + Resources.ErrorEWSURLNotFound);
				}
			}
		}

		/// <summary>
		/// Installed by the Graph and EWS paths as the process-wide ServicePointManager callback.
		/// </summary>
		private static bool CertificateValidationCallBack(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Only a valid, signed certificate is accepted.
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Looks first for an entry named for the exact sender, compared case-insensitively, and
		/// then for the unsuffixed default name. An entry with an empty value counts as absent and
		/// yields null. For a sender X, the first name tried is
		/// SOURCECODE.NET.MAIL.SMTPCONNECTION:X.
		/// </summary>
		private static string LocateSmtpConnectionString(string fromAddress)
		{
			ConnectionStringSettings connectionString = null;

			var mailConnectionName = $"SOURCECODE.NET.MAIL.SMTPCONNECTION:{fromAddress}";
			var cs = ConfigurationManager.ConnectionStrings;
			foreach (ConnectionStringSettings _cs in cs)
			{
				if (string.Compare(_cs.Name, mailConnectionName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					connectionString = _cs;
					break;
				}
			}

			// otherwise look up the default connection string
			if (connectionString == null)
			{
				connectionString = ConfigurationManager.ConnectionStrings["SOURCECODE.NET.MAIL.SMTPCONNECTION"];
			}

			if (connectionString != null && !string.IsNullOrEmpty(connectionString.ConnectionString))
			{
				return connectionString.ConnectionString;
			}

			return null;
		}

		/// <summary>
		/// Resolution order is: a host-server configuration value, which overrides everything, then
		/// a per-sender entry, then a per-domain entry, then the default entry. Null means Graph is
		/// not configured.
		/// </summary>
		private static MsGraphConnectionStringBuilder LocateMSGraphConnectionStringBuilder(string fromAddress)
		{
			ConnectionStringSettings connectionString = null;
			// Use the hostserver config value if exists
			var ConfigConnectionString = SourceCode.Hosting.Server.Interfaces.HostServerContext.Current?.GetService<SourceCode.Hosting.Server.Interfaces.IServiceMarshalling>()
				.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphConnectionString]");
			// When there is no current host context, the null-conditional chain yields null and
			// file configuration is used instead.
			if (!String.IsNullOrEmpty(ConfigConnectionString))
			{
				return new MsGraphConnectionStringBuilder(ConfigConnectionString);
			}
			//First look for the per mail connection
			var mailConnectionName = $"SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{fromAddress}";
			var cs = ConfigurationManager.ConnectionStrings;
			foreach (ConnectionStringSettings _cs in cs)
			{
				if (string.Compare(_cs.Name, mailConnectionName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					connectionString = _cs;
					break;
				}
			}

			// The domain step runs only for addresses containing @, and an address that
			// MailAddress cannot parse is ignored. For a sender name@host, the domain entry looked
			// up is SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:host.
			if (connectionString == null && fromAddress != null && fromAddress.Contains(@"@"))
			{
				try
				{
					var fromAdress = new MailAddress(fromAddress);
					var domainMailConnectionName = $"SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION:{fromAdress.Host}";
					cs = ConfigurationManager.ConnectionStrings;
					foreach (ConnectionStringSettings _cs in cs)
					{
						if (string.Compare(_cs.Name, domainMailConnectionName, StringComparison.OrdinalIgnoreCase) == 0)
						{
							connectionString = _cs;
							break;
						}
					}
				}
				catch
				{

				}
			}
			// otherwise look up the default connection string
			if (connectionString == null)
			{
				connectionString = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.MSGRAPH.MSGRAPHDESTINATION"];

			}

			if (connectionString == null || string.IsNullOrEmpty(connectionString.ConnectionString))
			{
				return null;
			}

			return new MsGraphConnectionStringBuilder(connectionString.ConnectionString);
		}
		/// <summary>
		/// Uses the same per-sender-then-default lookup as SMTP, with no domain step, and returns a
		/// parsed builder or null.
		/// </summary>
		private static ExchangeWebServicesConnectionStringBuilder LocateEWSConnectionStringBuilder(string fromAddress)
		{
			ConnectionStringSettings connectionString = null;
			//First look for the per mail connection
			var mailConnectionName = $"SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION:{fromAddress}";
			var cs = ConfigurationManager.ConnectionStrings;
			foreach (ConnectionStringSettings _cs in cs)
			{
				if (string.Compare(_cs.Name, mailConnectionName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					connectionString = _cs;
					break;
				}
			}
			// otherwise look up the default connection string
			if (connectionString == null)
			{
				connectionString = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION"];
			}

			if (connectionString == null || string.IsNullOrEmpty(connectionString.ConnectionString))
			{
				return null;
			}

			return new ExchangeWebServicesConnectionStringBuilder(connectionString.ConnectionString);
		}

		/// <summary>
		/// Builds an EWS message bound to the given service, copying sender, recipients, reply-to,
		/// subject, body type, attachments and priority. A priority other than High, Low or Normal
		/// leaves the EWS default importance.
		/// </summary>
		public static EmailMessage ToEmailMessage(ExchangeService exchangeService, MailMessage mailMessage, List<System.Net.Mail.Attachment> attList)
		{
			EmailMessage emailMessage = new EmailMessage(exchangeService);

			emailMessage.From = new Microsoft.Exchange.WebServices.Data.EmailAddress(mailMessage.From.DisplayName, mailMessage.From.Address);

			foreach (MailAddress mailAddress in mailMessage.To)
			{
				emailMessage.ToRecipients.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(mailAddress.DisplayName, mailAddress.Address));
			}

			foreach (MailAddress mailAddress in mailMessage.CC)
			{
				emailMessage.CcRecipients.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(mailAddress.DisplayName, mailAddress.Address));
			}

			foreach (MailAddress mailAddress in mailMessage.Bcc)
			{
				emailMessage.BccRecipients.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(mailAddress.DisplayName, mailAddress.Address));
			}

			if (mailMessage.ReplyToList != null && mailMessage.ReplyToList.Count > 0)
			{
				for (int i = 0; i < mailMessage.ReplyToList.Count; i++)
				{
					emailMessage.ReplyTo.Add(new Microsoft.Exchange.WebServices.Data.EmailAddress(mailMessage.ReplyToList[i].DisplayName, mailMessage.ReplyToList[i].Address));
				}
			}

			emailMessage.Subject = mailMessage.Subject;
			var type = mailMessage.IsBodyHtml ? Microsoft.Exchange.WebServices.Data.BodyType.HTML : Microsoft.Exchange.WebServices.Data.BodyType.Text;
			emailMessage.Body = new MessageBody(type, mailMessage.Body);

			if (attList != null)
			{
				foreach (var item in attList)
				{
					var filebytearray = new byte[item.ContentStream.Length];
					// The stream is rewound before reading, because an earlier conversion or send
					// attempt may already have consumed it.
					item.ContentStream.Seek(0, System.IO.SeekOrigin.Begin);
					item.ContentStream.Read(filebytearray, 0, filebytearray.Length);
					emailMessage.Attachments.AddFileAttachment(item.Name, filebytearray);
				}
			}
			switch (mailMessage.Priority)
			{
				case MailPriority.High:
					emailMessage.Importance = Microsoft.Exchange.WebServices.Data.Importance.High;
					break;
				case MailPriority.Low:
					emailMessage.Importance = Microsoft.Exchange.WebServices.Data.Importance.Low;
					break;
				case MailPriority.Normal:
					emailMessage.Importance = Microsoft.Exchange.WebServices.Data.Importance.Normal;
					break;
				default:
					break;
			}

			return emailMessage;
		}

		/// <summary>
		/// Graph counterpart of ToEmailMessage. Recipient lists are created only when their first
		/// address arrives, so a message with no CC or BCC leaves those properties null.
		/// </summary>
		private static Message ToMSGraphEmailMessage(MailMessage mailMessage, List<System.Net.Mail.Attachment> attList)
		{
			Message msg = new Message();
			msg.Subject = mailMessage.Subject;
			msg.From = new Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = mailMessage.From.Address, Name = mailMessage.From.DisplayName } };
			foreach (MailAddress mailAddress in mailMessage.To)
			{
				if (msg.ToRecipients == null)
				{
					msg.ToRecipients = new List<Recipient>();
				}
				(msg.ToRecipients as List<Recipient>).Add(new Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = mailAddress.Address, Name = mailAddress.DisplayName } });
			}

			foreach (MailAddress mailAddress in mailMessage.CC)
			{
				if (msg.CcRecipients == null)
				{
					msg.CcRecipients = new List<Recipient>();
				}
				(msg.CcRecipients as List<Recipient>).Add(new Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = mailAddress.Address, Name = mailAddress.DisplayName } });
			}

			foreach (MailAddress mailAddress in mailMessage.Bcc)
			{
				if (msg.BccRecipients == null)
				{
					msg.BccRecipients = new List<Recipient>();
				}
				(msg.BccRecipients as List<Recipient>).Add(new Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = mailAddress.Address, Name = mailAddress.DisplayName } });
			}

			msg.Body = new ItemBody()
			{
				ContentType = mailMessage.IsBodyHtml ? Microsoft.Graph.BodyType.Html : Microsoft.Graph.BodyType.Text,
				Content = mailMessage.Body
			};

			if (attList != null)
			{
				msg.Attachments = new MessageAttachmentsCollectionPage();

				foreach (var item in attList)
				{
					// Each attachment's content is buffered into memory and carried inline as
					// ContentBytes.
					var memoryStream = new System.IO.MemoryStream();
					item.ContentStream.CopyTo(memoryStream);
					Microsoft.Graph.FileAttachment attachment = new Microsoft.Graph.FileAttachment
					{
						Name = item.Name,
						ContentBytes = memoryStream.ToArray(),
					};
					msg.Attachments.Add(attachment);
				}
			}

			switch (mailMessage.Priority)
			{
				case MailPriority.High:
					msg.Importance = Microsoft.Graph.Importance.High;
					break;
				case MailPriority.Low:
					msg.Importance = Microsoft.Graph.Importance.Low;
					break;
				case MailPriority.Normal:
					msg.Importance = Microsoft.Graph.Importance.Normal;
					break;
				default:
					break;
			}

			return msg;
		}


		private static Recipient GetExchangeEmail(AlternativeCollection alternativeCollection)
		{
			if (alternativeCollection == null)
			{
				return null;
			}

			if (!alternativeCollection.TryGetValue("Email", out string email) || string.IsNullOrEmpty(email))
			{
				return null;
			}

			if (alternativeCollection.TryGetValue("DisplayName", out string displayName))
			{
				return new Microsoft.Graph.Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = email, Name = displayName } };
			}
			else
			{
				return new Microsoft.Graph.Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = email } };
			}
		}

		/// <summary>
		/// Passed to AutodiscoverUrl, so any redirect over a scheme other than https is refused. A
		/// string that is not an absolute URI makes the Uri constructor throw.
		/// </summary>
		private static bool RedirectionUrlValidationCallback(String redirectionUrl)
		{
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
		/// Searches the default label first and then every other label, taking the first user whose
		/// Email property matches the address ignoring case. Returns an empty string when no user
		/// matches. The connection is opened before the using block and disposed when it ends.
		/// </summary>
		private static string ResolveUser(string connectionString, string email)
		{
			string displayName = string.Empty;
			UserRoleManagerServer urmServer = new UserRoleManagerServer();
			urmServer.CreateConnection();
			urmServer.Connection.Open(connectionString);
			using (urmServer.Connection)
			{
				SourceCode.Hosting.Server.Interfaces.IUserCollection users = null;
				string defaultLabel = urmServer.GetDefaultLabelName();
				var labels = urmServer.GetLabels();
				var filter = new Dictionary<string, object>() { { "Email", email } };
				users = urmServer.FindUsers(null, filter, defaultLabel);
				if (users != null)
				{
					foreach (SourceCode.Hosting.Server.Interfaces.IUser user in users)
					{
						if (user.Properties["Email"].ToString().Equals(email, StringComparison.OrdinalIgnoreCase))
						{ //Found user
							displayName = user.Properties["DisplayName"].ToString();
							break;
						}
					}
				}
				//If not found, lets search thru to the other labels
				foreach (var lbl in labels)
				{
					// Once a name is found the remaining labels are skipped, and the default label
					// is not searched a second time.
					if (!String.IsNullOrEmpty(displayName))
						break;
					if (!lbl.Equals(defaultLabel, StringComparison.OrdinalIgnoreCase))
					{
						users = urmServer.FindUsers(null, filter, lbl);
						if (users != null)
						{
							foreach (SourceCode.Hosting.Server.Interfaces.IUser user in users)
							{
								if (user.Properties["Email"].ToString().Equals(email, StringComparison.OrdinalIgnoreCase))
								{ //Found user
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
		/// Outcome of one send attempt. Init and Fail give (Result false, InternalExceptionOccured
		/// false), Success gives (true, false), and ExceptionOccured gives (false, true). Being a
		/// struct, each result is returned by value, so callers must keep the returned copy.
		/// </summary>
		internal struct ExecutionResult
		{
			internal bool Result { get; private set; }
			internal bool InternalExceptionOccured { get; private set; }
			/// <summary>
			/// Set only by the Graph path; Send uses it to decide which exception to throw.
			/// </summary>
			internal Exception ExceptionThrown { get; set; }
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
			internal void Fail()
			{
				Result = false;
				InternalExceptionOccured = false;
			}
			internal void ExceptionOccured()
			{
				Result = false;
				InternalExceptionOccured = true;
			}
		}

		#endregion
	}
}
