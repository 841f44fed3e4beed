/*
 * Exception for a failed call to a service object method. It records the object and method, and
 * builds its message from the innermost non-reflection exception. HTTP failures, whether an
 * HttpException or an AlternateResponseException, add their status code and text to the message.
 * Other inner exceptions add only their message. GetDetails gives a short "Object.Method()" label
 * for logs.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions
{
    [Serializable]
    internal class MethodExecutionException : RestBrokerException
    {
        /// <summary>
        /// Passes a null message, so the text comes only from the inner exception's HTTP details or
        /// message.
        /// </summary>
        public MethodExecutionException(ServiceObject serviceObject, Method method, Exception innerException = null)
            : this(serviceObject, method, null, innerException)
        {
        }

        public MethodExecutionException(ServiceObject serviceObject, Method method, String message, Exception innerException = null)
            : this(message, innerException)
        {
            // The base constructor has already called SetMessage before these two assignments, so
            // the message cannot include the object or method; GetDetails supplies them instead.
            ExecutedObject = serviceObject;
            ExecutedMethod = method;
        }

        private MethodExecutionException(String message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        protected MethodExecutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Method ExecutedMethod { get; private set; }
        public ServiceObject ExecutedObject { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) { throw new ArgumentNullException("info"); }

            info.AddValue("ExecutedMethod", ExecutedMethod);
            info.AddValue("ExecutedObject", ExecutedObject);
            base.GetObjectData(info, context);
        }

        protected override void SetMessage(String message, Exception innerException)
        {
            // Unwraps TargetInvocationException layers first, so a failure thrown through
            // reflection still shows its HTTP status.
            var exception = GetRealException(innerException);
            if (exception is HttpException)
            {
                var httpException = exception as HttpException;
                // For example, message "Call failed" with an HTTP 404 "Not Found" gives "Call
                // failed (HTTP 404 - Not Found)".
                AppendToMessage("{0} (HTTP {1} - {2})", message, httpException.GetHttpCode(), httpException.Message);
                return;
            }
            if (exception is AlternateResponseException)
            {
                var httpResponse = ((AlternateResponseException)exception).HttpResponse;
                AppendToMessage("{0} (HTTP {1} - {2})", message, httpResponse.StatusCode, httpResponse.Message);
                return;
            }
            if (exception == null)
            {
                // Using the "{0}" template with one argument lets a null message format as an
                // empty string instead of tripping the blank-template check.
                AppendToMessage("{0}", message);
                return;
            }
            AppendToMessage(exception, message);
        }

        /// <summary>
        /// With object "Orders" and method "List" this returns "Orders.List()"; if both are null,
        /// Concat treats them as empty and gives ".()".
        /// </summary>
        public String GetDetails()
        {
            var smoName = ExecutedObject?.Name;
            var methodName = ExecutedMethod?.Name;
            return string.Concat(smoName, '.', methodName, "()");
        }
    }
}
