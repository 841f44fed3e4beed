// Stand-in (see the project file): protects and unprotects data for one purpose; SignalR's
// protected data calls it when the host hands it a protection provider.
namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);

        byte[] Unprotect(byte[] protectedData);
    }
}
