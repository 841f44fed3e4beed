using System;
using System.Net.Mail;

namespace SourceCode.SmartObjects.Services.Common
{
    /// <summary>
    /// Class for validations.
    /// </summary>
    public static class Validate
    {
        /// <summary>
        /// Validates if the specified string is a valid url.
        /// </summary>
        /// <param name="uriPath">The URI path.</param>
        /// <returns></returns>
        public static bool IsUrl(string uriPath)
        {
            Uri uri;
            // Only absolute http and https URLs pass; relative paths and other schemes such as ftp
            // or file return false.
            return Uri.TryCreate(uriPath, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Validates the specified email.
        /// </summary>
        /// <param name="email">Email to validate.</param>
        /// <returns></returns>
        public static bool IsValidEmailAddress(string email)
        {
            try
            {
                // Null, empty or malformed input throws here and is reported as false.
                var mail = new MailAddress(email);
                return mail.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
