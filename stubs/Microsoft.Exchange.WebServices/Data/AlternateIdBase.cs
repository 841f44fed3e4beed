// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class AlternateIdBase
    {
        internal AlternateIdBase(IdFormat format)
        {
            Format = format;
        }

        public IdFormat Format { get; set; }
    }
}
