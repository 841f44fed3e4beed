/*
 * Attaches one fixed string to whatever it decorates, readable later through StringValue.
 */
using System;

namespace SourceCode.Install.Common.Classes
{
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
    }
}
