/*
 * Pairs an internal Exchange version name with its display name and major version. ToString
 * returns the display name, and Equals compares a string with the internal name, ignoring case.
 */
using System;

namespace SourceCode.Install.Common.Classes
{
    public class SupportedExchange
    {

        public ExchangeMajorVersion ExchangeMajorVersion;
        public readonly string ActualName;
        private readonly string _properName;


        public SupportedExchange(string actualName, string properName, ExchangeMajorVersion exchangeMajorVersion)
        {
            ActualName = actualName;
            _properName = properName;
            ExchangeMajorVersion = exchangeMajorVersion;
        }

        public bool Equals(string value)
        {
            return value.Equals(ActualName, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return _properName;
        }
    }
}
