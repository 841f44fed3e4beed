// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2013,
    }
}
