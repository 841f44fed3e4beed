// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An id in one of the formats ConvertId turns ids into, with the mailbox it belongs to.</summary>
    public class AlternateId : AlternateIdBase
    {
        public AlternateId(IdFormat format, string id, string mailbox)
            : base(format)
        {
            UniqueId = id;
            Mailbox = mailbox;
        }

        public string UniqueId { get; set; }
        public string Mailbox { get; set; }
    }
}
