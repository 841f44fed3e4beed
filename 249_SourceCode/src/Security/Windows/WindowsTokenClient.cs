using System;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceModel;
using SourceCode.Security.Web.Properties;

namespace SourceCode.Security.Windows
{
    /// <summary>
    /// Logs a user on by UPN, without a password, through the Windows token service that serves
    /// IS4UService on this machine; the setting WindowsTokenService.Address names its endpoint.
    /// </summary>
    public static class WindowsTokenClient
    {
        private static readonly string ServiceAddress = ConfigurationManager.AppSettings["WindowsTokenService.Address"] ?? "net.pipe://localhost/s4u";

        /// <summary>
        /// The identity of the user; the service hands the logon token into this process.
        /// </summary>
        public static WindowsIdentity UpnLogon(string upn)
        {
            if (String.IsNullOrEmpty(upn))
                throw new ArgumentException(String.Format(Resources.UpnNullOrEmpty, upn), "upn");

            var factory = new ChannelFactory<IS4UService>(new NetNamedPipeBinding(), new EndpointAddress(ServiceAddress));
            try
            {
                IntPtr token = factory.CreateChannel().UpnLogon(upn, Process.GetCurrentProcess().Id);
                if (token == IntPtr.Zero)
                    throw new InvalidOperationException(Resources.SecurityGetTokenFailed);
                return new WindowsIdentity(token);
            }
            catch (EndpointNotFoundException ex)
            {
                throw new InvalidOperationException(Resources.WindowsTokenServiceNotRunning, ex);
            }
            finally
            {
                factory.Abort();
            }
        }

        /// <summary>
        /// The impersonation level of the given Windows token.
        /// </summary>
        public static TokenImpersonationLevel GetTokenLevel(IntPtr token)
        {
            using (WindowsIdentity identity = new WindowsIdentity(token))
                return identity.ImpersonationLevel;
        }
    }
}
