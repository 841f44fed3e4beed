namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    /// <summary>
    /// Kind of recipient of an email.
    /// </summary>
    public enum RecipientType
    {
        /// <summary>
        /// The numeric values are fixed at 0, 1 and 2, so reordering or renumbering changes any
        /// stored or compared value.
        /// </summary>
        To = 0,
        Cc = 1,
        Bcc = 2
    }
}
