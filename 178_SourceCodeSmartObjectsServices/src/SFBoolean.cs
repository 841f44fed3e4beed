/*
 * Turns a value's text into a 1 or 0 flag: yes and true give 1, no and false give 0, 0 and 1 pass
 * through, and any other text gives 0. The same type serves as its own format provider.
 */
using System;

namespace SourceCode.SmartObjects.Services
{
    public class SFBoolean : ICustomFormatter, IFormatProvider
    {
        #region ICustomFormatter
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            string strVal = arg.ToString();
            // Case is ignored, so "Yes" and "TRUE" both give 1.
            switch (strVal.ToLower())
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
                    return strVal;
                default:
                    return "0";
            }
        }
        #endregion

        #region IFormatProvider        
        public object GetFormat(Type formatType)
        {
            // Returns a new instance whatever formatType asks for.
            return new SFBoolean();
        }
        #endregion
    }
}
