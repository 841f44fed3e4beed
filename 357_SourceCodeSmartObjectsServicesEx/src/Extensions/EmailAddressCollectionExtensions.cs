/*
 * Removes addresses from an Exchange EmailAddressCollection in place, matching without regard to
 * case.
 */
using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace SourceCode.SmartObjects.Services.Exchange.Extensions
{
    internal static class EmailAddressCollectionExtensions
    {
        /// <summary>
        /// Removes from collection by email addresses
        /// </summary>
        /// <param name="source">EmailAddressCollection</param>
        /// <param name="emails">An array of email addresses</param>
        internal static void RemoveByAddress(this EmailAddressCollection source, string[] emails)
        {
            // A null or empty collection returns at once, before emails is read; otherwise emails
            // must not be null.
            if (source is null || !source.Any()) { return; }

            foreach (var email in emails)
            {
                // Walking backwards keeps the indexes still to visit valid after RemoveAt, and
                // removes every duplicate of a match; entries with a null address are skipped.
                for (var i = source.Count - 1; i >= 0; i--)
                {
                    var address = source[i];
                    if (address?.Address?.Equals(email, StringComparison.OrdinalIgnoreCase) == true)
                        source.RemoveAt(i);
                }
            }
        }
    }
}
