#region Using Directives
using System;
using System.Text;
#endregion

namespace SourceCode.Security.Identity.WebServices.Common
{
    /// <summary>
    ///  Provides methods to Base64 encode, decode Strings using UTF8 and UTF32 Encoding
    /// </summary>
    internal class SimpleEncoding
    {
        /// <summary>
        /// The static helpers live in the nested classes, so an instance of this class carries no
        /// state and no behaviour.
        /// </summary>
        public SimpleEncoding()
        { }

		#region UTF8
		/// <summary>
		/// Provides methods to Base64 encode, decode Strings using UTF8 Encoding
		/// </summary>
		internal static class UTF8
        {
            #region Simple Encoding & Decoding

            /// <summary>
            /// Simples the base64 encoding.
            /// </summary>
            /// <param name="valueToEncode">The value to encode.</param>
            /// <returns>Base64 encoded value.</returns>
            internal static String SimpleBase64Encoding(String valueToEncode)
            {
                // UTF-8 keeps ASCII text at one byte per character, so "abc" becomes 3 bytes and 4
                // Base64 characters; a null value throws rather than returning null.
                return Convert.ToBase64String(new UTF8Encoding().GetBytes(valueToEncode));
            }

            /// <summary>
            /// Simples the base64 decoding.
            /// </summary>
            /// <param name="encodedValue">The encoded value.</param>
            /// <returns>String.</returns>
            internal static String SimpleBase64Decoding(String encodedValue)
            {
                // Input must be valid Base64 with correct padding or Convert throws
                // FormatException; bytes that are not valid UTF-8 decode to replacement characters
                // instead of failing.
                return new UTF8Encoding().GetString(Convert.FromBase64String(encodedValue));
            }

            #endregion

        }
		#endregion

		#region UTF32
		/// <summary>
		/// Provides methods to Base64 encode, decode Strings using UTF32 Encoding
		/// </summary>
		public static class UTF32
        {
            #region Simple Encoding & Decoding

            /// <summary>
            /// Simples the base64 encoding.
            /// </summary>
            /// <param name="valueToEncode">The value to encode.</param>
            /// <returns>Base64 encoded value.</returns>
            internal static String SimpleBase64Encoding(String valueToEncode)
            {
                // UTF-32 uses four bytes per character, so "abc" becomes 12 bytes and 16 Base64
                // characters; output from this method only round-trips through the UTF32 decoder,
                // never the UTF8 one.
                return Convert.ToBase64String(new UTF32Encoding().GetBytes(valueToEncode));
            }

            /// <summary>
            /// Simples the base64 decoding.
            /// </summary>
            /// <param name="encodedValue">The encoded value.</param>
            /// <returns>String.</returns>
            internal static String SimpleBase64Decoding(String encodedValue)
            {
                return new UTF32Encoding().GetString(Convert.FromBase64String(encodedValue));
            }
            #endregion
        }
		#endregion
	}
}
