using System;
using SourceCode.Web.Api.Common.Resources;

namespace SourceCode.Web.Api.Common
{
    /// <summary>
    /// Helper class for performing common validation checks.
    /// </summary>
    public static class Requires
    {
        /// <summary>
        /// Verifies that an argument is not null, or throws an <see cref="ArgumentNullException"/>.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <exception cref="ArgumentNullException">The debug message on the exception is specified by the
        /// <see cref="ExceptionMsg.NullReferenceException"/>.</exception>
        public static void NotNull(object obj, string paramName)
        {
            // Uses the shared resource text as the exception message.
            NotNull(obj, paramName, ExceptionMsg.NullReferenceException);
        }

        /// <summary>
        /// Verifies that an argument is not null, or throws an <see cref="ArgumentNullException"/>, using the specified debug message.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="message">The message.</param>
        /// <exception cref="ArgumentNullException">The message the exception uses.</exception>
        public static void NotNull(object obj, string paramName, string message)
        {
            if (obj == null)
                throw new ArgumentNullException(paramName, message);
        }

        /// <summary>
        /// Verifies that a string is not null or whitespace valued, or throws an <see cref="ArgumentNullException"/>.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <param name="paramName">The name of the calling method.</param>
        /// <returns></returns>
        public static void NotNullOrWhiteSpace(string value, string paramName)
        {
            // Empty and whitespace-only strings fail the same way as null, and all three throw
            // ArgumentNullException rather than ArgumentException.
            NotNullOrWhiteSpace(value, paramName, ExceptionMsg.NullOrEmptyStringException);
        }

        /// <summary>
        /// Verifies that a string is not null or whitespace valued, or throws an <see cref="ArgumentNullException"/>.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <param name="paramName">The name of the calling method.</param>
        /// <param name="message">The exception message to use.</param>
        /// <returns></returns>
        public static void NotNullOrWhiteSpace(string value, string paramName, string message)
        {
            // A string of only spaces, such as "   ", is rejected here.
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException(paramName, message);
        }
    }
}
