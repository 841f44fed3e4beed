using System;
using System.Net.Mail;

namespace SourceCode.Models.Scim.Extensions
{
    /// <summary>
    /// String checks used when validating SCIM request models.
    /// </summary>
    internal static class StringExtension
    {
        /// <summary>
        /// True when the whole value is one mail address (local-part@domain) and nothing else.
        /// </summary>
        internal static bool IsValidEmail(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                var address = new MailAddress(value);
                return address.Address == value && address.Host.Length > 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
