/*
 * Builds a mail message from the model held in the base class's Mail property and sends it through
 * the forms client. ConstructMail copies the subject, body, sender, recipients and attachments,
 * and always marks the body as HTML. It then lets OverrideFromAddress replace the sender. Send
 * builds the message, hands it to the client obtained from ConnectionClass, and logs any failure
 * under the runtime email category before rethrowing it.
 */
using System;
using System.IO;
using System.Web;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Email;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework.Runtime.Mail
{
    

    /// <summary>
    /// The type Forms mail.
    /// </summary>
    internal class FormsMail: BaseMail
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
            
            // Each address string is added as it stands, so a malformed entry fails here and ends
            // up in Send's catch block.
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

            // Attachment entries are raw strings that AddAttachment turns into streams; entries
            // that yield no stream are dropped.
            foreach (string data in this.Mail.Attachments)
            {
                this.AddAttachment(mail, data);
            }

            string overrideEmailAddress;
            // The current sender address is passed in. The sender is replaced only when the out
            // value is non-empty, and the new sender is built from both the returned value and the
            // out value.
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
                MailMessage mail = this.ConstructMail();

                FormsClient client = ConnectionClass.GetFormsClient();
                client.SendEmail(mail);
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeActionEmail, ex.Message, LogType.Exception);
                // A bare throw keeps the original stack trace, and the caller still sees the
                // failure after it has been logged.
                throw;
            }
        }
        
        #region Helper methods

        private void AddAttachment(MailMessage eMail, string data)
        {
            string fileName = string.Empty;
            // A null stream means the entry is skipped without any error.
            Stream attachmentData = this.LoadAttachmentData(data, out fileName);
            if (attachmentData != null)
            {
                // The MIME type comes from the file name's extension, so "report.pdf" maps to
                // "application/pdf".
                var attachment = new MailAttachment(attachmentData, fileName, MimeMapping.GetMimeMapping(fileName));
                eMail.Attachments.Add(attachment);
            }
        }

        #endregion Helper methods

        #endregion Methods
    }
}
