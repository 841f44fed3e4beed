// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A collection property that knows whether it was changed since it was read.</summary>
    internal interface IChangeTracked
    {
        bool IsChanged { get; set; }
    }
}
