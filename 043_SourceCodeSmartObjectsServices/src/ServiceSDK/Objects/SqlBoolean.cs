/*
 * Turns a yes/no value into the SQL bit literal "1" or "0" when used as a custom formatter;
 * SqlFilter assigns it as the YesNo format provider.
 */
using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlBoolean : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            string strBool = arg.ToString();
            // Matching ignores case, so "YES" or "True" give "1"; any text not listed, including
            // empty, falls to "0".
            switch (strBool.ToLowerInvariant())
            {
                case "yes":
                    return "1";
                case "no":
                    return "0";
                case "true":
                    return "1";
                case "false":
                    return "0";
                case "0":
                case "1":
                    return strBool;
                default:
                    return "0";
            }
        }

        public object GetFormat(Type formatType)
        {
            return new SqlBoolean();
        }
    }
}
