/*
 * Connects the claims service to the hosting server: Init takes the logger, security manager and
 * load-balanced server manager, which the claims-config refresh relies on. The event, session and
 * key members accept calls but do nothing, and claim-type calls pass straight to the data service.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Security.Claims
{
    public partial class ClaimsManagementService : IHostableService
    {
        #region IHostableService Members

        /// <summary>
        /// The accessors are empty, so any handler attached here is dropped and never raised.
        /// </summary>
        public event ServiceEvent serviceEvent { add { } remove { } }

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
          // Get Services
          _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(Logger).ToString());
          // Both managers must be set before any change that refreshes the claims config, because
          // that refresh uses them.
          _securityManager = serverMarshaling.GetSecurityManagerContext();
          _loadBalancedServerManager = serviceMarshalling.GetLoadBalancedServerManagerContext();

          _logger.LogMessage(string.Format("{0}.Init", this.GetType().ToString()), 1006L, new string[] { this.GetType().ToString() });
        }

        public void Unload()
        {
           
        }


        #endregion

        #region IService Members

        public void RegisterSession(string sessionCookie)
        {
            //Not implemented.
        }

        public void RegisterRSAKeyPair(string xmlKeyPair, int keySize)
        {
        }

        public bool RequiresAuthenticaton()
        {
            return true;
        }

        public void SetSessionManager(ISessionManager sessionManager)
        {
        }

        #endregion

        #region Claim Types

        public bool AddClaimType(string claimType)
        {
          return _dataService.AddClaimType(claimType);
        }

        public List<string> GetClaimTypes()
        {
          return _dataService.GetClaimTypes();
        }

        #endregion
    }
}
