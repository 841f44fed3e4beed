// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class ItemId
    {
        public ItemId(string uniqueId, string changeKey = null)
        {
            UniqueId = uniqueId;
            ChangeKey = changeKey;
        }

        public string UniqueId { get; private set; }
        public string ChangeKey { get; private set; }
    }
}
