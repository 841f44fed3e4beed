using System;
using System.Text.Json.Serialization;

namespace SourceCode.PdfConverter.Api.Controllers.Models
{
    /// <summary>
    /// API Error
    /// </summary>
    public struct ApiError : IEquatable<ApiError>
    {
        /// <summary>
        /// Identifier that can be used to support diagnosing an issue with this converter
        /// </summary>
        [JsonPropertyName("requestId")]
        public string RequestId { get; set; }

        /// <summary>
        /// Error Message
        /// </summary>
        [JsonPropertyName("message")]
        public string Message { get; set; }

        /// <summary>
        /// A user-friendly error message
        /// </summary>
        [JsonPropertyName("friendlyMessage")]
        public string FriendlyMessage { get; set; }

        /// <summary>
        /// Only Populated in Debug Mode
        /// </summary>
        [JsonPropertyName("stackTrace")]
        public string StackTrace { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiError"/> struct
        /// </summary>
        /// <param name="requestId">Identifier that can be used to support diagnosing an issue with this converter</param>
        /// <param name="message">Error Message</param>
        /// <param name="friendlyMessage">A user-friendly error message</param>
        /// <param name="stackTrace">Only Populated in Debug Mode</param>
        /// <returns>API Error</returns>
        public ApiError(string requestId, string message = null, string friendlyMessage = null, string stackTrace = null)
        {
            RequestId = requestId;
            Message = message;
            FriendlyMessage = friendlyMessage;
            StackTrace = stackTrace;
        }

        /// <summary>
        /// Equality compares RequestId, Message and StackTrace ordinally. FriendlyMessage is not
        /// part of it.
        /// </summary>
        public bool Equals(ApiError other)
        {
            var requestIdEquals = StringComparer.Ordinal.Equals(RequestId, other.RequestId);
            var messageEquals = StringComparer.Ordinal.Equals(Message, other.Message);
            var stackTraceEquals = StringComparer.Ordinal.Equals(StackTrace, other.StackTrace);
            return requestIdEquals && messageEquals && stackTraceEquals;
        }

        public override bool Equals(object obj)
        {
            return obj is ApiError error && Equals(error);
        }

        /// <summary>
        /// Hashes the same three fields with the same comparer, so equal values always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(RequestId, StringComparer.Ordinal);
            hash.Add(Message, StringComparer.Ordinal);
            hash.Add(StackTrace, StringComparer.Ordinal);
            return hash.ToHashCode();
        }

        /// <summary>
        /// Two default instances, with all fields null, compare equal.
        /// </summary>
        public static bool operator ==(ApiError x, ApiError y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(ApiError x, ApiError y)
        {
            return !(x == y);
        }
    }
}
