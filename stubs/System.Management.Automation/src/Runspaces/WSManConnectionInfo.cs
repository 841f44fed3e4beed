// Stand-in for the connection settings of a remote PowerShell runspace (WS-Management).
namespace System.Management.Automation.Runspaces
{
    public sealed class WSManConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
            ShellUri = shellUri;
            Credential = credential;
        }

        public Uri ConnectionUri { get; }
        public string ShellUri { get; }
        public PSCredential Credential { get; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public int MaximumConnectionRedirectionCount { get; set; }
        public bool NoMachineProfile { get; set; }
        public Remoting.ProxyAccessType ProxyAccessType { get; set; }
    }
}
