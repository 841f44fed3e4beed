using SourceCode.Web.Api.Common.DataContexts;
using System;

namespace SourceCode.Web.Api.Common.Logging
{
    /// <summary>
    /// The OData application data logger interface.
    /// </summary>
    public interface IODataLogger
    {
        /// <summary>
        /// Gets the CALRELIO environment unique identifier.
        /// </summary>
        Guid EnvironmentID { get; }

        /// <summary>
        /// Starts an OData execution request logging scope.
        /// </summary>
        /// <param name="endPointUrl">The request URL used to determine the requested OData segment type.</param>
        /// <param name="httpMethodType">The HTTP method type.</param>
        /// <returns>A Usage logging scope to later dispose.</returns>
        ODataLoggingScope ExecuteRequestStart(string endPointUrl, string httpMethodType);

        /// <summary>
        /// Ends the OData execution request logging scope.
        /// </summary>
        /// <param name="scope">The <see cref="ODataLoggingScope"/> to stop.</param>
        /// <param name="payLoadSize">The size of the top level payload.</param>
        void ExecuteRequestStop(ODataLoggingScope scope, int payLoadSize);
    }
}
