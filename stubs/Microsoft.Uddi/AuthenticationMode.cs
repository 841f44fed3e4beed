// Stand-in for the UDDI SDK's ways of authenticating to the registry.
namespace Microsoft.Uddi
{
    public enum AuthenticationMode
    {
        None,
        WindowsAuthentication
    }
}
