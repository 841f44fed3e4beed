/*
 * Custom formatter that passes a value's text through SqlFilter.EscapePropertyValue, doubling "]"
 * inside each "].["-separated part.
 */
using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlEscapeProperty : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return SqlFilter.EscapePropertyValue(arg.ToString());
        }

        public object GetFormat(Type formatType)
        {
            return new SqlEscapeProperty();
        }
    }
}
