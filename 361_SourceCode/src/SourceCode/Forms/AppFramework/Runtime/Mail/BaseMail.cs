using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using SourceCode.Forms.Utilities;
using SourceCode.Xml;

namespace SourceCode.Forms.AppFramework.Runtime.Mail
{
    /// <summary>
    /// The mail a runtime email action sends: the parsed message with the services it reads, sent by
    /// the forms server (FormsMail) or by SMTP (SMTPMail).
    /// </summary>
    internal abstract class BaseMail
    {
        #region Properties

        internal MailModel Mail { get; private set; }

        internal ISmartObjectIntegrator SmartObjectIntegrator { get; private set; }

        internal IEnvironmentFieldValueProvider EnvFieldValueProvider { get; private set; }

        #endregion Properties

        #region Methods

        internal void Initialize(MailModel mail, ISmartObjectIntegrator soIntegrator, IEnvironmentFieldValueProvider envFieldValueProvider)
        {
            this.Mail = mail;
            this.SmartObjectIntegrator = soIntegrator;
            this.EnvFieldValueProvider = envFieldValueProvider;
        }

        internal abstract void Send();

        /// <summary>
        /// Sends as the "Forms.Runtime.Email.FromAddress" setting when it is set, with the original sender as
        /// its display name; otherwise returns the address unchanged with no display name.
        /// </summary>
        internal string OverrideFromAddress(string fromAddress, out string displayName)
        {
            string overrideAddress = ConfigurationManager.AppSettings["Forms.Runtime.Email.FromAddress"];
            if (string.IsNullOrEmpty(overrideAddress))
            {
                displayName = null;
                return fromAddress;
            }

            displayName = fromAddress;
            return overrideAddress;
        }

        /// <summary>
        /// Reads an attachment's file value (collection/object/fields/field: FileName with FileDataURL or
        /// content) as a stream; null when it holds no name or no content.
        /// </summary>
        internal Stream LoadAttachmentData(string data, out string fileName)
        {
            fileName = string.Empty;
            string content = string.Empty;
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            XPathNodeIterator fields = data.CreateXPathDocument(true).CreateNavigator().Select("collection/object/fields/field");
            while (fields.MoveNext())
            {
                string value = fields.Current.SelectSingleNode("value")?.Value ?? string.Empty;
                switch (fields.Current.GetAttribute("name", string.Empty))
                {
                    case "FileName":
                        fileName = value;
                        break;
                    case "FileDataURL":
                        content = Regex.Match(value, "data:.*,(?<data>.+)").Groups["data"].Value;
                        break;
                    case "content":
                        content = value;
                        break;
                }
            }

            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(content))
            {
                return null;
            }

            return new MemoryStream(Convert.FromBase64String(content));
        }

        #endregion Methods
    }
}
