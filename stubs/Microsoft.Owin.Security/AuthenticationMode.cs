// Stand-in (see the project file): an active scheme authenticates every request, a passive one
// only when asked.
namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active = 0,
        Passive = 1
    }
}
