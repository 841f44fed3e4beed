/*
 * Formats any argument with its own ToString and ignores the format string. GetFormat returns a
 * new instance for any requested type.
 */
using System;

namespace ServiceBroker.SmartObjectResults
{
    public class JoinTableProperty : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return arg.ToString();
        }

        public object GetFormat(Type formatType)
        {
            return new JoinTableProperty();
        }
    }
}
