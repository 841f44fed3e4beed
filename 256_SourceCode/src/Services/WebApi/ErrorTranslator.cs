/*
 * Turns an exception raised while handling a Web API request into an HttpResponseException whose
 * body carries the exception's message. Reflection wrappers are unwrapped first, so the inner
 * exception decides both the message and the status. The status comes from a map keyed by
 * exception type, and any type that is not listed gives 500.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;

namespace SourceCode.Services.WebApi
{
    public class ErrorTranslator : ITranslateErrors
    {
        /// <summary>
        /// The map is static, and every constructor call rebuilds it.
        /// </summary>
        private static IDictionary<Type, HttpStatusCode> _errorCodeDictionary = new Dictionary<Type, HttpStatusCode>();

        public ErrorTranslator()
        {
            MapTypesToErrorStatus();
        }

        private static void MapTypesToErrorStatus()
        {
            _errorCodeDictionary = new Dictionary<Type, HttpStatusCode>
            {
                { typeof(UnauthorizedAccessException), HttpStatusCode.Unauthorized }
            };
        }

        public HttpResponseException TranslateForRequest(Exception exception, HttpRequestMessage request)
        {
            exception = FindActualException(exception);
            var error = new HttpError { { "Message", exception.Message } };
            var statusCode = GetStatusCode(exception);
            return new HttpResponseException(request.CreateErrorResponse(statusCode, error));
        }

        private Exception FindActualException(Exception exception)
        {
            // This unwraps nested TargetInvocationException layers one at a time and stops at a
            // wrapper that has no inner exception.
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }

        private HttpStatusCode GetStatusCode(Exception exception)
        {
            var exceptionType = exception.GetType();
            // The type must match exactly, so a subclass of UnauthorizedAccessException gets 500
            // and not 401.
            if (_errorCodeDictionary.ContainsKey(exceptionType))
            {
                return _errorCodeDictionary[exceptionType];
            }
            return HttpStatusCode.InternalServerError;
        }
    }
}
