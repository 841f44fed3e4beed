// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    /// <summary>
    /// The HTTP sender a client may be given; the client's own is used when none is.
    /// </summary>
    public interface IHttpProvider
    {
    }
}
