namespace SourceCode.SmartObjects.Services.DocGen.Helpers
{
    using System;

    using SourceCode.SmartObjects.Services.DocGen.Properties;

    /// <summary>
    /// A class to assert parameters and arguments are valid .
    /// </summary>
    public static class Verify
    {
        /// <summary>
        /// Verifies a string has a value
        /// </summary>
        public static void StringNotNullOrEmpty(string paramName, string value)
        {
            // Null and empty both raise ArgumentNullException, so callers cannot tell them apart
            // by exception type.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(paramName, string.Format(Errors.StringNullOrEmptyException, paramName));
            }
        }

        /// <summary>
        /// Verifies a string is a valid web address
        /// </summary>
        public static void ValidWebAddress(string paramName, string address)
        {
            // Relative addresses fail TryCreate; absolute ones with any scheme other than http or
            // https, such as ftp or file, are also rejected.
            if (
                !Uri.TryCreate(address, UriKind.Absolute, out Uri uri)
                || uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new ArgumentException(string.Format(Errors.InvalidWebAddressException, address, paramName));
            }
        }
    }
}
