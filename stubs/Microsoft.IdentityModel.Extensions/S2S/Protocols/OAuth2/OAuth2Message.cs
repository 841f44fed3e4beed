// Stand-in for SharePoint's server-to-server token library (not served): an OAuth2 message.
namespace Microsoft.IdentityModel.S2S.Protocols.OAuth2
{
    public abstract class OAuth2Message
    {
    }
}
