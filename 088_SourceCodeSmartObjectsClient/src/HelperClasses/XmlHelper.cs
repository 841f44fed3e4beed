using System.IO;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Client.HelperClasses
{
    internal static class XmlHelper
    {
        /// <summary>
        /// Creates a new XPathDocument with DTD processing disabled.
        /// </summary>
        /// <param name="xml">XML of the newly constructed XPathDocument.</param>
        /// <returns>XPathDocument.</returns>
        public static XPathDocument CreateXPathDocument(string xml)
        {
            // DTD processing is turned off before parsing, so a DOCTYPE in the input is not
            // processed. Both readers are disposed once the document is built, since XPathDocument
            // keeps no link to them.
            var settings = new XmlReaderSettings();
            settings.DisableDtdProcessing();
            using (var reader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(reader, settings))
                return new XPathDocument(xmlReader);
        }
    }
}
