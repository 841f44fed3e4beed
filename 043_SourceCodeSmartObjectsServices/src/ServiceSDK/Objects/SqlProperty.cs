/*
 * Formats a column name for SQL: a name that needs delimiting is wrapped in brackets after its ]
 * is escaped, and any other name passes through unchanged.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlProperty : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            string strValue = arg.ToString();
            
            // The name is bracketed when it matches, ignoring case, any property of
            // Resources.SqlReservedWords, or holds a hyphen, whitespace or other non-word
            // character: Order Total becomes [Order Total].
            if (typeof(Resources.SqlReservedWords).GetProperty(strValue, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null
             || strValue.Contains("-") == true
             || Regex.IsMatch(strValue, @"\W|\s") == true)
            {
                return string.Format("[{0}]", SqlFilter.EscapePropertyValue(strValue));
            }
            else
            {
                return strValue;
            }
        }// public string Format(string format, object arg, IFormatProvider formatProvider)

        public object GetFormat(Type formatType)
        {
            return new SqlProperty();
        }
    }
}
