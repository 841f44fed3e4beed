using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Extensions
{
    /// <summary>
    /// Extensions for <see cref="Exception"/>.
    /// </summary>
    [SuppressMessage("Design", "CA1062", Justification = "Private use only.")]
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Checks if the exception is an authorization failure.
        /// </summary>
        /// <param name="exception">The exception instance.</param>
        /// <returns>True if this is an authorization error, otherwise false.</returns>
        public static bool IsAuthorizationFailure(this SecurityException exception)
        {
            // A null exception counts as an authorization failure.
            if (exception == null)
            {
                return true;
            }

            // Matches by message text, case-insensitive, so it depends on the wording of the
            // exception message.
            return !(exception.Message.IndexOf("Authorization Failed", StringComparison.CurrentCultureIgnoreCase) == -1);
        }
    }
}
