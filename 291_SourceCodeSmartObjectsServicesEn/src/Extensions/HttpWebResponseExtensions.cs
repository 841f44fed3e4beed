/*
 * Detects an HTTP 401 response whose WWW-Authenticate header asks for Basic authentication. A
 * non-HTTP response or any other status gives false.
 */
using System;
using System.Net;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class HttpWebResponseExtensions
  {
    public static bool IsRequestingBasicAuthentication(this WebResponse response)
    {
      if (!(response is HttpWebResponse httpResponse) || httpResponse.StatusCode != HttpStatusCode.Unauthorized)
      {
        return false;
      }

      var authenticationHeader = httpResponse.GetResponseHeader("WWW-Authenticate");
      // Compares against the prefix "Basic " including the space, ignoring case, so a header for
      // another scheme does not match.
      return !string.IsNullOrWhiteSpace(authenticationHeader) && authenticationHeader.StartsWith($"Basic{' '}", StringComparison.OrdinalIgnoreCase);
    }
  }
}
