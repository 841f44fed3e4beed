/*
 * Checks a REST call's outcome. A completed transport with a 2xx status from the response facade
 * passes. Anything else becomes an HttpException carrying that status and a message merged from
 * the REST response and the facade.
 */
using System;
using System.Net;
using System.Web;
using RestSharp;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class RestResponseExtensions
  {
    public static void ValidateDefault(this IRestResponse response, HttpResponseFacade httpResponse)
    {
      if (httpResponse == default(HttpResponseFacade))
      {
        throw new ArgumentNullException(nameof(httpResponse));
      }

      if (response == default(IRestResponse))
      {
        throw new ArgumentNullException(nameof(response));
      }

      // The status code is read from the facade, not the REST response. For example, 204 passes,
      // while 302 or 404 throws.
      if (response.ResponseStatus == ResponseStatus.Completed && httpResponse.StatusCode >= (int)HttpStatusCode.OK && httpResponse.StatusCode < (int)HttpStatusCode.MultipleChoices)
      {
        return;
      }

      throw new HttpException(httpResponse.StatusCode, GetErrorMessage(response, httpResponse), response.ErrorException);
    }

    internal static string GetErrorMessage(this IRestResponse response, HttpResponseFacade httpResponse)
    {
      string errorMessage;
      if (response.ErrorException != default(Exception))
      {
        // For a WebException with an inner exception, the inner message follows the outer one with
        // its trailing periods trimmed, so "Failed." and "Timed out" give "Failed. Timed out".
        errorMessage = response.ErrorException is WebException && response.ErrorException.InnerException != default(Exception) ? $"{response.ErrorMessage.TrimEnd('.')}. {response.ErrorException.InnerException.Message}" : response.ErrorMessage;
      }
      else
      {
        // Without an exception, the HTTP status description is used.
        errorMessage = response.StatusDescription;
      }

      // With no facade message, the REST-derived message is returned as it is.
      if (string.IsNullOrWhiteSpace(httpResponse.Message))
      {
        return errorMessage;
      }

      // When both messages exist and differ ignoring case, the facade message leads with the other
      // in parentheses. Otherwise the facade message alone is returned.
      return !string.IsNullOrWhiteSpace(errorMessage) && !string.IsNullOrEmpty(errorMessage) && !errorMessage.Equals(httpResponse.Message, StringComparison.OrdinalIgnoreCase) ? $"{httpResponse.Message} ({errorMessage})" : httpResponse.Message;
    }
  }
}
