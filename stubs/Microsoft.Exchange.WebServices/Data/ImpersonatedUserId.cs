// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }
    }
}
