/*
 * Delegation context values, numbered from 1, so default 0 names none.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public enum DelegationContext : ushort
    {
        ClientKerberos = 1,
        ClientAny,
        ClientWindows,
        Local,
    }
}
