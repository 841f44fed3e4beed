// Stand-in for the ways a remote PowerShell connection signs in.
namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism
    {
        Default,
        Basic,
        Negotiate,
        NegotiateWithImplicitCredential,
        Credssp,
        Digest,
        Kerberos
    }
}
