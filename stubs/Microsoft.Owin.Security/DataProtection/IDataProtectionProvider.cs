// Stand-in (see the project file): makes the protector of the purposes given.
namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }
}
