namespace SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010
{
    using System.Collections.Generic;
    using System.Management.Automation;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// Reads the Exchange 2010, 2013 and 2016 organization through the server's remote management
    /// shell.
    /// </summary>
    public class ShellHelper : ShellHelperBase
    {
        public ShellHelper(ServiceConfiguration serviceConfiguration) : base(serviceConfiguration) { }

        /// <summary>
        /// The Guid, Name and ServerRole of each Exchange server.
        /// </summary>
        public List<Dictionary<string, object>> GetExchangeServer()
        {
            return Invoke<List<Dictionary<string, object>>, string>((x, s) =>
                ExtractPropertiesAndValues(x.ExecuteCommand(new PSCommand()
                    .AddCommand("Get-ExchangeServer")
                    .AddParameter("DomainController", x.DomainController)),
                    new HashSet<string> { "Guid", "Name", "ServerRole" }), null);
        }

        /// <summary>
        /// The Guid, Name and Identity of each mailbox database of the server.
        /// </summary>
        public List<Dictionary<string, object>> GetMailboxDatabase(string serverName)
        {
            return Invoke<List<Dictionary<string, object>>, string>((x, s) =>
                ExtractPropertiesAndValues(x.ExecuteCommand(new PSCommand()
                    .AddCommand("Get-MailboxDatabase")
                    .AddParameter("Server", s)
                    .AddParameter("DomainController", x.DomainController)),
                    new HashSet<string> { "Guid", "Name", "Identity" }), serverName);
        }
    }
}
