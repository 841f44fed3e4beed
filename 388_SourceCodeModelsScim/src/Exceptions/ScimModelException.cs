/*
 * Exception that carries an HTTP status code and an optional ScimErrorKind with its message, so
 * callers can turn it into an error response. ScimPathErrors builds these for patch and filter
 * failures. Both values survive binary serialization because GetObjectData writes them and the
 * protected constructor reads them back.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace SourceCode.Models.Scim.Exceptions
{
    [Serializable]
    public class ScimModelException : Exception
    {
        public ScimModelException(string message, HttpStatusCode statuscode, ScimErrorKind? errorKind)
            : base(message)
        {
            StatusCode = statuscode;
            ErrorKind = errorKind;
        }

        public ScimModelException(string message, HttpStatusCode statuscode, ScimErrorKind? errorKind, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statuscode;
            ErrorKind = errorKind;
        }

        /// <summary>
        /// Reads back the two values under the same key names that GetObjectData writes. Renaming a
        /// key on one side only breaks deserialization.
        /// </summary>
        protected ScimModelException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            StatusCode = (HttpStatusCode)info.GetValue("StatusCode", typeof(HttpStatusCode));
            ErrorKind = (ScimErrorKind?)info.GetValue("ErrorKind", typeof(ScimErrorKind?));
        }

        public HttpStatusCode StatusCode { get; }

        public ScimErrorKind? ErrorKind { get; }

        /// <summary>
        /// Calls the base first so the message and inner exception are stored, then adds the status
        /// code and the nullable error kind.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("StatusCode", StatusCode, typeof(HttpStatusCode));
            info.AddValue("ErrorKind", ErrorKind, typeof(ScimErrorKind?));
        }
    }
}
