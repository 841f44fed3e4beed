using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Workflow.Logging;
using SourceCode.Web.Api.Workflow.Resources;

namespace SourceCode.Web.Api.Workflow
{
    /// <summary>
    /// Builds the error responses of the workflow API: the HttpResponseException that ends a
    /// request with a status and a message, and the response for an exception, which is logged
    /// first.
    /// </summary>
    internal static class ErrorHelper
    {
        private static IWorkflowApiLogger _logger;

        /// <summary>
        /// The logger the dependency resolver holds, kept once found; null when it holds none.
        /// </summary>
        internal static IWorkflowApiLogger Logger
        {
            get
            {
                if (_logger != null)
                {
                    return _logger;
                }

                try
                {
                    _logger = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IWorkflowApiLogger)) as IWorkflowApiLogger;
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
            return BadRequest(request, string.Format(CultureInfo.InvariantCulture, HttpResponses.SerialNumberParameterFormatException, parameterName));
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
        /// Ends the request with 200 and a message: the action had nothing to do.
        /// </summary>
        internal static HttpResponseException NoActionTaken(HttpRequestMessage request, string message)
        {
            return new HttpResponseException(CreateResponse(request, HttpStatusCode.OK, message));
        }

        /// <summary>
        /// Ends the request with 400 and the model state, in which the missing field is marked
        /// under its key.
        /// </summary>
        internal static HttpResponseException FieldRequired(HttpActionContext actionContext, string key, string fieldName)
        {
            actionContext.ModelState.AddModelError(key, string.Format(CultureInfo.InvariantCulture, HttpResponses.ModelStateFieldRequired, fieldName));
            return new HttpResponseException(actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, actionContext.ModelState));
        }

        internal static HttpResponseException Unauthorized(string message, Exception exception)
        {
            return new HttpResponseException(CreateResponse(null, HttpStatusCode.Unauthorized, message, exception));
        }

        internal static HttpResponseMessage Unauthorized(HttpRequestMessage request, string message, Exception exception)
        {
            return CreateResponse(request, HttpStatusCode.Unauthorized, message, exception);
        }

        /// <summary>
        /// An ApiException answers with the status it carries; any other exception with 500.
        /// </summary>
        internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, Exception exception)
        {
            return CreateResponse(request, (exception as ApiException)?.HttpStatusCode ?? HttpStatusCode.InternalServerError, exception?.Message, exception);
        }

        internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, string message, Exception exception)
        {
            return CreateResponse(request, HttpStatusCode.InternalServerError, message, exception);
        }

        internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, HttpStatusCode? code, string message, Exception exception)
        {
            Logger?.RecordExceptionInfo(exception);
            return CreateResponse(request, code, message);
        }

        /// <summary>
        /// A null code is 500. Without a request there is no content negotiation: the message goes
        /// out as plain text.
        /// </summary>
        internal static HttpResponseMessage CreateResponse(HttpRequestMessage request, HttpStatusCode? code, string message)
        {
            var status = code ?? HttpStatusCode.InternalServerError;
            if (request != null)
            {
                return request.CreateErrorResponse(status, new HttpError(message));
            }

            DevLog.Warn($"Request is NULL. Returning a raw {nameof(HttpResponseMessage)}");
            return new HttpResponseMessage(status)
            {
                ReasonPhrase = status.ToString("G"),
                Content = new StringContent(message ?? string.Empty),
            };
        }

        internal static HttpResponseException HttpResponseException(HttpRequestMessage request, HttpStatusCode code, string message)
        {
            return new HttpResponseException(request.CreateErrorResponse(code, message));
        }
    }
}
