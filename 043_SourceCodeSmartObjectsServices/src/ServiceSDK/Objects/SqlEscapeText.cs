/*
 * Custom formatter that passes a value's text through SqlFilter.EscapeStringValue, so every single
 * quote is doubled for a SQL string literal.
 */
using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlEscapeText : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return SqlFilter.EscapeStringValue(arg.ToString());
        }

        public object GetFormat(Type formatType)
        {
            return new SqlEscapeText();
        }
    }
}
