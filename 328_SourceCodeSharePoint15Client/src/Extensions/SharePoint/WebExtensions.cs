/*
 * Resolves a name to a principal in a single server round trip. It first asks for a site group of
 * that name. If the server raises an error inside the exception handling scope, it falls back to
 * ensuring a user of that name.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client.Extensions.SharePoint
{
    // SourceCode.Web (the password helper) would hide the SharePoint web here.
    using Web = Microsoft.SharePoint.Client.Web;

  public static class WebExtensions
  {
    public static Principal GetUserOrGroupByName(this Web web, string name)
    {
      ExceptionHandlingScope exceptionHandlingScope = new ExceptionHandlingScope(web.Context);
      Principal principal;
      Principal user;

      using (exceptionHandlingScope.StartScope())
      {
        using (exceptionHandlingScope.StartTry())
        {
          principal = web.SiteGroups.GetByName(name);
        }

        using (exceptionHandlingScope.StartCatch())
        {
          user = web.EnsureUser(name);
        }
      }

      web.Context.ExecuteQuery();

      // HasException is only known once ExecuteQuery returns, so the user fallback is chosen here
      // rather than inside the catch block.
      if (exceptionHandlingScope.HasException)
      {
        principal = user;
      }

      return principal;
    }
  }
}
