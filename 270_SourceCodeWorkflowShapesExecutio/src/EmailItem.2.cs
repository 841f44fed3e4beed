/*
 * Builds one mail message from values fetched through a resolver context and sends it. Run stores
 * the resolver and logger, then fills the message in a fixed order: sender, recipients, priority,
 * subject, body and attachments. It then passes the message to SmtpMail.Send with the "HostServer"
 * connection string. The Configure methods that Run calls are virtual, so subclasses can add
 * recipients by overriding ConfigureDestinations. Every Configure method reads _resolver, so Run
 * has to be the entry point.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;
using SourceCode.Workflow.Shapes.Execution.Mail.Properties;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
	/// <summary>
	/// The email item to be send.
	/// </summary>
	public class EmailItem
    {
		/// <summary>
		/// The default encoding used to decode the attachment content.
		/// </summary>
		private const string DEFAULT_ENCODING = "Base64";

		/// <summary>
		/// The resolver context used to resolve fields.
		/// </summary>
		internal IResolverContext _resolver = null;

		/// <summary>
		/// The email message to send.
		/// </summary>
		private MailMessage _emailmessage = null;

		/// <summary>
		/// The Logger
		/// </summary>
		private K2LoggerProxy _logger = null;

		/// <summary>
		/// Gets or sets the email message to send.
		/// </summary>
		/// <value>The email message to send.</value>
		internal MailMessage EmailMessage
		{
			get
			{
				// The message is created on first access, so any configure step can be the first
				// to touch it.
				if (this._emailmessage == null)
				{
					this._emailmessage = new MailMessage();
				}

				return this._emailmessage;
			}
			set
			{
				this._emailmessage = value;
			}
		}

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="EmailItem"/> class.
		/// </summary>
		public EmailItem()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <param name="resolver">The resolver.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="processInstanceIdentifier">The process instance identifier.</param>
        /// <exception cref="ArgumentNullException">If the resolver parameter is null.</exception> 
        internal void Run(IResolverContext resolver, K2LoggerProxy logger, String processInstanceIdentifier = "")
        {
			if (resolver == null)
				throw new ArgumentNullException("resolver");
			if (logger == null)
				throw new ArgumentNullException("logger");

			//set
			this._resolver = resolver;
			// Kept for SendEmail, which passes it on to SmtpMail.Send.
			_logger = logger;

			//configure
			ConfigureFrom();
			// If any step throws, for example on a bad address or bad attachment data, the
			// exception leaves Run before SendEmail is reached, so nothing is sent.
			ConfigureDestinations();
			ConfigurePriority();
			ConfigureSubject();
			ConfigureBody();
			ConfigureAttachments();

			//send
			SendEmail(processInstanceIdentifier);
		}

		internal virtual void ConfigureDestinations()
		{
			// Each field is a semicolon-separated address list. Overrides call this base method
			// first and then append their own recipients to the same To collection.
			ConfigureField("To", (x) => { EmailMessage.To.Add(x); });
			ConfigureField("Cc", (x) => { EmailMessage.CC.Add(x); });
			ConfigureField("Bcc", (x) => { EmailMessage.Bcc.Add(x); });
		}

		internal virtual void ConfigureFrom()
        {
			// Backwards compatibility with K2 Flex Email Events method of configuring the Return-path and From address
			string from = this._resolver.ResolveValue<string>("From");
			// MailAddress throws if the resolved value is null, empty or not a valid address.
			this.EmailMessage.From = new MailAddress(from);

			this.EmailMessage.Headers.Remove("return-path");
			this.EmailMessage.Headers.Add("return-path", $"<{from}>");
		}

        internal void ConfigureField(string fieldName, Action<MailAddress> addAction)
        {
			if (string.IsNullOrWhiteSpace(fieldName))
				throw new ArgumentNullException("fieldName");
			if (addAction == null)
				throw new ArgumentNullException("addAction");


			//get field
			string field = this._resolver.ResolveValue<string>(fieldName);

            if (!String.IsNullOrEmpty(field))
            {
                foreach (string item in field.Split(';'))
                {
                    string trimmedItem = item.Trim();
                    if (!String.IsNullOrEmpty(trimmedItem))
                    {
                        // Whether MailAddress rejects the text or the add action fails, the error
                        // is rethrown as a FormatException that names the offending item.
                        try
						{
							addAction(new MailAddress(trimmedItem));
						}
						catch
						{
							throw new FormatException(String.Format(String.Format(CultureInfo.InvariantCulture, Resources.InvalidEmailAddress, trimmedItem)));
						}
                    }
                }
            }
        }

        internal virtual void ConfigurePriority()
        {
            // The resolved integer is cast straight to the enum. With System.Net.Mail's values, 0
            // gives Normal, 1 gives Low and 2 gives High.
            MailPriority mp = (MailPriority)this._resolver.ResolveValue<int>("Priority");
			this.EmailMessage.Priority = mp;
		}

        internal virtual void ConfigureSubject()
        {
			this.EmailMessage.Subject = this._resolver.ResolveValue<string>("Subject");
		}

        internal virtual void ConfigureBody()
        {
			this.EmailMessage.Body = this._resolver.ResolveValue<string>("Body");
			// The body is always sent as HTML, whatever the resolved text contains.
			this.EmailMessage.IsBodyHtml = true;
		}

        internal virtual void ConfigureAttachments()
        {
			//GetElement
			string attachments = this._resolver.GetInputData("Attachments");
            // Finds the "attachments" element, which may be the input's root or nested as escaped
            // text (see GetElement).
            XElement element = GetElement("attachments", attachments);

            if (element != null)
            {
                foreach (XElement item in element.Elements())
                {
                    // The text of each child is resolved into a fragment of attachment XML.
                    string data = this._resolver.Resolve<string>(item.Value);
                    ProcessAttachment(data);
                }
            }
        }

        internal void ProcessAttachment(string xmlFile)
        {
            if (String.IsNullOrEmpty(xmlFile))
            {
                return;
            }

            //parse xml
            XDocument document = XDocument.Parse("<root>" + xmlFile + "</root>");
            XElement root = document.Element("root");
            foreach (XElement element in root.Elements())
            {
                // A "files" element is a container, so its children are the items. Any other
                // top-level element is treated as an item itself.
                if (String.Equals("files", element.Name.LocalName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XElement attachmentItem in element.Elements())
                    {
                        ProcessAttachmentItem(attachmentItem);
                    }
                }
                else
                {
                    ProcessAttachmentItem(element);
                }
            }
        }

        internal void ProcessAttachmentItem(XElement attachmentItem)
        {
            //eval name
            if (String.Equals("file", attachmentItem.Name.LocalName, StringComparison.OrdinalIgnoreCase) || String.Equals("image", attachmentItem.Name.LocalName, StringComparison.OrdinalIgnoreCase))
            {
                //parse attachment
                XAttribute encodingAttribute = attachmentItem.Attribute("encoding");
                string encoding = encodingAttribute != null ? encodingAttribute.Value : DEFAULT_ENCODING;
                // Both a "name" and a "content" child are required, and a missing one makes this
                // lookup fail.
                string name = attachmentItem.Element("name").Value;
                string content = attachmentItem.Element("content").Value;

                byte[] contentData = null;
                switch (encoding)
                {
                    // The match is case-sensitive. "Base64", "SharePoint" or a missing attribute
                    // decode the content as Base64. Any other value, including "base64", sends the
                    // text as UTF-8 bytes.
                    case DEFAULT_ENCODING:
                    case "SharePoint":
                        contentData = Convert.FromBase64String(content);
                        break;
                    case "Xml":
                    case "":
                    default:
                        contentData = Encoding.UTF8.GetBytes(content);
                        break;
                }
                // The Attachment takes ownership of this stream, and disposing the message in
                // SendEmail releases it.
                MemoryStream stream = new MemoryStream(contentData);

                //attach
                EmailMessage.Attachments.Add(new Attachment(stream, name));
            }
        }
		
        #endregion

        #region Helper methods
        /// <summary>
        /// Gets the specified element from the xml element.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="xml">The xml.</param>
        /// <returns>The specified element from the xml element.</returns>
        internal XElement GetElement(string elementName, string xml)
        {
			//check
			if (String.IsNullOrEmpty(elementName))
				return null;
			// If the root has a different name, its text value is parsed again as XML. So
			// <data>&lt;attachments&gt;…&lt;/attachments&gt;</data> unescapes to the attachments
			// element on the second pass, and an empty text value ends the search with null.
			if (String.IsNullOrEmpty(xml))
				return null;

			//create root
            XElement root = XElement.Parse(xml);

			//return
            if (elementName.Equals(root.Name.LocalName, StringComparison.OrdinalIgnoreCase))
                return root;

			//else
            return GetElement(elementName, root.Value);
        }

        /// <summary>
        /// Sends the email.
        /// </summary>
        internal void SendEmail(string processInstanceIdentifier = "")
        {
            // The message and its attachment streams are disposed once the send call returns or
            // throws.
            using (this.EmailMessage)
            {
                SmtpMail.Send(EmailMessage,
					_logger,
					ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString,
					processInstanceIdentifier);
            }
        }
        #endregion
    }
}
