/*
 * Builds HttpResponseException and error HttpResponseMessage values for Web API actions, and all
 * of them go through one CreateResponse that wraps the message in an HttpError. Overloads that
 * take an exception first record it through a lazily obtained logger. A missing status code
 * becomes 500. Callers throw the returned exceptions, so Web API sends the embedded response
 * unchanged.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Scim.Logging;

namespace SourceCode.Web.Api.Scim
{
  internal static class ErrorHelper
  {
    private static IScimApiLogger _logger;

    /// <summary>
    /// The logger is cached in a static field shared by all requests. While an HttpContext exists
    /// it comes from the dependency resolver; otherwise a new ScimApiLogger with a fresh Guid is
    /// created. If resolution throws or the cast fails, the field stays null and the next access
    /// tries again.
    /// </summary>
    internal static IScimApiLogger Logger
    {
      get
      {
        if (_logger != null)
        {
          return _logger;
        }
        try
        {
          if (HttpContext.Current != null)
          {
            _logger = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IScimApiLogger)) as IScimApiLogger;
          }
          else
          {
            DevLog.Warn($"Unable to get logger from DependencyResolver; HttpContext is not available.");
            _logger = new ScimApiLogger(Guid.NewGuid());
          }
        }
        catch (Exception ex)
        {
          DevLog.Warn("Failed to get logger from DependencyResolver.\n{0}", ex);
        }
        return _logger;
      }
    }

    internal static HttpResponseException InvalidSerialNumber(HttpRequestMessage request, string parameterName)
    {
      // The resource format string receives the parameter name, formatted with invariant culture
      // so the text does not depend on the server locale.
      return BadRequest(request, string.Format(CultureInfo.InvariantCulture, Resources.HttpResponses.SerialNumberParameterFormatException, parameterName));
    }

    internal static HttpResponseException NotFound(HttpRequestMessage request, string message)
    {
      return new HttpResponseException(CreateResponse(request, HttpStatusCode.NotFound, message));
    }

    internal static HttpResponseException BadRequest(HttpRequestMessage request, string message)
    {
      return new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.BadRequest, message));
    }

    /// <summary>
    /// Throwing this ends the action with status 200 and the message in an HttpError body.
    /// </summary>
    internal static HttpResponseException NoActionTaken(HttpRequestMessage request, string message)
    {
      return new HttpResponseException(CreateResponse(request, HttpStatusCode.OK, message));
    }

    /// <summary>
    /// No request is available here, so the response is built by the raw fallback branch of
    /// CreateResponse.
    /// </summary>
    internal static HttpResponseException Unauthorized(string message, Exception exception)
    {
      return new HttpResponseException(CreateResponse(null, HttpStatusCode.Unauthorized, message, exception));
    }

    internal static HttpResponseMessage Unauthorized(HttpRequestMessage request, string message, Exception exception)
    {
      return CreateResponse(request, HttpStatusCode.Unauthorized, message, exception);
    }

    internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, Exception exception)
    {
      return CreateResponse(request, HttpStatusCode.InternalServerError, exception?.Message, exception);
    }

    internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, string message, Exception exception)
    {
      return CreateResponse(request, HttpStatusCode.InternalServerError, message, exception);
    }

    internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, HttpStatusCode? code, string message, Exception exception)
    {
      // The exception is recorded before the response is built. The null-conditional skips
      // recording when no logger could be obtained.
      Logger?.RecordExceptionInfo(exception, null);
      return CreateResponse(request, code, message);
    }

    internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, HttpStatusCode? code, string message)
    {
      var error = new HttpError(message);
      var httpStatusCode = code ?? HttpStatusCode.InternalServerError;

      // CreateErrorResponse needs the request for content negotiation. Without one, a plain-text
      // body holding only the message is returned, with the status name as the reason phrase; for
      // example, 401 gives 'Unauthorized'.
      if (request != null)
      {
        return request.CreateErrorResponse(httpStatusCode, error);
      }
      else
      {
        DevLog.Warn($"Request is NULL. Returning a raw {nameof(HttpResponseMessage)}");
        return new HttpResponseMessage(httpStatusCode)
        {
          ReasonPhrase = httpStatusCode.ToString("G"),
          Content = new StringContent(error.Message),
        };
      }

    }

    internal static HttpResponseException HttpResponseException(HttpRequestMessage request, HttpStatusCode code, string message)
    {
      return new HttpResponseException(request.CreateErrorResponse(code, message));
    }
  }
}
