/*
 * Connection health states, from online through broken or erroring to closed or awaiting
 * authentication.
 */
namespace SourceCode.Services.WebApi.HostingClient
{
    public enum ConnectionState
    {
        Online,
        Broken,
        HasErrors,
        Closed,
        AuthenticationRequired
    }
}
