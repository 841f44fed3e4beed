using System;
using System.Data;
using System.Text.RegularExpressions;

namespace SourceCode.WorkSpace.Web.Utilities
{
    /// <summary>
    /// Text and type helpers of the workspace's list grids and filters.
    /// </summary>
    public static class Utility
    {
        private static readonly Regex htmlTag = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// The text without its HTML tags; null gives an empty string.
        /// </summary>
        public static string StripHTML(string text)
        {
            return text == null ? string.Empty : htmlTag.Replace(text, string.Empty);
        }

        /// <summary>
        /// The name of the .NET type that holds values of a column of that type.
        /// </summary>
        public static string GetSystemType(DbType dataType)
        {
            switch (dataType)
            {
                case DbType.Boolean: return "System.Boolean";
                case DbType.Byte: return "System.Byte";
                case DbType.Int16: return "System.Int16";
                case DbType.Int32: return "System.Int32";
                case DbType.Int64: return "System.Int64";
                case DbType.Decimal:
                case DbType.Currency: return "System.Decimal";
                case DbType.Double: return "System.Double";
                case DbType.Single: return "System.Single";
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2: return "System.DateTime";
                case DbType.Guid: return "System.Guid";
                default: return "System.String";
            }
        }
    }
}
