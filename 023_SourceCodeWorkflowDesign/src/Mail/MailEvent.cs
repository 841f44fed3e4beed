using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Mail
{
    /// <summary>
    /// The server event that sends the mail its MailEventItem describes.
    /// </summary>
    [K2ImageAttribute(typeof(MailEventImage))]
    public class MailEvent : ServerEvent
    {
        public MailEvent()
        {
            EventItem = new MailEventItem();
        }

        /// <summary>
        /// Hides the base property; the getter yields null if the base item is not a MailEventItem.
        /// </summary>
        public new MailEventItem EventItem
        {
            get { return base.EventItem as MailEventItem; }
            set { base.EventItem = value; }
        }
    }
}
