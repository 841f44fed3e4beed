/*
 * Turns the literal text of a value into the resolver's ValueType. Strings are returned as they
 * are, or XML-escaped when the "XmlEncode" property is "True" in any letter case.
 */
using System;
using System.Xml;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
    public class ValueTypePartResolver : RuntimeDataResolverBase
    {
        public ValueTypePartResolver() : base() { }

        public override string Id
        {
            get
            {
                return "103F7A63-4B27-4e64-8283-630D4D352EEE";
            }
        }

        /// <summary>
        /// Returns an instance of the value
        /// </summary>
        /// <param name="data">The value as text</param>
        /// <returns></returns>
        public override object OnGetValue(string data)
        {
            bool xmlEncode = false;
            if (RuntimeValueInfo.Properties.ContainsKey("XmlEncode"))
            {
                xmlEncode = String.Equals("True", RuntimeValueInfo.Properties["XmlEncode"], StringComparison.OrdinalIgnoreCase);
            }
            
            object coreValue = null;
            
            if (ValueType == typeof(System.String))
            {
                if (xmlEncode)
                {
                    // A DOM round trip escapes markup characters, so "a<b" becomes "a&lt;b".
                    coreValue = XmlEncode(data);
                }
                else
                {
                    coreValue = data;
                }
            }
            else if (ValueType == typeof(System.Uri))
            {
                // Uri values are returned as the plain string, not as a Uri instance.
                coreValue = data;
            }
            else
            {
                // Every other type goes through Convert.ChangeType. Text that cannot be converted,
                // such as "abc" for an int, throws instead of returning null.
                coreValue = Convert.ChangeType(data, ValueType);
            }

            return coreValue;
        }

        internal static string XmlEncode(string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<dummy />");
            doc.FirstChild.InnerText = value;
            return doc.FirstChild.InnerXml;
        }

        internal static string XmlDecode(string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<dummy />");
            // Setting InnerXml parses the input, so it must be a well-formed fragment or
            // XmlDocument throws an XmlException.
            doc.FirstChild.InnerXml = value;
            return doc.FirstChild.InnerText;
        }
    }
}
