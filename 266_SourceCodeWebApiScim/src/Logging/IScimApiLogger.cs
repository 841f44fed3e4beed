using System;
using System.Net;
using System.Runtime.CompilerServices;

namespace SourceCode.Web.Api.Scim.Logging
{
    /// <summary>
    /// ExecuteRequestStart returns the scope that must be passed to ExecuteRequestStop, which pairs
    /// the two records.
    /// </summary>
    public interface IScimApiLogger
    {
        Guid EnvironmentID { get; }

        /// <summary>
        /// Records the start of a request and returns its logging scope.
        /// </summary>
        ScimApiLoggingScope ExecuteRequestStart<T>(string url, string method, [CallerMemberName] string caller = null);

        /// <summary>
        /// Records the end of the request of the given scope with its response.
        /// </summary>
        void ExecuteRequestStop(ScimApiLoggingScope scope, HttpStatusCode responseCode, string responseBody);
    
        /// <summary>
        /// Records the details of an exception.
        /// </summary>
        void RecordExceptionInfo<T>(Exception exception);
        /// <summary>
        /// Non-generic form takes the source type as an argument. It may be left null.
        /// </summary>
        void RecordExceptionInfo(Exception exception, Type source = null);

        /// <summary>
        /// Records the details of an exception as a warning, with the action taken.
        /// </summary>
        void RecordExceptionInfoAsWarning<T>(Exception exception, string actionTaken, [CallerMemberName] string caller = null);
    }
}
