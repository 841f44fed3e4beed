/*
 * Formats a time filter value: text that parses as a TimeSpan is written in constant form, and
 * other text has single quotes doubled.
 */
using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlTimePart : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            string strTime = arg.ToString();
            TimeSpan tsTime;
            // TimeSpan parsing reads 1:30 as 01:30:00 but reads a lone 2 as two days, written
            // 2.00:00:00.
            if (TimeSpan.TryParse(strTime, out tsTime) == true)
            {
                return String.Format("{0:c}", tsTime);
            }
            else
            {
                return SqlFilter.EscapeStringValue(strTime);
            }
        }// public string Format(string format, object arg, IFormatProvider formatProvider)

        public object GetFormat(Type formatType)
        {
            return new SqlTimePart();
        }
    }
}
