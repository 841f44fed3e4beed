using System;

namespace SourceCode.EventBus.Utils
{
    public class StringUtils
    {
        /// <summary>
        /// This method will return a string that is found between two chars/values in a string parameter
        /// </summary>
        /// <remarks>
        /// E.g. (SearchStringUtils.GetStringBetweenChars("hhh$showdetail(258,75)hhh",'(',')')
        /// Will return : 258,75
        /// </remarks>
        /// <param name="searchVal">The string that could contain the string that we would like to retrieve</param>
        /// <param name="leftVal">The first value (start of the chars value): This should be the left value/char</param>
        /// <param name="rightVal">The second value: This should be the right value/char</param>
        /// <returns>
        /// The desired string found between the two characters
        /// </returns>
        public static string GetStringBetweenChars(string searchVal, string leftVal, string rightVal)
        {
            int startAt = 0;
            int plength = 0;

            // The +1 skips one character, so only a single-character left marker works correctly;
            // a missing left marker makes the search start at 0.
            startAt = searchVal.IndexOf(leftVal) + 1;

            // A missing right marker gives a negative length and Substring throws.
            plength = searchVal.IndexOf(rightVal, startAt) - startAt;

            return searchVal.Substring(startAt, plength);
        }
    }
}
