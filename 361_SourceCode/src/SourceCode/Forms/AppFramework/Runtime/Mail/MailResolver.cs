namespace SourceCode.Forms.AppFramework.Runtime.Mail
{
    /// <summary>
    /// The mail resolver resolves which kind of mail to send.
    /// </summary>
    internal class MailResolver : IMailResolver
    {
        public BaseMail Resolve(MailType mailType)
        {
            // Only System maps to SMTP. Every other mail type falls back to sending through the
            // forms server.
            if (mailType == MailType.System)
            {
                return new SMTPMail();
            }

            return new FormsMail();
        }
    }
}
