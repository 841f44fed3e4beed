using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// String, date and parameter helpers of the criteria classes.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// True when both strings are equal, ignoring case.
        /// </summary>
        public static bool IsMatch(string stringA, string stringB)
        {
            return string.Compare(stringA, stringB, true) == 0;
        }

        /// <summary>
        /// As IsMatch, after trimming both strings when trimStrings is set.
        /// </summary>
        public static bool IsMatch(string stringA, string stringB, bool trimStrings)
        {
            if (trimStrings)
            {
                stringA = stringA == null ? null : stringA.Trim();
                stringB = stringB == null ? null : stringB.Trim();
            }
            return IsMatch(stringA, stringB);
        }

        /// <summary>
        /// Replaces every occurrence of pattern in original, matched with the given comparison.
        /// </summary>
        public static string FastReplace(string original, string pattern, string replacement, StringComparison comparisonType)
        {
            if (string.IsNullOrEmpty(original) || string.IsNullOrEmpty(pattern))
                return original;

            StringBuilder result = new StringBuilder(original.Length);
            int start = 0;
            int index;
            while ((index = original.IndexOf(pattern, start, comparisonType)) >= 0)
            {
                result.Append(original, start, index - start);
                result.Append(replacement);
                start = index + pattern.Length;
            }
            result.Append(original, start, original.Length - start);
            return result.ToString();
        }

        /// <summary>
        /// The date as text that Convert.ToDateTime reads back in any culture, with the time of
        /// day when addTime is set.
        /// </summary>
        public static string FormatDate(DateTime date, bool addTime)
        {
            return date.ToString(addTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string GetSqlDBType(DbType dbType)
        {
            return SourceCode.Hosting.Client.BaseAPI.Utility.GetSqlDBType(dbType);
        }

        public static string PrefixParameter(string parameterName, string prefix)
        {
            return SourceCode.Hosting.Client.BaseAPI.Utility.PrefixParameter(parameterName, prefix);
        }
    }
}
