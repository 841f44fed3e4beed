using System;

namespace SourceCode.Workflow.Client
{
    public partial class Connection
    {
        /// <summary>
        /// Kerberos needs the server in a domain. After a Windows logon, a server that reports it is
        /// outside one and allows no fallback cannot serve the connection. Servers older than the
        /// domain flag report fallback enabled, so they pass.
        /// </summary>
        private void DoKerberosCheck()
        {
            string package = m_Setup.ConnectionParameters[ConnectionSetup.ParamKeys.SecurityPackage];
            bool kerberos = string.IsNullOrEmpty(package) || package.IndexOf("Kerberos", StringComparison.OrdinalIgnoreCase) >= 0;
            if (m_InternalConnection.m_UsedSSPI && kerberos && !m_InternalConnection.IsPartOfDomain && !m_InternalConnection.IsFallbackEnabled)
            {
                Close();
                throw new ClientException("The server is not part of a domain, so Kerberos authentication cannot be used, and it does not allow falling back to NTLM.");
            }
        }
    }
}
