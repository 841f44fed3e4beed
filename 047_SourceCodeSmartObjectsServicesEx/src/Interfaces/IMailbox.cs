namespace SourceCode.SmartObjects.Services.ExchangeAdminService.Interfaces
{
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// The Exchange mailbox service object: enables and disables the mailbox of an existing
    /// directory user.
    /// </summary>
    public interface IMailbox
    {
        ServiceConfiguration ServiceConfiguration { get; set; }

        string MailboxDatabaseIdentity { get; set; }

        string UserIdentity { get; set; }

        IMailbox EnableMailbox();

        IMailbox DisableMailbox();
    }
}
