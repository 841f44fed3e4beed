using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using SourceCode.MessageBus.Configuration;
using System.Text.RegularExpressions;

namespace SourceCode.MessageBus.Imap
{
    [MessageDestinationExportAttribute]
	public class SmtpDestination : IMessageDestination
	{
		[System.ComponentModel.Composition.Import("SourceCode.Server.Directory", typeof(string))]
		private string _rootDirectory;

		private static readonly Regex ReplySubjectMatch = new Regex(Properties.Resources.ReplyNewSubjectMatch, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

		/// <summary>
		/// Maps the named placeholders of the reply template to argument positions passed to
		/// FriendlyStringFormat.Format; keys match case-insensitively.
		/// </summary>
		private static readonly Dictionary<string, int> _replyFormatLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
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

		public SmtpDestination()
		{
		}

		/// <summary>
		/// Determines if this destination can send to the addresses in the extended information.
		/// </summary>
		/// <param name="extended">The extended information on the sender and recipients.</param>
		/// <returns>True if this destination can send to the addresses in the extended information; otherwise false.</returns>
		private bool CanSend(MessageExtendedInformation extended)
		{
			// A sender needs a non-empty Email entry, and at least one recipient must have one;
			// otherwise nothing is sent and the caller sees false.
			if(!extended.FromAddress.ContainsKey("Email") || string.IsNullOrEmpty(extended.FromAddress["Email"])) return false;
			return extended.ToAddress.Where(x => x.ContainsKey("Email") && !string.IsNullOrEmpty(x["Email"])).FirstOrDefault() != null;
		}

		/// <summary>
		/// Sends a reply to the message to the original sender.
		/// </summary>
		/// <param name="message">The message being replied to.</param>
		/// <param name="reply">The reply message to send.</param>
		/// <param name="extended">The extended information on the sender and recipients.</param>
		/// <returns>True if this destination can send to the addresses in the extended information; otherwise false.</returns>
		public bool ReplyTo(IMessage message, MessageBodyReader reply, MessageExtendedInformation extended)
		{
			if(!this.CanSend(extended)) return false;
			var originalExtended = message.GetExtendedInformation<MessageExtendedInformation>();
			var subject = message.Title;
			// A subject already matching the reply pattern is kept as is, so repeated replies do
			// not pile up prefixes.
			if(!ReplySubjectMatch.IsMatch(subject)) subject = string.Format(Properties.Resources.ReplyNewSubject, subject);
			string preFormatBody;
			using(var quotedBody = new StringWriter())
			{
				// The original is opened in the reply's content type so the quoted text matches
				// the reply body; when no such view exists the quote is empty and the template
				// still runs.
				var messageView = message.OpenView(new System.Net.Mime.ContentType(reply.ContentType));
				if(messageView != null)
				{
					messageView.Seek(0, System.IO.SeekOrigin.Begin);
					using(StreamReader originalMessageReader = new StreamReader(messageView))
					{
						string line;
						while((line = originalMessageReader.ReadLine()) != null)
						{
							// Only plain-text replies get "> " prefixes; an already quoted line
							// gets just ">" so nested quotes stack as ">>" rather than "> >".
							if(reply.ContentType == "text/plain")
							{
								if(line.StartsWith(">")) quotedBody.Write(">");
								else quotedBody.Write("> ");
							}
							quotedBody.WriteLine(line);
						}
					}
				}
				preFormatBody = quotedBody.ToString();
			}
			// Argument order must match the indexes in _replyFormatLookup: 0 is the quoted body, 4
			// the reply text, 8 the current time.
			preFormatBody = SourceCode.FriendlyStringFormat.Format(MessageBusConfigurationSectionGroup.Instance.Messages.ReplyFormat.GetText(this._rootDirectory, reply.ContentType), _replyFormatLookup,
				preFormatBody,
				SmtpDestination.ToFullEmail(originalExtended.FromAddress),
				string.Join("; ", SmtpDestination.ToFullEmail(originalExtended.ToAddress).Select(x => x.ToString()).ToArray()),
				message.Title,
				reply.ReadToEnd(),
				SmtpDestination.ToFullEmail(extended.FromAddress),
				string.Join("; ", SmtpDestination.ToFullEmail(extended.ToAddress).Select(x => x.ToString()).ToArray()),
				subject,
				DateTime.Now
			);
			this.Send(subject, extended, null,
				new MessageBodyReader(reply.ContentType, new StringReader(preFormatBody))
			);
			return true;
		}

		/// <summary>
		/// Sends the message to the addresses in the extended information.
		/// </summary>
		/// <param name="title">The title of the message.</param>
		/// <param name="extended">The extended information on the sender and recipients.</param>
		/// <param name="attachments">Any attachments to the messages.</param>
		/// <param name="messageBodies">The alternate views of the message body.</param>
		/// <returns>True if this destination can send to the addresses in the extended information; otherwise false.</returns>
		public bool Send(string title, MessageExtendedInformation extended, IEnumerable<Attachment> attachments, params MessageBodyReader[] messageBodies)
		{
			if(!this.CanSend(extended)) return false;
			var newMessage = new MailMessage();
			newMessage.Subject = title;
			newMessage.From = SmtpDestination.ToFullEmail(extended.FromAddress);
			// Removed before adding so the message carries a single return-path, set to the
			// sender's bare address in angle brackets.
			newMessage.Headers.Remove("return-path");
			newMessage.Headers.Add("return-path", "<" + newMessage.From.Address + ">");
			foreach(var to in extended.ToAddress)
			{
				var email = SmtpDestination.ToFullEmail(to);
				// Blind copy wins over copy when both flags are set; recipients without an Email
				// entry are skipped.
				if(to.IsBlindCarbonCopy && email != null) newMessage.Bcc.Add(email);
				else if(to.IsCarbonCopy && email != null) newMessage.CC.Add(email);
				else if(email != null) newMessage.To.Add(email);
			}
			foreach(var messageBody in messageBodies)
			{
				// The writer is disposed to flush its UTF-8 bytes, but the stream is wrapped so it
				// stays open for the view; it is rewound before the view reads it.
				var ms = new MemoryStream();
				using(var sw = new StreamWriter(ms.ProtectFromDispose(), System.Text.Encoding.UTF8))
				{
					string line;
					while((line = messageBody.ReadLine()) != null) sw.WriteLine(line);
				}
				ms.Seek(0, SeekOrigin.Begin);
				var view = new AlternateView(ms.ProtectFromDispose(), messageBody.ContentType);
				// Matches the UTF-8 encoding the body was written with.
				view.ContentType.CharSet = "UTF-8";
				newMessage.AlternateViews.Add(view);


				// Any HTML body among the alternatives marks the whole message as HTML.
				if(messageBody.ContentType == "text/html")
				{
					newMessage.IsBodyHtml = true;
				}
			}
			if(attachments != null)
			{
				foreach(var attachment in attachments)
				{
					newMessage.Attachments.Add(attachment);
				}
			}

			System.Configuration.ConnectionStringSettings defaultSmtpConnection = null;
			// A connection string named for the sender's address, compared ignoring case, takes
			// precedence over the default SMTP connection.
			var smtpSpecificKey = string.Format("SOURCECODE.NET.MAIL.SMTPCONNECTION:{0}", newMessage.From.Address);
			foreach(System.Configuration.ConnectionStringSettings connectionString in System.Configuration.ConfigurationManager.ConnectionStrings)
			{
				if(string.Compare(connectionString.Name, smtpSpecificKey, StringComparison.OrdinalIgnoreCase) == 0)
				{
					defaultSmtpConnection = connectionString;
					break;
				}
			}
			if(defaultSmtpConnection == null) defaultSmtpConnection = System.Configuration.ConfigurationManager.ConnectionStrings["SourceCode.Net.Mail.SmtpConnection"];
			// Without a usable connection string the message is built but not sent, and false is
			// returned.
			if(defaultSmtpConnection == null || string.IsNullOrEmpty(defaultSmtpConnection.ConnectionString)) return false;
			var connectionStringBuilder = new SourceCode.Net.Mail.SmtpConnectionStringBuilder(defaultSmtpConnection.ConnectionString);
			var smtpConnection = new SourceCode.Net.Mail.SmtpConnection(defaultSmtpConnection.ConnectionString);
			newMessage.BodyEncoding = System.Text.Encoding.UTF8;
			smtpConnection.Send(newMessage);
			return true;
		}

		/// <summary>
		/// Converts an enumerator of extended information dictionaries to a proper friendly display format.
		/// </summary>
		/// <param name="collections">The extended information to convert.</param>
		/// <returns>An enumerator of email addresses.</returns>
		public static IEnumerable<MailAddress> ToFullEmail(IEnumerable<Dictionary<string, string>> collections)
		{
			// Lazily yields one address per dictionary, silently dropping those without an Email
			// entry.
			foreach(var collection in collections)
			{
				var email = SmtpDestination.ToFullEmail(collection);
				if(email != null) yield return email;
			}
		}

		/// <summary>
		/// Converts an extended information dictionary to a proper friendly display format.
		/// </summary>
		/// <param name="collection">The extended information to convert.</param>
		/// <returns>An email address.</returns>
		public static MailAddress ToFullEmail(Dictionary<string, string> collection)
		{
			if(collection == null) return null;
			string email;
			// A dictionary without Email yields null, which callers treat as "no address"; a
			// DisplayName, when present, becomes the friendly name.
			if(!collection.TryGetValue("Email", out email) || string.IsNullOrEmpty(email)) return null;
			string displayName;
			if(collection.TryGetValue("DisplayName", out displayName)) return new MailAddress(email, displayName);
			return new MailAddress(email);
		}
	}
}
