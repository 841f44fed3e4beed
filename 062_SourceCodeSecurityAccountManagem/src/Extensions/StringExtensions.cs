using System;

namespace SourceCode.Security.AccountManagement.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Convert a string to DataTime
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string value)
        {
            // Parses with the current culture, so the same text can yield different dates on
            // differently configured machines.
            return DateTime.Parse(value);
        }

        /// <summary>
        /// Convert a string to Boolean value, accepts Empty Yes and No
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToBoolean(this string value)
        {
            // Null and empty both map to false rather than throwing.
            if (string.IsNullOrEmpty(value)) return false;
            // "yes"/"no"/"1"/"0" match in any letter case; anything else falls to bool.Parse,
            // which accepts "true"/"false" and throws FormatException otherwise.
            switch (value.ToLower())
            {
                case "yes":
                case "1":
                    return true;
                case "no":
                case "0":
                    return false;
                default:
                    return bool.Parse(value);
            }
        }
    }
}
