/*
 * Exception that carries an HttpResponseFacade so a caller can read the status code and message of
 * an HTTP reply. MethodExecutionException reads this response when it builds its own message, and
 * GetObjectData stores the response under the key "HttpResponse".
 */
using System;
using System.Runtime.Serialization;
using System.Web;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions
{
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "Exception requires HTTP data")]
    public class AlternateResponseException : Exception
    {
        public AlternateResponseException(HttpResponseFacade httpResponse)
        {
            _httpResponse = httpResponse;
        }

        public AlternateResponseException()
        {
        }

        protected AlternateResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) { throw new ArgumentNullException("info"); }

            info.AddValue("HttpResponse", HttpResponse);

            base.GetObjectData(info, context);
        }

        private readonly HttpResponseFacade _httpResponse;

        public HttpResponseFacade HttpResponse
        {
            // Falls back to a new empty facade when the parameterless or serialization constructor
            // was used, so readers such as MethodExecutionException.SetMessage can read StatusCode
            // and Message without a null check.
            get { return _httpResponse ?? new HttpResponseFacade(); }
        }
    }
}
