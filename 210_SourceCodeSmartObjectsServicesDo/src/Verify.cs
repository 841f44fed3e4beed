/*
 * Verify holds static guard checks that either return silently or throw an
 * ArgumentException-family exception whose message comes from the Errors resources.
 * DsServiceContext and Broker call them on configuration values before any context is built, so
 * bad input stops before a request is made.
 */
using System;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.DocuSign
{
    public static class Verify
    {
        /// <summary>
        /// NoSpecialCharacters rejects a value containing any of these characters; because '.' is
        /// listed, "a.b" fails as well as "a/b".
        /// </summary>
        private static readonly char[] InvalidCharacters = { '\\', '/', '@', '+', '|', '\'', '%', '#', '$','^','.' };

        /// <summary>
        /// Positives the integer.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentOutOfRangeException">value</exception>
        public static void PositiveInteger(string paramName, int value)
        {
            // Zero is rejected, so 0 throws and 1 passes.
            if (value <= 0)
                throw new ArgumentOutOfRangeException(paramName, String.Format(Properties.Errors.PositiveIntegerException, value.ToString(CultureInfo.InvariantCulture), paramName));
        }

        public static void PositiveInteger(string paramName, string value)
        {
            int numb;
            // Text that is not an Int32, such as "abc" or "99999999999", throws before the numeric
            // check runs. "5" is parsed and then checked as an integer.
            if (!Int32.TryParse(value, out numb))
                throw new ArgumentOutOfRangeException(paramName, String.Format(Properties.Errors.PositiveIntegerException, value.ToString(CultureInfo.InvariantCulture), paramName));

            PositiveInteger(paramName, numb);
        }

        /// <summary>
        /// Checks that the value contains none of the invalid characters.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="value">The value.</param>
        public static void NoSpecialCharacters(string paramName, string value)
        {
            if (value.IndexOfAny(InvalidCharacters) != -1)
                throw new ArgumentException(string.Format(Properties.Errors.InvalidCharactersExceptions, paramName));
        }

        public static void NonNegativeIntger(string paramName, int value)
        {
            // Unlike PositiveInteger this allows zero, so a polling interval of 0 passes.
            if (value < 0)
                throw new ArgumentOutOfRangeException(paramName, value.ToString(), Properties.Errors.NonNegativeIntegerException);
        }

        /// <summary>
        /// Strings the not null or empty.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void StringNotNullOrEmpty(string paramName, string value)
        {
            // Only null or "" fail; whitespace-only text such as "  " passes.
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException(paramName, string.Format(Properties.Errors.StringNullOrEmptyException, paramName));
        }

        public static void ValidGuid(string paramName, string value)
        {
            Guid guid;
            // Any format accepted by Guid.TryParse passes, with or without braces or hyphens.
            if (!Guid.TryParse(value, out guid))
            {
                throw new ArgumentException(string.Format(Properties.Errors.InvalidGuidException, value, paramName));
            }
        }

        public static void ValidBytes(string paramName, byte[] bytes)
        {
            // Both a null array and a zero-length array are treated as empty.
            if (bytes == null || bytes.Length < 1)
            {
                throw new ArgumentException(string.Format(Properties.Errors.EmptyByteArrayException, paramName));
            }
        }

        public static void ValidWebAddress(string paramName, string address)
        {
            Uri uriResult;
            bool result = Uri.TryCreate(address, UriKind.Absolute, out uriResult)
                          && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            if (!result)
            {
                throw new ArgumentException(string.Format(Properties.Errors.InvalidWebAddressException, address, paramName));
            }
        }
    }
}
