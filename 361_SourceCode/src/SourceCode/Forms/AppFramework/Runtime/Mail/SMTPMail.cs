/*
 * Builds a System.Net.Mail message from the base class's Mail model and sends it through an
 * SmtpClient whose host and port come from the SMTPField environment field. Message construction
 * matches the forms variant: the body is sent as HTML, the optional sender override is applied,
 * and attachments without a stream are skipped. Send logs any failure and rethrows it.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Web;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.AppFramework.Runtime.EnvField;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework.Runtime.Mail
{
    /// <summary>
    /// The type system mail.
    /// </summary>
    internal class SMTPMail: BaseMail
    {
        #region Methods
        internal MailMessage ConstructMail()
        {

            MailMessage mail = new MailMessage
            {
                Subject = this.Mail.Subject,
                Body = this.Mail.Body,
                From = new MailAddress(this.Mail.From),
                IsBodyHtml = true
            };

            foreach (string address in this.Mail.To)
            {
                mail.To.Add(address);
            }

            foreach (string address in this.Mail.CC)
            {
                mail.CC.Add(address);
            }

            foreach (string address in this.Mail.BCC)
            {
                mail.Bcc.Add(address);
            }

            foreach (string data in this.Mail.Attachments)
            {
                this.AddAttachment(mail, data);
            }

            string overrideEmailAddress;
            // The sender is replaced only when the out value is non-empty, and the new sender then
            // uses the returned address with the out value as its display name.
            string overridenEmail = this.OverrideFromAddress(mail.From.Address, out overrideEmailAddress);
            if (!string.IsNullOrEmpty(overrideEmailAddress))
            {
                mail.From = new MailAddress(overridenEmail, overrideEmailAddress);
            }

            return mail;
        }
        /// <summary>
        /// Send Mail
        /// </summary>
        internal override void Send()
        {
            try
            {
                // The client is configured first, so an invalid SMTP setting throws before any
                // message is built or any attachment is loaded.
                SmtpClient client = this.ApplySmtpClientProperties();
                MailMessage mail = this.ConstructMail();
                client.Send(mail);
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeActionEmail, ex.Message, LogType.Exception);
                throw;
            }
        }
        internal SmtpClient ApplySmtpClientProperties()
        {
            SmtpClient client = new SmtpClient();

            ValueResolver resolver = new ValueResolver(EnvFieldValueProvider);
            // Passing true bypasses the field type check. For SMTPField the resolver still returns
            // a value only when the field is the default field; otherwise it returns an empty
            // string, which falls into the host-only branch below.
            string smtp = resolver.GetEnvironmentFieldValueByName("SMTPField", true);
            // Without a colon, the whole value becomes the host and the client's default port is
            // kept.
            if (smtp.IndexOf(":", StringComparison.Ordinal) == -1)
            {
                client.Host = smtp;
            }
            else
            {
                // "mailhost:25" gives host "mailhost" and port 25, while "mailhost:25:x" ignores
                // the third token.
                string[] tokens = smtp.Split(':');
                // An empty host or port, as in ":25" or "mailhost:", is rejected.
                if (string.IsNullOrEmpty(tokens[0]) || string.IsNullOrEmpty(tokens[1]))
                {
                    throw new Exception("Invalid SMTP Server / Port arguments supplied.");
                }

                int port;
                // A port that is not an integer, such as "mailhost:abc", throws the same message.
                if (int.TryParse(tokens[1], out port))
                {
                    client.Host = tokens[0];
                    client.Port = port;
                }
                else
                {
                    throw new Exception("Invalid SMTP Server / Port arguments supplied.");
                }
            }

            return client;
        }
        #region Helper methods
        /// <summary>
        /// Adds attachment.
        /// </summary>
        /// <param name="eMail">
        /// </param>
        /// <param name="data">
        /// </param>
        private void AddAttachment(MailMessage eMail, string data)
        {
            string fileName = string.Empty;
            Stream attachmentData = this.LoadAttachmentData(data, out fileName);
            if (attachmentData != null)
            {
                // The content type is inferred from the file name's extension.
                var attachment = new Attachment(attachmentData, fileName, MimeMapping.GetMimeMapping(fileName));
                eMail.Attachments.Add(attachment);
            }
        }
        #endregion Helper methods
        #endregion Methods
    }
}
