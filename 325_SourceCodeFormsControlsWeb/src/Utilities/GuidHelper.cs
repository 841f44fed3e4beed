using System;
using System.Text.RegularExpressions;

namespace SourceCode.Forms.Controls.Web.Utilities
{
    /// <summary>
    /// Format checks for GUID strings: 36 characters bare, or 38 with one pair of braces.
    /// </summary>
    internal sealed class GuidHelper
    {
        // This regular expressions matches the following:
        // 
        // B7A07E62-228F-452F-BD17-1892AE33D76D 			matches
        // {B7A07E62-228F-452F-BD17-1892AE33D76D} 			matches
        // {{B7A07E62-228F-452F-BD17-1892AE33D76D}} 		doesn't match
        //                                                  
        // 228F452FBD171892AE33D76D 						doesn't match
        // {228F452FBD171892AE33D76D} 						doesn't match
        // {{228F452FBD171892AE33D76D}} 					doesn't match
        //                                                  
        // 228F-452F-BD17-1892AE33D76D 						doesn't match        
        // {228F-452F-BD17-1892AE33D76D} 					doesn't match        
        // {{228F-452F-BD17-1892AE33D76D}} 					doesn't match        
        private static Regex _guidRegex =
                    new Regex(@"^[{][A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}[}]$|^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}$", RegexOptions.Compiled);
        private static Regex _emptyGuidRegex =
            new Regex(@"^[{][0]{8}-[0]{4}-[0]{4}-[0]{4}-[0]{12}[}]$|^[0]{8}-[0]{4}-[0]{4}-[0]{4}-[0]{12}$", RegexOptions.Compiled);

        /// <summary>
        /// Determines if the string is an empty Guid.
        /// </summary>
        /// <param name="candidate">
        /// The candidate is considered valid when it is does not have {{}} enclosing brackets and considered empty when it looks 00000000-0000-0000-0000-000000000000.
        /// </param>
        public static bool IsEmptyGuid(string candidate)
        {
            // A null or empty string is never treated as the empty GUID.
            if (string.IsNullOrEmpty(candidate)) return false;
            return _emptyGuidRegex.IsMatch(candidate);
        }
        /// <summary>
        /// Determines if a string is a Guid.
        /// </summary>
        /// <param name="candidate">
        /// The candidate is considered a valid Guid when it is does not have {{}} enclosing brackets.
        /// </param>
        public static bool IsGuid(string candidate)
        {
            // Any string shorter than 16 characters is rejected before the regex runs, although a
            // match needs 36 or 38 characters.
            if (string.IsNullOrEmpty(candidate) || candidate.Length < 16) return false;
            return _guidRegex.IsMatch(candidate);
        }

        /// <summary>
        /// Safely parses the candidate into a GUID value.
        /// </summary>
        public static bool TryParse(string candidate, out Guid result)
        {
            bool isGuid = IsGuid(candidate);
            // result is Guid.Empty whenever the method returns false.
            result = Guid.Empty;
            if (isGuid)
            {
                try
                {
                    result = new Guid(candidate);
                }
                catch
                {
                    isGuid = false;
                }
            }
            return isGuid;
        }

        /// <summary>
        /// Determines whether a guid exists in the given array.
        /// </summary>
        public static bool Contains(Guid[] array, Guid item)
        {
            // A null array throws ArgumentNullException.
            return Array.IndexOf(array, item) >= 0;
        }
    }
}
