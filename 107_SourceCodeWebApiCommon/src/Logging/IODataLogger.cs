using System;

namespace SourceCode.Web.Api.Common.Logging
{
	/// <summary>
	/// Represents an ODataLogger interface
	/// </summary>
	public interface IODataLogger
    {
        /// <summary>
        /// Environment ID
        /// </summary>
        Guid EnvironmentID { get; }

        /// <summary>
        /// Executes the request start.
        /// </summary>
        /// <param name="endPointUrl">The end point URL.</param>
        /// <param name="httpMethodType">Type of the HTTP method.</param>
        /// <returns></returns>
        ODataLoggingScope ExecuteRequestStart(string endPointUrl, string httpMethodType);

        /// <summary>
        /// Executes the request stop.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="payLoadSize">Size of the pay load.</param>
        void ExecuteRequestStop(ODataLoggingScope scope, long payLoadSize);
    }
}
