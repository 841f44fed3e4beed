using System;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.Security.Claims
{
  public partial class ClaimsManagementService
  {

    /// <summary>
    /// Refresh the runtime claims configuration.
    /// </summary>
    /// <param name="broadcast">true to broadcast this change to other servers; else false.</param>
    public void RefreshClaimsConfig(bool broadcast)
    {
      // first reload the claims config
      _securityManager.LoadClaimsConfigFromDB();

      // Remote servers are sent false, so they reload without rebroadcasting. This prevents an
      // endless echo of refresh messages across the farm.
      if (broadcast)
      {
        // broadcast a message to each of the servers
        _loadBalancedServerManager.BroadcastMessage("SourceCode.Security.Claims.ClaimsManagement", "RefreshClaimsConfig", new object[] { false }, new Type[] { typeof(bool) }, DateTime.Now, 0, false);
      }
    }

  }
}
