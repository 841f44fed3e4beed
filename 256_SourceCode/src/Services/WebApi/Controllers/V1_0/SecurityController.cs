/*
 * Returns the security provider details reported by the host server and is hidden from API
 * documentation. On each call, Get builds a fresh SecurityManagementServer from the
 * "CALRELIO.HostServer" connection string and returns its GetSecurityDetail result unchanged.
 */
namespace SourceCode.Services.WebApi.Controllers.V1_0
{
  using System.Collections.Generic;
  using System.Web.Configuration;
  using System.Web.Http;
  using System.Web.Http.Description;
  using SourceCode.Services.WebApi.HostingClient;
  using SourceCode.Services.WebApi.Models;

  /// <summary>
  /// A controller to retrieve the security provider details.
  /// </summary>
  [ApiExplorerSettings(IgnoreApi = true)]
  public class SecurityController : ApiController
  {
    /// <summary>
    /// Fetches and returns the  Provider details.
    /// </summary>
    /// <returns>The security provider details.</returns>
    public IEnumerable<SecurityProvider> Get()
    {
      // Nothing is cached between calls, so every request reads the connection string and
      // constructs a new server object.
      var securityManagementServer = new SecurityManagementServer(WebConfigurationManager.ConnectionStrings["CALRELIO.HostServer"].ConnectionString, true);
      return securityManagementServer.GetSecurityDetail();
    }
  }
}
