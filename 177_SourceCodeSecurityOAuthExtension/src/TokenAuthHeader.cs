/*
 * Adds HTTP Basic client authentication to OAuth token and refresh requests and turns the token
 * endpoint's JSON reply into an OAuthToken. Both request hooks read client_id and client_secret
 * from the resource's token values and set the same Authorization header. Access tokens pass
 * through undecoded, and no object ID is derived from them. Logging happens only if Init found a
 * hosted logger.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.Security.OAuth.Extensions;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SourceCode.Security.OAuth.Extensions
{
  /// <summary>
  /// This is the default base implementation of the IHostableType, you may also choose to implement IHostableType using standard WCF hosting.
  /// </summary>
  public class TokenAuthHeader : OAuthExtensionBase, IHostableType
  {

    /// <summary>
    /// Stays null unless Init finds a hosted logger; every log call uses ?. so the methods still
    /// run without one.
    /// </summary>
    internal ILogger _logger;

    public override WebRequest CustomizeTokenWebRequest(WebRequest tokenRequest, OAuthResource oAuthResource)
    {
      _logger?.LogDebugMessage(GetType().ToString() + ".CustomizeTokenWebRequest", string.Format("Customize for {0}", tokenRequest.RequestUri));

      string clientId = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_id");

      string cientSecret = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_secret");

      // Basic credentials are "id:secret"; for example, client_id "abc" and client_secret "xyz"
      // give "abc:xyz".
      string customerValue = string.Format("{0}:{1}", clientId, cientSecret);
      // ASCII encoding turns any non-ASCII character into '?', so "abc:xyz" becomes "YWJjOnh5eg=="
      // and the header reads "Basic YWJjOnh5eg==".
      string encodedCustomerValue = Convert.ToBase64String(Encoding.ASCII.GetBytes(customerValue));

      tokenRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", encodedCustomerValue));
      _logger?.LogDebugMessage(GetType().ToString() + ".CustomizeTokenWebRequest", string.Format("Added authentication header for request"));

      return tokenRequest;
    }

    /// <summary>
    /// Refresh calls send the same Basic header as token calls, built from the same two token
    /// values.
    /// </summary>
    public override WebRequest CustomizeRefreshWebRequest(WebRequest tokenRequest, OAuthResource oAuthResource)
    {
      _logger?.LogDebugMessage(GetType().ToString() + ".CustomizeRefreshWebRequest", string.Format("Customize for {0}", tokenRequest.RequestUri));

      string clientId = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_id");

      string cientSecret = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_secret");

      string customerValue = string.Format("{0}:{1}", clientId, cientSecret);
      string encodedCustomerValue = Convert.ToBase64String(Encoding.ASCII.GetBytes(customerValue));

      tokenRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", encodedCustomerValue));
      _logger?.LogDebugMessage(GetType().ToString() + ".CustomizeRefreshWebRequest", string.Format("Added authentication header for request"));

      return tokenRequest;
    }

    /// <summary>
    /// The access token is returned unchanged.
    /// </summary>
    public override string DecodeAccessToken(string accessToken)
    {
      return accessToken;
    }

    public override OAuthToken DeserializeTokenResponse(WebResponse response)
    {

      // Process authentication response
      string responseString = null;
      // The whole response body is read as text before it is parsed as JSON; the using blocks
      // dispose the reader and the stream.
      using (Stream stream = response.GetResponseStream())
      using (StreamReader sr = new StreamReader(stream))
        responseString = sr.ReadToEnd();
      return OAuthToken.ReadJsonToObject(responseString);
    }

    /// <summary>
    /// No object ID is extracted; callers get an empty string.
    /// </summary>
    public override string GetObjectID(string accessToken)
    {
      return string.Empty;
    }

    #region IHostableType methods

    /// <summary>
    /// Checks for the service by the Logger type's name, then fetches it by the ILogger type.
    /// </summary>
    public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
    {
      // Attempt to load the logger
      if (serviceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
      {
        _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
      }
    }

    /// <summary>
    /// You should unload any private resources you may have loaded in this method.
    /// </summary>
    public void Unload()
    {
      // Do nothing
    }

    #endregion IHostableType methods

  }
}
