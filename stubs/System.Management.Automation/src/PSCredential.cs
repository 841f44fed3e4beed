// Stand-in for a PowerShell credential: a user name and its password.
using System.Security;

namespace System.Management.Automation
{
    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public SecureString Password { get; }
    }
}
