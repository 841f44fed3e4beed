/*
 * Splits a delimited string of email addresses, trims each piece and keeps only those that
 * Validate.IsValidEmailAddress accepts, in their original order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.Common;

namespace SourceCode.SmartObjects.Services.Exchange.Extensions
{
    internal static class StringExtensions
    {
        internal static string[] SplitToValidEmails(this string emails)
        {
            return SplitToValidEmails(emails, null);
        }

        internal static string[] SplitToValidEmails(this string emails, string delimiter)
        {
            if (string.IsNullOrWhiteSpace(emails))
                return new string[] { };

            // A null or blank delimiter falls back to ";"; any other delimiter is used whole, so
            // it may be several characters.
            if (string.IsNullOrWhiteSpace(delimiter))
                delimiter = ";";

            var emailList = new List<string>(emails.Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries));
            for (var i = 0; i < emailList.Count; i++)
            {
                emailList[i] = emailList[i].Trim();
                // The i-- after RemoveAt makes the loop revisit the same index, which now holds
                // the next piece; without it that piece would be skipped.
                if (!Validate.IsValidEmailAddress(emailList[i]))
                    emailList.RemoveAt(i--);
            }
            return emailList.ToArray();
        }
    }
}
