// Stand-in (see the project file): the application's hooks into bearer authentication; none is
// called here.
namespace Microsoft.Owin.Security.OAuth
{
    public interface IOAuthBearerAuthenticationProvider
    {
    }
}
