/*
 * Answers every request it guards with 401 Unauthorized and a WWW-Authenticate challenge, without
 * ever looking at the credentials sent. OnAuthorization hands straight to Challenge. Challenge
 * picks Basic or Bearer from the "useAAD" app setting and builds the Bearer authorization URI from
 * "AADAuthorizationURL" and "tenantDomain".
 */
namespace SourceCode.Services.WebApi.Attributes
{
  using System;
  using System.Configuration;
  using System.Net;
  using System.Net.Http;
  using System.Web.Http.Controllers;
  using System.Web.Http.Filters;

  /// <summary>
  ///   An authentication filter attribute, used on API methods to verify authentication headers and returns 401 authorize
  ///   headers.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
  public class AlwaysChallengeFilterAttribute : AuthorizationFilterAttribute
  {
    /// <summary>
    /// Sends an authorize challenge
    /// </summary>
    /// <param name="actionContext">The <see cref="HttpActionContext"/> object.</param>
    public override void OnAuthorization(HttpActionContext actionContext)
    {
      Challenge(actionContext);
    }

    /// <summary>
    /// Performs the authorization challenge
    /// </summary>
    /// <param name="actionContext">The <see cref="HttpActionContext"/> object.</param>
    private void Challenge(HttpActionContext actionContext)
    {
      // The DNS-safe host (IPv6 brackets removed) becomes the Basic realm, so the realm is
      // whatever host name the client used in the request.
      var host = actionContext.Request.RequestUri.DnsSafeHost;
      actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);

      // An absent "useAAD" setting gives a null string, which Convert.ToBoolean turns into false,
      // so Basic is the default; any value other than true/false (case-insensitive) throws
      // FormatException here.
      if (!Convert.ToBoolean(ConfigurationManager.AppSettings["useAAD"]))
      {
        actionContext.Response.Headers.Add("WWW-Authenticate", string.Format("Basic realm=\"{0}\"", host));
      }
      else
      {
        // Only an exact, case-sensitive match on the common endpoint is swapped for the
        // tenant-specific endpoint built from "tenantDomain"; any other configured URL is sent
        // unchanged.
        if (ConfigurationManager.AppSettings["AADAuthorizationURL"] == "https://login.windows.net/common")
        {
          actionContext.Response.Headers.Add("WWW-Authenticate", string.Format("Bearer authorization_uri=\"{0}\", error=\"{1}\", error_description=\"{2}\"", "https://login.windows.net/" + ConfigurationManager.AppSettings["tenantDomain"], "invalid_token", "The access token is missing"));
        }
        else
        {
          actionContext.Response.Headers.Add("WWW-Authenticate", string.Format("Bearer authorization_uri=\"{0}\", error=\"{1}\", error_description=\"{2}\"", ConfigurationManager.AppSettings["AADAuthorizationURL"], "invalid_token", "The access token is missing"));
        }
      }
    }
  }
}
