namespace SourceCode.Forms.AppFramework.Runtime
{
    /// <summary>
    /// The type of e-mail being sent.
    /// </summary>
    internal enum MailType
    {
        /// <summary>
        /// The e-mail is about a form rather than the system.
        /// </summary>
        Forms,
        /// <summary>
        /// The e-mail concerns the system rather than a form.
        /// </summary>
        System
    }
}
