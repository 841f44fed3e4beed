namespace SourceCode.Workflow.Common.Mail
{
    /// <summary>
    /// Outgoing mail request: the message itself plus whether a copy is kept in Sent Items.
    /// </summary>
    public class EmailMessageDto
    {
        /// <summary>
        /// Email message 
        /// </summary>
        public MessageDto Message { get; set; }
        /// <summary>
        /// Save Message To Sent Items
        /// </summary>
        public bool SaveToSentItems { get; set; }
    }
}
