// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class ConversationId : ServiceId
    {
        public ConversationId(string uniqueId)
            : base(uniqueId, null)
        {
        }

        internal override string XmlElementName
        {
            get { return "ConversationId"; }
        }
    }
}
