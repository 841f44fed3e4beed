/*
 * Loads environment settings for the current web user from the host named in appSettings. The
 * constructor builds an integrated primary-login connection string from HostName and HostPort. It
 * impersonates the Windows caller unless the identity is a federated claims identity, loads the
 * settings manager, and ends impersonation before returning. Callers then read the loaded manager
 * through EnvironmentSettingsManager until Dispose releases it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Viewflow.HTML5Viewer.Web.Identity
{
    public class EnvironmentSettingsServer : IDisposable
    {
        private SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager _environmentManager;
        private WindowsImpersonationContext _wic;
        public SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                return _environmentManager;
            }
        }
        public EnvironmentSettingsServer()
        {
            var connectionString = new SCConnectionStringBuilder()
            {
                Host = System.Configuration.ConfigurationManager.AppSettings["HostName"].ToString(),
                Port = UInt32.Parse(System.Configuration.ConfigurationManager.AppSettings["HostPort"].ToString()),
                Authenticate = true,
                Integrated = true,
                IsPrimaryLogin = true
            };

            // Read before the try, so impersonation below covers only creating and loading the
            // settings manager.
            var identity = System.Web.HttpContext.Current.User.Identity;
            try
            {
                if (!IdentityHelper.IsClaimsIdentity(identity))
                {
                    _wic = ((WindowsIdentity)identity).Impersonate();
                }
                _environmentManager = new EnvironmentSettingsManager(false, false);
                _environmentManager.ConnectionString = connectionString.ConnectionString;
                _environmentManager.InitializeSettingsManager(false);

                // Local initialization runs first. Only when it leaves no environment templates
                // and a connection string is set does the code connect, reload with true and
                // disconnect again, so no server connection stays open after construction.
                if (!string.IsNullOrEmpty(_environmentManager.ConnectionString) && (_environmentManager.EnvironmentTemplates.Count <= 0))
                {
                    _environmentManager.ConnectToServer();
                    _environmentManager.InitializeSettingsManager(true);
                    _environmentManager.Disconnect();
                }
            }
            finally
            {
                // Runs whether loading succeeds or throws, so the constructor never returns or
                // throws while still impersonating.
                if (_wic != null)
                {
                    //Return to original user context
                    _wic.Undo();
                    _wic.Dispose();
                }
            }
        }
        public void Dispose()
        {
            //Release managed environment settings server resources
            if(_environmentManager != null)
                _environmentManager.Dispose();
        }
    }
}
