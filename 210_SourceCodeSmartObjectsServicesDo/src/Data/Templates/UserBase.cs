namespace SourceCode.SmartObjects.Services.DocuSign.Data.Templates
{
    /// <summary>
    /// Minimal user identity reused for template owners and modifiers.
    /// </summary>
    public class UserBase
    {
        /// <summary>
        /// Gets or sets the email for this user.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the id of this user.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the username of this user.
        /// </summary>
        public string UserName { get; set; }
    }
}
