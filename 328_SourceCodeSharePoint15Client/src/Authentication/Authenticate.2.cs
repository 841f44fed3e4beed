/*
 * Builds SharePoint client contexts for three sign-in modes: no explicit credentials, a user name
 * with a password, or an OAuth access token. A password goes either to the Office 365 claims
 * helper or into a network credential. Each basic context is an ErrorTrackingClientContext with
 * the same request handler attached, so every request it sends carries a header that declines
 * forms-based authentication. A static check validates online credentials against the site's root
 * address.
 */
using System;
using System.Net;
using System.Security;
using Microsoft.SharePoint.Client;
using SourceCode.Web.Utilities;

namespace SourceCode.SharePoint15.Client.Authentication
{
  public class Authenticate
  {
    public ClientContext GetAuthenticatedContext(string siteUrl)
    {
      var context = getBasicContext(siteUrl);
      return context;
    }

    /// <summary>
    /// When office365 is false, the password is passed on as a Windows network credential, with any
    /// domain prefix split off the user name first.
    /// </summary>
    public ClientContext GetAuthenticatedContext(string siteUrl, string username, SecureString password, bool office365)
    {
      if (office365) {
        var office365ClaimContext = new Office365ClaimClientContext();
        var context = office365ClaimContext.GetOffice365ClaimContext(siteUrl, username, password);
        return context;
      }

      return getBasicContext(siteUrl, username, password);
    }

    public ClientContext GetAuthenticatedContext(string siteUrl, string accessToken)
    {
      var onlineClaimContext = new OAuthClientContext();
      var context = onlineClaimContext.GetOAuthClientContext(siteUrl, accessToken);
      return context;
    }

    #region Private Builder Functions

    private ClientContext getBasicContext(string siteUrl)
    {
      var context = new ErrorTrackingClientContext(siteUrl);
      context.ExecutingWebRequest += ctx_ExecutingWebRequest;
      return context;
    }

    private ClientContext getBasicContext(string siteUrl, string username, SecureString password)
    {
      if (username.Contains(@"\")) {
        var userArray = username.Split(new[] { '\\' });
        var domain = userArray.GetValue(0).ToString();
        username = userArray.GetValue(1).ToString();

        return getBasicContext(siteUrl, username, password, domain);
      }

      var context = new ErrorTrackingClientContext(siteUrl) {
        Credentials = new NetworkCredential(username, K2SecureString.ToString(password))
      };
      context.ExecutingWebRequest += ctx_ExecutingWebRequest;

      return context;
    }

    private ClientContext getBasicContext(string siteUrl, string username, SecureString password, string domain)
    {
      var context = new ErrorTrackingClientContext(siteUrl) {
        Credentials = new NetworkCredential(username, K2SecureString.ToString(password), domain)
      };
      context.ExecutingWebRequest += ctx_ExecutingWebRequest;

      return context;
    }

    /// <summary>
    /// Runs before each request of every basic context; if adding the header fails, the error is
    /// rethrown with a resource message and the original kept as the inner exception.
    /// </summary>
    private void ctx_ExecutingWebRequest(object sender, WebRequestEventArgs e)
    {
      try {
        e.WebRequestExecutor.RequestHeaders.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
      } catch (Exception exc) {
        throw new Exception(Properties.Resources.error_SettingAuthHeader, exc);
      }
    }

    #endregion

    public static bool IsValidOnlineCredentials(string username, string password, string siteUrl)
    {
      var o365ClaimsHelper = new MsOnlineClaimsHelper(username, password, new Uri(new Uri(siteUrl), "/").ToString());
      return o365ClaimsHelper.IsValidCredentials;
    }
  }
}
