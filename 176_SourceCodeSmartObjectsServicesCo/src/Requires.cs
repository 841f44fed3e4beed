using System.Globalization;
using SourceCode.SmartObjects.Services.Common.Resources;

namespace SourceCode.SmartObjects.Services.Common
{
    /// <summary>
    /// Provides a set of assertions as static methods which help validate the parameters of a method.
    /// </summary>
    public class Requires
    {
        /// <summary>
        /// Determines whether the specified value is not null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <exception cref="BrokerException"></exception>
        public static void NotNull(object value, string paramName)
        {
            // The default message is built here, so the three-argument overload never falls back
            // to its own formatting on this path.
            NotNull(value, paramName, string.Format(CultureInfo.InvariantCulture, CommonException.ArgumentNullException, paramName));
        }

        /// <summary>
        /// Determines whether the specified value is not null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="message">The message.</param>
        /// <exception cref="BrokerException"></exception>
        public static void NotNull(object value, string paramName, string message)
        {
            // Only a null reference fails; empty strings and default value types pass.
            if (value == null)
            {
                // A blank custom message is ignored and the standard null-argument text naming
                // paramName is used instead.
                if (!string.IsNullOrWhiteSpace(message))
                {
                    throw new BrokerException(message);
                }
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, CommonException.ArgumentNullException, paramName));
            }
        }

        /// <summary>
        /// Determines whether the specified value is not null or white space.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <exception cref="BrokerException"></exception>
        public static void NotNullOrWhiteSpace(string value, string paramName)
        {
            NotNullOrWhiteSpace(value, paramName, string.Format(CultureInfo.InvariantCulture, CommonException.ArgumentNullException, paramName));
        }

        /// <summary>
        /// Determines whether the specified value is not null or white space.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="message">The message.</param>
        /// <exception cref="BrokerException"></exception>
        public static void NotNullOrWhiteSpace(string value, string paramName, string message)
        {
            // Null, empty and whitespace-only strings all fail, so "  " is rejected the same as
            // null.
            if (string.IsNullOrWhiteSpace(value))
            {
                // A blank message falls back to the standard text, so callers may pass null or
                // empty for the message.
                if(string.IsNullOrWhiteSpace(message))
                {
                    throw new BrokerException(string.Format(CultureInfo.InvariantCulture, CommonException.ArgumentNullException, paramName));
                }

                throw new BrokerException(message);
            }
        }
    }
}
