/*
 * Creates a server event that starts with an EmailEventItem and exposes it through a typed
 * property.
 */
namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Configure Email events
    /// </summary>
    public class EmailEvent : ServerEvent
    {
        public EmailEvent()
        {
            this.EventItem = new EmailEventItem();
        }

        public EmailEventItem EventItem
        {
            // Gives null for any other item type.
            get { return base.EventItem as EmailEventItem; }
            set { base.EventItem = value; }
        }
    }
}
