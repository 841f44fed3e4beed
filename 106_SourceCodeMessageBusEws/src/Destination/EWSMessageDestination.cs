/*
 * Sends mail through Exchange Web Services for the message bus, either as a new message or as a
 * reply that quotes the original. ReplyTo builds a quoted body from the original message's view,
 * merges it into a configured reply template and hands the result to Send. Send checks the
 * addresses, picks a connection string for the sender, tries a configured service URL and, when
 * allowed, falls back to Autodiscover with a per-sender URL cache that expires after four hours.
 * CreateEmail assembles the EWS message, and SendMessage sends it, retrying on conflicts, busy
 * servers and other failures before rethrowing to Send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.DebugLog;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus.Configuration;
using SourceCode.Net.TransientFaultRecovery;
using Attachment = System.Net.Mail.Attachment;

namespace SourceCode.MessageBus.Ews.Destination
{
	/// <summary>
	/// Exported as a message destination; its imported fields are filled by composition, so an
	/// instance created outside the container has a null logger and service locator and fails on
	/// the first send or error path.
	/// </summary>
	[MessageDestinationExport]
	public class EwsMessageDestination : IMessageDestination

	{
		#region Definitions

		/// <summary>
		/// Category passed to every DebugLogger write in this class, so all of its trace lines can
		/// be filtered together.
		/// </summary>
		private const String FILTER_NAME = "SourceCode.MessageBus.Ews.Destination";

		/// <summary>
		/// Root directory handed to the reply-format configuration when it loads the template text
		/// for a content type.
		/// </summary>
		[Import("SourceCode.Server.Directory", typeof(String))]
		private String _rootDirectory = null;

		[Import(typeof(ILoggingService))]
		private ILoggingService _logger = null;

		/// <summary>
		/// Service locator used to fetch the ITokenFactory each time an ExchangeService is built,
		/// including the rebuild inside the conflict retry.
		/// </summary>
		[Import(typeof(IServiceMarshalling))]
		private IServiceMarshalling _svcM = null;

		/// <summary>
		/// Case-insensitive pattern, taken from resources, that decides whether a subject already
		/// carries a reply marker; a subject that matches is sent unchanged so repeated replies
		/// don't stack markers.
		/// </summary>
		private static readonly Regex ReplySubjectMatch = new Regex(SourceCode.MessageBus.Ews.Destination.Properties.Resources.ReplyNewSubjectMatch, RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// Maps template placeholder names to the positions of the arguments ReplyTo passes after
		/// this lookup, e.g. "ReplyFrom" is 5 and picks this.GetEmail(extended.FromAddress).
		/// Reordering either this table or those arguments silently swaps the values in the reply.
		/// </summary>
		private static readonly Dictionary<String, Int32> _replyFormatLookup = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase)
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

		/// <summary>
		/// Autodiscover results keyed by sender address, case-insensitively, holding the discovered
		/// URL and its expiry time; shared across calls on this instance, so every read and write
		/// is done under a lock on the dictionary.
		/// </summary>
		private Dictionary<String, Tuple<Uri, DateTime>> _uriCache = new Dictionary<String, Tuple<Uri, DateTime>>(StringComparer.OrdinalIgnoreCase);

		#endregion Definitions

		#region IMessageExtension Members

		/// <summary>Sends a reply for the specified message using the extended information provided.</summary>
		/// <param name="message">The message being replied to.</param>
		/// <param name="reply">The reply message as it was entered by the user.</param>
		/// <param name="extended">The extended information used to send the reply.</param>
		/// <returns>True if the reply was successfully sent; otherwise, False.</returns>
		public Boolean ReplyTo(IMessage message, MessageBodyReader reply, MessageExtendedInformation extended)
		{
			// Address checks run before anything is read so that a reply with no usable sender or
			// recipients returns false without consuming the reply reader.
			if (!this.CanSend(extended))
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "ReplyTo", string.Format("Email address (FromAddress:{0}, ToAddress: {1}) not found.", extended.FromAddress.ToString(), extended.ToAddress), LogTypeEnum.Error, true);
				return false;
			}

			//Get extended details for reply message
			var messageExtendedInformation = message.GetExtendedInformation<MessageExtendedInformation>();
			String replyTitle;
			String newMessage;
			String replyBody;

			// The subject is taken from the original message, e.g. "Budget" becomes the resource
			// reply format applied to "Budget" unless it already matches the reply pattern.
			replyTitle = message.Title;
			if (!ReplySubjectMatch.IsMatch(replyTitle))
			{
				replyTitle = String.Format(SourceCode.MessageBus.Ews.Destination.Properties.Resources.ReplyNewSubject, replyTitle);
			}

			DebugLogger.Instance.WriteToLog(FILTER_NAME, "ReplyTo", string.Format("Subject: {0}.", replyTitle), LogTypeEnum.Debug, true);

			using (var tw = new StringWriter())
			{
				// The original is opened in the same content type as the reply, so an HTML reply
				// quotes the HTML view; when no such view exists the quoted part stays empty.
				var view = message.OpenView(new System.Net.Mime.ContentType(reply.ContentType));
				if (view != null)
				{
					// Rewinds the view so lines already read elsewhere are still quoted.
					view.Seek(0, SeekOrigin.Begin);
					using (var sr = new StreamReader(view))
					{
						while ((newMessage = sr.ReadLine()) != null)
						{
							// Only plain text gets quote markers; HTML lines are copied as they
							// are. A line "hello" becomes "> hello", while "> earlier" becomes ">>
							// earlier" so nested quotes stay compact.
							if (reply.ContentType == "text/plain")
							{
								if (newMessage.StartsWith(">"))
								{
									tw.Write(">");
								}
								else
								{
									tw.Write("> ");
								}
							}
							tw.WriteLine(newMessage);
						}
					}
				}
				replyBody = tw.ToString();
			}

			// Template text for the reply's content type; its placeholders are resolved against
			// the lookup table and the arguments passed below.
			var replyFormat = MessageBusConfigurationSectionGroup.Instance.Messages.ReplyFormat.GetText(_rootDirectory, reply.ContentType);
			String replyContent;
			// When Peek reports nothing left, the reader has already been consumed, so it is reset
			// first; otherwise the reply text would come through empty.
			if (reply.Peek() == -1)
			{
				reply.Reset();
				replyContent = reply.ReadToEnd();
			}
			else
			{
				replyContent = reply.ReadToEnd();
			}

			// Arguments are positional and must stay in the order of _replyFormatLookup: quoted
			// original, original sender, original recipients joined with "; ", original title,
			// reply text, reply sender, reply recipients, reply subject and the current local
			// time.
			replyBody = SourceCode.FriendlyStringFormat.Format
			(
				replyFormat,
				_replyFormatLookup,
				replyBody,
				this.GetEmail(messageExtendedInformation.FromAddress),
				String.Join("; ", this.GetEmails(messageExtendedInformation.ToAddress).Select(x => x.ToString()).ToArray()),
				message.Title,
				replyContent,
				this.GetEmail(extended.FromAddress),
				String.Join("; ", this.GetEmails(extended.ToAddress).Select(x => x.ToString()).ToArray()),
				replyTitle,
				DateTime.Now
			);
			// The merged reply goes out with no attachments as a single body in the reply's own
			// content type, so all address resolution, retries and caching are shared with
			// ordinary sends.
			return this.Send(replyTitle, extended, null, new MessageBodyReader(reply.ContentType, new StringReader(replyBody)));
		}

		/// <summary>Sends the specified title, attachments, and message bodies to the specified addresses.</summary>
		/// <param name="title">The subject of the message.</param>
		/// <param name="extended">The extended information used to send the reply.</param>
		/// <param name="attachments">The files to send with the message.</param>
		/// <param name="messageBodies">The body of the message.</param>
		/// <returns>True if the reply was successfully sent; otherwise, False.</returns>
		public Boolean Send(String title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
		{
			DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("Title: {0}.", title), LogTypeEnum.Debug, true);
			// The null-conditional makes the count log as empty rather than throw when no
			// attachments are passed.
			DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("Attachment Count: {0}.", attachments?.Count()), LogTypeEnum.Debug, false);

			//Iterate through attachments to log them
			var attachmentCount = 1;
			if (attachments != null)
			{
				foreach (Attachment attachment in attachments)
				{
					// Numbering starts at 1, so the first attachment logs as "1. Attachment Name:
					// …".
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("{0}. Attachment Name: {1}.", attachmentCount, attachment.Name), LogTypeEnum.SqlData, true);
					attachmentCount++;
				}
			}

			//Verify FromAddress and ToAddresses
			if (!this.CanSend(extended))
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("Email address (FromAddress: {0}, ToAddress: {1}) not found.", extended.FromAddress.ToString(), extended.ToAddress), LogTypeEnum.Error, true);
				return false;
			}

			// Set only when the service URL came from the cache; it controls whether a failed send
			// evicts that entry and retries through a fresh Autodiscover.
			Boolean cacheUsed = false;
			try
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("FromAddress: {0}.", extended.FromAddress.ToString()), LogTypeEnum.Debug, true);
				// Returns null when no sender-specific or default connection string exists or it
				// can't be parsed, which ends the send with false.
				ExchangeWebServicesConnectionStringBuilder ewsConnectionStringBuilder = this.LocateBuilder(extended.FromAddress);

				if (ewsConnectionStringBuilder == null)
				{
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "ConnectionString not found.", LogTypeEnum.Error, true);
					return false;
				}
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("ConnectionString: {0}.", ewsConnectionStringBuilder.Url), LogTypeEnum.Debug, true);

				// ServicePointManager's callback is process-wide, so this assignment governs
				// certificate checks for every HTTPS connection the process opens through it, not
				// only this send.
				ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallBack);

				ITokenFactory tokenFactory = (ITokenFactory)this._svcM.GetHostedService(typeof(ITokenFactory));
				// The builder turns the connection string and token factory into a configured
				// ExchangeService; the URL is set afterwards from either the builder or
				// Autodiscover.
				ExchangeService service = ewsConnectionStringBuilder.ExchangeServiceFactory(tokenFactory);

				// With a configured URL the send is tried directly first; Autodiscover is reached
				// only if that attempt fails and the builder allows it.
				if (ewsConnectionStringBuilder.Url != null)
				{
					//Skip the Autodiscover Discovery step and use the provided URL directly
					service.Url = ewsConnectionStringBuilder.Url;
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("service.Url: {0}.", service.Url.ToString()), LogTypeEnum.Debug, true);
					try
					{
						this.SendMessage(ref service, ewsConnectionStringBuilder, title, extended, attachments, messageBodies);
						return true;
					}
					catch (Exception ex)
					{
						if (ex is ServiceResponseException sre && sre.ErrorCode == ServiceError.ErrorSendAsDenied)
						{
							//MSFT Exchange Online will send a 500 error generic error when 
							//a) the Mailbox does exist and the user has permissions to send from it. BUT
							//b) the Mailbox does not exist and the user does NOT have permissions to send
							//This is a security issue in MS Exchange Online: https://support.office.com/en-us/article/exchange-web-services-to-microsoft-graph-api-update-656ddc78-3faa-4894-a22d-d7f039f8356a
							//Therefore if we get a specified 500 response: 
							//return false as we haven't been able to determine this STS user has rights to send from the given Mailbox
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("ErrorSendAsDenied: {0}.", sre.ToString()), LogTypeEnum.Error, false);
							this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.ErrorExchangeOnlineAccessDenied, extended.FromAddress["Email"]));
							return false;
						}
						else if (ex is ServerBusyException)
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("ErrorExchangeOnlineServerBusyRetrying: {0}.", ex.ToString()), LogTypeEnum.Error, false);
							this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.errorExchangeOnlineServerBusyRetrying));

						}
						// With Autodiscover off a failed direct send is final; with it on, the
						// error is logged as a retry and execution continues into discovery.
						if (ewsConnectionStringBuilder.Autodiscover == false)
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("MessageSendFailure: {0}.", ex.ToString()), LogTypeEnum.Error, false);
							this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.MessageSendFailure, title, ex));
							return false;
						}
						else
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("MessageSendFailureRetry: {0}.", ex.ToString()), LogTypeEnum.Error, false);
							this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.MessageSendFailureRetry, title, ex));
						}
					}
				}
				// Reached when no URL was configured or when the direct attempt failed; if
				// Autodiscover is disabled in the first case, the send returns false without
				// contacting Exchange.
				if (ewsConnectionStringBuilder.Autodiscover == true)
				{
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "Autodiscover = true.", LogTypeEnum.Debug);
					try
					{
						Tuple<Uri, DateTime> onlineServiceEndpoint;
						// Lookup and expiry check share one lock so another thread can't remove or
						// replace the entry between them. An entry stored at 09:00 expires at
						// 13:00; a send at 13:05 drops it and rediscovers.
						lock (this._uriCache)
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "Attempt to retrieve cached value for FromAddress.", LogTypeEnum.SqlData);
							if (this._uriCache.TryGetValue(extended.FromAddress["Email"], out onlineServiceEndpoint) && (onlineServiceEndpoint.Item2 < DateTime.Now))
							{
								DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "Removing expired cached value for FromAddress.", LogTypeEnum.SqlData);
								//Cached item has past its expiry date, remove it and re-run Autodiscover.
								onlineServiceEndpoint = null;
								this._uriCache.Remove(extended.FromAddress["Email"]);
								DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "Removed expired cached value for FromAddress successfully.", LogTypeEnum.SqlData);
							}
						}
						if (onlineServiceEndpoint == null)
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "No cached value for FromAddress found.", LogTypeEnum.SqlData);
							// Autodiscover runs outside the lock so a slow discovery for one
							// sender doesn't block sends for others; SCP lookup lets it try the
							// directory before the DNS-based endpoints, and only https redirects
							// are accepted.
							service.EnableScpLookup = true;
							service.AutodiscoverUrl(extended.FromAddress["Email"], RedirectionUrlValidationCallback);

							lock (this._uriCache)
							{
								DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "Adding new cached value for FromAddress.", LogTypeEnum.SqlData);
								// Another thread may have discovered and cached the same sender
								// while this one was discovering; the first stored entry is kept
								// and this result is used only for the current send.
								if (!this._uriCache.ContainsKey(extended.FromAddress["Email"]))
								{
									// Entries live for four hours from the time of discovery,
									// measured in local time like the expiry check above.
									this._uriCache.Add(extended.FromAddress["Email"], Tuple.Create(service.Url, DateTime.Now.AddHours(4)));
									DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "Added new cached value for FromAddress successfully.", LogTypeEnum.SqlData);
								}
							}
						}
						else
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("Used valid cached value for FromAddress: {0}", onlineServiceEndpoint.Item1), LogTypeEnum.SqlData, true);
							//Cached item found, marked cache as used.
							cacheUsed = true;
							service.Url = onlineServiceEndpoint.Item1;
						}
					}
					catch (Exception ex)
					{
						DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("AutodiscoverFailure: {0}.", ex.ToString()), LogTypeEnum.Error, false);
						this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.AutodiscoverFailure, title, ex));
						return false;
					}
				}
				else
				{
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", "Autodiscover = false.", LogTypeEnum.Warning);
					return false;
				}

				try
				{
					this.SendMessage(ref service, ewsConnectionStringBuilder, title, extended, attachments, messageBodies);
					return true;
				}
				catch (Exception ex)
				{
					//MSFT Exchange Online will send a 500 error generic error when 
					//a) the Mailbox does exist and the user has permissions to send from it. BUT
					//b) the Mailbox does not exist and the user does NOT have permissions to send
					//This is a security issue in MS Exchange Online: https://support.office.com/en-us/article/exchange-web-services-to-microsoft-graph-api-update-656ddc78-3faa-4894-a22d-d7f039f8356a
					//Therefore if we get a specified 500 response: 
					//1) If we are using Autodiscover then we should not use the Cache
					//2) return false as we haven't been able to determine this STS user has rights to send from the given Mailbox
					if (ex is ServiceResponseException sre && sre.ErrorCode == ServiceError.ErrorSendAsDenied)
					{
						DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("ErrorSendAsDenied: {0}.", ex.ToString()), LogTypeEnum.Error, false);
						this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.ErrorExchangeOnlineAccessDenied, extended.FromAddress["Email"]));
						return false;
					}
					// Only a cached URL earns a retry. The recursive call finds no entry, runs
					// Autodiscover and leaves cacheUsed false, so a second failure returns false
					// instead of recursing again.
					if (cacheUsed)
					{
						DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("AutodiscoverFailureRetry: {0}.", ex.ToString()), LogTypeEnum.Error, false);
						this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.AutodiscoverFailureRetry, title, ex));
						lock (this._uriCache)
						{
							//Remove cached URI if it is still in the Cache as it was not working.
							this._uriCache.Remove(extended.FromAddress["Email"]);
						}
						//Retry the send operation, this will cause a fresh autodiscover.
						return this.Send(title, extended, attachments, messageBodies);
					}
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("MessageSendFailure: {0}.", ex.ToString()), LogTypeEnum.Error, false);
					this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.MessageSendFailure, title, ex));
					return false;
				}
			}
			catch (Exception ex)
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "Send", string.Format("MessageSendFailure: {0}.", ex.ToString()), LogTypeEnum.Error, false);
				this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.MessageSendFailure, title, ex));
				return false;
			}
		}

		#endregion IMessageExtension Members

		#region Private methods

		/// <summary>Locates the connection string for the specified sender and returns a builder for it.</summary>
		private ExchangeWebServicesConnectionStringBuilder LocateBuilder(AlternativeCollection collection)
		{
			// Throws if the collection has no "Email" key; callers reach here only after CanSend
			// has confirmed the key and a non-empty value.
			String email = collection["Email"];

			ConnectionStringSettings connectionStringSetting = null;
			String tmp = String.Format("SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION:{0}", email);

			foreach (ConnectionStringSettings item in ConfigurationManager.ConnectionStrings)
			{
				if (String.Compare(item.Name, tmp, StringComparison.OrdinalIgnoreCase) == 0)
				{
					connectionStringSetting = item;
					break;
				}
			}

			if (connectionStringSetting == null)
			{
				connectionStringSetting = ConfigurationManager.ConnectionStrings["SOURCECODE.MESSAGEBUS.EWS.EXCHANGEWEBSERVICESDESTINATION"];
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateBuilder", "Using default connection string.", LogTypeEnum.Debug);
			}

			// A missing default setting and an empty connection string both end here, so the
			// caller sees null in either case.
			tmp = connectionStringSetting?.ConnectionString;
			if (String.IsNullOrEmpty(tmp))
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "LocateBuilder", "Connection string is missing.", LogTypeEnum.Error);
				return null;
			}

			try
			{
				return new ExchangeWebServicesConnectionStringBuilder(tmp);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>Determine if the from and to email address are provided and non-empty.</summary>
		private Boolean CanSend(MessageExtendedInformation info)
		{
			// The sender check comes first, so a message with neither sender nor recipients
			// reports only the sender error.
			if (!info.FromAddress.ContainsKey("Email") || String.IsNullOrEmpty(info.FromAddress["Email"]))
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "CanSend", "ErrorFromAddressIncorrectOrEmpty: From Address does not contian Email property.", LogTypeEnum.Error);
				this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.ErrorFromAddressIncorrectOrEmpty));
				return false;
			}
			else if (!GetEmails(info.ToAddress).Any())
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "CanSend", "ErrorToAddressIncorrectOrEmpty: No To emails found.", LogTypeEnum.Error);
				this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.ErrorToAddressIncorrectOrEmpty));
				return false;
			}
			return info.FromAddress.ContainsKey("Email") && !String.IsNullOrEmpty(info.FromAddress["Email"]) && GetEmails(info.ToAddress).Any();
		}

		/// <summary>Returns a collection of all the email addresses in the provided collection.</summary>
		private IEnumerable<MailAddress> GetEmails(IEnumerable<AlternativeCollection> collection)
		{
			// Entries without an "Email" key are skipped, entries with an empty value become null
			// in GetEmail and are dropped, and an address MailAddress can't parse throws out to
			// the caller.
			return collection.Where(x => x.ContainsKey("Email")).Select(GetEmail).Where(x => x != null);
		}

		/// <summary>Locates and interprets the email address and display name in the specified collection.</summary>
		private MailAddress GetEmail(AlternativeCollection alternativeCollection)
		{
			if (alternativeCollection == null)
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "GetEmail", "alternativeCollection = null.", LogTypeEnum.Error);
				return null;
			}

			String email;
			if (!alternativeCollection.TryGetValue("Email", out email) || String.IsNullOrEmpty(email))
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "GetEmail", string.Format("Email address not found in alternativeCollection: {0}.", alternativeCollection.ToString()), LogTypeEnum.Warning, true);
				return null;
			}

			String displayName;
			if (alternativeCollection.TryGetValue("DisplayName", out displayName))
			{
				return new MailAddress(email, displayName);
			}
			return new MailAddress(email);
		}

		/// <summary>Locates and interprets the email address and display name in the specified collection.</summary>
		private static EmailAddress GetExchangeEmail(AlternativeCollection alternativeCollection)
		{
			if (alternativeCollection == null)
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "GetExchangeEmail", "alternativeCollection = null.", LogTypeEnum.Error);
				return null;
			}

			String email;
			if (!alternativeCollection.TryGetValue("Email", out email) || String.IsNullOrEmpty(email))
			{
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "GetExchangeEmail", string.Format("Email address not found in alternativeCollection: {0}.", alternativeCollection.ToString()), LogTypeEnum.Warning, true);
				return null;
			}

			String displayName;
			if (alternativeCollection.TryGetValue("DisplayName", out displayName))
			{
				return new EmailAddress(displayName, email);
			}
			return new EmailAddress(email);
		}

		/// <summary>
		/// Accepts an Autodiscover redirection only when its scheme is https, so a plain http
		/// redirect stops discovery with an exception caught in Send.
		/// </summary>
		private static Boolean RedirectionUrlValidationCallback(String redirectionUrl)
		{
			Boolean result;

			var uriRedirection = new Uri(redirectionUrl);
			if (uriRedirection.Scheme == "https")
			{
				result = true;
			}
			else
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// The sender, certificate and chain are not inspected; the decision rests only on the
		/// policy errors the platform already computed.
		/// </summary>
		private static Boolean CertificateValidationCallBack(Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// Only a valid, signed certificate is accepted.
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		/// <summary>Creates the message object suitable for sending.</summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Causes TransactionAbortedException when disposed.")]
		private EmailMessage CreateEmail(ExchangeService service, String title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
		{
			// The message is bound to the given service, so a retry that rebuilds the service must
			// also rebuild the message.
			EmailMessage sendMessage = new EmailMessage(service);

			sendMessage.From = GetExchangeEmail(extended.FromAddress);
			sendMessage.Subject = title;

			//Iterate through extended information to add email address to the mail message.
			foreach (AlternativeCollection alternativeCollection in extended.ToAddress)
			{
				EmailAddress tmp = GetExchangeEmail(alternativeCollection);
				if (tmp != null)
				{
					// Blind copy takes precedence over carbon copy when both flags are set; an
					// entry with neither goes to To, and entries without a usable address are
					// skipped.
					if (alternativeCollection.IsBlindCarbonCopy)
					{
						sendMessage.BccRecipients.Add(tmp);
					}
					else if (alternativeCollection.IsCarbonCopy)
					{
						sendMessage.CcRecipients.Add(tmp);
					}
					else
					{
						sendMessage.ToRecipients.Add(tmp);
					}
				}
			}

			//Iterate through content views in decending order (highest overall qaulity to lowest overall quality)
			var bodyFound = false;
			foreach (MessageBodyReader messageBody in messageBodies)
			{
				System.Net.Mime.ContentType contentType = new System.Net.Mime.ContentType(messageBody.ContentType);

				MessageBody newBody = new MessageBody
				(
					contentType.MediaType == "text/html" ? BodyType.HTML : BodyType.Text,
					messageBody.Content
				);

				// The first body always wins; a later one replaces it only while the current body
				// is text. For [html, plain] the HTML stays; for [plain, html] the HTML replaces
				// the plain text; for [plain, plain] the last plain one wins.
				if (!bodyFound || sendMessage.Body.BodyType == BodyType.Text)
				{
					bodyFound = true;
					sendMessage.Body = newBody;
				}
			}
			//Attach files
			if (attachments != null)
			{
				// Each attachment's stream must support Length and Seek; rewinding first keeps an
				// earlier read from shortening the copied bytes.
				foreach (Attachment attachment in attachments)
				{
					//Read the attachment content into a byte array
					byte[] tempData = new byte[attachment.ContentStream.Length];
					attachment.ContentStream.Seek(0, SeekOrigin.Begin);
					attachment.ContentStream.Read(tempData, 0, tempData.Length);

					sendMessage.Attachments.AddFileAttachment(attachment.Name, tempData);
				}
			}
			return sendMessage;
		}

		/// <summary>Wrapper method for handling retries.</summary>
		private void SendMessage(ref ExchangeService service, ExchangeWebServicesConnectionStringBuilder ewsConnectionStringBuilder, String title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
		{
			// Built once and reused by the busy and general retries; only the conflict path may
			// build a new message.
			EmailMessage sendMessage = this.CreateEmail(service, title, extended, attachments, messageBodies);
			DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", string.Format("Email Body: {0}", sendMessage.Body.ToString()), LogTypeEnum.Debug, true);

			try
			{
				// Saving to Drafts first gives the message an Id, which lets the conflict retry
				// rebind the saved item instead of recreating it.
				if (ewsConnectionStringBuilder.SaveEmail)
				{
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", "SaveEmail = true.", LogTypeEnum.Debug);
					sendMessage.Save(WellKnownFolderName.Drafts);
				}
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", "Sending email.", LogTypeEnum.Debug);
				sendMessage.Send();
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", "Email sent.", LogTypeEnum.Debug);
			}
			catch (Exception ex1)
			{
				// Retry the call based on the following: https://msdn.microsoft.com/en-us/library/office/jj945066(v=exchg.150).aspx#handling
				Boolean retry = false;
				RetryStrategy retryStrategy = new ExponentialIntervalStrategy();
				var retryCount = 0;
				// Conflict retries rebind by Id when the message was saved, otherwise rebuild the
				// service on the same URL with a fresh token and recreate the message; the rebuilt
				// service reaches the caller through the ref parameter.
				if (ex1 is ServiceResponseException sre && sre.ErrorCode == ServiceError.ErrorIrresolvableConflict)
				{
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", string.Format("ErrorIrresolvableConflict: {0}.", ex1.ToString()), LogTypeEnum.Error, false);

					Func<Exception, Boolean> actionNeeded = new ExponentialIntervalStrategy()
					{
						RetryCount = 3
					}.GetShouldRetry();

					// Only the item Id is loaded when rebinding, since the saved item is sent as
					// it is on the server.
					PropertySet tempSet = new PropertySet(BasePropertySet.IdOnly);

					while (actionNeeded(sre) && !retry)
					{
						try
						{
							EmailMessage tempMessage;
							if (sendMessage.Id == null)
							{
								// Create email
								ITokenFactory tokenFactory = (ITokenFactory)this._svcM.GetHostedService(typeof(ITokenFactory));
								Uri serviceUrl = service.Url;
								service = ewsConnectionStringBuilder.ExchangeServiceFactory(tokenFactory);
								service.Url = serviceUrl;
								tempMessage = this.CreateEmail(service, title, extended, attachments, messageBodies);
							}
							else
							{
								tempMessage = EmailMessage.Bind(service, sendMessage.Id, tempSet);
							}
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", "Retry sending email.", LogTypeEnum.Debug);
							tempMessage.Send();
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", "Email sent.", LogTypeEnum.Debug);
							retry = true;
						}
						catch (Exception ex)
						{
							this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.errorExchangeUnresolvableConflict, ex.Message));
							retry = false;
						}
					}
				}
				else if (ex1 is ServerBusyException)
				{
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", string.Format("ServerBusyException: {0}.", ex1.ToString()), LogTypeEnum.Error, false);
					this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.errorExchangeOnlineServerBusyRetrying));

					// Resends the same message while the strategy allows and fewer than three
					// retries have failed: failures raise retryCount to 1, 2 and 3, after which
					// the loop ends and the original exception is rethrown.
					while (retryStrategy.GetShouldRetry()(ex1) && retryCount < 3)
					{
						try
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", string.Format("Retrying to send email (retryCount = {0}).", retryCount), LogTypeEnum.Debug);
							sendMessage.Send();
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", "Email sent.", LogTypeEnum.Debug);
							retry = true;
							break;
						}
						catch (Exception ex)
						{

							retryCount++;
							this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.errorExchangeOnlineServerBusy, ex.Message));
							retry = false;
						}
					}
				}
				else
				{
					FixedIntervalStrategy retrystrategynew = new FixedIntervalStrategy();

					this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.ErrorExchangeOnlineServerNotAvailable));

					// Any other failure gets the same bounded resend as the busy case, up to three
					// further attempts.
					while (retryStrategy.GetShouldRetry()(ex1) && retryCount < 3)
					{
						try
						{
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", string.Format("Retry sending email (retryCount = {0}).", retryCount), LogTypeEnum.Debug);
							sendMessage.Send();
							DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", "Email sent.", LogTypeEnum.Debug);
							retry = true;
							break;
						}
						catch (Exception ex)
						{
							retryCount++;
							this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, string.Format(Properties.Resources.ErrorExchangeOnlineServerNotAvailable, ex.Message));
							retry = false;
						}
					}
				}
				// When no retry succeeded, the original exception is rethrown with its stack so
				// Send's handlers classify it, e.g. as ErrorSendAsDenied or a cached-URL failure.
				if (!retry)
				{
					DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", string.Format("Email Send Failed: {0}.", ex1.ToString()), LogTypeEnum.Error);
					this._logger.Log<EwsMessageDestination>(MessageBusMessages.ERROR, String.Format("SourceCode.MessageBus.EwsDestination: Email Send Falied, Error: {0}", ex1.ToString()));
					throw;
				}
				// Reached only after a retry succeeded; the original exception is still logged,
				// and SendMessage returns normally so Send reports success.
				DebugLogger.Instance.WriteToLog(FILTER_NAME, "SendMessage", string.Format("Exception: {0}.", ex1.ToString()), LogTypeEnum.Error);
			}
		}

		#endregion Private methods
	}
}
