/*
 * Decides which failed calls to the directory service are retried. An InvalidOperationException
 * that ParsedException.Parse turns into a code is judged by that code alone, and only the
 * expired-token code asks for a retry. Any other failure is retried only if some exception in its
 * tree is a WebException with one of the listed transport statuses. In every case the base class
 * still caps the number of retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SourceCode.Sync.Providers.AAD.Elephant;
using SourceCode.Sync.Providers.AAD.Parse;

namespace SourceCode.Sync.Providers.AAD.Net
{
    /// <summary>
    ///     Implements a custom retry primitive for AAD.
    /// </summary>
    internal sealed class AadRetryDecision : RetryDecision
    {
        /// <summary>
        /// These transport statuses count as retryable. Membership is checked with a linear
        /// Contains over this list.
        /// </summary>
        public static IReadOnlyList<WebExceptionStatus> StatusCodes { get; } = new WebExceptionStatus[]
                                                                                   {
                                                                                       WebExceptionStatus.ConnectionClosed,
                                                                                       WebExceptionStatus.Timeout,
                                                                                       WebExceptionStatus.RequestCanceled,
                                                                                       WebExceptionStatus.KeepAliveFailure,
                                                                                       WebExceptionStatus.PipelineFailure,
                                                                                       WebExceptionStatus.ReceiveFailure,
                                                                                       WebExceptionStatus.ConnectFailure,
                                                                                       WebExceptionStatus.SendFailure,
                                                                                   };

        /// <summary>
        /// Service error codes, matched against the parsed code by exact, case-sensitive string
        /// comparison.
        /// </summary>
        private const string MessageIdUnauthorized = "Authentication_Unauthorized";
        private const string MessageIdExpired = "Authentication_ExpiredToken";
        private const string MessageIdUnknown = "Authentication_Unknown";
        private const string MessageIdUnsupportedToken = "Authentication_UnsupportedTokenType";
        private const string MessageIdContractVersionHeaderMissing = "Headers_DataContractVersionMissing";
        private const string MessageIdInvalidDataContractVersion = "Headers_InvalidDataContractVersion";
        private const string MessageIdHeaderNotSupported = "Headers_HeaderNotSupported";
        private const string MessageIdInternalServerError = "Service_InternalServerError";
        private const string MessageIdInvalidReplicaSessionKey = "Request_InvalidReplicaSessionKey";
        private const string MessageIdBadRequest = "Request_BadRequest";
        private const string MessageIdBindingRedirection = "Directory_BindingRedirection";
        private const string MessageIdAuthorizationIdentityNotFound = "Authorization_IdentityNotFound";
        private const string MessageIdAuthorizationIdentityDisabled = "Authorization_IdentityDisabled";
        private const string MessageIdAuthorizationRequestDenied = "Authorization_RequestDenied";
        private const string MessageIdThrottledTemporarily = "Request_ThrottledTemporarily";
        private const string MessageIdThrottledPermanently = "Request_ThrottledPermanently";
        private const string MessageIdUnsupportedQuery = "Request_UnsupportedQuery";
        private const string MessageIdInvalidRequestUrl = "Request_InvalidRequestUrl";
        private const string MessageIdMediaTypeNotSupported = "Request_MediaTypeNotSupported";

        /// <summary>
        /// The base constructor already rejects negative counts. A count of 0 allows no retry,
        /// since 0 &lt; 0 fails in the base predicate.
        /// </summary>
        public AadRetryDecision(int retryCount)
                : base(retryCount)
        {
            if (retryCount < 0)
                throw new ArgumentOutOfRangeException(nameof(retryCount));
        }

        /// <summary>
        ///     Determines whether this primitive should perform a retry based on the supplied primitive.
        /// </summary>
        /// <param name="primitive">The primitive.</param>
        /// <returns><true /> if a retry is required; otherwise, <false /></returns>
        protected override bool ShouldRetry(RealizedRetryPrimitive primitive)
        {
            // This also matches subclasses of InvalidOperationException.
            if (primitive.Exception is InvalidOperationException e)
            {
                ParsedException exception = ParsedException.Parse(e);
                // A null parse result skips the switch and falls through to the WebException check
                // below.
                if (exception != null)
                    switch (exception.Code)
                    {
                        // Every code listed here, including both throttling codes and the internal
                        // server error, stops the retries at once.
                        case MessageIdAuthorizationIdentityDisabled:
                        case MessageIdAuthorizationIdentityNotFound:
                        case MessageIdAuthorizationRequestDenied:
                        case MessageIdBadRequest:
                        case MessageIdBindingRedirection:
                        case MessageIdContractVersionHeaderMissing:
                        case MessageIdHeaderNotSupported:
                        case MessageIdInternalServerError:
                        case MessageIdInvalidDataContractVersion:
                        case MessageIdInvalidReplicaSessionKey:
                        case MessageIdInvalidRequestUrl:
                        case MessageIdMediaTypeNotSupported:
                        case MessageIdThrottledPermanently:
                        case MessageIdThrottledTemporarily:
                        case MessageIdUnauthorized:
                        case MessageIdUnknown:
                        case MessageIdUnsupportedQuery:
                        case MessageIdUnsupportedToken:
                            return false;
                        // Only the expired-token code returns true, and even then only while the
                        // base cap allows it.
                        case MessageIdExpired:
                            return true;

                        // Unlisted codes are refused as well, so the explicit cases return the
                        // same as the default.
                        default: return false;
                    }
            }

            // Reached when the exception is not an InvalidOperationException that parses to a
            // code. The whole exception tree is searched: an AggregateException holding an
            // IOException whose inner exception is a WebException with status Timeout counts,
            // while a WebException with status ProtocolError does not.
            return primitive.AllExceptions.OfType<WebException>().Any(we => StatusCodes.Contains(we.Status));
        }
    }
}
