/*
 * Builds a MailMessage from values resolved by name through an IResolverContext and sends it over
 * SMTP. Run stores the resolver and logger, then sets the sender, recipients, priority, subject,
 * body and attachments in that order before sending. Subclasses override the virtual steps, mostly
 * ConfigureDestinations, to add recipients. The message is created on first access through
 * EmailMessage and disposed by SendEmail.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Xml;
using System.Xml.Linq;
using SourceCode.DebugLog;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;
using System.Configuration;
using SourceCode.Workflow.Shapes.Execution.Mail.Properties;
using System.Globalization;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    public class EmailItem
    {
        /// <summary>
        /// Used when an attachment item has no encoding attribute; it is also a switch case, so
        /// such items are decoded from Base64.
        /// </summary>
        private const string DEFAULT_ENCODING = "Base64";
        /// <summary>
        /// Set by Run and read by every configure step and by subclasses, so none of them can run
        /// before Run stores it.
        /// </summary>
        internal IResolverContext _resolver;
        private MailMessage _emailmessage;
        private K2LoggerProxy _logger;
        private const string FILTER_NAME = "Shapes.Execution.Mail.EmailItem";
        internal MailMessage EmailMessage
        {
            get
            {
                if (_emailmessage == null)
                {
                    _emailmessage = new MailMessage();
                }
                return _emailmessage;
            }
            set
            {
                _emailmessage = value;
            }
        }

        #region Constructors

        public EmailItem()
        {
        }

        #endregion Constructors

        /// <summary>
        /// Both arguments are checked before anything is stored. An exception from any step, such
        /// as a bad address, stops the run before SendEmail.
        /// </summary>
        internal void Run(IResolverContext resolver, K2LoggerProxy logger, string processInstanceIdentifier = "")
        {
            if (resolver == null)
                throw new ArgumentNullException("resolver");
            if (logger == null)
                throw new ArgumentNullException("logger");

            _resolver = resolver;
            _logger = logger;

            ConfigureFrom();
            ConfigureDestinations();
            ConfigurePriority();
            ConfigureSubject();
            ConfigureBody();
            ConfigureAttachments();
            SendEmail(processInstanceIdentifier);
        }

        internal virtual void ConfigureDestinations()
        {
            // Each field is a semicolon-separated string resolved by name; each lambda picks which
            // address collection receives the parsed entries.
            ConfigureField("To", (MailAddress x) => { EmailMessage.To.Add(x); });
            ConfigureField("Cc", (MailAddress x) => { EmailMessage.CC.Add(x); });
            ConfigureField("Bcc", (MailAddress x) => { EmailMessage.Bcc.Add(x); });
        }

        internal virtual void ConfigureFrom()
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ConfigureFrom", "InputData: " + _resolver.GetInputData("From"), LogTypeEnum.VERBOSE, false);
            var emailAddress = _resolver.ResolveValue<string>("From");
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ConfigureFrom", "Value: " + emailAddress, LogTypeEnum.VERBOSE, false);
            var mailAddress = new MailAddress(emailAddress);
            EmailMessage.From = mailAddress;
            // Any existing return-path header is removed first so only one remains, set to the
            // sender in angle brackets, e.g. "<sender>".
            EmailMessage.Headers.Remove("return-path");
            EmailMessage.Headers.Add("return-path", "<" + emailAddress + ">");
        }

        internal void ConfigureField(string fieldName, Action<MailAddress> addAction)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
                throw new ArgumentNullException("fieldName");

            if (addAction == null)
                throw new ArgumentNullException("addAction");

            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ConfigureField", fieldName + " InputData: " + _resolver.GetInputData(fieldName), LogTypeEnum.VERBOSE, false);
            string value = _resolver.ResolveValue<string>(fieldName);

            // A null or empty value adds nothing. A value such as "first; ; second" splits into
            // three parts, and the blank middle part is skipped after trimming.
            if (!string.IsNullOrEmpty(value))
            {
                string[] recipientList = value.Split(new char[] { ';' });

                foreach (string r in recipientList)
                {
                    string item = r.Trim();

                    if (!string.IsNullOrEmpty(item))
                    {
                        try
                        {
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ConfigureField", fieldName + " value: " + item, LogTypeEnum.VERBOSE, true);
                            addAction(new MailAddress(item));
                        }
                        catch
                        {
                            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ConfigureField", "InvalidEmailAddress: " + item, LogTypeEnum.ERROR, false);
                            throw new FormatException(
                                string.Format(
                                    string.Format(
                                        CultureInfo.InvariantCulture,
                                        Resources.InvalidEmailAddress,
                                        item)));
                        }
                    }
                }
            }
        }

        internal virtual void ConfigurePriority()
        {
            // The resolved integer is cast to MailPriority, whose values are Normal 0, Low 1 and
            // High 2.
            var priority = (MailPriority)_resolver.ResolveValue<int>("Priority");
            EmailMessage.Priority = priority;
        }

        internal virtual void ConfigureSubject()
        {
            EmailMessage.Subject = _resolver.ResolveValue<string>("Subject");
        }

        internal virtual void ConfigureBody()
        {
            EmailMessage.Body = _resolver.ResolveValue<string>("Body");
            EmailMessage.IsBodyHtml = true;
        }

        internal virtual void ConfigureAttachments()
        {
            // Reads raw input data rather than a resolved value, because each child of the
            // attachments element is resolved separately below.
            string attachmentsString = _resolver.GetInputData("Attachments");

            XElement rootElem = GetElement("attachments", attachmentsString);

            if (rootElem != null)
            {
                foreach (XElement attachmentElem in rootElem.Elements())
                {
                    string attachmentsXml = _resolver.Resolve<string>(attachmentElem.Value);
                    ProcessAttachment(attachmentsXml);
                }
            }
        }

        internal void ProcessAttachment(string xmlFile)
        {
            if (string.IsNullOrEmpty(xmlFile))
            {
                return;
            }

            // Wrapping the fragment in a root element lets text with several top-level elements
            // parse. A "files" element has each of its children handled, and any other top-level
            // element is handled directly.
            XDocument document = XDocument.Parse("<root>" + xmlFile + "</root>");
            XElement documentRoot = document.Element("root");
            foreach (XElement embededElement in documentRoot.Elements())
            {
                if (string.Equals("files", embededElement.Name.LocalName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XElement filesElement in embededElement.Elements())
                    {
                        ProcessAttachmentItem(filesElement);
                    }
                }
                else
                {
                    ProcessAttachmentItem(embededElement);
                }
            }
        }

        internal void ProcessAttachmentItem(XElement attachmentItem)
        {
            // Only elements named file or image, in any letter case, become attachments. Both need
            // name and content child elements, or reading .Value throws.
            if (
                string.Equals("file", attachmentItem.Name.LocalName, StringComparison.OrdinalIgnoreCase)
                || string.Equals("image", attachmentItem.Name.LocalName, StringComparison.OrdinalIgnoreCase))
            {
                XAttribute encodingAttribute = attachmentItem.Attribute("encoding");
                string encoding = (encodingAttribute != null) ? encodingAttribute.Value : DEFAULT_ENCODING;
                string attachmentName = attachmentItem.Element("name").Value;
                string attachmentContent = attachmentItem.Element("content").Value;
                byte[] contentBytes = null;

                // "Base64" or "SharePoint" content is decoded from Base64. "Xml", empty or any
                // other value is sent as UTF-8 bytes of the text. The match is case-sensitive, so
                // "base64" is treated as text.
                switch (encoding)
                {
                    case DEFAULT_ENCODING:
                    case "SharePoint":
                        contentBytes = Convert.FromBase64String(attachmentContent);
                        break;
                    case "Xml":
                    case "":
                    default:
                        contentBytes = System.Text.Encoding.UTF8.GetBytes(attachmentContent);
                        break;
                }

                // The attachment keeps this stream, which is released when the message and its
                // attachments are disposed after sending.
                var attachmentStream = new MemoryStream(contentBytes);
                EmailMessage.Attachments.Add(new Attachment(attachmentStream, attachmentName));
            }
        }

        internal XElement GetElement(string elementName, string xml)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                return null;
            }
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            // If the root matches the name, it is returned. Otherwise its text is parsed again as
            // XML, so a root whose text holds an escaped "<attachments>…</attachments>" is
            // unwrapped one level per call. Text that is not XML throws from Parse.
            XElement rootElem = XElement.Parse(xml);
            if (elementName.Equals(rootElem.Name.LocalName, StringComparison.OrdinalIgnoreCase))
            {
                return rootElem;
            }

            return GetElement(elementName, rootElem.Value);
        }

        internal void SendEmail(string processInstanceIdentifier = "")
        {
            // Disposes the message and its attachments after the send, even if Send throws. The
            // SMTP host comes from the "HostServer" connection string in application
            // configuration.
            using (EmailMessage)
            {
                SmtpMail.Send(EmailMessage, _logger, ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString, processInstanceIdentifier);
            }
        }
    }
}
