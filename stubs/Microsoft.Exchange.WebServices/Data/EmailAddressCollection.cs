// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class EmailAddressCollection : ComplexPropertyCollection<EmailAddress>
    {
        public EmailAddress Add(string smtpAddress)
        {
            var address = new EmailAddress(smtpAddress);
            Add(address);
            return address;
        }

        public EmailAddress Add(string name, string smtpAddress)
        {
            var address = new EmailAddress(name, smtpAddress);
            Add(address);
            return address;
        }
    }
}
