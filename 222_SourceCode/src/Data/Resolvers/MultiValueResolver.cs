/*
 * Turns a semicolon-separated string into an XML fragment with one value element per item inside a
 * values root. Each result is stored in the shared ResolverManager cache, so a repeat call with
 * the same data returns the stored string.
 */
using System;
using System.Text;
using System.Xml;
using SourceCode.Framework.Data;

namespace SourceCode.Data.Resolvers
{
    public class MultiValueResolver : RuntimeDataResolverBase
    {
        public static string MultiValueResolverGuid = "E7ADF434-1431-4559-822B-666C31D6B993";

        public override string Id
        {
            get { return MultiValueResolverGuid; }
        }

        public override object OnGetValue(string data)
        {
            // The key adds this instance's hash to the data's hash. Data must not be null, because
            // GetHashCode is called on it.
            int hashCode = data.GetHashCode() + GetHashCode();

            if (!ResolverManager.Cache.ContainsKey(hashCode))
            {
                // Empty input is cached and returned unchanged, not turned into an empty values
                // element.
                if (data != string.Empty)
                {
                    string[] values = data.Split(';');

                    string valueString = GetMultiValueXmlString(values);

                    ResolverManager.Cache[hashCode] = valueString;
                }
                else
                    ResolverManager.Cache[hashCode] = data;
            }

            return ResolverManager.Cache[hashCode];
        }

        /// <summary>
        /// For "a;b" this builds
        /// &lt;values&gt;&lt;value&gt;a&lt;/value&gt;&lt;value&gt;b&lt;/value&gt;&lt;/values&gt;,
        /// with no XML declaration and with special characters escaped by WriteString.
        /// </summary>
        private string GetMultiValueXmlString(string[] values)
        {
            StringBuilder stringBuilder = new StringBuilder();

            XmlWriterSettings xwSettings = new XmlWriterSettings();
            xwSettings.OmitXmlDeclaration = true;
            XmlWriter xw = XmlWriter.Create(stringBuilder, xwSettings);

            xw.WriteStartElement("values");

            for (int i = 0; i < values.Length; i++)
            {
                xw.WriteStartElement("value");
                xw.WriteString(values[i]);
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
            xw.Flush();
            xw.Close();

            return stringBuilder.ToString();
        }
    }
}
