using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;

namespace SourceCode.SmartObjects.Services.Exchange.Extensions
{
    internal static class AttendeeCollectionExtensions
    {
        /// <summary>
        /// Populates the attendees from a string containing emails separated by semi-colon (;).
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="attendeeAddresses">The attendee addresses.</param>
        internal static void PopulateFromCombinedString(this AttendeeCollection collection, string attendeeAddresses)
        {
            Requires.NotNull(collection, nameof(collection));

            if (string.IsNullOrWhiteSpace(attendeeAddresses))
                return;

            // Empty pieces from ";;" or a trailing ";" are dropped before trimming, and a piece of
            // only spaces is skipped once it is empty after Trim.
            var emails = attendeeAddresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var email in emails)
            {
                var address = email.Trim();
                if (address.Length > 0 && !Contains(collection, address))
                    collection.Add(address);
            }
        }

        /// <summary>
        /// Check if the Attendee Collection contains the attendee address.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="attendeAddress">attendee address</param>
        /// <returns></returns>
        internal static bool Contains(this AttendeeCollection collection, string attendeAddress)
        {
            // An attendee with a null Address throws here; the input address must not be null
            // either.
            return collection.Any() && collection.Any(attendee =>
                attendee.Address.Equals(attendeAddress.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get Attendee based on Email address
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="address">Email address</param>
        /// <returns></returns>
        internal static Attendee GetAttendeeByAddress(this AttendeeCollection collection, string address)
        {
            // Blank addresses and a null collection both return null rather than throwing, unlike
            // PopulateFromCombinedString.
            if (string.IsNullOrWhiteSpace(address))
                return null;

            if (collection == null)
                return null;

            IEnumerable<Attendee> query = collection.Where(
                a => a.Address.Equals(address.Trim(), StringComparison.OrdinalIgnoreCase));

            return query?.FirstOrDefault();
        }
    }
}
